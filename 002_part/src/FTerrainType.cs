using System;

/// <summary>
/// A kind of ground a tile can have (grass, dirt, water...). Tiles and items compare terrain types
/// by reference, so each type exists once, in the FTerrainTypeManager that loaded it.
/// </summary>
public class FTerrainType
{
	/// <summary>
	/// The type's position in its manager, as tile maps store it.
	/// </summary>
	public int ID { get; protected set; }

	public string Name { get; protected set; }

	public FTerrainType(int id, string name)
	{
		ID = id;
		Name = name;
	}
}
