/*
 * Finds grid paths between two world positions with an A*-style search that can also write
 * direction arrows onto cells and then obey them. Init stores the grid size, the cell size and a
 * status array, and Reset turns that array into a grid of GroundPiece cells; each cell holds a
 * world position and a Point with scores, flags and arrow directions. aStar converts both
 * positions to clamped cell indices and runs at most 50 passes. In those passes it records turns
 * as arrows on parent cells, then walks the parent chain back into a list of positions. Passing
 * false for bClearArrows keeps the previous grid, so arrows, directionList entries and walkable
 * changes carry over between searches.
 */
using UnityEngine;
using System.Collections.Generic;
////////////////////////////////////////////////
/// AStar
/// 
public class A_Star
{
    /// <summary>
    /// Status of each cell, shared by reference with the caller. Reset reads it for every cell, so
    /// it must be at least gridWidth by gridHeight, and the caller's edits show up at the next full
    /// Reset.
    /// </summary>
    GridSystemTypes.SLOT_STATUS[,] aRandomStageGridArray;
    /// <summary>
    /// Set from outside and read only by GetFocusedGridPoint, which does no bounds check.
    /// </summary>
    public int focusedGridX;
    public int focusedGridY;
    /// <summary>
    /// Indexed [x, z] and null until Init runs.
    /// </summary>
    private GroundPiece[,] m_ground;
    /// <summary>
    /// These 64 by 64 cells of size 1 apply only until Init replaces them.
    /// </summary>
    private int gridWidth = 64;
    private int gridHeight = 64;
    private float gridSize = 1;

