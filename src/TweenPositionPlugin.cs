/*
 * Retargets a sibling TweenPosition so it ends at the screen spot of endPos as seen by the current
 * puzzle camera. It retries every frame until the camera, parent and tween all exist, and then
 * disables itself if runOnce is set.
 */
using UnityEngine;

public class TweenPositionPlugin : MonoBehaviour
{
	public Vector3 endPos;

	public bool runOnce = true;

	private void Execute()
	{
		PuzzleCamera pcam = PuzzleCamera.s_currCam;
		if ( pcam != null )
		{
			Camera cam = pcam.camera;
			if ( cam != null )
			{
				Vector3 viewportPoint = cam.WorldToViewportPoint( endPos );
			
				Vector3 btnUiPos = viewportPoint;
				// Maps the viewport range 0..1 to -1..1, with x widened by the aspect ratio. For
				// example, x of 0.75 on 1600x900 gives 0.5, then 0.889.
				btnUiPos.x = 2.0f * ( viewportPoint.x - 0.5f );
				// Maintain aspect ratio.
				btnUiPos.x *= (float)Screen.width / Screen.height;
				btnUiPos.y = 2.0f * ( viewportPoint.y - 0.5f );

				Transform parentTrans = transform.parent;
				if ( parentTrans != null )
				{
					Vector3 btnPosInPanel = parentTrans.InverseTransformPoint( btnUiPos );
				
					TweenPosition tp = GetComponent<TweenPosition>();
					if ( tp != null )
					{
						btnPosInPanel.z = tp.to.z;

						tp.to = btnPosInPanel;

						if ( runOnce )
						{
							enabled = false;
						}
					}
				}
			}
		}
	}

	private void Start()
	{
		Execute();
	}

	private void Update()
	{
		Execute();
	}
}
