using UnityEngine;

public class ObjectCreater : MonoBehaviour
{
    public Transform prefab;
    private float stateTimer;

    // Use this for initialization
    void Start()
    {
        stateTimer = 0;
    }
	
    // Update is called once per frame
    void Update()
    {
        stateTimer += Time.deltaTime;

        if (stateTimer > 1)
        {
            // Subtracting one instead of resetting keeps the leftover time, so 1.25s spawns once
            // and carries 0.25s into the next second.
            stateTimer--;
            Instantiate(prefab, new Vector3(0, 0, 0), Quaternion.identity);
        }
    }
}
