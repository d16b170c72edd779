using UnityEngine;

/// <summary>
/// Fits the camera it sits on to the aspect ratio of the simulated screen, leaving bars at the
/// sides or at top and bottom; one shared camera marked BackGroundCam fills the bars.
/// </summary>
public class AspectUtility : MonoBehaviour
{
	public static ScreenSimulate screenSimulate = ScreenSimulate.IPhone4S;

	private static float wantedAspectRatio = 960f / 640f;
	private static Camera backgroundCam = null;

	void Awake()
	{
		SetCamera();
	}

	/// <summary>
	/// Takes the wanted ratio from screenSimulate and refits every camera already fitted.
	/// </summary>
	public static void SetupAspect()
	{
		switch (screenSimulate)
		{
			case ScreenSimulate.IPhone4S:
				wantedAspectRatio = 960f / 640f;
				break;
			case ScreenSimulate.IPhone5:
				wantedAspectRatio = 1136f / 640f;
				break;
			case ScreenSimulate.IPad3:
				wantedAspectRatio = 2048f / 1536f;
				break;
		}

		foreach (AspectUtility aspect in Object.FindObjectsOfType(typeof(AspectUtility)))
		{
			aspect.SetCamera();
		}
	}

	/// <summary>
	/// A wider screen gets bars at the sides, a taller one at top and bottom. For example a 16:9
	/// screen with the 3:2 ratio keeps 84% of its width, centred.
	/// </summary>
	public void SetCamera()
	{
		Camera cam = GetComponent<Camera>();
		if (cam == null || Screen.height <= 0)
		{
			return;
		}

		float currentAspectRatio = (float)Screen.width / Screen.height;
		if (Mathf.Approximately(currentAspectRatio, wantedAspectRatio))
		{
			cam.rect = new Rect(0f, 0f, 1f, 1f);
			return;
		}

		if (currentAspectRatio > wantedAspectRatio)
		{
			float inset = 1f - wantedAspectRatio / currentAspectRatio;
			cam.rect = new Rect(inset / 2f, 0f, 1f - inset, 1f);
		}
		else
		{
			float inset = 1f - currentAspectRatio / wantedAspectRatio;
			cam.rect = new Rect(0f, inset / 2f, 1f, 1f - inset);
		}

		if (backgroundCam == null)
		{
			GameObject go = new GameObject("BackgroundCam");
			backgroundCam = go.AddComponent<Camera>();
			go.AddComponent<BackGroundCam>();
			backgroundCam.depth = -100;
			backgroundCam.clearFlags = CameraClearFlags.SolidColor;
			backgroundCam.backgroundColor = Color.black;
			backgroundCam.cullingMask = 0;
		}
	}
}
