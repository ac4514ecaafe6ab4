using System;

/// <summary>
/// One bonus row of the result page (FWorld.CalculateBonusGold): what it pays, why, how much,
/// and its text.
/// </summary>
public class FBonusItemEntry
{
	public FBonusItemTypes BonusType { get; set; }
	public FWorld.BonusItemReasons BonusReason { get; set; }
	public int Amount { get; set; }
	public string Info { get; set; }
}
