/*
 * An integer 2D grid point with value equality, arithmetic operators, distance helpers and
 * neighbour listing. Float and vector constructors floor each coordinate. ManhattanDistanceTo
 * reads FApp.World to decide whether a single diagonal step counts as one.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FPoint2
{
    public int x;
    public int y;

    //constructors

    public FPoint2()
    {
        x = 0;
        y = 0;
    }

    public FPoint2(int newX, int newY)
    {
        x = newX; y = newY;
    }

    public FPoint2(float newX, float newY)
    {
        // Flooring rounds toward negative infinity, e.g. (-0.5, 2.7) becomes (-1, 2).
        x = Mathf.FloorToInt(newX);
        y = Mathf.FloorToInt(newY);
    }

    public FPoint2(FPoint2 p)
    {
        x = p.x; y = p.y;
    }

    public FPoint2(Vector2 p)
    {
        x = Mathf.FloorToInt(p.x);
        y = Mathf.FloorToInt(p.y);
    }

    public FPoint2(Vector3 p)
    {
        x = Mathf.FloorToInt(p.x);
        y = Mathf.FloorToInt(p.y);
    }

    //methods

    public float Magnitude
    {
        // The squares are computed in int before the square root.
        get { return Mathf.Sqrt(x * x + y * y); }
    }

    public void Set(int newX, int newY)
    {
        x = newX; y = newY;
    }

    public override int GetHashCode()
    {
        // Equal points always hash alike, and swapped coordinates collide, e.g. (3,5) and (5,3)
        // both give 6. The fields are mutable, so a point used as a dictionary key must not be
        // changed.
        return this.x ^ this.y;
    }

    public Vector3 ToVector3(float offset = 0)
    {
        return new Vector3(x + offset, y + offset, 0);
    }

    public override bool Equals(object o)
    {
        if (o == null)
            return false;
        FPoint2 p = o as FPoint2;
        // Casting to object compares references, which keeps the overloaded == out of the null
        // check.
        if ((System.Object)p == null)
            return false;
        return (x == p.x) && (y == p.y);
    }

    public bool Equals(FPoint2 p)
    {
        if ((System.Object)p == null)
            return false;
        return (x == p.x) && (y == p.y);
    }

    public void Zero()
    {
        x = 0;
        y = 0;
    }

    public void Invalidate()
    {
        // Sets both coordinates to -1, the marker value this method uses.
        x = -1;
        y = -1;
    }

    public float DistanceTo(FPoint2 p)
    {
        float dX = p.x - this.x;
        float dY = p.y - this.y;
        return Mathf.Sqrt(dX * dX + dY * dY);
    }

    public int ManhattanDistanceTo(FPoint2 p)
    {
        int dX = p.x - this.x;
        if (dX < 0)
        {
            dX = -dX;
        }
        int dY = p.y - this.y;
        if (dY < 0)
        {
            dY = -dY;
        }

        // When the world allows diagonals, only an exact one-step diagonal counts as 1; (0,0) to
        // (1,1) is 1, while (0,0) to (2,2) is still 4.
        if (FApp.World != null && 
            FApp.World.AllowDiagonals &&
            dX == 1 && dY == 1)
        {
            return 1;
        }

        return dX + dY;
    }

    public override string ToString()
    {
        return "[" + x + ", " + y + "]";
    }

    public void AddCardinalPoints(List<FPoint2> list)
    {
        // Order is left, +y, right, -y; callers that depend on neighbour order get this sequence.
        list.Add(new FPoint2(this.x - 1, this.y));
        list.Add(new FPoint2(this.x, this.y + 1));
        list.Add(new FPoint2(this.x + 1, this.y));
        list.Add(new FPoint2(this.x, this.y - 1));
    }

    public void AddCardinalPoints(List<FTile> list, FTileMap tiles)
    {
        // Tiles for which GetTile returns null are skipped, so the list can gain fewer than four
        // entries.
        FTile wTile = tiles.GetTile(this.x - 1, this.y);
        if (wTile != null)
            list.Add(wTile);

        wTile = tiles.GetTile(this.x, this.y + 1);
        if (wTile != null)
            list.Add(wTile);

        wTile = tiles.GetTile(this.x + 1, this.y);
        if (wTile != null)
            list.Add(wTile);

        wTile = tiles.GetTile(this.x, this.y - 1);
        if (wTile != null)
            list.Add(wTile);
    }

    public static FPoint2 operator +(FPoint2 p1, FPoint2 p2)
    {
        return new FPoint2(p1.x + p2.x, p1.y + p2.y);
    }

    public static FPoint2 operator -(FPoint2 p1, FPoint2 p2)
    {
        return new FPoint2(p1.x - p2.x, p1.y - p2.y);
    }

    public static FPoint2 operator *(FPoint2 p1, int v)
    {
        return new FPoint2(p1.x * v, p1.y * v);
    }

    public static FPoint2 operator *(int v, FPoint2 p1)
    {
        return new FPoint2(p1.x * v, p1.y * v);
    }

    public static bool operator ==(FPoint2 p1, FPoint2 p2)
    {
        // ReferenceEquals returns true when both sides are null; only one null side gives false.
        if (ReferenceEquals(p1, p2))
            return true;
        if ((System.Object)p1 == null || (System.Object)p2 == null)
            return false;
        return (p1.x == p2.x) && (p1.y == p2.y);
    }

    public static bool operator !=(FPoint2 p1, FPoint2 p2)
    {
        return !(p1 == p2);
    }
}
