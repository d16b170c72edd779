/// <summary>
/// Three simulated screen targets, numbered 0 to 2 in declared order.
/// </summary>
public enum ScreenSimulate
{
	IPhone4S,
	IPhone5,
	IPad3
}
