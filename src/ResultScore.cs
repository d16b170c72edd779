/*
 * ResultScore carries the raw results, and ResultBoard shows them weighted and counts up a total.
 * Start shifts the fade and hide lists and both buttons right, remembering their positions.
 * ShowResult fills the texts, computes the total, restores the hide list and starts the sequence.
 * Update then reveals one fade item per m_appearDelay, counts the total up, picks a rank, sends it
 * to resultRank through ShowRank, and restores the buttons.
 */
using UnityEngine;


public class ResultScore
{
	public int nut;
	public int screw;
	public float time;
	public int life;
}

public class ResultBoard : MonoBehaviour
{
	public GameObject[] m_fadeList;
	public GameObject[] m_hideList;
	public GameObject m_resultBackground;
	public GameObject m_resultSound;
	
	public float m_appearDelay = 0.5f;
	
	public GameObject scoreNut;
	public GameObject scoreNutBack;
	public GameObject scoreScrew;
	public GameObject scoreScrewBack;
	public GameObject scoreTime;
	public GameObject scoreTimeBack;
	public GameObject scoreLife;
	public GameObject scoreLifeBack;

	/// <summary>
	/// Thresholds are checked in order, and the first one the total meets wins. Example: with
	/// {3000, 2000, 1000}, a total of 2500 gives rank 1.
	/// </summary>
	public int[] scoreRank;

	public GameObject scoreTotal;
	public GameObject scoreTotalBack;
	public GameObject resultRank;

	private Vector3[] m_OrigFadePos;
	private Vector3[] m_OrigHidePos;

	public GameObject UINext;
	public GameObject UIRetry;
	private Vector3 m_UINextOrigPos;
	private Vector3 m_UIRetryOrigPos;

	private int m_currScore;
	private int m_totalScore;
	private int m_fadeListLength;
	private int m_showedItems;
	
	public int nutWeight = 20;
	public int screwWeight = 80;
	public int timeWeight = 10;
	public int lifeWeight = 100;

	private bool m_bShowResult;
	private bool m_bResultSoundPlayed;
	private float stateTimer;

	void Start()
	{
		m_fadeListLength = m_fadeList.GetLength(0);
		m_OrigFadePos = new Vector3[m_fadeListLength];
		for( int i=0; i<m_fadeListLength; i++ )
		{
			m_OrigFadePos[i] = m_fadeList[i].transform.position;
			// Items are shifted 3 units right, and the buttons later 1 unit; each returns to its
			// recorded position when shown.
			m_fadeList[i].transform.position += new Vector3( 3f, 0, 0 );
		}

		int hideListLength = m_hideList.GetLength(0);
		m_OrigHidePos = new Vector3[hideListLength];
		for( int i=0; i<hideListLength; i++ )
		{
			m_OrigHidePos[i] = m_hideList[i].transform.position;
			m_hideList[i].transform.position += new Vector3( 3f, 0, 0 );
		}

		m_UINextOrigPos = UINext.transform.position;
		UINext.transform.position += new Vector3( 1f, 0, 0 );
		m_UIRetryOrigPos = UIRetry.transform.position;
		UIRetry.transform.position += new Vector3( 1f, 0, 0 );
	}

	void Update()
	{
		if( m_bShowResult )
		{
			if( DORTARENControl.touches.Count > 0 && DORTARENControl.touches.ContainsKey(0) && DORTARENControl.touches[0].phase == TouchPhase.Began )
			{
				// A tap jumps the timer past every reveal time and finishes the count. Items still
				// appear one per frame, because each Update reveals at most one.
				stateTimer = m_fadeListLength * m_appearDelay;

				m_currScore = m_totalScore;
			}

			if( m_showedItems < m_fadeListLength )
			{
				// Example: with m_appearDelay 0.5, item 0 appears after 0.5 seconds and item 1
				// after 1.0.
				if( stateTimer > (m_showedItems + 1) * m_appearDelay )
				{
					m_fadeList[m_showedItems].transform.position = m_OrigFadePos[m_showedItems];
					m_showedItems++;
				}
			}
			else
			{
				if( m_currScore < m_totalScore )
				{
					if( !m_bResultSoundPlayed )
					{
						m_resultSound.audio.Play();
						m_bResultSoundPlayed = true;
					}
					// The count rises by 15 a frame and can pass the total for one frame. The else
					// branch then sets it back to the exact total.
					m_currScore += 15;
				}
				else
				{
					// Stays -1 when the total is below every threshold, and then no rank is shown.
					int rank = -1;
					int l = scoreRank.GetLength(0);
					for( int i=0; i<l; i++ )
					{
						if( m_totalScore >= scoreRank[i] )
						{
							rank = i;
							break;
						}
					}
					if( rank != -1 )
					{
						resultRank.SendMessage("ShowRank", rank);
					}

					// Ending the sequence stops Update's work until ShowResult runs again.
					m_bShowResult = false;
					m_currScore = m_totalScore;

					UINext.transform.position = m_UINextOrigPos;
					UIRetry.transform.position = m_UIRetryOrigPos;
				}

				scoreTotal.guiText.text = m_currScore.ToString();
				scoreTotalBack.guiText.text = m_currScore.ToString();
			}

			stateTimer += Time.deltaTime;
		}
	}

	void ShowResult(ResultScore res)
	{
		string scoreStr = res.nut.ToString() + " x " + nutWeight.ToString();
		scoreNut.guiText.text = scoreStr;
		scoreNutBack.guiText.text = scoreStr;

		scoreStr = res.screw.ToString() + " x " + screwWeight.ToString();
		scoreScrew.guiText.text = scoreStr;
		scoreScrewBack.guiText.text = scoreStr;

		scoreStr = string.Format( "{0:F1}", res.time ) + " x " + timeWeight.ToString();
		scoreTime.guiText.text = scoreStr;
		scoreTimeBack.guiText.text = scoreStr;

		scoreStr = res.life.ToString() + " x " + lifeWeight.ToString();
		scoreLife.guiText.text = scoreStr;
		scoreLifeBack.guiText.text = scoreStr;
	
		// Time is weighted, then truncated. Example: nut 3, screw 2, time 12.34 and life 1 give 60
		// + 160 + 123 + 100 = 443.
		m_totalScore = res.nut * nutWeight + res.screw * screwWeight + (int)(res.time * timeWeight) + res.life * lifeWeight;
		m_currScore = 0;
		scoreTotal.guiText.text = "0";
		scoreTotalBack.guiText.text = "0";

		if( m_resultBackground )
			m_resultBackground.guiTexture.enabled = true;

		int hideListLength = m_hideList.GetLength(0);
		for( int i=0; i<hideListLength; i++ )
		{
			m_hideList[i].transform.position = m_OrigHidePos[i];
		}

		// Resetting the reveal count, sound flag and timer lets the board replay on a later call.
		m_showedItems = 0;

		m_bShowResult = true;
		m_bResultSoundPlayed = false;

		stateTimer = 0f;
	}
}
