using System;

/// <summary>
/// What a visual made for picked-up loot shows beside the item type (FItemType.CreateVisual):
/// the amount picked up.
/// </summary>
public class FPickupData
{
	public int Amount { get; set; }
}
