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

	public FAge(int id, string name, int unlockCount)
	{
		ID = id;
		Name = name;
		UnlockCount = unlockCount;
	}
}
