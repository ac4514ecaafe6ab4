using System;

/// <summary>
/// The board's own side (trees, rocks, the items that fall in): it makes no moves, so its turn
/// ends as it starts.
/// </summary>
public class FPlayerWorld : FPlayer
{
	public override Types Type { get { return Types.World; } }

	public override void StartTurn()
	{
		base.StartTurn();
		EndTurn();
	}
}
