using System;
using System.Xml;

/// <summary>
/// What a tool does to an item type, read from a &lt;Tool&gt; element of the type:
/// &lt;Tool Name="ToolGeneric" LootTable="" DestroyItem="true"/&gt;. LootTable (when set) is
/// rolled instead of the type's own loot.
/// </summary>
public class FToolEntry
{
	public string ToolName { get; protected set; }
	public string LootTable { get; protected set; }
	public bool DestroyItem { get; protected set; }

	public FToolEntry(XmlElement element)
	{
		ToolName = element.GetAttrib("Name", string.Empty);
		LootTable = element.GetAttrib("LootTable", string.Empty);
		DestroyItem = element.GetAttrib("DestroyItem", true);
	}
}
