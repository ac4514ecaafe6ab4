using System;

/// <summary>
/// A resource the players collect and spend (gold, food, wood, stone, turns, power). Its ID is
/// its position in the FResourceManager, which the resource buckets index by.
/// </summary>
public class FResourceType
{
	public int ID { get; protected set; }

	public string Name { get; protected set; }

	/// <summary>
	/// The most a bucket may hold of it; below 0 means no limit.
	/// </summary>
	public int Maximum { get; protected set; }

	/// <summary>
	/// The sprite of its icon with an outline, for costs on light backgrounds.
	/// </summary>
	public string StrokedIcon { get; protected set; }

	/// <summary>
	/// The resource's name on screen: the text "Resource.&lt;Name&gt;.VisibleName".
	/// </summary>
	public string VisibleName
	{
		get { return FLoc.GetString("Resource." + Name + ".VisibleName"); }
	}

	/// <summary>
	/// What stands for it on screen (its data's &lt;Visual .../&gt; child, set by its manager); null when none.
	/// </summary>
	public FVisualDefinition VisualDefinition { get; set; }

	public FResourceType(int id, string name, int maximum, string strokedIcon)
	{
		ID = id;
		Name = name;
		Maximum = maximum;
		StrokedIcon = strokedIcon;
	}
}
