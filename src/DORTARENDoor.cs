/*
 * A door the Player opens with keys. Entering the trigger takes keys from the DORTARENPlayer, and
 * once enough have been paid the door unlocks, disables the mesh collider and shrinks the mesh in
 * FixedUpdate until the mesh is destroyed. OpenDoor is a second path, driven by an OpenDoorEvent,
 * that shrinks the whole object through ScaleDown.
 */
using UnityEngine;
using System.Collections;

public class DORTARENDoor : MonoBehaviour 
{
    public GameObject m_doorMesh;
	public int m_KeyNeeded = 1;
	
	private bool m_Locked = true;
	
	public float m_scaleSpeed = 2.5f;
	private Vector3 scaleVector;
	void Start()
	{
		float scaleX,scaleY,scaleZ;
		// scaleVector is the mesh's starting scale times m_scaleSpeed, so the mesh reaches zero in
		// about 1 / m_scaleSpeed seconds, which is 0.4 s at 2.5.
		scaleX = m_doorMesh.transform.localScale.x * m_scaleSpeed;
		scaleY = m_doorMesh.transform.localScale.y * m_scaleSpeed;
		scaleZ = m_doorMesh.transform.localScale.z * m_scaleSpeed;
		
		scaleVector = new Vector3(scaleX,scaleY,scaleZ);
	}

    void FixedUpdate()
    {
        if (!m_Locked && m_doorMesh != null)
        {
            m_doorMesh.transform.localScale -= scaleVector * Time.deltaTime;

            if (m_doorMesh.transform.localScale.x <= 0)
                Destroy(m_doorMesh);
        }
    }
	
	void OnTriggerEnter(Collider other)
	{
		if (m_Locked && other.CompareTag("Player"))
		{
			print("Door Trigger Entered");
			// This expects a DORTARENPlayer on the Player-tagged collider.
			DORTARENPlayer player = (DORTARENPlayer)other.GetComponent(typeof(DORTARENPlayer));
			int KeysPlayerHas = player.GetKeyCount();

			if(KeysPlayerHas >= m_KeyNeeded)
			{
				m_Locked = false;
				m_doorMesh.collider.enabled = false;
				
				if(audio)
					audio.Play();
					
    		    player.RemoveKey(m_KeyNeeded);
			}
			else if(KeysPlayerHas > 0)
			{
				// The player can pay in part. For example, with 3 keys needed and 1 held, that key
				// is taken and 2 are still needed on a later entry.
				m_KeyNeeded -= KeysPlayerHas;
				player.RemoveKey(KeysPlayerHas);
			}
			
			print("Door End");
		}
	}
	
	void OpenDoor(OpenDoorEvent ode)
	{
		if (m_Locked == false)
			return;
		
		if (ode.keyCount > 0)
		{
			m_Locked = false;
			collider.enabled = false;
			
			ode.keyCount--;
			
			if(audio)
				audio.Play();

            StartCoroutine("ScaleDown");
		}
	}
	
	IEnumerator ScaleDown()
	{
		while (true)
		{
			transform.localScale = Vector3.Lerp(transform.localScale, Vector3.zero, Time.deltaTime * 6);
			yield return null;
			
			if (transform.localScale.sqrMagnitude < 0.001f)
				break;
		}
		Destroy (gameObject);
	}	
}