    public A_Star()
    {

    }
    /// <summary>
    /// Returns null before Init; a focused index outside the grid throws IndexOutOfRangeException.
    /// </summary>
    public Point GetFocusedGridPoint()
    {
        if (m_ground != null)
            return m_ground[focusedGridX, focusedGridY].point;

        return null;
    }
    /// <summary>
    /// Must run before aStar, SetGridWalkable or DrawGridMap; the Reset call builds the first grid
    /// from GridArray.
    /// </summary>
    public void Init(int width, int height, float fGridSize, GridSystemTypes.SLOT_STATUS[,] GridArray)
    {
        gridWidth = width;
        gridHeight = height;
        gridSize = fGridSize;
        aRandomStageGridArray = GridArray;
        Reset();
    }
    /// <summary>
    /// With bClearArrows false the current grid is kept as it is, including turn arrows,
    /// directionList history, walkable changes and parents; with true every cell gets a fresh
    /// Point.
    /// </summary>
    public void Reset(bool bClearArrows = true)
    {
        if (bClearArrows == false)
            return;

        // A new array on every full reset, so Points handed out earlier, for example by
        // GetFocusedGridPoint, no longer belong to the grid.
        m_ground = new GroundPiece[gridWidth, gridHeight];
        for (int i = 0; i < gridWidth; i++)
            for (int j = 0; j < gridHeight; j++)
            {
                m_ground[i, j].point = new Point();
                // Cell (i, j) sits at world (i * gridSize, 1, j * gridSize); with gridSize 0.5,
                // cell (4, 6) is at (2, 1, 3). The second index maps to world z, which Point keeps
                // as posy.
                m_ground[i, j].pos.x = ((float)i) * gridSize;
                m_ground[i, j].pos.y = 1;
                m_ground[i, j].pos.z = ((float)j) * gridSize;
                m_ground[i, j].point.x = i;
                m_ground[i, j].point.y = j;
                m_ground[i, j].point.posx = m_ground[i, j].pos.x;
                m_ground[i, j].point.posy = m_ground[i, j].pos.z;
                m_ground[i, j].point.closed = false;
                m_ground[i, j].point.opened = false;
                m_ground[i, j].point.f = 0;
                m_ground[i, j].point.g = 0;
                m_ground[i, j].point.h = 0;

                // GOAL cells start unwalkable like walls; aStar re-enables only the goal it is
                // searching for.
                if ( aRandomStageGridArray[i, j] == GridSystemTypes.SLOT_STATUS.NOT_WALKABLE || aRandomStageGridArray[i, j] == GridSystemTypes.SLOT_STATUS.GOAL)
                    m_ground[i, j].point.walkable = false;
                else
                    m_ground[i, j].point.walkable = true;

                // STAR cells are flagged valuable but stay walkable.
                if (aRandomStageGridArray[i, j] == GridSystemTypes.SLOT_STATUS.STAR)
                    m_ground[i, j].point.valuable = true;
                else
                    m_ground[i, j].point.valuable = false;

                m_ground[i, j].point.GridValue = aRandomStageGridArray[i, j];
                // No arrows at start: preTurn is the direction a search stepped into the cell, and
                // turn is the arrow that forces the next step out of it.
                m_ground[i,j].point.preTurn = GridSystemTypes.DIRECTION.NO_DIRECTION;
                m_ground[i, j].point.turn = GridSystemTypes.DIRECTION.NO_DIRECTION;
                // aStar appends the entry direction each time the cell is closed; HasDirection
                // looks only at the last entry.
                m_ground[i, j].point.directionList = new List<GridSystemTypes.DIRECTION>();
            }
    }
    /// <summary>
    /// Truncates x / gridSize toward zero and clamps into the grid. With gridSize 1 and width 64, x
    /// 3.7 gives 3, -0.5 gives 0 and 70 gives 63.
    /// </summary>
    int GetPosXindex(float x)
    {
        int index_x = (int)(x / gridSize);
        if (index_x < 0) index_x = 0;
        if (index_x > gridWidth-1) index_x = gridWidth-1;

        return index_x;
    }
    /// <summary>
    /// Same mapping for the z axis, clamped by gridHeight.
    /// </summary>
    int GetPosZindex(float z)
    {
        int index_z = (int)(z / gridSize);
        if (index_z < 0) index_z = 0;
        if (index_z > gridHeight - 1) index_z = gridHeight - 1;
        return index_z;
    }
    /// <summary>
    /// The y argument is a world z coordinate; because of clamping, a position off the grid maps to
    /// an edge cell.
    /// </summary>
    Point getPointFromCoord(float x, float y)
    {
        int index_x = GetPosXindex(x);
        int index_z = GetPosZindex(y);
        return m_ground[index_x, index_z].point;
    }
    /// <summary>
    /// Null outside the grid, which lets the neighbour loop skip edges and the arrow branch detect
    /// an arrow pointing off the grid.
    /// </summary>
    Point getPoint(int x, int y)
    {
        if (x < 0 || y < 0 || x > gridWidth - 1 || y > gridHeight - 1)
            return null;
        return m_ground[x, y].point;
    }
    /// <summary>
    /// Off-grid cells count as not walkable.
    /// </summary>
    bool pointIsWalkable(int x, int y)
    {
        if (x < 0 || y < 0 || x > gridWidth - 1 || y > gridHeight - 1)
            return false;
        return m_ground[x, y].point.walkable;
    }
    /// <summary>
    /// Returns cells from the end back toward the start, end included and start excluded, or null
    /// when an arrow points off the grid. If the end is not reached within 50 passes, the list
    /// leads back from the last selected cell instead.
    /// </summary>
    public List<Position> aStar(float x1, float y1, float x2, float y2, bool bClearArrows = true)
    {
        // Reset Grid Arrows
        Reset(bClearArrows);
        List<Position> positionList = new List<Position>();
        Point currentPoint;
        Point startPoint = getPointFromCoord(x1, y1);
        Point endPoint = getPointFromCoord(x2, y2);
        Point childPoint = null;
        // Undoes the GOAL rule from Reset so the target cell itself can be entered; with
        // bClearArrows false this stays set for later searches.
        endPoint.walkable = true;
        List<Point> openList = new List<Point>();
        List<Point> closedList = new List<Point>();
        // Counts loop passes; it forces at least one pass and caps the search at 50.
        int cpt = 0;
        currentPoint = null;
        openList.Add(startPoint);
        startPoint.opened = true;
        // Start equal to end breaks on the first pass, and the parent walk below then adds
        // nothing, so the list is empty.
        while (cpt == 0 || (currentPoint != endPoint && cpt < 50))
        {
            // When the list is empty, this logs and falls back to the previous currentPoint.
            if (openList.Count > 0)
                currentPoint = openList[0];
            else
                Debug.LogError("openList.Count <= 0 !!!");

            // Set by whichever candidate is picked last; true means the pick makes a turn that
            // must be written as an arrow on its parent.
            bool bUseSecondPath = false;
            //Find the smallest f items in openList
            foreach (Point pt in openList)
            {
                // Because of <=, a later point with an equal score replaces an earlier one, so
                // ties go to the point latest in the list, subject to the arrow rules below.
                if (pt.getFScore() <= currentPoint.getFScore())
                {

                    if (pt.getParent() != null)
                    {
                        // A point without its own arrow may keep its parent's direction freely. A
                        // change of direction is allowed only if the parent has no arrow yet and
                        // the point's last recorded entry direction equals the new one.
                        if (pt.turn == GridSystemTypes.DIRECTION.NO_DIRECTION)
                        {
                            if (pt.preTurn != pt.getParent().preTurn)
                            {
                                if (pt.getParent().turn == GridSystemTypes.DIRECTION.NO_DIRECTION)
                                {
                                    if (HasDirection(pt.directionList, pt.preTurn))
                                    {
                                        bUseSecondPath = true;
                                        currentPoint = pt;
                                    }
                                    else
                                    {
                                        Debug.Log("current->direction not allowed !!!");
                                    }
                                }
                                else
                                {
                                    Debug.Log("current->parent already put arrow !!!");
                                }
                            }
                            else
                            {
                                bUseSecondPath = false;
                                currentPoint = pt;
                            }
                        }
                        else
                        {
                            // A point carrying an arrow is picked unless the arrow points straight
                            // back the way it was entered; picking it sets bUseSecondPath.
                            if (CheckOppositeDirection(pt.preTurn, pt.turn))
                            {
                                Debug.Log("not effective item!!!");
                            }
                            else
                            {
                                bUseSecondPath = true;
                                currentPoint = pt;
                            }
                        }
                    }
                    else
                    {
                        // A point without a parent is picked with no arrow checks.
                        bUseSecondPath = false;
                        currentPoint = pt;
                    }
                }
            }
            //End case
            if (currentPoint == endPoint)
            {
                break;
            }
            // Writes the turn as an arrow on the parent. For example, if the chosen child was
            // entered heading EAST, its parent gets turn EAST, and later expansions of that parent
            // go only east.
            if (bUseSecondPath == true)
            {
                currentPoint.getParent().turn = currentPoint.preTurn;
            }
            //Remove the item from the openList
            openList.Remove(currentPoint);
            currentPoint.opened = false;
            //Add the item to the closedList
            closedList.Add(currentPoint);
            currentPoint.closed = true;
            // Exclusively occupied cells become unwalkable once closed; the change reaches later
            // searches only when they pass bClearArrows false.
            if (currentPoint.GridValue == GridSystemTypes.SLOT_STATUS.EXCLUSIVE_OCCUPIED)
            {
                currentPoint.walkable = false;
            }
            // This history grows on every close and is emptied only by a full Reset.
            currentPoint.directionList.Add(currentPoint.preTurn);
            // A cell with an arrow expands only to the one neighbour the arrow points at, with
            // NORTH as +y and EAST as +x. The child's walkable and closed flags are not consulted
            // on this branch.
            if (currentPoint.turn != GridSystemTypes.DIRECTION.NO_DIRECTION)
            {
                int offset_x = 0;
                int offset_y = 0;
                if (currentPoint.turn == GridSystemTypes.DIRECTION.NORTH)
                {
                    offset_y = 1;
                }
                else if (currentPoint.turn == GridSystemTypes.DIRECTION.EAST)
                {
                    offset_x = 1;
                }
                else if (currentPoint.turn == GridSystemTypes.DIRECTION.SOUTH)
                {
                    offset_y = -1;
                }
                else if (currentPoint.turn == GridSystemTypes.DIRECTION.WEST)
                {
                    offset_x = -1;
                }

                childPoint = getPoint(currentPoint.getX() + offset_x, currentPoint.getY() + offset_y);
                // An arrow pointing off the grid ends the whole search with null.
                if (childPoint == null)
                {
                    Debug.LogError("child null!!!");
                    return null;
                }
                // preTurn is set to the step direction before the score comparison and restored if
                // the child keeps its old parent, so preTurn always describes the step from its
                // current parent.
                GridSystemTypes.DIRECTION prevArrowTurn = childPoint.preTurn;
                if (offset_x == 0 && offset_y == 1)
                {
                    childPoint.preTurn = GridSystemTypes.DIRECTION.NORTH;
                }
                else if (offset_x == 0 && offset_y == -1)
                {
                    childPoint.preTurn = GridSystemTypes.DIRECTION.SOUTH;
                }
                else if (offset_x == 1 && offset_y == 0)
                {
                    childPoint.preTurn = GridSystemTypes.DIRECTION.EAST;
                }
                else if (offset_x == -1 && offset_y == 0)
                {
                    childPoint.preTurn = GridSystemTypes.DIRECTION.WEST;
                }
                if (childPoint.opened)
                {
                    // Reparents only when getGScore(currentPoint) is lower than the child's
                    // current G score; with equal scores the first parent stays.
                    if (childPoint.getGScore() > childPoint.getGScore(currentPoint))
                    {
                        childPoint.setParent(currentPoint);
                        childPoint.computeScores(endPoint);
                    }
                    else
                        childPoint.preTurn = prevArrowTurn;
                }
                else
                {
                    //Add the point to the openList
                    openList.Add(childPoint);
                    childPoint.opened = true;
                    //Define the currentPoint as the parent of the new point
                    childPoint.setParent(currentPoint);
                    childPoint.computeScores(endPoint);
                }
            }
            else
            {
                // The skip list leaves only the four orthogonal steps, visited in the order west,
                // south, north, east.
                for (int tempx = -1; tempx < 2; tempx++)
                {
                    for (int tempy = -1; tempy < 2; tempy++)
                    {
                        if ((tempx == 0 && tempy == 0) || (tempx == -1 && tempy == -1) ||
                            (tempx == -1 && tempy == 1) || (tempx == 1 && tempy == -1) ||
                            (tempx == 1 && tempy == 1))
                            continue;
                        childPoint = getPoint(currentPoint.getX() + tempx, currentPoint.getY() + tempy);
                        if (childPoint == null)
                            continue;

                        // Closed cells and unwalkable ones, including walls and GOAL cells other
                        // than the target, are not added here.
                        if (childPoint.closed == true || childPoint.walkable == false)
                            continue;
                        if (tempx != 0 && tempy != 0) {
                            if (!pointIsWalkable(currentPoint.getX(), currentPoint.getY() + tempy) || getPoint(currentPoint.getX(), currentPoint.getY() + tempy).closed)
                                continue;
                            if (!pointIsWalkable(currentPoint.getX() + tempx, currentPoint.getY()) || getPoint(currentPoint.getX() + tempx, currentPoint.getY()).closed)
                                continue;
                        }
                        GridSystemTypes.DIRECTION prevTurn = childPoint.preTurn;
                        if (tempx == 0 && tempy == 1)
                        {
                            childPoint.preTurn = GridSystemTypes.DIRECTION.NORTH;
                        }
                        else if (tempx == 0 && tempy == -1)
                        {
                            childPoint.preTurn = GridSystemTypes.DIRECTION.SOUTH;
                        }
                        else if (tempx == 1 && tempy == 0)
                        {
                            childPoint.preTurn = GridSystemTypes.DIRECTION.EAST;
                        }
                        else if (tempx == -1 && tempy == 0)
                        {
                            childPoint.preTurn = GridSystemTypes.DIRECTION.WEST;
                        }
                        if (childPoint.opened)
                        {
                            if (childPoint.getGScore() > childPoint.getGScore(currentPoint))
                            {
                                childPoint.setParent(currentPoint);
                                childPoint.computeScores(endPoint);
                            }
                            else
                                childPoint.preTurn = prevTurn;
                        }
                        else
                        {
                            //Add the point to the openList
                            openList.Add(childPoint);
                            childPoint.opened = true;
                            //Define the currentPoint as the parent of the new point
                            childPoint.setParent(currentPoint);
                            childPoint.computeScores(endPoint);
                        }
                    }
                }
            }
            cpt++;
        }
        // Clears the search flags so the next search, even one that keeps the grid, starts with
        // empty open and closed sets.
        foreach (Point p in openList)
            p.opened = false;
        foreach (Point p in closedList)
            p.closed = false;

      
        // Follows parents from the last current cell and stops at the start, at a cell with no
        // parent, or when RemoveParent returns null.
        while (currentPoint.hasParent() && currentPoint != startPoint)
        {
            positionList.Add(currentPoint.getPosition());
            currentPoint = currentPoint.RemoveParent();
            if (currentPoint == null)
                break;
            cpt++;
        }
        return positionList;
    }

