using UnityEngine;

/// <summary>
/// A tiled pattern (the dialogs' top bands, the main menu's side strips): a grid of quads each showing
/// the whole element. The first tile is centred on the node, the columns run along its x and the rows
/// along its y, and Angle turns the grid about that first tile; so at Angle 90 a grid of one column and
/// n rows lies as a band of n tiles running right from the node. The pages place the node at the centre
/// of the first tile (half the band less half a tile from the band's centre).
/// </summary>
public class FMapLevelGridTiledSprite : FQuadNode
{
	protected float mTileWidth;
	protected float mTileHeight;
	protected int mColumns;
	protected int mRows;

	public FMapLevelGridTiledSprite() : base()
	{
		Init(null, 0);
	}

	/// <summary>Degrees, clockwise: the grid's turn about the first tile (the node's rotation).</summary>
	public float Angle
	{
		get { return Rotation; }
		set { Rotation = value; }
	}

	/// <summary>
	/// The pattern: elementName's art (missing art: a blank placeholder) on tiles of tileWidth by
	/// tileHeight points, tiles.x columns by tiles.y rows.
	/// </summary>
	public void SetBackground(string elementName, float tileWidth, float tileHeight, Vector2 tiles)
	{
		mTileWidth = tileWidth;
		mTileHeight = tileHeight;
		mColumns = Mathf.Max(0, (int)tiles.x);
		mRows = Mathf.Max(0, (int)tiles.y);
		Init(Futile.AtlasManager.GetElementWithName(elementName), mColumns * mRows);
	}

	/// <summary>No pattern: the node shows nothing until SetBackground.</summary>
	public void ClearBackground()
	{
		mColumns = 0;
		mRows = 0;
		Init(null, 0);
	}

	/// <summary>The tiles' area, from the first tile (centred on the origin) up and to the right.</summary>
	public override Rect GetLocalRect()
	{
		if (mNumberOfQuadsNeeded == 0) return new Rect(0, 0, 0, 0);
		return new Rect(-mTileWidth * 0.5f, -mTileHeight * 0.5f, mColumns * mTileWidth, mRows * mTileHeight);
	}

	public override void PopulateRenderLayer()
	{
		if (mOnStage && mNumberOfQuadsNeeded > 0)
		{
			FRenderLayerSpriteAtlas layer;
			int firstQuadIndex;
			GetRenderQuadInfo(out layer, out firstQuadIndex);

			Rect uvRect = new Rect(mElement.uvBottomLeft.x, mElement.uvBottomLeft.y,
				mElement.uvTopRight.x - mElement.uvBottomLeft.x, mElement.uvTopRight.y - mElement.uvBottomLeft.y);
			for (int row = 0; row < mRows; row++)
			{
				for (int column = 0; column < mColumns; column++)
				{
					Rect tile = new Rect((column - 0.5f) * mTileWidth, (row - 0.5f) * mTileHeight, mTileWidth, mTileHeight);
					FillQuad(layer, firstQuadIndex + row * mColumns + column, tile, uvRect);
				}
			}
			layer.HandleVertsChange();
		}

		base.PopulateRenderLayer();
	}

	/// <summary>The element and the grid, e.g. "DialogPattern.png 1x3".</summary>
	public override string Describe()
	{
		if (mNumberOfQuadsNeeded == 0) return null;
		return mElement.Name + " " + mColumns + "x" + mRows;
	}
}
