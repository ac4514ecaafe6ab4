using System;

/// <summary>
/// A prize box on the board: its item, the loot table it pays from when tapped, and the round
/// it counts from.
/// </summary>
public class FPrizeBox
{
	public FItem Box { get; set; }
	public string LootTable { get; set; }
	public int SpawnedInRound { get; set; }
}
