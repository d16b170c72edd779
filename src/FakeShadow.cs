using UnityEngine;
using System.Collections;

/// <summary>
/// Projects this object's shadow onto its own renderer. An orthographic camera, placed along the
/// caster angle, renders the caster layers into a render texture. That texture and a projection
/// matrix are then handed to the renderer's materials. Each instance has its own texture; the
/// shader, material and camera table are static, so every instance shares them.
/// </summary>
public class FakeShadow : MonoBehaviour {

	/// <summary>
	/// When true, LateUpdate renders the shadow once and then disables the component.
	/// OnApplicationFocus re-enables it for another pass.
	/// </summary>
	public bool disableLiveUpdate = true;
	public float timeToDisable = 0.2f;

	protected RenderTexture m_ShadowTexture;//This is the render texture which holds onto the shadow.
	protected static Shader FakeShadowShader;//Shared shader for fake shadow
	protected static Material fakeShadowMaterial;//Shared material for fake shadow

	public bool m_ShadowSaperate;//Boolean for whether the shadow is Saperate
	public float m_ShadowSaperateIntensity=5.0f;//Bloom for strength of shadow
	public int m_ShadowBlurIterations=4;//Bloom for no.of.blur iterations

	//Angle based shadow values begins
	public float m_ShadowCasterDistance = 100.0f;
	public int m_ShadowArea=150;
	[CompactAttribute] public Vector2 m_ShadowCasterAngle=new Vector2(90,0);
	//Angle based shadow values ends

	public int m_TextureSize = 1024;//This is the width and height of the off-screen render-texiture on which the game-object is rendered. Choose from 16,32,64,128,256,512,1024,2048 or (4096 is not so safe).
	private int m_OldShadowTextureSize;//Detects a changed shadow texture size

	public float m_ShadowIntensity=0.35f;//Max is 1.

	public LayerMask m_CastShadowLayers=-1;

	protected static Hashtable m_ShadowCameras = new Hashtable(); //Cameras for rendering individual meshes onto a render-texture.
	protected static bool bInitSystem = false;
	private BloomAndLensFlares jsScript;//For Saperate shadow
	/// <summary>
	/// Static re-entry guard shared by all instances. CreateShadow sets it and DrawShadowInternal
	/// clears it at the end.
	/// </summary>
	public static bool s_InsideRendering = false;

	/// <summary>
	/// Runs once per process. If the shader or material cannot be made, bInitSystem stays false and
	/// the next Awake tries again.
	/// </summary>
	private static void InitSystem (){
		if (!bInitSystem)
		{
			FakeShadowShader = Shader.Find ("AP/Floor/Fake Shadow");
			if (FakeShadowShader != null)
					{
						fakeShadowMaterial = new Material(FakeShadowShader);
						if (fakeShadowMaterial != null)
							bInitSystem = true;
						else
							Debug.LogError ("Fake shadow missing material.");
					}
					else
						Debug.LogError ("Fake shadow missing shader.");

		}
	}
	private void Init ()
	{
		if (fakeShadowMaterial != null){
			renderer.material = fakeShadowMaterial;
			renderer.material .name = "FakeShadow";
		}
	}
	private void Awake (){
		InitSystem ();
	}
	private void Start (){
		Init ();	
	}
	/// <summary>
	/// Regaining focus re-enables the component, so a shadow whose live update is off renders once
	/// more, and reapplies the material.
	/// </summary>
	private void OnApplicationFocus ()
	{
		enabled = true;
		Init ();
	}
	private void LateUpdate (){
		// Keeps the size within 0..4096. Any change in size makes CreateShadowObjects rebuild the
		// texture on this render.
		if (m_TextureSize>4096) {
			m_TextureSize=4096;
		}
		if (m_TextureSize<0) {
			m_TextureSize=0;
		}
		CreateShadow();
		if(disableLiveUpdate==true){
			enabled=false;
		}
	}
	private Camera GetShadowCamera (Camera src){
		Camera dest;
		CreateShadowObjects (src, out dest);
		return dest;
	}
	
