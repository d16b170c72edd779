/*
 * Fades the alpha of a renderer's material between two values over a set time, then destroys its
 * GameObject or just disables itself.
 */
using UnityEngine;

public class AutoFadeOut : MonoBehaviour {
	
	public Renderer m_targetRenderer=null;
	private float m_fadeoutTimer=0f;
	public float m_fadeoutTaketime=0.5f;
	public Vector2 m_fadeFromTo=new Vector2(1f,0f);
	
	public bool m_destroyOnEnd=true;
	// Use this for initialization
	void Start () {
		m_fadeoutTimer=0f;
	}
	
	// Update is called once per frame
	void Update () {
		if(m_fadeoutTimer<m_fadeoutTaketime&&m_fadeoutTaketime>0f){
			Color color=m_targetRenderer.material.color;
			// p grows from 0 toward 1; with the default 0.5 take time and 1-to-0 range, a timer of
			// 0.25 gives p 0.5 and alpha 0.5.
			float p=m_fadeoutTimer/m_fadeoutTaketime;
			color.a=Mathf.Lerp(m_fadeFromTo.x,m_fadeFromTo.y,p);
			m_targetRenderer.material.color=color;
            
            m_fadeoutTimer+=Time.deltaTime;
		}else{
			Color color=m_targetRenderer.material.color;
			color.a=m_fadeFromTo.y;
			m_targetRenderer.material.color=color;
            
            if(m_destroyOnEnd){
                Object.Destroy(gameObject);
            }else{
                enabled=false;
            }
            
		}
	}
}
