using UnityEngine;

public class FRCGE
{
    public FItem Item;

    public FPoint2 Point;

    public int Amount;

    public int Score;

    public bool Matched;
}
