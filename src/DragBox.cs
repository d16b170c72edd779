/*
 * Lets one finger drag this object across the y=0 plane inside the box spanned by two limit
 * transforms. While no finger is held, a touch that begins within 50 screen pixels of the object's
 * screen position is claimed and marked locked. After that, each frame projects that finger onto
 * the ground plane, clamps the point on x and z to the limits, and moves the object there. When
 * the finger's id is no longer in DORTARENControl.touches, the drag is released.
 */
using UnityEngine;

public class DragBox : MonoBehaviour 
{ 
	public Transform dragLimitA;
	public Transform dragLimitB;
	Vector3 m_minPos;
	Vector3 m_maxPos;
	float m_touchRadius = 50f;
    /// <summary>
    /// -1 means no finger owns the drag.
    /// </summary>
    int m_currFingerId = -1;
	
	void Start () 
	{
		// Taking the min and max on each axis lets the two limit transforms mark opposite corners
		// in either order.
		float minX = Mathf.Min(dragLimitA.transform.position.x,dragLimitB.transform.position.x);
		float maxX = Mathf.Max(dragLimitA.transform.position.x,dragLimitB.transform.position.x);
		float minY = Mathf.Min(dragLimitA.transform.position.y,dragLimitB.transform.position.y);
		float maxY = Mathf.Max(dragLimitA.transform.position.y,dragLimitB.transform.position.y);
		float minZ = Mathf.Min(dragLimitA.transform.position.z,dragLimitB.transform.position.z);
		float maxZ = Mathf.Max(dragLimitA.transform.position.z,dragLimitB.transform.position.z);
		m_minPos = new Vector3(minX,minY,minZ);
		m_maxPos = new Vector3(maxX,maxY,maxZ);
	}
	
	void Update () 
	{
		if(m_currFingerId == -1){
			GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
			Vector3 myScr = mainCamera.camera.WorldToScreenPoint(transform.position);
			Vector2 myScrPos = new Vector2(myScr.x,myScr.y);
			
			foreach(DORTARENTouch i in DORTARENControl.touches.Values)
			{
				if(i.phase == TouchPhase.Began)
				{
					if((i.position - myScrPos).magnitude < m_touchRadius){
						m_currFingerId = i.fingerId;
						i.locked = true;
						break;
					}
				}
			}
		}
		else{
			if(!DORTARENControl.touches.ContainsKey(m_currFingerId))
				m_currFingerId = -1;
			else{
				GameObject mainCamera = GameObject.FindGameObjectWithTag("MainCamera");
				Plane objPlane = new Plane(new Vector3(0,1,0),new Vector3(0,0,0));
				DORTARENTouch i = DORTARENControl.touches[m_currFingerId];
				Ray mRay = mainCamera.camera.ScreenPointToRay(new Vector3(i.position.x, i.position.y, 0));
				float rayDistance;
				objPlane.Raycast (mRay, out rayDistance);
				Vector3 pickPos = mRay.GetPoint(rayDistance);
				float fixedPosX = 0;
				// Example: with x limits 2 to 8, a pick at x=10 is clamped to x=8.
				if(pickPos.x < m_minPos.x){
					fixedPosX = m_minPos.x;
				}
				else if(pickPos.x > m_maxPos.x){
					fixedPosX = m_maxPos.x;
				}
				else{
					fixedPosX = pickPos.x;
				}
				float fixedPosZ = 0;
				if(pickPos.z < m_minPos.z){
					fixedPosZ = m_minPos.z;
				}
				else if(pickPos.z > m_maxPos.z){
					fixedPosZ = m_maxPos.z;
				}
				else{
					fixedPosZ = pickPos.z;
				}
				
				// y is always set to 0, so the object sits on the ground plane while dragged.
				transform.position = new Vector3(fixedPosX,0,fixedPosZ);
			}
		}
	}
}