	private void DrawShadowInternal ()
	{
		// Shadow cameras are keyed by source camera, so Camera.main gets its own shadow camera.
		Camera src = Camera.main;
		Camera shadowCamera = GetShadowCamera (src);
		// calculate normal and position for oblique matrix
		Vector3 objPos = transform.position;
		Vector3 normalCast = transform.up;
		
		// disable pixel lights for shadow rendering
		int oldPixelLightCount = QualitySettings.pixelLightCount;
		// Pixel lights stay at 0 only for this render. The old count is restored near the end of
		// this method.
		QualitySettings.pixelLightCount = 0;
		
		// render shadow caster
		
		UpdateCameraModes (src, shadowCamera);

		//Saperate shadow: Bloom&LensFlares script on the shadow camera START
				if (m_ShadowSaperate) {//If shadowsaperate is checked then attach a render script onto the shadowcamera		
					// The bloom component is added once and then reconfigured on every render from
					// the inspector values.
					if(shadowCamera .gameObject .GetComponent <BloomAndLensFlares>()==null ){
						shadowCamera .gameObject .AddComponent <BloomAndLensFlares>();
					}
					//Pass the shaders on to the render script
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().lensFlareShader=Shader.Find ("Hidden/LensFlareCreate");
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().vignetteShader=Shader.Find ("Hidden/VignetteShader");	
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().separableBlurShader=Shader.Find ("Hidden/SeparableBlurPlus");	
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().addBrightStuffOneOneShader=Shader.Find ("Hidden/BlendOneOne");	
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().screenBlendShader=Shader.Find ("Hidden/Blend");	
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().hollywoodFlaresShader=Shader.Find ("Hidden/MultipassHollywoodFlares");	
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().brightPassFilterShader=Shader.Find ("Hidden/BrightPassFilterForBloom");				
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().enabled=true;
					//Set default shader values
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().bloomIntensity=m_ShadowSaperateIntensity;
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares >().bloomBlurIterations =m_ShadowBlurIterations;	
				} 
				else {//If shadow saperate is not checked
					// Only disabled, not removed, so switching the option back on reuses the same
					// component.
					if(shadowCamera .gameObject .GetComponent <BloomAndLensFlares> ()!=null){
					shadowCamera .gameObject .GetComponent <BloomAndLensFlares> ().enabled=false;	}
				}
		//Saperate shadow: Bloom&LensFlares script END	
		
		// calculate projector matrix

				float sideCast = -Vector3.Dot (normalCast, objPos);
				// Plane through the object with its up vector as normal, w = -dot(n, p). For
				// example, up (0,1,0) at height 2 gives (0,1,0,-2).
				Vector4 planeCast= new Vector4(normalCast.x, normalCast.y, normalCast.z, sideCast);	
				
				Matrix4x4 objectShadowProjector = Matrix4x4.zero;	
				CalculateShadowMatrix(ref objectShadowProjector, planeCast);

		// Layer bit 4 is always removed, whatever the mask holds. For example, -1 (all layers)
		// becomes every layer except 4.
		shadowCamera .cullingMask =~(1<<(4))&m_CastShadowLayers .value ;

		shadowCamera .targetTexture =m_ShadowTexture ;

		shadowCamera .renderingPath =RenderingPath .VertexLit ;// Make sure the rendering path is set to VertexLit.
		shadowCamera .nearClipPlane =0.0f;
		shadowCamera .farClipPlane =m_ShadowCasterDistance ;		

		//Angle based shadow start
		//Make Angle limits for zenith
		if (m_ShadowCasterAngle .x>90) {
			m_ShadowCasterAngle .x=90;
		}
		if (m_ShadowCasterAngle .x<0) {
			m_ShadowCasterAngle .x=0;
		} 
		float ShdwLightX=Mathf .Sin ((m_ShadowCasterAngle .y+180)/180 *Mathf .PI )*Mathf .Cos (m_ShadowCasterAngle .x/180 *Mathf .PI )*m_ShadowCasterDistance ;
		float ShdwLightY=Mathf .Sin (m_ShadowCasterAngle .x/180 *Mathf .PI )*m_ShadowCasterDistance ;
		float ShdwLightZ=Mathf .Cos ((m_ShadowCasterAngle .x-180)/180 *Mathf .PI )*Mathf .Sin ((m_ShadowCasterAngle .y+90)/180 *Mathf .PI )*m_ShadowCasterDistance ;

		shadowCamera .transform .position =new Vector3(ShdwLightX+transform.position .x,ShdwLightY+transform.position .y,ShdwLightZ+transform.position .z);
		// The same (x, y) angles turn the camera back toward the object, with z roll 0.
		shadowCamera .transform .eulerAngles =m_ShadowCasterAngle ;
		//Angle based shadow end

		shadowCamera .Render ();
		
		// setup: shadow caster on receiver
		Material[] sharedMaterials = renderer.sharedMaterials;
		foreach (Material fakeMat in sharedMaterials)
		{
			// Only materials exposing _ShadowTex and _SAlpha receive them, but _ProjMatrix is set
			// on every material.
			if (fakeMat.HasProperty("_ShadowTex"))
				fakeMat.SetTexture ("_ShadowTex",m_ShadowTexture as Texture);
		}
		//Clamp the shadow intensity to the valid alpha range
			if (m_ShadowIntensity>1) {//Max alpha is 1,modify this for the shadow's macimum tansperency.
				m_ShadowIntensity=1;
			}	//If the alpha value is less than zero
			if (m_ShadowIntensity<0) {//Min alpha is 0,modify this for the shadow's mimimum tansperency.
				m_ShadowIntensity=0;
			}
		foreach (Material fmat in sharedMaterials) {
			if(fmat.HasProperty ("_SAlpha")){
			fmat.SetFloat ("_SAlpha",m_ShadowIntensity);}
		}
		
		// Maps clip space -1..1 to texture space 0..1. For example, -1 becomes 0, 0 becomes 0.5
		// and 1 becomes 1.
		Matrix4x4 bias = Matrix4x4.TRS (new Vector3 (0.5f, 0.5f, 0.5f), Quaternion.identity, new Vector3 (0.5f, 0.5f, 0.5f));
		
		// compensate for world matrix scaling
		Vector3 objScale = transform.lossyScale;
		// Undoes the world scale, so a lossyScale of 2 contributes a factor of 0.5. A zero scale
		// component yields an infinite entry.
		Matrix4x4 scaleMat = Matrix4x4.Scale (new Vector3 (1.0f / objScale.x, 1.0f / objScale.y, 1.0f / objScale.z));
		Matrix4x4 shadowMatrix = transform.localToWorldMatrix * scaleMat;
				
		// Object space to world, to shadow camera view, to projection, then to 0..1 texture
		// coordinates.
		shadowMatrix = bias * shadowCamera.projectionMatrix * shadowCamera.worldToCameraMatrix * shadowMatrix;
				
		foreach (Material fakeMat in sharedMaterials)
		{
			fakeMat.SetMatrix ("_ProjMatrix", shadowMatrix);
		}		
		
		// restore pixel light count
		QualitySettings.pixelLightCount = oldPixelLightCount;

		// Clearing the guard lets the next instance draw.
		s_InsideRendering = false;
	} 
	
