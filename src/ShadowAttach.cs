using UnityEngine;

public class ShadowAttach : MonoBehaviour {

	public Transform m_attachTransform;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (m_attachTransform != null)
        {
            float x = m_attachTransform.position.x;
            // Only x and z follow the owner; the shadow keeps its own height, so it stays on the
            // ground when the owner jumps.
            float y = transform.position.y;
            float z = m_attachTransform.position.z;

            transform.position = new Vector3(x, y, z);
        }
	}
}
