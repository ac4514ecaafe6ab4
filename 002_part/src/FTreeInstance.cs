/*
 * Three plain data records, each filled by its constructor: a pair of texture names, a pair of
 * material names, and a color tied to a transform index under a root GameObject.
 */
using UnityEngine;

public class FReplaceTextureEntry 
{
	public string OldTexture;
	public string NewTexture;
	
	/// <summary>
	/// Both names are stored as given, with no null or empty checks.
	/// </summary>
	public FReplaceTextureEntry(string oldTexture, string newTexture)
	{
		OldTexture = oldTexture;
		NewTexture = newTexture;
	}
}

public class FReplaceMaterialEntry 
{
	public string OldMaterial;
	public string NewMaterial;
	
	public FReplaceMaterialEntry(string oldMaterial, string newMaterial)
	{
		OldMaterial = oldMaterial;
		NewMaterial = newMaterial;
	}
}


public class FTransformColorEntry 
{
	public int TransformIndex;
	public Color TransformColor;
	public GameObject Root;

	public FTransformColorEntry(int transformIndex, Color transformColor, GameObject root)
	{
		TransformIndex = transformIndex;
		TransformColor = transformColor;
		Root = root;
	}
}
