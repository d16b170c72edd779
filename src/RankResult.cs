/*
 * Shows a rank image that zooms down into place. Start shows the background texture and records
 * the resting scale. ShowRank swaps in a rank texture and jumps to scaleSize times that scale, and
 * Update then shrinks it back over scaleTime.
 */
using UnityEngine;

public class RankResult : MonoBehaviour
{
	public Texture textureRankBG;
	public Texture[] textureRank;

	private Vector3 origScale;
	public float scaleTime = 0.5f;
	public float scaleSize = 3f;

	private Vector3 fromScale;
	private float stateTimer;
	private bool m_bZooming;

	void Start()
	{
		m_bZooming = false;
		stateTimer = 0f;
		guiTexture.texture = textureRankBG;
		origScale = transform.localScale;
	}

	void Update()
	{
		if( m_bZooming )
		{
			// Example: with scaleTime 0.5 and stateTimer 0.25, the scale sits halfway between 3
			// times and 1 times, which is 2 times.
			float lerps = stateTimer / scaleTime;
			if( lerps > 1f )
			{
				m_bZooming = false;
				lerps = 1f;
			}
			transform.localScale = Vector3.Lerp( fromScale, origScale, lerps );
			stateTimer += Time.deltaTime;
		}
	}

	void ShowRank(int rankLevel)
	{
		// rankLevel indexes textureRank directly and must be within its length.
		guiTexture.texture = textureRank[rankLevel];
		fromScale = origScale * scaleSize;
		transform.localScale = fromScale;
		m_bZooming = true;
		stateTimer = 0f;
	}
}
