using UnityEngine;

public partial class RandomStage
{
	/// <summary>
	/// Faces the piece at (iRandomX, iRandomY) toward a random neighbour it can step onto: a cell
	/// on the grid that is not a hole. The candidates are gathered in arrayDirections (0 = +z,
	/// 1 = +x, 2 = -z, 3 = -x) and the yaw is 90 degrees per step. Returns false when every
	/// neighbour is blocked, so the caller picks another cell.
	/// </summary>
	bool SetInitialDirection(ref Vector3 euler, ref int dir)
	{
		int iNumDirections = 0;

		for(int i = 0; i < 4; i++) {
			int x = iRandomX;
			int y = iRandomY;

			if(i == 0)
				y++;
			else if(i == 1)
				x++;
			else if(i == 2)
				y--;
			else
				x--;

			if(x >= 0 && x < iGridWidth && y >= 0 && y < iGridHeight && GridArray[x,y] != GridSystemTypes.SLOT_STATUS.NOT_WALKABLE) {
				arrayDirections[iNumDirections] = i;
				iNumDirections++;
			}
		}

		if(iNumDirections == 0)
			return false;

		dir = arrayDirections[UnityEngine.Random.Range(0, iNumDirections)];
		euler = new Vector3(0, dir * 90, 0);

		return true;
	}
}
