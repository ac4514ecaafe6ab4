using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Builds figures from the GOTrees of Resources/Data/GOTrees.xml (read when first asked for):
/// &lt;GOTree Name="Chieftain" Prefab="Prefabs/Units/Chieftain" AnimDef="Unit" AnchorX="0"
/// AnchorY="-10" Width="80" Height="80"&gt;&lt;Part Name="Hand" X="20" Y="10"/&gt;&lt;/GOTree&gt;.
/// A tree's prefab is an object (named Prefab, or the tree's name) with its Parts as child objects
/// at their places; it is made once (again if the scene destroyed it), and each build copies it.
/// Engine art is not part of the stand-in: the objects carry only names and places.
/// </summary>
public static class FGOTreeManager
{
	private const string cAsset = "Data/GOTrees";

	private static Dictionary<string, XmlElement> sTrees;
	private static Dictionary<string, GameObject> sPrefabs = new Dictionary<string, GameObject>();

	/// <summary>
	/// A new figure of the tree goTreeName for item (null for a figure off the board; the stand-in's
	/// objects have no per-item art, so it changes nothing), or null when there is no such tree.
	/// </summary>
	public static FGOTreeInstance Build(string goTreeName, FItem item)
	{
		XmlElement tree = GetTree(goTreeName);
		if (tree == null)
		{
			FLog.LogWarning("FGOTreeManager: no GOTree " + goTreeName);
			return null;
		}
		GameObject prefab;
		if (!sPrefabs.TryGetValue(goTreeName, out prefab) || prefab == null)
		{
			prefab = MakeObject(tree.GetAttrib("Prefab", goTreeName), tree);
			sPrefabs[goTreeName] = prefab;
		}

		FGOTreeInstance instance = new FGOTreeInstance();
		instance.BasePrefab = prefab;
		instance.Base = Copy(prefab);
		instance.AnchorOffset = new Vector2(tree.GetAttrib("AnchorX", 0.0f), tree.GetAttrib("AnchorY", 0.0f));
		instance.CanonicalSize = new Vector2(tree.GetAttrib("Width", FWorld.cDefaultTileSize.x), tree.GetAttrib("Height", FWorld.cDefaultTileSize.y));
		instance.AnimDef = FAnimDefManager.GetAnimDef(tree.GetAttrib("AnimDef", string.Empty));
		return instance;
	}

	/// <summary>
	/// A node showing a new figure of the tree, scaled from its canonical size to size, with its
	/// animations (null when there is no such tree). Item types and visual definitions show their
	/// GOTree figures with it.
	/// </summary>
	public static FGameObjectNode CreateNode(string goTreeName, FItem item, Vector2 size)
	{
		FGOTreeInstance instance = Build(goTreeName, item);
		if (instance == null) return null;
		FGameObjectNode node = new FGameObjectNode(instance.Base, false, instance.BasePrefab);
		node.AnimDef = instance.AnimDef;
		node.AnchorX = instance.AnchorOffset.x;
		node.AnchorY = instance.AnchorOffset.y;
		node.CanonicalSizeX = instance.CanonicalSize.x;
		node.CanonicalSizeY = instance.CanonicalSize.y;
		node.ScaleX = size.x / instance.CanonicalSize.x;
		node.ScaleY = size.y / instance.CanonicalSize.y;
		return node;
	}

	private static XmlElement GetTree(string name)
	{
		if (sTrees == null)
		{
			sTrees = new Dictionary<string, XmlElement>();
			XmlElement root = FUtil.LoadXmlAsset(cAsset);
			if (root != null)
			{
				foreach (XmlElement tree in root.GetElementsByTagName("GOTree"))
				{
					sTrees[tree.GetAttrib("Name", string.Empty)] = tree;
				}
			}
		}
		XmlElement found;
		return FUtil.Valid(name) && sTrees.TryGetValue(name, out found) ? found : null;
	}

	/// <summary>An object named name with the element's Parts (and theirs) as children.</summary>
	private static GameObject MakeObject(string name, XmlElement element)
	{
		GameObject made = new GameObject(name);
		foreach (XmlNode node in element.ChildNodes)
		{
			XmlElement part = node as XmlElement;
			if (part == null || part.Name != "Part") continue;
			GameObject child = MakeObject(part.GetAttrib("Name", string.Empty), part);
			child.transform.SetParent(made.transform);
			child.transform.localPosition = new Vector3(part.GetAttrib("X", 0.0f), part.GetAttrib("Y", 0.0f), 0.0f);
		}
		return made;
	}

	/// <summary>A copy of the object and its children, at the same local places.</summary>
	private static GameObject Copy(GameObject original)
	{
		GameObject copy = new GameObject(original.name);
		copy.transform.localPosition = original.transform.localPosition;
		for (int i = 0; i < original.transform.childCount; i++)
		{
			GameObject child = Copy(original.transform.GetChild(i).gameObject);
			child.transform.SetParent(copy.transform);
		}
		return copy;
	}
}
