using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// What stands for a thing on screen (an objective's icon, a consumable, an upgrade): an item
/// type's own visual, a GOTree figure or a sprite, as read from an element such as
/// &lt;Icon ItemType="Chieftain"/&gt;, &lt;Visual GOTree="Mammoth"/&gt; or &lt;Visual Sprite="IconFood.png"/&gt;.
/// With more than one given, the item type comes first, then the GOTree, then the sprite.
/// </summary>
public class FVisualDefinition
{
	public string Sprite { get; protected set; }

	public string ItemType { get; protected set; }

	public string GOTree { get; protected set; }

	/// <summary>The definition the element describes; null for a null element.</summary>
	public static FVisualDefinition CreateFromXmlNode(XmlElement element)
	{
		if (element == null) return null;
		FVisualDefinition def = new FVisualDefinition();
		def.SetData(element.GetAttrib("Sprite", string.Empty), element.GetAttrib("ItemType", string.Empty), element.GetAttrib("GOTree", string.Empty));
		return def;
	}

	public void SetData(string sprite, string itemType, string goTree)
	{
		Sprite = sprite ?? string.Empty;
		ItemType = itemType ?? string.Empty;
		GOTree = goTree ?? string.Empty;
	}

	/// <summary>
	/// A new node showing it, at the default tile size; null when what it names does not exist.
	/// Give it back with ReleaseNode.
	/// </summary>
	public FNode AllocateNode()
	{
		if (FUtil.Valid(ItemType))
		{
			FItemType type = FApp.ItemTypeManager.GetDefaultType(ItemType);
			return type != null ? type.CreateVisual(null, FWorld.cDefaultTileSize) : null;
		}
		if (FUtil.Valid(GOTree))
		{
			return FGOTreeManager.CreateNode(GOTree, null, FWorld.cDefaultTileSize);
		}
		return FUtil.Valid(Sprite) ? new FSprite(Sprite) : null;
	}

	/// <summary>
	/// Ends a node made by AllocateNode or an item type's CreateVisual: it leaves its container, its
	/// actions stop, and it (with a figure's object) is disposed at the end of the frame.
	/// </summary>
	public static void ReleaseNode(FNode node)
	{
		if (node != null) node.Dispose();
	}
}
