using UnityEngine;

/// <summary>
/// Spins the object about its up axis, a full turn every 360 / m_degreesPerSecond seconds.
/// Disabling the component stops the spin where it is.
/// </summary>
public class Rotation360 : MonoBehaviour
{
	public float m_degreesPerSecond = 90.0f;

	void Update()
	{
		transform.Rotate(0.0f, m_degreesPerSecond * Time.deltaTime, 0.0f);
	}
}
