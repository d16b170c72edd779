/*
 * Steers the rigidbody by device tilt each frame. Readings within m_minAccNeed of zero are ignored
 * and the rest are clamped to [-1,1]. Negated tilt Y drives world X and tilt X drives Z, scaled by
 * m_accSpeed.
 */
using UnityEngine;

public class MoveByAcceleration : MonoBehaviour
{

    public float m_accSpeed = 5;
	private float currAccX;
	private float currAccY;
	public float m_minAccNeed = 0.2f;
	
	private static DORTARENControl dortarenControl;
	void Start ()
    {
	}
	
	void Update () {
		currAccX = Input.acceleration.x;
		currAccY = Input.acceleration.y;
		
		if(currAccX < m_minAccNeed &&currAccX > -m_minAccNeed){
			currAccX = 0;
		}
		if(currAccY < m_minAccNeed &&currAccY > -m_minAccNeed){
			currAccY = 0;
		}
		
		if (currAccX < -1.0f)
			currAccX = -1.0f;
		if (currAccX > 1.0f)
			currAccX = 1.0f;
		if (currAccY < -1.0f)
			currAccY = -1.0f;
		if (currAccY > 1.0f)
			currAccY = 1.0f;
		
		// For example, tilt x 0.5 and y -0.3 with speed 5 give (1.5,0,2.5).
		Vector3 accVal = new Vector3(-currAccY, 0, currAccX);
		accVal = accVal * m_accSpeed;
        rigidbody.AddForce(accVal, ForceMode.VelocityChange );
        if(transform.position.y < -150)
        {
            Destroy(gameObject);
        }
	}
	
}