	/// <summary>
	/// Skips drawing when the component, renderer or its material is absent or disabled, or while
	/// another draw holds the guard.
	/// </summary>
	private void CreateShadow ()
	{
		if (enabled == false ||
		    (bool)renderer == false ||
		    (bool)renderer.sharedMaterial == false ||
		    renderer.enabled == false)
			return;
		
		if (s_InsideRendering)
			return;
		
		s_InsideRendering = true;
		DrawShadowInternal (); 
	}

	private void DestroyShadowTexture ()
	{
		if ((bool)m_ShadowTexture) {
			DestroyImmediate (m_ShadowTexture);
			m_ShadowTexture=null;
		}
	}
	
	/// <summary>
	/// The table is static, so disabling any one instance destroys the shadow cameras of all
	/// instances. They are recreated on the next render.
	/// </summary>
	private void DestroyShadowCamera ()
	{
		// destroy all cameras
		foreach (DictionaryEntry go in m_ShadowCameras) {
				DestroyImmediate (((Camera)go.Value).gameObject);
		}
		// clear setups
		m_ShadowCameras.Clear ();

	}	
	
	private void OnApplicationQuit ()
	  {
		DestroyShadowTexture ();
	}
	private void OnDisable ()
	{
		DestroyShadowCamera ();
	}
	private void OnDestroy ()
	{	
		DestroyShadowTexture ();
	}

	/// <summary>
	/// Copies the clear settings. For skybox clears, it mirrors the source skybox onto the Skybox
	/// component that CreateShadowObjects always adds. The orthographic size is half the view
	/// height, so an area of 150 covers 300 world units vertically.
	/// </summary>
	private void UpdateCameraModes (Camera src, Camera dest) {
		if (dest == null)
			return;
		// set camera to clear the same way as current camera
		dest.clearFlags = src.clearFlags;
		dest.backgroundColor = src.backgroundColor;
		if (src.clearFlags == CameraClearFlags.Skybox) {
			Skybox sky = src.GetComponent (typeof(Skybox)) as Skybox;
			Skybox mysky = dest.GetComponent (typeof(Skybox)) as Skybox;
			if (!sky || !sky.material) {
				mysky.enabled = false;
			} else {
				mysky.enabled = true;
				mysky.material = sky.material;
			}
		}
		// prepare to DrawShadowInternall orthographic camera
		dest.orthographic = true;
		dest.orthographicSize = m_ShadowArea;
	}
	
