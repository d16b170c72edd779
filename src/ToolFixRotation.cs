/*
 * Sets the object's local rotation once on Start, to identity when setIdentity is on and otherwise
 * to localRotation, then destroys this component; Update also destroys it on its first call, and
 * ExecuteInEditMode lets it run in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ToolFixRotation : MonoBehaviour
{
    [CompactAttribute]
    public Vector3 localRotation =  Vector3.zero;
    public bool setIdentity = true;
    
    void Start () {
        Fix();
        Object.Destroy(this);
    }

    void Fix()
    {
        if (setIdentity)
        {
            if (transform.localRotation.eulerAngles.magnitude != 0)
            {
                transform.localRotation = Quaternion.identity;
            }
        }
        else
        {
            if (transform.localEulerAngles != localRotation)
            {
                transform.localEulerAngles =localRotation;
            }
        }

    }

    void Update () {
        Object.Destroy(this);
    }
}
