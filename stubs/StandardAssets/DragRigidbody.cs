// Stand-in for the Standard Assets script DragRigidbody: a component that is only switched on and
// off; with no physics contacts here it never drags a body.
using UnityEngine;

public class DragRigidbody : MonoBehaviour
{
}
