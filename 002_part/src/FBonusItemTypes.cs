/// <summary>
/// What a bonus row of the result page pays: score or gold.
/// </summary>
public enum FBonusItemTypes { BIT_Score, BIT_Gold };
