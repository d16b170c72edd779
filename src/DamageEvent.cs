using UnityEngine;

/// <summary>
/// Sent with "OnDamageEvent": where the hit came from, the direction from the attacker to the
/// target, and how much damage it does.
/// </summary>
public class DamageEvent
{
	public Vector3 pos;
	public Vector3 dir;
	public float damage;
}
