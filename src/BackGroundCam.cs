using UnityEngine;

/// <summary>
/// Marks the camera that fills the bars around the letterboxed view. AspectUtility creates it and
/// never fits it itself.
/// </summary>
public class BackGroundCam : MonoBehaviour
{
}
