/*
 * Each frame, unless its animation is playing, scales the UIPanel so content designed for the
 * aspect of initialSize fits the UI camera's viewport, keeping the current z scale.
 */
using UnityEngine;


public class UIPanelStretch : MonoBehaviour
{
	public Camera uiCamera;
	public Vector2 initialSize = Vector2.one;

	// Relative size that will be used to scale the panel
	Vector2 relativeSize = Vector2.one;
	Rect mRect;
	Transform mTrans;
	Animation mAnim;

	void Start ()
	{
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		mRect = new Rect();
		mTrans = transform;
		mAnim = animation;
	}
	
	void Update ()
	{
		if (mAnim != null && mAnim.isPlaying) return;

		UIPanel panel = gameObject.GetComponent<UIPanel>();

		if (panel != null )
		{
			mRect = uiCamera.pixelRect;

			float screenWidth = mRect.width;
			float screenHeight = mRect.height;
			float screenRatio = screenWidth / screenHeight;
			float initialRatio = initialSize.x / initialSize.y;

			Vector3 temp = mTrans.localScale;

			// Viewports wider than the design keep full scale, and others shrink both axes. For
			// example, a 4:3 design (1.333) on a 1:1 viewport gives 0.75; relativeSize stays (1,1)
			// here.
			if (initialRatio < screenRatio)
			{
				temp.x = relativeSize.x;
				temp.y = relativeSize.y;
			} 
			else
			{
				float adjustedRatio = screenRatio / initialRatio;
				temp.x = relativeSize.x * adjustedRatio;
				temp.y = relativeSize.y * adjustedRatio;
			}

			// Apply the new transform scale
			transform.localScale = temp;
		}
	}
}
