/*
 * Fades a white overlay from opaque to clear over m_fadeInTime seconds, then loads the MainMenu
 * scene once m_leaveDelay seconds have passed.
 */
using UnityEngine;

public class EndMenu : MonoBehaviour {
	public GameObject m_fadeInBlack;
	public float m_fadeInTime = 1.0f;
	public float m_leaveDelay = 5.0f;
	float stateTimer;
	static Color fromColor = new Color( 1.0f, 1.0f, 1.0f, 1.0f );
	static Color toColor = new Color( 1.0f, 1.0f, 1.0f, 0.0f );
	
	// Use this for initialization
	void Start () {
		stateTimer = 0.0f;
		Time.timeScale = 1.0f;
		m_fadeInBlack.guiTexture.enabled = true;
	}
	
	// Update is called once per frame
	void Update () {

		stateTimer += Time.deltaTime;
		// With m_fadeInTime at 1, the alpha is 0.5 at 0.5 s; the clamp keeps it clear afterwards.
		float lerpFadeIn = stateTimer / m_fadeInTime;
		if( lerpFadeIn > 1.0f ) lerpFadeIn = 1.0f;
		m_fadeInBlack.guiTexture.color = Color.Lerp( fromColor, toColor, lerpFadeIn );
		
		if( stateTimer > m_leaveDelay )
		{
			Application.LoadLevel( "MainMenu" );
		}
	}
}
