/*
 * Hides its own renderer and keeps one copy of the target prefab at its position, respawning it
 * after m_spawnDelay seconds whenever the previous copy is gone.
 */
using UnityEngine;

public class PickupSpawner: MonoBehaviour
{
	public GameObject m_spawnTarget;
	public bool m_instantSpawn = true;
	public float m_spawnDelay = 20.0f;
	
	private float m_spawnTimer;
	private GameObject m_spawnObj;
	
	// Use this for initialization
	void Start ()
	{
		renderer.enabled = false;
		
		m_spawnTimer = 0.0f;
		if (m_instantSpawn)
		{
			m_spawnObj = (GameObject)Instantiate( m_spawnTarget,
				transform.position, m_spawnTarget.transform.rotation );
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Unity's == also reports destroyed objects as null, so the timer only runs after the
		// spawned copy is destroyed.
		if (m_spawnObj == null)
		{
			m_spawnTimer += Time.deltaTime;
			if (m_spawnTimer > m_spawnDelay)
			{
				m_spawnObj = (GameObject)Instantiate( m_spawnTarget,
					transform.position, m_spawnTarget.transform.rotation );
				
				m_spawnTimer = 0.0f;
			}
		}
	}
}
