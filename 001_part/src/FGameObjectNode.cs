using System;
using UnityEngine;

/// <summary>
/// A node that carries an engine GameObject (an effect or an animated figure made from a prefab) and
/// keeps the object's position on the node's stage position, with sortZ as its depth. The object sits
/// at (AnchorX, AnchorY) in the node's space; CanonicalSizeX/Y is the size it was made for. A figure
/// has its animations (AnimDef); FNodeActionPlayAnimType plays them (PlayingAnimType, -1: none yet).
/// </summary>
public class FGameObjectNode : FNode
{
	protected GameObject mGameObject;
	protected GameObject mBasePrefab;
	protected float mAnchorX;
	protected float mAnchorY;
	protected float mCanonicalSizeX;
	protected float mCanonicalSizeY;

	/// <summary>A node with a new object made from the prefab of that name.</summary>
	public FGameObjectNode(string prefabName) : this(new GameObject(prefabName), false, null) {}

	/// <summary>
	/// A node carrying gameObject, or with instantiate a new object made from it (the stand-in engine
	/// copies a prefab as a new object of its name). basePrefab is the prefab the object was built from,
	/// if any.
	/// </summary>
	public FGameObjectNode(GameObject gameObject, bool instantiate, GameObject basePrefab) : base(gameObject != null ? gameObject.name : string.Empty)
	{
		mGameObject = instantiate && gameObject != null ? new GameObject(gameObject.name) : gameObject;
		mBasePrefab = basePrefab;
	}

	public GameObject GameObj { get { return mGameObject; } }
	public FAnimDef AnimDef { get; set; }
	public int PlayingAnimType { get; set; } = -1;
	public GameObject BasePrefab { get { return mBasePrefab; } }

	public float AnchorX
	{
		get { return mAnchorX; }
		set { mAnchorX = value; mMatrixIsDirty = true; }
	}

	public float AnchorY
	{
		get { return mAnchorY; }
		set { mAnchorY = value; mMatrixIsDirty = true; }
	}

	public float CanonicalSizeX
	{
		get { return mCanonicalSizeX; }
		set { mCanonicalSizeX = value; }
	}

	public float CanonicalSizeY
	{
		get { return mCanonicalSizeY; }
		set { mCanonicalSizeY = value; }
	}

	/// <summary>Moves the object to the node's stage position (its anchor), at depth sortZ.</summary>
	public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
		if (mGameObject == null || !(wasMatrixDirty || shouldForceDirty || shouldUpdateDepth)) return;
		Vector2 position = mConcatenatedMatrix.GetNewTransformedVector(new Vector2(mAnchorX, mAnchorY));
		mGameObject.transform.position = new Vector3(position.x, position.y, -mSortZ);
	}

	/// <summary>The canonical size around the anchor.</summary>
	public override Rect GetLocalRect()
	{
		if (HasConstraints()) return base.GetLocalRect();
		return new Rect(mAnchorX - mCanonicalSizeX * 0.5f, mAnchorY - mCanonicalSizeY * 0.5f, mCanonicalSizeX, mCanonicalSizeY);
	}

	public override string Describe()
	{
		string playing = PlayingAnimType >= 0 ? ", playing " + (AnimTypes)PlayingAnimType : string.Empty;
		return (mGameObject != null ? "object " + mGameObject.name : "no object") + playing;
	}

	/// <summary>Destroys the object with the node.</summary>
	public override void DelayedDispose()
	{
		base.DelayedDispose();
		if (mGameObject != null) UnityEngine.Object.Destroy(mGameObject);
		mGameObject = null;
	}
}
