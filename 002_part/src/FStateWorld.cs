/// <summary>
/// The world's part of an undo snapshot (FStateLayer): what FWorld.FillState records and
/// ApplyState puts back. The counter arrays are indexed by abstract item type ID.
/// </summary>
public class FStateWorld
{
	public FWorld.States State { get; set; }
	public int NumberRounds { get; set; }
	public int NumberTrains { get; set; }
	public int NumberItemsMatched { get; set; }
	public int NumberMatches { get; set; }
	public int NumberItemsUnlocked { get; set; }
	public int NumberManualPowers { get; set; }
	public ulong RandomState { get; set; }
	public int[] AbstractItemCounts { get; set; }
	public int[] AbstractTrainCounts { get; set; }
	public int[] AbstractSpawnCounts { get; set; }
	public int[] AbstractKillCounts { get; set; }
	public int[] AbstractActiveCounts { get; set; }
}
