/*
 * Stores an inspector-set element type and an arrow-blocking flag for other components.
 */
using UnityEngine;

public class ElementDefiner : MonoBehaviour
{
    public ElementType elementType;
    public bool blockArrow;
}
