using System;
using System.Xml;

/// <summary>
/// A power of an item type, read from a &lt;Power&gt; element of its type:
/// &lt;Power Mode="Manual" Target="Row" Action="Attack" Tool="ToolSpear" ItemType="Mobs"/&gt;.
/// The unit applies its Tool to the items of ItemType on the tiles Target names (the PickTarget
/// kinds let the player tap the item).
/// </summary>
public class FPowerEntry
{
	public enum Modes { Manual, Automatic };
	public enum Targets { Neighbors, Column, Row, Map, PickTargetAny, PickTargetColumn, PickTargetDirection, PickTargetLast };
	public enum Actions { Collect, Attack };

	public Modes Mode { get; protected set; }
	public Targets Target { get; protected set; }
	public Actions Action { get; protected set; }
	/// <summary>
	/// The name of the tool item type the power applies.
	/// </summary>
	public string Tool { get; protected set; }
	/// <summary>
	/// The (abstract) type of the items it reaches; empty for any.
	/// </summary>
	public string ItemType { get; protected set; }
	/// <summary>
	/// Power (the resource) a manual use costs.
	/// </summary>
	public int Cost { get; protected set; }

	public bool PickTarget
	{
		get
		{
			return (Target == Targets.PickTargetAny) || (Target == Targets.PickTargetColumn) ||
				(Target == Targets.PickTargetDirection) || (Target == Targets.PickTargetLast);
		}
	}

	public FPowerEntry(XmlElement element)
	{
		Mode = ReadEnum(element.GetAttrib("Mode", "Automatic"), Modes.Automatic);
		Target = ReadEnum(element.GetAttrib("Target", "Neighbors"), Targets.Neighbors);
		Action = ReadEnum(element.GetAttrib("Action", "Collect"), Actions.Collect);
		Tool = element.GetAttrib("Tool", "ToolGeneric");
		ItemType = element.GetAttrib("ItemType", string.Empty);
		Cost = element.GetAttrib("Cost", (Mode == Modes.Manual) ? 1 : 0);
	}

	/// <summary>
	/// The named value of T, or fallback for a name it does not have.
	/// </summary>
	protected static T ReadEnum<T>(string name, T fallback) where T : struct
	{
		T value;
		return Enum.TryParse(name, out value) ? value : fallback;
	}

	/// <summary>
	/// The tool item type the unit uses for this power, or null when it is unknown.
	/// </summary>
	public FItemType GetToolType(FUnit unit)
	{
		return FApp.ItemTypeManager.GetDefaultType(Tool);
	}
}
