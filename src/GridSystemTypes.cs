/// <summary>
/// Grid cell states and facings shared by the stage builders and the path finder.
/// </summary>
public class GridSystemTypes
{
	/// <summary>
	/// UNOCCUPIED must stay 0: a new grid starts with every cell free. Every state below
	/// NOT_WALKABLE gets a floor tile, and GOAL gets one too.
	/// </summary>
	public enum SLOT_STATUS
	{
		UNOCCUPIED = 0,
		OCCUPIED,
		EXCLUSIVE_OCCUPIED,
		STAR,
		NOT_WALKABLE,
		GOAL
	}

	/// <summary>
	/// NORTH to WEST are 0 to 3, clockwise from +z, as saved in level data.
	/// </summary>
	public enum DIRECTION
	{
		NORTH = 0,
		EAST,
		SOUTH,
		WEST,
		NO_DIRECTION
	}
}
