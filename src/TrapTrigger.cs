using UnityEngine;

public class TrapTrigger : MonoBehaviour {

	public GameObject[]	m_trigList;
	public string m_trigMessage		= "StartMoving";												//Can be any string like "StartMoving", "StopMoving", "CreateObjects", etc
	public bool m_trigOnce		= true;	//Should we delete this trigger after it's triggered once, or leave it active ?
	
	// Use this for initialization
	void Start () {
	
	}
	
	
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Player"))
		{
			// For this one-dimensional array, this equals Length.
			int num = m_trigList.GetLength(0);
		
			for(int i = 0; i<num ; ++i)
			{
				m_trigList[i].SendMessage(m_trigMessage);
			}
			
			// Destroying its own object ends the trigger. Otherwise it fires on every player
			// entry.
			if(m_trigOnce)
			{
				Destroy(gameObject);
			}
		}
	}
}
