/// <summary>
/// Field mark written [Auto], read by the inspector only; it changes nothing when the game runs.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class AutoAttribute : System.Attribute
{
}
