using System;

/// <summary>
/// The player's tribe between levels: the bonuses its owned upgrades give in play (their effect
/// attributes in Resources/Data/Upgrades.xml: ExtraTurns, StartPower, GoldMultiplier,
/// BaseMatchMultiplier, FourMatchMultiplier, FiveMatchMultiplier, Passive&lt;Resource&gt;, each added to
/// the base value),
/// and the gold doubler pack. Read from FApp.PlayerData each time, so it follows purchases at once.
/// </summary>
public class FPlayerCiv
{
	protected const string cGoldDoublerPack = "golddoubler";

	/// <summary>
	/// Turns added to the start of every level.
	/// </summary>
	public float NumberOfExtraTurns { get { return SumOfOwned("ExtraTurns"); } }

	/// <summary>
	/// Power the tribe starts every level with.
	/// </summary>
	public float StartGameWithAPower { get { return SumOfOwned("StartPower"); } }

	/// <summary>
	/// What the gold collected in a won level is multiplied by (1 pays it as collected; the gold
	/// doubler adds 1).
	/// </summary>
	public float GoldMultiplier
	{
		get
		{
			float doubler = (FApp.PlayerData != null && FApp.PlayerData.HasPurchasedNonConsumableIAP(cGoldDoublerPack)) ? 1.0f : 0.0f;
			return 1.0f + doubler + SumOfOwned("GoldMultiplier");
		}
	}

	/// <summary>
	/// What the resources of a match of three are multiplied by.
	/// </summary>
	public float BaseMatchResourceMultiplier { get { return 1.0f + SumOfOwned("BaseMatchMultiplier"); } }

	/// <summary>
	/// ... of a match of four.
	/// </summary>
	public float FourMatchResourceMultiplier { get { return 1.5f + SumOfOwned("FourMatchMultiplier"); } }

	/// <summary>
	/// ... of a match of five, a T or an L.
	/// </summary>
	public float FiveMatchResourceMultiplier { get { return 2.0f + SumOfOwned("FiveMatchMultiplier"); } }

	/// <summary>
	/// What each match of three or more of the resource named resourceName also gives (the owned
	/// upgrades' Passive&lt;Resource&gt;); 0 when none.
	/// </summary>
	public int GetPassiveResourceBonus(string resourceName)
	{
		return (int)Math.Round(SumOfOwned("Passive" + resourceName));
	}

	protected float SumOfOwned(string effect)
	{
		float sum = 0.0f;
		if (FApp.PlayerData == null)
		{
			return sum;
		}
		foreach (FUpgrade upgrade in FUpgradeManager.Upgrades)
		{
			if (upgrade.IsOwned())
			{
				sum += upgrade.GetEffect(effect);
			}
		}
		return sum;
	}
}
