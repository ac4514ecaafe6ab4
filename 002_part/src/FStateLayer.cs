using System.Collections.Generic;

/// <summary>
/// One undo snapshot of the board (FWorld.AddStateLayer / UndoState): the world's counters and
/// random state, every item on a tile, and each player's score and resources.
/// </summary>
public class FStateLayer
{
	protected FStateWorld mWorld;
	protected List<FStateItem> mItems = new List<FStateItem>();
	protected List<int> mScores = new List<int>();
	protected List<int[]> mResources = new List<int[]>();

	/// <summary>
	/// Records the world as it is now.
	/// </summary>
	public void SetData()
	{
		FWorld world = FApp.World;
		mWorld = new FStateWorld();
		world.FillState(mWorld);

		mItems.Clear();
		for (int i = 0; i < world.Items.Count; ++i)
		{
			FItem item = world.Items[i];
			if (item.Alive && item.CurrentTile != null)
			{
				FStateItem s = new FStateItem();
				item.FillState(s);
				mItems.Add(s);
			}
		}

		mScores.Clear();
		mResources.Clear();
		List<FResourceType> types = FApp.ResourceManager.ResourceTypes;
		for (int p = 0; p < world.NumberPlayers; ++p)
		{
			FPlayer player = world.GetPlayer(p);
			mScores.Add(player.Score);
			int[] amounts = new int[types.Count];
			for (int r = 0; r < types.Count; ++r)
			{
				amounts[r] = player.GetResourceAmount(types[r].Name);
			}
			mResources.Add(amounts);
		}
	}

	/// <summary>
	/// Puts the world back as recorded: the items are made again on their tiles, then the
	/// counters (which making them changed) and the players are restored.
	/// </summary>
	public void Apply()
	{
		FWorld world = FApp.World;
		world.ClearAllSelection(false);
		world.DestroyItems();
		for (int i = 0; i < mItems.Count; ++i)
		{
			FStateItem s = mItems[i];
			FItem item = world.CreateItem(s.ItemType, s.Point, world.GetPlayer(s.PlayerID));
			if (item == null)
			{
				continue;
			}
			if (s.LockHitpoints > 0)
			{
				item.Lock(s.LockHitpoints);
			}
			item.ApplyState(s);
		}

		List<FResourceType> types = FApp.ResourceManager.ResourceTypes;
		for (int p = 0; p < mScores.Count && p < world.NumberPlayers; ++p)
		{
			FPlayer player = world.GetPlayer(p);
			player.Score = mScores[p];
			for (int r = 0; r < types.Count && r < mResources[p].Length; ++r)
			{
				player.AdjustResourceAmount(types[r].Name, mResources[p][r] - player.GetResourceAmount(types[r].Name));
			}
		}

		world.ApplyState(mWorld);
	}
}
