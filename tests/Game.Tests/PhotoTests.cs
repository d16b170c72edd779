/*
 * Exercises PhotoCameraSystem's photo mode. PhotoSystem builds the disabled photo camera, a far
 * preset with a set pose and field of view, and an aerial preset. The tests then broadcast photo
 * events and check where the photo camera goes, what the share panel receives, how portrait drags
 * are clamped, and how the help screenshot copies the tagged game camera. Cameras tagged
 * MainCamera and UICamera stand for the scene's game and UI cameras.
 */
using Telmeno;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Photo mode: PhotoCameraSystem's views and orbit, the shot handed to the share panel, and the
	/// help screenshot the puzzle takes through it.
	/// </summary>
	public class PhotoTests : GameTest
	{
		/// <summary>
		/// Both fields are filled by PhotoSystem so tests can compare the photo camera against the
		/// far preset.
		/// </summary>
		Camera m_photoCamera;
		Camera m_far;

		static Camera TaggedCamera(string name, string tag)
		{
			Camera cam = new GameObject(name, typeof(Camera)).GetComponent<Camera>();
			cam.tag = tag;
			return cam;
		}

		/// <summary>The photo camera prefab: the photo camera and its far and aerial presets.</summary>
		PhotoCameraSystem PhotoSystem()
		{
			m_photoCamera = new GameObject("PhotoCamera", typeof(Camera)).GetComponent<Camera>();
			// PhotoButtonPressed enables the photo camera and LeavePhotoMode disables it again.
			m_photoCamera.enabled = false;
			m_far = new GameObject("FarSet", typeof(Camera)).GetComponent<Camera>();
			// FarView copies this position and the 35-degree field of view onto the photo camera.
			m_far.transform.position = new Vector3(10f, 40f, -30f);
			m_far.fieldOfView = 35f;
			GameObject aerial = new GameObject("AerialSet", typeof(Camera));
			return Make<PhotoCameraSystem>("PhotoCameraSystem", p =>
			{
				p.m_photoCamera = m_photoCamera.gameObject;
				p.m_cameraSetFar = m_far.gameObject;
				p.m_cameraSetAerial = aerial;
				p.m_audioEventHandler = new GameObject("PhotoAudio");
			});
		}

		[Fact]
		public void PhotoModeShotGoesToTheSharePanel()
		{
			TaggedCamera("GameCamera", "MainCamera");
			Camera ui = TaggedCamera("UICam", "UICamera");
			// Layer 10 only; the shot must leave the UI camera's mask as it found it.
			ui.cullingMask = 1 << 10;
			PhotoSystem();
			EngineLoop.Frame();

			Heard optionBar = UIKit.Listen("ShowOptionPanel");
			Heard sharePanel = UIKit.Listen("LoadPhotoSharePanel");
			Heard photo = UIKit.Listen("SetPhotoTexture");
			Heard modePanel = UIKit.Listen("LoadPhotoModePanel");

			EventManager.Broadcast("PhotoButtonPressed");
			Assert.True(m_photoCamera.enabled);
			Assert.Equal(new[] { "False:" }, optionBar);
			// Portrait: 50 away from the player, raised to the lowest pitch allowed (10 degrees).
			Assert.Equal(50f * Mathf.Sin(10f * Mathf.Deg2Rad), m_photoCamera.transform.position.y, 3);
			// With distance 50 and pitch 10 degrees, y is about 8.68 and z about -49.24.
			Assert.Equal(-50f * Mathf.Cos(10f * Mathf.Deg2Rad), m_photoCamera.transform.position.z, 3);

			EventManager.Broadcast("PhotoCamera_FarView");
			Assert.Equal(m_far.transform.position, m_photoCamera.transform.position);
			Assert.Equal(35f, m_photoCamera.fieldOfView);

			EventManager.Broadcast("PhotoCameraShot");
			EngineLoop.Run(5);
			Assert.Single(sharePanel);
			// The first SetPhotoTexture carries the texture and then the aspect ratio, e.g. 1.5
			// for a 960 by 640 screen.
			Texture2D shot = (Texture2D)photo.Extras[0][0];
			Assert.Equal(Screen.width, shot.width);
			Assert.Equal((float)Screen.width / Screen.height, (float)photo.Extras[0][1]);
			Assert.Equal(1 << 10, ui.cullingMask);

			// Cancelling the share brings the mode panel back, and leaving restores the option
			// bar.
			EventManager.Broadcast("PhotoShareCancel");
			Assert.Single(modePanel);
			EventManager.Broadcast("LeavePhotoMode");
			Assert.False(m_photoCamera.enabled);
			Assert.Equal(new[] { "False:", "True:" }, optionBar);
		}

		[Fact]
		public void PortraitDragOrbitsWithinItsLimitsAndOtherViewsStayPut()
		{
			PhotoSystem();
			EngineLoop.Frame();
			EventManager.Broadcast("PhotoButtonPressed");

			Finger(TouchPhase.Began, new Vector2(480f, 320f));
			// Most of a screen to the right and up: far past the 50-degree limits.
			Finger(TouchPhase.Moved, new Vector2(900f, 600f));
			Vector3 pos = m_photoCamera.transform.position;
			// Both angles clamp to 50 degrees: x is about 50 × 0.643 × -0.766 ≈ -24.62 and y about
			// 38.30.
			Assert.Equal(50f * Mathf.Cos(50f * Mathf.Deg2Rad) * Mathf.Sin(-50f * Mathf.Deg2Rad), pos.x, 3);
			Assert.Equal(50f * Mathf.Sin(50f * Mathf.Deg2Rad), pos.y, 3);
			// Clearing the touches ends the drag before the view changes.
			Input.SetTouches();
			EngineLoop.Run(3);

			EventManager.Broadcast("PhotoCamera_FarView");
			Finger(TouchPhase.Began, new Vector2(480f, 320f));
			Finger(TouchPhase.Moved, new Vector2(100f, 100f));
			// In the far view a drag leaves the camera on the preset.
			Assert.Equal(m_far.transform.position, m_photoCamera.transform.position);
		}

		[Fact]
		public void HelpScreenShotIsTakenFromTheGameCameraAndReadInPieces()
		{
			Camera game = TaggedCamera("GameCamera", "MainCamera");
			game.transform.position = new Vector3(5f, 60f, -20f);
			game.fieldOfView = 45f;
			TaggedCamera("UICam", "UICamera");
			PhotoSystem();
			EngineLoop.Frame();

			// As the puzzle asks for it once its gameplay panel is up.
			EventManager.Broadcast("ShotHelpScreen", null, true, null, null, new Vector2(0.1f, 0.1f));
			EngineLoop.Run(5);
			// The photo camera takes the game camera's position and field of view for the help
			// shot.
			Assert.Equal(game.transform.position, m_photoCamera.transform.position);
			Assert.Equal(45f, m_photoCamera.fieldOfView);

			Texture2D shot = PhotoCameraSystem.instance.GetScreenShot;
			Assert.Equal(Screen.height, shot.height);
			EngineLoop.Run(3);
			// A few frames later the same texture is still returned, so the shot is not retaken.
			Assert.Same(shot, PhotoCameraSystem.instance.GetScreenShot);
		}
	}
}
