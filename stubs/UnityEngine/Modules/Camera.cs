// Stand-in for UnityEngine's Camera: keeps its settings and renders nothing, but projects for
// real (perspective or orthographic over Screen.width x Screen.height, or its target texture):
// world, viewport and screen points convert into each other and screen points give rays.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

	public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0 }

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;

		/// <summary>The enabled cameras on active objects.</summary>
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Camera cam in Object.FindObjectsOfType(typeof(Camera)))
					if (cam.enabled) list.Add(cam);
				return list.ToArray();
			}
		}

		/// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
		public static Camera main
		{
			get
			{
				Camera[] cams = allCameras;
				foreach (Camera cam in cams)
					if (cam.CompareTag("MainCamera")) return cam;
				return cams.Length > 0 ? cams[0] : null;
			}
		}

		public void Render() { }

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
			}
		}

		public float aspect
		{
			get { Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
				float w = orthographicSize * aspect;
				return Matrix4x4.Ortho(-w, w, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
			}
		}

		/// <summary>World to camera space, which (as in Unity) looks down -z.</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			}
		}

		/// <summary>x and y in 0..1 over the camera's rect, z the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hw, hh;
			HalfExtents(local.z, out hw, out hh);
			return new Vector3(0.5f + 0.5f * local.x / hw, 0.5f + 0.5f * local.y / hh, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hw, hh;
			HalfExtents(position.z, out hw, out hh);
			Vector3 local = new Vector3((position.x * 2f - 1f) * hw, (position.y * 2f - 1f) * hh, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		/// <summary>A ray from the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewportPoint(position);
			Vector3 origin = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			if (orthographic) return new Ray(origin, transform.rotation * Vector3.forward);
			return new Ray(origin, ViewportToWorldPoint(new Vector3(v.x, v.y, 1f)) - transform.position);
		}

		// Half width and height of the view at the given distance.
		void HalfExtents(float distance, out float halfWidth, out float halfHeight)
		{
			halfHeight = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			if (!orthographic && halfHeight == 0f) halfHeight = 1E-06f;
			halfWidth = halfHeight * aspect;
		}
	}
}
