/*
 * Component exposing a public Hashtable, empty at first, that other code fills.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UIGroup : MonoBehaviour
{
    public Hashtable UIUnitTable = new Hashtable();

    public UIGroup()
    {
    }
}