	// Create returns the camera to use for shadows rendering.

	private void CreateShadowObjects (Camera currentCamera, out Camera shadowCamera) {
		shadowCamera = null;
		// See if we have a shadow-render texture of the current size already
		if (!m_ShadowTexture || m_ShadowTexture.width != m_TextureSize) {
			if (m_ShadowTexture) {
					DestroyImmediate (m_ShadowTexture);
			}
			m_ShadowTexture = new RenderTexture (m_TextureSize, m_TextureSize, 16);
			m_ShadowTexture.name = string.Format ("{0}.{1}.{2}.{3}", this.ToString (), name,
				currentCamera.name, GetInstanceID ());
			m_ShadowTexture.isPowerOfTwo = true;
			
			m_ShadowTexture.hideFlags = HideFlags.DontSave;
			m_OldShadowTextureSize = m_TextureSize;
		}

		// Create shadow camera for current camera if necessary

		shadowCamera = m_ShadowCameras [currentCamera] as Camera;	
		if (!shadowCamera){
				// The camera stays disabled so it renders only through the explicit Render call.
				// HideAndDontSave keeps it out of the hierarchy view and out of saves.
				GameObject go = new GameObject ("Shadow Camera id" + GetInstanceID() + " for " + currentCamera.GetInstanceID (), typeof(Camera), typeof(Skybox));
				shadowCamera = go.camera;
				shadowCamera.enabled = false;
				shadowCamera.transform.position = transform.position;
				shadowCamera.transform.rotation = transform.rotation;

				//Adding FlareLayer to the shadow camera object 
				shadowCamera.gameObject.AddComponent("FlareLayer");
				go.hideFlags = HideFlags.HideAndDontSave;
				m_ShadowCameras[currentCamera] = shadowCamera;
		}
	}	
	
	static float sgn (float a)
	{
		if (a > 0.0f) return 1.0f;
		if (a < 0.0f) return -1.0f;
		return 0.0f;
	}

	Vector4 CameraSpacePlane (Camera cam, Vector3 pos, Vector3 normal, float sideSign){
			Vector3 offsetPos = pos;
		Matrix4x4 m = cam.worldToCameraMatrix;
		Vector3 cpos = m.MultiplyPoint (offsetPos);
		Vector3 cnormal = m.MultiplyVector (normal).normalized * sideSign;
		return new Vector4 (cnormal.x, cnormal.y, cnormal.z, -Vector3.Dot (cpos, cnormal));
	}
	
	static void CalculateObliqueMatrix (ref Matrix4x4 projection, Vector4 clipPlane){
		Vector4 q = projection.inverse * new Vector4 (
			                sgn(clipPlane.x),
			                sgn(clipPlane.y),
			                1.0f,
			                1.0f
		                );
		Vector4 c = clipPlane * (2.0F / (Vector4.Dot (clipPlane, q)));
		// third row = clip plane - fourth row
		projection [2] = c.x - projection [3];
		projection [6] = c.y - projection [7];
		projection [10] = c.z - projection [11];
		projection [14] = c.w - projection [15];
	}
	
	// Calculates reflection matrix around the given plane
	static void CalculateShadowMatrix (ref Matrix4x4 shadowMat, Vector4 plane){
		//--01
		shadowMat.m00 = (1.0F - 2.0F * plane [0] * plane [0]);
		shadowMat.m01 = (-2.0F * plane [0] * plane [1]);
		shadowMat.m02 = (-2.0F * plane [0] * plane [2]);
		shadowMat.m03 = (-2.0F * plane [3] * plane [0]);
		//--02
		shadowMat.m10 = (-2.0F * plane [1] * plane [0]);
		shadowMat.m11 = (1.0F - 2.0F * plane [1] * plane [1]);
		shadowMat.m12 = (-2.0F * plane [1] * plane [2]);
		shadowMat.m13 = (-2.0F * plane [3] * plane [1]);
		//--03
		shadowMat.m20 = (-2.0F * plane [2] * plane [0]);
		shadowMat.m21 = (-2.0F * plane [2] * plane [1]);
		shadowMat.m22 = (1.0F - 2.0F * plane [2] * plane [2]);
		shadowMat.m23 = (-2.0F * plane [3] * plane [2]);
		//--04
		shadowMat.m30 = (0.0F);
		shadowMat.m31 = (0.0F);
		shadowMat.m32 = (0.0F);
		shadowMat.m33 = (1.0F);
	}
}
