/*
 * Provides grid node types for an A* style path search. Point holds integer grid coordinates, the
 * g, h and f costs, open/closed flags and a stack of parents, while Position wraps float world
 * coordinates. The g cost comes from the latest parent plus a step cost, h is the scaled Manhattan
 * distance to the goal, and f is their sum. A parent must be pushed with setParent before
 * computeScores is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class Position 
{
	public float x;
	public float y;
	
	public Position(float in_x, float in_y) 
	{
		x = in_x;
		y = in_y;
	}
}

public class Point
{
	/// <summary>
	/// Used as a stack: getParent peeks at the last entry, RemoveParent pops it, and both return
	/// null when the list is empty.
	/// </summary>
	public List<Point> parentList = new List<Point>();
	public int x, y, f, g, h;

	public bool closed = false, opened = false;
	public bool walkable;
	public bool valuable;
	public GridSystemTypes.SLOT_STATUS GridValue;
	public GridSystemTypes.DIRECTION preTurn, turn;
	public List<GridSystemTypes.DIRECTION> directionList;

	public float posx, posy;

	public Point()
	{
		x = y = f = g = h = 0;
	}
	
	public Point(int iX, int iY, bool w)
	{
		x = y = f = g = h = 0;
		walkable = w;
		x = iX; y = iY;
	}

	public Position getPosition()
	{
		return new Position(posx, posy);
	}

	public Point getParent()
	{
		if (this.parentList != null && this.parentList.Count > 0) {
			return this.parentList [this.parentList.Count - 1];	
		}
		return null;
	}

	public void setParent(Point p) 
	{
		this.parentList.Add (p);
	}

	public Point RemoveParent() 
	{
		if (this.parentList != null && this.parentList.Count > 0) {
			Point temp = this.parentList [this.parentList.Count - 1];
			this.parentList.RemoveAt (this.parentList.Count - 1);
			return temp;	
		}
		return null;
	}

	public int getX() 
	{
		return x;
	}
	
	public int getY() 
	{
		return y;
	}
	
	public float getXf() 
	{
		return (float)x;
	}
	
	public float getYf() 
	{
		return (float)y;
	}

	public int getGScore(Point p)
	{
		// Adds 100 when this node shares a row or column with p, otherwise 140 (roughly 100 times
		// the square root of two for a diagonal step). For example, p.g = 200 and a diagonal step
		// give 340.
		return p.g+(x==p.x||y==p.y?100:140);
	}
	public int getHScore(Point p)
	{
		// The Manhattan distance is multiplied by 100 to match the step costs. For example, from
		// (1,1) to (4,3) the result is (3+2)*100 = 500.
		return (Mathf.Abs(p.x - x) + Mathf.Abs(p.y - y)) * 100;
	}
	public int getGScore() 
	{
		return g;
	}
	
	public int getHScore() 
	{
		return h;
	}
	
	public int getFScore() 
	{
		return f;
	}
	public void computeScores(Point end)
	{
		// Throws if no parent has been set, because this reads the last entry of parentList.
		g = getGScore(this.parentList[this.parentList.Count-1]);
		h = getHScore(end);
		f = g+h;
	}

	public bool hasParent()
	{
		return this.parentList != null && this.parentList.Count > 0;
	}
}
