/*
 * When a Player-tagged collider enters its trigger, broadcasts "OnCrateBoxEnter"; only if that
 * returns true does it spawn the break effect at the crate, send a crash audio event and destroy
 * the crate.
 */
using UnityEngine;
using System;
using Telmeno;

public class BlockCrateBox : MonoBehaviour
{
    public GameObject m_breakEffect = null;

	// Use this for initialization
	void Start ()
    {
	
	}
	
    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            if (EventManager.Broadcast("OnCrateBoxEnter", gameObject, true))
            {
                UnityEngine.Object.Instantiate(m_breakEffect, transform.position, m_breakEffect.transform.rotation);
                EventManager.SendObjectEvent(gameObject, "AudioTrap_CrateCrash", gameObject);
                UnityEngine.Object.Destroy(gameObject);
            }
        }
    }

	// Update is called once per frame
	void Update ()
    {
	
	}
}
