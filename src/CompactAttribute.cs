/// <summary>
/// Field mark written [Compact] on vector fields, read by the inspector only; it changes nothing
/// when the game runs.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field)]
public class CompactAttribute : System.Attribute
{
}