    /// <summary>
    /// Debug.DrawLine shows in the Scene view for a single frame, so this must be called every
    /// frame. The lines join the stored cell positions at height 1.
    /// </summary>
    public void DrawGridMap()
    {
        if (m_ground == null)
            return;

        for (int i = 0; i < gridWidth; i++)
            Debug.DrawLine(m_ground[i, 0].pos, m_ground[i, gridHeight - 1].pos, Color.green);
        for (int j = 0; j < gridHeight; j++)
            Debug.DrawLine(m_ground[0, j].pos, m_ground[gridWidth - 1, j].pos, Color.green);
    }
    /// <summary>
    /// Clamps the position to a cell the same way aStar does. The change lasts only until the next
    /// Reset(true), so it is lost when aStar runs with the default bClearArrows.
    /// </summary>
    public void SetGridWalkable(float fX, float fY, bool bWalkable = true)
    {
        Point currentPoint = getPointFromCoord(fX, fY);
        currentPoint.walkable = bWalkable;
    }

    /// <summary>
    /// True only for the pairs NORTH/SOUTH and EAST/WEST in either order; NO_DIRECTION and any
    /// other value give false.
    /// </summary>
    public bool CheckOppositeDirection(GridSystemTypes.DIRECTION dir01, GridSystemTypes.DIRECTION dir02)
    {
        if (dir01 == GridSystemTypes.DIRECTION.NORTH)
        {
            if (dir02 == GridSystemTypes.DIRECTION.SOUTH)
                return true;
            else
                return false;
        }
        else if (dir01 == GridSystemTypes.DIRECTION.EAST)
        {
            if (dir02 == GridSystemTypes.DIRECTION.WEST)
                return true;
            else
                return false;
        }
        else if (dir01 == GridSystemTypes.DIRECTION.SOUTH)
        {
            if (dir02 == GridSystemTypes.DIRECTION.NORTH)
                return true;
            else
                return false;
        }
        else if (dir01 == GridSystemTypes.DIRECTION.WEST)
        {
            if (dir02 == GridSystemTypes.DIRECTION.EAST)
                return true;
            else
                return false;
        }

        return false;

    }
    /// <summary>
    /// Looks only at the most recent entry, so an older matching direction does not count; an empty
    /// list gives false.
    /// </summary>
    bool HasDirection(List<GridSystemTypes.DIRECTION> listDir, GridSystemTypes.DIRECTION direct)
    {
        if (listDir.Count > 0)
        {
            GridSystemTypes.DIRECTION temp = listDir[listDir.Count - 1];
            if (temp == direct)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Being a struct, each cell is stored inline in the array, which is why Reset can write pos
    /// and point fields straight through the array index.
    /// </summary>
    struct GroundPiece
    {
        public Vector3 pos;
        public Point point;
    }
}
