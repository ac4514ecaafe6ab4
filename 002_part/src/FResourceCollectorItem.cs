using UnityEngine;

/// <summary>
/// One piece of loot in an FResourceCollector: the item that gave it (null for a lock that was
/// only cracked), its tile, the amount and score, and whether the item was matched away.
/// </summary>
public class FResourceCollectorItem
{
    public FItem Item;

    public FPoint2 Point;

    public int Amount;

    public int Score;

    public bool Matched;

    public FResourceCollectorItem(FItem item, FPoint2 point, int amount, int score, bool matched)
    {
        Item = item;
        Point = new FPoint2(point);
        Amount = amount;
        Score = score;
        Matched = matched;
    }
}
