using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Finds the parts of a figure's object tree by name (where an anim tag spawns its effect).</summary>
public static class GameObjectExtensions
{
	/// <summary>The object itself or its first descendant, depth first, named name; null if none.</summary>
	public static GameObject FindFirstRecursive(this GameObject root, string name)
	{
		if (root == null) return null;
		if (root.name == name) return root;
		for (int i = 0; i < root.transform.childCount; i++)
		{
			GameObject found = root.transform.GetChild(i).gameObject.FindFirstRecursive(name);
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>
	/// In an object made from prefab: the part at the place the prefab's first part named name has
	/// (the same child indices down the tree), so renamed copies are still found. Null when the
	/// prefab has no such part or the object's tree differs there.
	/// </summary>
	public static GameObject FindFirstRecursiveMatchingPrefab(this GameObject root, string name, GameObject prefab)
	{
		List<int> path = new List<int>();
		if (root == null || !FindPath(prefab, name, path)) return null;
		Transform at = root.transform;
		foreach (int index in path)
		{
			if (index >= at.childCount) return null;
			at = at.GetChild(index);
		}
		return at.gameObject;
	}

	/// <summary>Fills path with the child indices from node down to its first part named name.</summary>
	private static bool FindPath(GameObject node, string name, List<int> path)
	{
		if (node == null) return false;
		if (node.name == name) return true;
		for (int i = 0; i < node.transform.childCount; i++)
		{
			path.Add(i);
			if (FindPath(node.transform.GetChild(i).gameObject, name, path)) return true;
			path.RemoveAt(path.Count - 1);
		}
		return false;
	}
}
