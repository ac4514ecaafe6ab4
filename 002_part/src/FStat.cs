/// <summary>
/// Counts of what the player did in the level in play, reported when the level ends; LevelStart
/// sets them all back to zero.
/// </summary>
public static class FStat
{
	public static readonly FStatCounter Match4 = new FStatCounter();
	public static readonly FStatCounter Match5 = new FStatCounter();
	public static readonly FStatCounter MatchSpecial = new FStatCounter();
	public static readonly FStatCounter PowersUsed = new FStatCounter();
	public static readonly FStatCounter ForcedShuffles = new FStatCounter();

	public static void LevelStart()
	{
		Match4.Reset();
		Match5.Reset();
		MatchSpecial.Reset();
		PowersUsed.Reset();
		ForcedShuffles.Reset();
	}
}
