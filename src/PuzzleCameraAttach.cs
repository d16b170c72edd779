/*
 * At start, moves the object named ScreenFilter under the current puzzle camera and places it
 * using the local offsets set in the inspector.
 */
using UnityEngine;

public class PuzzleCameraAttach : MonoBehaviour
{
	private GameObject SF;
    public Vector3 _Position = new Vector3(0, 0, 120.0f);
    public Vector3 _Rotation = new Vector3(270.0f, 0, 0);
    public Vector3 _Scale = new Vector3(3.5f, 1, 3.5f);
    // Use this for initialization
    void Start()
    {
        SF = GameObject.Find("ScreenFilter");
        PuzzleCamera cam = PuzzleCamera.s_currCam;
        if (cam != null && SF != null)
        {
            SF.transform.parent = cam.transform;
            // These are set after reparenting, so they are relative to the camera; this step is
            // skipped if either object is missing.
            SF.transform.localPosition = _Position;
            SF.transform.localEulerAngles = _Rotation;
            SF.transform.localScale = _Scale;
        }
    }
}
