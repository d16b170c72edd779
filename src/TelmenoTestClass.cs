/// <summary>
/// Serializable field type for TelmenoTestProperty2, which only shows how the inspector draws it.
/// </summary>
[System.Serializable]
public class TelmenoTestClass
{
}
