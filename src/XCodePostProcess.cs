/*
 * Writes messages to the Unity console with a prefix, so "x" logs as "PostProcess: x".
 */
using UnityEngine;
using UnityEditor;
using UnityEditor.Callbacks;

public static class XCodePostProcess
{
    public static void Log(string message) {
        UnityEngine.Debug.Log ("PostProcess: " + message);
    }

}
