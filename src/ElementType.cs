/// <summary>
/// Element kinds numbered from 0, so None is the default value.
/// </summary>
public enum ElementType
{
	None,
	Goal,
	BrokenBox,
	PushingBox,
	BounceWall,
	NoisyBat
}
