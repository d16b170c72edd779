/*
 * Toggles a switch when a new, unlocked touch lands within a square around it on the ground plane.
 * Each toggle plays the on or off animation and sends MessageSwitchRotate to every
 * DeliverGround-tagged object found at Start.
 */
using UnityEngine;

// 사탕배달(전갈의묘표) 강에 통행이 불가능해서 강물을 조작하기 위한 코드
public class DeliverSwitch : MonoBehaviour {
	bool m_bTriggered = false;
	GameObject[] m_groundList;
	public float m_touchSize = 7.5f;
	
	void Start () {
		m_groundList = GameObject.FindGameObjectsWithTag("DeliverGround");
	}
	
	void Update () {
		foreach(var i in DORTARENControl.touches.Values){
			if(i.locked == false && i.phase == TouchPhase.Began){
				// The touch is projected onto the horizontal plane y=0, so the switch's own height
				// plays no part in the hit test.
				Plane objPlane = new Plane(new Vector3(0,1,0),new Vector3(0,0,0));
				GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
				Ray mRay = mainCamera.camera.ScreenPointToRay(new Vector3(i.position.x, i.position.y, 0));
				float rayDistance;
				if (objPlane.Raycast (mRay, out rayDistance)){
					Vector3 pickPos = mRay.GetPoint(rayDistance);
					Vector3 myPos = transform.position;
					
					// The square test uses world x and z with strict bounds: with m_touchSize 7.5
					// and the switch at x=0, a pick at x=7.5 misses.
					if(pickPos.x < myPos.x + m_touchSize && pickPos.x > myPos.x - m_touchSize &&
						pickPos.z < myPos.z + m_touchSize && pickPos.z > myPos.z - m_touchSize){
						if(m_bTriggered == false){
							m_bTriggered = true;
							animation.Play("SwitchOn");
							for(int i2=0;i2<m_groundList.Length;i2++){
								m_groundList[i2].SendMessage("MessageSwitchRotate");
							}
						}
						else{
							m_bTriggered = false;
							animation.Play("SwitchOff");
							for(int i2=0;i2<m_groundList.Length;i2++){
								m_groundList[i2].SendMessage("MessageSwitchRotate");
							}
						}
					}
				}
			}
		}
	}
}
