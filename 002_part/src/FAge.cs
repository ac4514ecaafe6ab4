using System;

/// <summary>
/// An age the player's tribe can reach during a level. Ages are ranked by ID (0 is the first);
/// an age opens once UnlockCount items have been matched in the level.
/// </summary>
public class FAge
{
	public int ID { get; protected set; }

	public string Name { get; protected set; }

	/// <summary>
	/// Matched items needed before the player can advance to this age.
	/// </summary>
	public int UnlockCount { get; protected set; }

	/// <summary>
	/// The age's name on screen: the text "Age.&lt;Name&gt;.VisibleName".
	/// </summary>
	public string VisibleName
	{
		get { return FLoc.GetString("Age." + Name + ".VisibleName"); }
	}

	/// <summary>
	/// How far the level in play is towards this age: items matched over UnlockCount, 0 to 1 (1 for
	/// an age open from the start; 0 with no level in play).
	/// </summary>
	public float GetProgress()
	{
		if (UnlockCount <= 0)
		{
			return 1.0f;
		}
		if (FApp.World == null)
		{
			return 0.0f;
		}
		return Math.Min(1.0f, Math.Max(0.0f, (float)FApp.World.NumberItemsMatched / UnlockCount));
	}

	public FAge(int id, string name, int unlockCount)
	{
		ID = id;
		Name = name;
		UnlockCount = unlockCount;
	}
}
