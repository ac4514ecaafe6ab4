using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// The board's tiles, x from the left, y from the bottom, read from a map's &lt;Tiles&gt; element:
/// one &lt;Row&gt; per line of the board, the top line first, one character per tile:
/// '.' a tile of the default terrain, '#' a hole (impassable), '|' a hole items fall through
/// (impassable, Slide). A line shorter than the board is padded with '.'; missing lines are '.'.
/// An &lt;Item Type="Berries" X="2" Y="3" TriggerName="Target1"/&gt; beside the rows places that item
/// on its tile under that name (FItem.TriggerName: the level's lessons and triggers find it); the
/// fill leaves the tile to it. It also draws the tiles on the world's stage, under the items.
/// </summary>
public class FTileMap
{
	public const char cOpen = '.';
	public const char cHole = '#';
	public const char cSlide = '|';
	public const float cTileSortZ = -100.0f;

	protected FTile[,] mTiles;
	protected FNode mNode;

	public FPoint2 Size { get; protected set; }
	public int DefaultTerrainTypeID { get; protected set; }

	/// <summary>
	/// The sprite element a tile of this terrain is drawn with.
	/// </summary>
	public static string GetSpriteName(FTerrainType type)
	{
		return "Tile" + type.Name;
	}

	/// <summary>
	/// Makes a sizeX by sizeY board of open tiles of the default terrain (at least 1x1).
	/// </summary>
	public void Allocate(int sizeX, int sizeY, int defaultTerrainTypeID)
	{
		Size = new FPoint2(Mathf.Max(1, sizeX), Mathf.Max(1, sizeY));
		DefaultTerrainTypeID = defaultTerrainTypeID;
		FTerrainType terrain = FApp.TerrainTypeManager.GetType(defaultTerrainTypeID);
		mTiles = new FTile[Size.x, Size.y];
		for (int x = 0; x < Size.x; ++x)
		{
			for (int y = 0; y < Size.y; ++y)
			{
				mTiles[x, y] = new FTile(x, y, terrain);
				mTiles[x, y].AllowPlacement = true;
			}
		}
	}

	/// <summary>
	/// Reads the rows into the allocated board (characters past its width and rows past its
	/// height are ignored), then draws it when a world is on stage.
	/// </summary>
	public void ReadXml(XmlElement element)
	{
		int y = Size.y - 1;
		foreach (XmlNode node in element.ChildNodes)
		{
			XmlElement row = node as XmlElement;
			if (row == null || row.Name != "Row")
			{
				continue;
			}
			if (y < 0)
			{
				break;
			}
			string text = row.InnerText.Trim();
			for (int x = 0; x < Size.x && x < text.Length; ++x)
			{
				FTile tile = mTiles[x, y];
				tile.Impassable = (text[x] == cHole) || (text[x] == cSlide);
				tile.Slide = (text[x] == cSlide);
				tile.AllowPlacement = !tile.Impassable;
			}
			--y;
		}
		CreateVisuals();
		foreach (XmlElement placed in element.GetElementsByTagName("Item"))
		{
			FItem item = FApp.World.CreateItem(FApp.ItemTypeManager.GetDefaultType(placed.GetAttrib("Type")), new FPoint2(placed.GetAttrib("X", 0), placed.GetAttrib("Y", 0)));
			if (item != null)
			{
				item.TriggerName = placed.GetAttrib("TriggerName", string.Empty);
			}
		}
	}

	/// <summary>
	/// Writes the &lt;Tiles&gt; element ReadXml reads under root.
	/// </summary>
	public void WriteXml(XmlDocument doc, XmlElement root)
	{
		XmlElement tiles = doc.CreateElement("Tiles");
		for (int y = Size.y - 1; y >= 0; --y)
		{
			StringBuilder text = new StringBuilder();
			for (int x = 0; x < Size.x; ++x)
			{
				FTile tile = mTiles[x, y];
				text.Append(tile.Slide ? cSlide : (tile.Impassable ? cHole : cOpen));
			}
			XmlElement row = doc.CreateElement("Row");
			row.InnerText = text.ToString();
			tiles.AppendChild(row);
		}
		root.AppendChild(tiles);
	}

	public FTile GetTile(int x, int y)
	{
		if (mTiles == null || x < 0 || y < 0 || x >= Size.x || y >= Size.y)
		{
			return null;
		}
		return mTiles[x, y];
	}

	public FTile GetTile(FPoint2 point)
	{
		return (point == null) ? null : GetTile(point.x, point.y);
	}

	/// <summary>
	/// Tints the tiles additively (highlights); clearFirst takes the tint off every other tile.
	/// </summary>
	public void AdditiveTintTiles(List<FTile> tiles, Color tint, bool clearFirst = true)
	{
		if (clearFirst)
		{
			ClearAdditiveTileTints();
		}
		for (int i = 0; i < tiles.Count; ++i)
		{
			if (tiles[i].Visual != null)
			{
				tiles[i].Visual.AdditiveTintColor = tint;
			}
		}
	}

	public void ClearAdditiveTileTints()
	{
		ForEachVisual(v => v.AdditiveTintColor = FUtil.TransparentBlack);
	}

	/// <summary>
	/// Colours the tiles (e.g. greys out where a unit can't go).
	/// </summary>
	public void ColorTiles(List<FTile> tiles, Color color)
	{
		for (int i = 0; i < tiles.Count; ++i)
		{
			if (tiles[i].Visual != null)
			{
				tiles[i].Visual.Color = color;
			}
		}
	}

	public void ClearTileColors()
	{
		ForEachVisual(v => v.Color = Color.white);
	}

	/// <summary>
	/// Places and scales the tiles' sprites for the world's tile size (after an orientation change).
	/// </summary>
	public void UpdateTileSize()
	{
		if (FApp.World == null)
		{
			return;
		}
		for (int x = 0; x < Size.x; ++x)
		{
			for (int y = 0; y < Size.y; ++y)
			{
				FSprite visual = mTiles[x, y].Visual;
				if (visual != null)
				{
					visual.Position = FApp.World.GetVisualPosition(new Vector2(x + 0.5f, y + 0.5f));
					visual.Scale = FApp.World.TileSize.x / visual.Element.sourceSize.x;
				}
			}
		}
	}

	/// <summary>
	/// One sprite per passable tile, in a node at the bottom of the world's stage.
	/// </summary>
	protected void CreateVisuals()
	{
		if (FApp.World == null || FApp.World.RenderStage == null || mNode != null)
		{
			return;
		}
		mNode = new FNode();
		mNode.sortZ = cTileSortZ;
		for (int x = 0; x < Size.x; ++x)
		{
			for (int y = 0; y < Size.y; ++y)
			{
				FTile tile = mTiles[x, y];
				if (tile.Impassable || tile.Type == null)
				{
					continue;
				}
				tile.Visual = new FSprite(GetSpriteName(tile.Type));
				mNode.AddChild(tile.Visual);
			}
		}
		FApp.World.RenderStage.AddChild(mNode);
		mNode.MoveToBottom();
		UpdateTileSize();
	}

	protected void ForEachVisual(System.Action<FSprite> action)
	{
		for (int x = 0; x < Size.x; ++x)
		{
			for (int y = 0; y < Size.y; ++y)
			{
				if (mTiles[x, y].Visual != null)
				{
					action(mTiles[x, y].Visual);
				}
			}
		}
	}
}
