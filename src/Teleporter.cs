using UnityEngine;

public class Teleporter : MonoBehaviour {
	public GameObject 	m_goalObj;
	public GameObject	m_meshObj;
	public Color		m_meshColor	= Color.green;

	// Use this for initialization
	void Start () {
		if(m_meshObj)
		{
			m_meshObj.renderer.material.color = m_meshColor;
		}
	}
	
	/// <summary>
	/// Enemies move too. The receiver must handle MessageTeleport, which receives the goal's world
	/// position.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if(other.CompareTag("Player") || other.CompareTag("Enemy"))
		{
			other.SendMessage("MessageTeleport", m_goalObj.transform.position);
		}
	}
	
	// Update is called once per frame
	void Update () {
	}
}
