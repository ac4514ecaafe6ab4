/// <summary>
/// One item of an undo snapshot (FStateLayer): what FItem.FillState records and ApplyState puts
/// back, with the type, owner and tile the layer recreates the item from.
/// </summary>
public class FStateItem
{
	public int PlayerID { get; set; }
	public FPoint2 Point { get; set; }
	public FItemType ItemType { get; set; }
	public bool AwardedScore { get; set; }
	public int LockHitpoints { get; set; }
}
