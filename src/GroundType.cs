/// <summary>
/// Ground kinds numbered from 0, so the default value is Hole, not Normal.
/// </summary>
public enum GroundType
{
	Hole,
	Normal,
	OnceGround,
	JumpGear,
	DyeWater,
	Portal,
	BounceStone,
	RetractableGround
}
