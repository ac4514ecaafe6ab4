using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// For the quad nodes (FQuadNode, FSprite, FLabel):
// - Redraw(shouldForceDirty, shouldUpdateDepth) runs on every stage each frame after SignalUpdate; it
//   updates the matrices and alpha, then calls RedrawInternal(shouldForceDirty, shouldUpdateDepth,
//   wasMatrixDirty, wasAlphaDirty), then the children. shouldUpdateDepth is true on the frame after
//   mStage.HandleQuadsChanged() (and when the node came on stage).
// - Override GetLocalRect() with the node's own content in its local space (a sprite's element rect,
//   a label's text rect): the screen print and the touch hit test use it.
// - Override Describe() with what the screen print shows after the rect (a label's text, a sprite's
//   element name).
// - mExtents is the constrained rect in the parent's space; HandleResize puts Position at its centre.
//   mScaleControlX / mScaleControlY say how the constraint on each axis wants the graphic sized.

/// <summary>
/// A node of the 2D scene graph: a tree with position, scale, rotation, alpha, colour and visibility,
/// the constraint layout the pages use, and node actions advanced each frame while on a stage.
/// Coordinates: origin at the screen centre, y up, in points (one point a pixel).
/// </summary>
public class FNode
{
	/// <summary>
	/// The side of a node a constraint aligns. On an axis, Center, CenterX, CenterY and Middle all mean the
	/// middle of that axis; Left/Right are X sides and Top/Bottom Y sides.
	/// </summary>
	public enum Sides
	{
		Left,
		Right,
		Top,
		Bottom,
		Center,
		CenterX,
		CenterY,
		Middle
	}

	/// <summary>
	/// How a constraint's size and offset follow the screen (FScreen.LayoutScale, the fit of the design
	/// screen into the real one). Unbound, DoNothing, NONE, IgnoreScale and WorldPoints take the values as
	/// points; SizeAndPosition, Edges, Proportionally and SetGraphicWidth scale them with the screen;
	/// InsideLimitsWhenScalingUp scales them down on a smaller screen but never up; IntScaleAndFloat
	/// scales up only by whole steps.
	/// </summary>
	public enum ScaleControls
	{
		Unbound,
		DoNothing,
		NONE,
		IgnoreScale,
		WorldPoints,
		SizeAndPosition,
		Edges,
		Proportionally,
		SetGraphicWidth,
		InsideLimitsWhenScalingUp,
		IntScaleAndFloat
	}

	/// <summary>The arrangement a page lays itself out in (passed to the pages' Layout).</summary>
	public enum LayoutStyles
	{
		NotYetLaidOut,
		Portrait,
		PortraitMid,
		PortraitWide,
		PhonePortrait,
		LandscapeSplit,
		Wide,
		Full,
		AspectFit,
		Horizontal,
		Vertical,
		TopCenter,
		WithinParentBounds
	}

	/// <summary>One side of this node held to a side of another node (null: the parent).</summary>
	protected class Constraint
	{
		public Sides Side;
		public FNode RelativeTo;
		public Sides RelativeSide;
		public float Offset;
		public ScaleControls ScaleControl;
	}

	/// <summary>The constraints on one axis: a size with one aligned side, or two sides.</summary>
	protected class AxisConstraint
	{
		public bool HasSize;
		public float Size;
		public List<Constraint> Pins = new List<Constraint>();
	}

	protected string mName;
	protected FNode mContainer;
	protected List<FNode> mChildNodes = new List<FNode>();
	protected FStage mStage;
	protected bool mOnStage;
	protected bool mIsDisposed;

	protected Vector2 mPosition;
	protected float mScaleX = 1.0f;
	protected float mScaleY = 1.0f;
	protected float mRotation;
	protected float mSkewX;
	/// <summary>Set by nodes whose HandleUpdate runs each frame while they are on stage.</summary>
	protected bool mUpdateOnStage;
	private bool mUpdating;
	protected float mAlpha = 1.0f;
	protected Color mColor = Color.white;
	protected Color mAdditiveTintColor = Color.clear;
	protected bool mVisible = true;
	protected float mSortZ;
	protected bool mShouldSortByZ;

	protected bool mMatrixIsDirty = true;
	protected bool mAlphaIsDirty = true;
	protected FMatrix mMatrix = new FMatrix();
	protected FMatrix mConcatenatedMatrix = new FMatrix();
	protected float mConcatenatedAlpha = 1.0f;
	protected Color mConcatenatedColor = Color.white;
	protected Vector4 mConcatenatedAdditiveTintColor;

	protected AxisConstraint mConstraintX;
	protected AxisConstraint mConstraintY;
	protected Rect mExtents;
	protected ScaleControls mScaleControlX = ScaleControls.Unbound;
	protected ScaleControls mScaleControlY = ScaleControls.Unbound;

	protected List<FNodeAction> mActions = new List<FNodeAction>();
	protected float mAnimSpeed = 1.0f;
	private int mActionsFrame = -1;

	public FNode() : this(string.Empty) {}

	public FNode(string name)
	{
		mName = name;
	}

	public string Name
	{
		get { return mName; }
		set { mName = value; }
	}

	public FNode Container { get { return mContainer; } }
	public bool OnStage { get { return mOnStage; } }
	public int ChildCount { get { return mChildNodes.Count; } }
	public FNode GetChildAt(int index) { return mChildNodes[index]; }

	// ---- Transform, alpha, colour ----

	public Vector2 Position
	{
		get { return mPosition; }
		set { mPosition = value; mMatrixIsDirty = true; }
	}

	/// <summary>Both scales at once; reads ScaleX.</summary>
	public float Scale
	{
		get { return mScaleX; }
		set { mScaleX = value; mScaleY = value; mMatrixIsDirty = true; }
	}

	public float ScaleX
	{
		get { return mScaleX; }
		set { mScaleX = value; mMatrixIsDirty = true; }
	}

	public float ScaleY
	{
		get { return mScaleY; }
		set { mScaleY = value; mMatrixIsDirty = true; }
	}

	/// <summary>Degrees, clockwise.</summary>
	public float Rotation
	{
		get { return mRotation; }
		set { mRotation = value; mMatrixIsDirty = true; }
	}

	/// <summary>Degrees: the node leans sideways, its top moving along x.</summary>
	public float SkewX
	{
		get { return mSkewX; }
		set { mSkewX = value; mMatrixIsDirty = true; }
	}

	public float Alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); mAlphaIsDirty = true; }
	}

	public virtual Color Color
	{
		get { return mColor; }
		set { mColor = value; mAlphaIsDirty = true; }
	}

	/// <summary>A colour added on top of the node's own (clear adds nothing); children add their parent's.</summary>
	public Color AdditiveTintColor
	{
		get { return mAdditiveTintColor; }
		set { mAdditiveTintColor = value; mAlphaIsDirty = true; }
	}

	public Vector4 ConcatenatedAdditiveTintColor { get { return mConcatenatedAdditiveTintColor; } }

	public bool Visible
	{
		get { return mVisible; }
		set { mVisible = value; mAlphaIsDirty = true; }
	}

	/// <summary>Drawing depth among siblings when the container sorts by z: higher draws on top.</summary>
	public float sortZ
	{
		get { return mSortZ; }
		set
		{
			mSortZ = value;
			if (mContainer != null && mContainer.mShouldSortByZ) mContainer.SortChildrenByZ();
		}
	}

	/// <summary>While set, the children are kept in sortZ order (a stable sort: equal z keep their order).</summary>
	public bool ShouldSortByZ
	{
		get { return mShouldSortByZ; }
		set
		{
			mShouldSortByZ = value;
			if (value) SortChildrenByZ();
		}
	}

	protected void SortChildrenByZ()
	{
		List<FNode> sorted = new List<FNode>(mChildNodes);
		mChildNodes.Clear();
		foreach (FNode child in SortStable(sorted)) mChildNodes.Add(child);
		if (mStage != null) mStage.HandleQuadsChanged();
	}

	private static IEnumerable<FNode> SortStable(List<FNode> nodes)
	{
		return System.Linq.Enumerable.OrderBy(nodes, n => n.mSortZ);
	}

	// ---- Tree ----

	public void AddChild(FNode node)
	{
		AddChildAtIndex(node, mChildNodes.Count);
	}

	protected void AddChildAtIndex(FNode node, int index)
	{
		if (node.mContainer == this)
		{
			mChildNodes.Remove(node);
		}
		else if (node.mContainer != null)
		{
			node.mContainer.RemoveChild(node);
		}
		mChildNodes.Insert(Math.Min(index, mChildNodes.Count), node);
		node.mContainer = this;
		node.mMatrixIsDirty = true;
		node.mAlphaIsDirty = true;
		if (mShouldSortByZ) SortChildrenByZ();
		if (mOnStage && !node.mOnStage)
		{
			node.SetStage(mStage);
			// Laid out once for the whole subtree, before it is on stage and a page's transition scales it.
			node.HandleResize();
			node.HandleAddedToStage();
		}
		else if (mStage != null)
		{
			mStage.HandleQuadsChanged();
		}
	}

	/// <summary>Does nothing when the node is not a child of this one.</summary>
	public void RemoveChild(FNode node)
	{
		if (node == null || node.mContainer != this) return;
		mChildNodes.Remove(node);
		node.mContainer = null;
		if (node.mOnStage)
		{
			node.HandleRemovedFromStage();
			node.SetStage(null);
		}
		if (mStage != null) mStage.HandleQuadsChanged();
	}

	public void RemoveFromContainer()
	{
		if (mContainer != null) mContainer.RemoveChild(this);
	}

	/// <summary>Moves the node to the end of its container's children, so it draws and takes touches on top.</summary>
	public void MoveToTop()
	{
		if (mContainer != null) mContainer.AddChildAtIndex(this, mContainer.mChildNodes.Count);
	}

	public void MoveToBottom()
	{
		if (mContainer != null) mContainer.AddChildAtIndex(this, 0);
	}

	protected void SetStage(FStage stage)
	{
		mStage = stage;
		foreach (FNode child in mChildNodes) child.SetStage(stage);
	}

	/// <summary>
	/// Called when the node (with its children) comes onto a stage, and passed to the children, after
	/// AddChild has laid the subtree out with HandleResize.
	/// </summary>
	public virtual void HandleAddedToStage()
	{
		mOnStage = true;
		if (mUpdateOnStage && !mUpdating)
		{
			mUpdating = true;
			Futile.Instance.SignalUpdate += HandleUpdate;
		}
		mMatrixIsDirty = true;
		mAlphaIsDirty = true;
		if (mActions.Count > 0) Futile.RegisterActionNode(this);
		foreach (FNode child in mChildNodes.ToArray())
		{
			// A child added while this node was coming on stage takes its stage here.
			if (!child.mOnStage)
			{
				child.SetStage(mStage);
				child.HandleAddedToStage();
			}
		}
		if (mStage != null) mStage.HandleQuadsChanged();
	}

	/// <summary>Called when the node leaves its stage; touches it held are cancelled.</summary>
	public virtual void HandleRemovedFromStage()
	{
		mOnStage = false;
		if (mUpdating)
		{
			mUpdating = false;
			Futile.Instance.SignalUpdate -= HandleUpdate;
		}
		Futile.Touches.HandleNodeRemoved(this);
		foreach (FNode child in mChildNodes.ToArray())
		{
			if (child.mOnStage) child.HandleRemovedFromStage();
		}
	}

	/// <summary>
	/// Per-frame work of a node. Nodes that need it set mUpdateOnStage, so it runs each frame while they
	/// are on stage, or subscribe it to Futile.Instance.SignalUpdate themselves; the base advances the node's actions, which Futile also
	/// does each frame for every node with actions.
	/// </summary>
	protected virtual void HandleUpdate()
	{
		AdvanceActions(Time.deltaTime);
	}

	/// <summary>
	/// The screen size changed (or a page re-laid itself out): re-applies the constraints and passes the
	/// call to the children.
	/// </summary>
	public virtual void HandleResize()
	{
		if (HasConstraints() && CalculateExtents()) Position = mExtents.center;
		ResizeChildren();
	}

	public void ResizeChildren()
	{
		foreach (FNode child in mChildNodes.ToArray()) child.HandleResize();
	}

	/// <summary>Asks the node to bring its content up to date; the base passes it to the children.</summary>
	public virtual void Refresh()
	{
		foreach (FNode child in mChildNodes.ToArray()) child.Refresh();
	}

	/// <summary>The first node of type T in this subtree (this node included), depth first.</summary>
	public T FindNodeOfType<T>() where T : FNode
	{
		if (this is T) return (T)this;
		foreach (FNode child in mChildNodes)
		{
			T found = child.FindNodeOfType<T>();
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>Takes the node off its container, stops its actions and disposes it at the end of the frame.</summary>
	public void Dispose()
	{
		if (mIsDisposed) return;
		mIsDisposed = true;
		StopAllActions();
		RemoveFromContainer();
		Futile.QueueDelayedDispose(this);
	}

	/// <summary>Runs at the end of the frame of Dispose: disposes the children and lets go of them.</summary>
	public virtual void DelayedDispose()
	{
		foreach (FNode child in mChildNodes.ToArray())
		{
			child.mIsDisposed = true;
			child.StopAllActions();
			child.DelayedDispose();
		}
		mChildNodes.Clear();
	}

	/// <summary>The node disposes itself after that many seconds (as an action, so it runs while on stage).</summary>
	public void BeginLifespan(float seconds)
	{
		AddAction(new FNodeActionSequence(new FNodeActionDelay(seconds), new FNodeActionCallMethod(Dispose)));
	}

	/// <summary>
	/// The speed the node's animations and actions run at (1 normal); with recursive, the children's too.
	/// </summary>
	public virtual void SetAnimSpeed(float speed, bool recursive = false)
	{
		mAnimSpeed = speed;
		if (recursive)
		{
			foreach (FNode child in mChildNodes) child.SetAnimSpeed(speed, true);
		}
	}

	// ---- Actions ----

	/// <summary>Starts an action on this node; actions advance each frame while the node is on a stage.</summary>
	public void AddAction(FNodeAction action)
	{
		action.Begin(this);
		mActions.Add(action);
		if (mOnStage) Futile.RegisterActionNode(this);
	}

	/// <summary>Drops the node's actions; each is told it was stopped (see FNodeActionCallMethod).</summary>
	public void StopAllActions()
	{
		FNodeAction[] stopped = mActions.ToArray();
		mActions.Clear();
		foreach (FNodeAction action in stopped) action.Stop();
	}

	public bool HasActions { get { return mActions.Count > 0; } }

	/// <summary>Advances every action by the time (times the anim speed); finished ones are dropped.</summary>
	public void AdvanceActions(float deltaTime)
	{
		// Both Futile's action pass and HandleUpdate advance actions; only the first call of a frame counts.
		if (!mOnStage || mActions.Count == 0 || mActionsFrame == Time.frameCount) return;
		mActionsFrame = Time.frameCount;
		foreach (FNodeAction action in mActions.ToArray())
		{
			if (!mActions.Contains(action)) continue;
			if (action.Advance(deltaTime * mAnimSpeed)) mActions.Remove(action);
		}
	}

	// ---- Matrices and points ----

	/// <summary>
	/// Rebuilds the local matrix from position, scale and rotation. Redraw calls it after the
	/// concatenated matrix is worked out, so overrides may build content matrices on that.
	/// </summary>
	protected virtual void UpdateLocalMatrix()
	{
		mMatrix.SetScaleThenRotate(mPosition.x, mPosition.y, mScaleX, mScaleY, mRotation * Mathf.Deg2Rad, mSkewX * Mathf.Deg2Rad);
	}

	/// <summary>The matrix from this node's space to the stage's (global) space, worked out now.</summary>
	public FMatrix GetConcatenatedMatrixNow()
	{
		FMatrix local = new FMatrix();
		local.SetScaleThenRotate(mPosition.x, mPosition.y, mScaleX, mScaleY, mRotation * Mathf.Deg2Rad, mSkewX * Mathf.Deg2Rad);
		if (mContainer == null) return local;
		FMatrix result = new FMatrix();
		result.ConcatAndCopyValues(local, mContainer.GetConcatenatedMatrixNow());
		return result;
	}

	/// <summary>A point of this node's space in the stage's (global) space.</summary>
	public Vector2 LocalToGlobal(Vector2 localPoint)
	{
		return GetConcatenatedMatrixNow().GetNewTransformedVector(localPoint);
	}

	public Vector2 GlobalToLocal(Vector2 globalPoint)
	{
		return GetConcatenatedMatrixNow().GetInverse().GetNewTransformedVector(globalPoint);
	}

	/// <summary>A point of this node's space in screen pixels (origin bottom-left, y up, as the engine's touches).</summary>
	public Vector2 LocalToScreen(Vector2 localPoint)
	{
		return Futile.Screen.GlobalToScreen(LocalToGlobal(localPoint));
	}

	public Vector2 ScreenToLocal(Vector2 screenPoint)
	{
		return GlobalToLocal(Futile.Screen.ScreenToGlobal(screenPoint));
	}

	private void UpdateMatrices()
	{
		mMatrixIsDirty = false;
		mMatrix.SetScaleThenRotate(mPosition.x, mPosition.y, mScaleX, mScaleY, mRotation * Mathf.Deg2Rad, mSkewX * Mathf.Deg2Rad);
		if (mContainer != null) mConcatenatedMatrix.ConcatAndCopyValues(mMatrix, mContainer.mConcatenatedMatrix);
		else mConcatenatedMatrix.CopyValues(mMatrix);
		// After the concatenated matrix, so overrides (FLabel) can build on it.
		UpdateLocalMatrix();
	}

	/// <summary>
	/// Updates the matrix and alpha where dirty (or the parent's were), calls RedrawInternal, then the
	/// children. The stage calls it each frame.
	/// </summary>
	public virtual void Redraw(bool shouldForceDirty, bool shouldUpdateDepth)
	{
		bool wasMatrixDirty = mMatrixIsDirty || shouldForceDirty;
		bool wasAlphaDirty = mAlphaIsDirty || shouldForceDirty;
		if (wasMatrixDirty) UpdateMatrices();
		if (wasAlphaDirty)
		{
			mAlphaIsDirty = false;
			float parentAlpha = mContainer != null ? mContainer.mConcatenatedAlpha : 1.0f;
			Color parentColor = mContainer != null ? mContainer.mConcatenatedColor : Color.white;
			Vector4 parentTint = mContainer != null ? mContainer.mConcatenatedAdditiveTintColor : new Vector4(0, 0, 0, 0);
			mConcatenatedAlpha = parentAlpha * mAlpha * (mVisible ? 1.0f : 0.0f);
			mConcatenatedColor = parentColor * mColor;
			mConcatenatedAdditiveTintColor = new Vector4(parentTint.x + mAdditiveTintColor.r, parentTint.y + mAdditiveTintColor.g, parentTint.z + mAdditiveTintColor.b, parentTint.w + mAdditiveTintColor.a);
		}
		RedrawInternal(shouldForceDirty, shouldUpdateDepth, wasMatrixDirty, wasAlphaDirty);
		if (mMatrixIsDirty)
		{
			// The node resized itself while redrawing (a label shrinking to fit): it fills its quads
			// again at the new size, so they match it this frame.
			UpdateMatrices();
			wasMatrixDirty = true;
			RedrawInternal(false, false, true, false);
		}
		foreach (FNode child in mChildNodes.ToArray())
		{
			child.Redraw(shouldForceDirty || wasMatrixDirty || wasAlphaDirty, shouldUpdateDepth);
		}
	}

	/// <summary>
	/// The node's own redraw after its matrix and alpha are up to date. A plain node has no mesh, so
	/// there is nothing to do; quad nodes fill their quads here.
	/// </summary>
	public virtual void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
	{
	}

	/// <summary>
	/// The node's own content in its local space: the constrained extents (around the node's origin, in
	/// its scaled units) when it has constraints, else an empty rect at its origin. Quad nodes override it
	/// with their graphic.
	/// </summary>
	public virtual Rect GetLocalRect()
	{
		if (HasConstraints())
		{
			float w = mScaleX != 0 ? mExtents.width / Mathf.Abs(mScaleX) : 0;
			float h = mScaleY != 0 ? mExtents.height / Mathf.Abs(mScaleY) : 0;
			return new Rect(-w * 0.5f, -h * 0.5f, w, h);
		}
		return new Rect(0, 0, 0, 0);
	}

	/// <summary>What the screen print shows after the node's rect (a label's text, a sprite's element); null: nothing.</summary>
	public virtual string Describe()
	{
		return null;
	}

	/// <summary>The node's local rect in screen pixels (origin bottom-left, y up): the bounds of its four corners.</summary>
	public Rect GetScreenRect()
	{
		Rect local = GetLocalRect();
		FMatrix matrix = GetConcatenatedMatrixNow();
		Vector2[] corners =
		{
			new Vector2(local.xMin, local.yMin), new Vector2(local.xMax, local.yMin),
			new Vector2(local.xMin, local.yMax), new Vector2(local.xMax, local.yMax)
		};
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		foreach (Vector2 corner in corners)
		{
			Vector2 p = Futile.Screen.GlobalToScreen(matrix.GetNewTransformedVector(corner));
			minX = Mathf.Min(minX, p.x);
			minY = Mathf.Min(minY, p.y);
			maxX = Mathf.Max(maxX, p.x);
			maxY = Mathf.Max(maxY, p.y);
		}
		return new Rect(minX, minY, maxX - minX, maxY - minY);
	}

	// ---- Constraints ----

	/// <summary>
	/// Sizes the node on X to size and holds its side at relativeTo's relativeSide plus offset (null
	/// relativeTo: the parent). The other node's side comes first, as the pages write it: (h, title,
	/// Bottom, Top, -5) puts this node's top 5 under the title's bottom. Replaces the node's X
	/// constraints.
	/// </summary>
	public void AddSimpleConstraintX(float size, FNode relativeTo, Sides relativeSide, Sides side, float offset = 0.0f, ScaleControls scaleControl = ScaleControls.Unbound)
	{
		mConstraintX = MakeSimple(size, relativeTo, side, relativeSide, offset, scaleControl);
		mScaleControlX = scaleControl;
	}

	/// <summary>As AddSimpleConstraintX, on Y.</summary>
	public void AddSimpleConstraintY(float size, FNode relativeTo, Sides relativeSide, Sides side, float offset = 0.0f, ScaleControls scaleControl = ScaleControls.Unbound)
	{
		mConstraintY = MakeSimple(size, relativeTo, side, relativeSide, offset, scaleControl);
		mScaleControlY = scaleControl;
	}

	private static AxisConstraint MakeSimple(float size, FNode relativeTo, Sides side, Sides relativeSide, float offset, ScaleControls scaleControl)
	{
		AxisConstraint axis = new AxisConstraint();
		axis.HasSize = true;
		axis.Size = size;
		axis.Pins.Add(new Constraint { Side = side, RelativeTo = relativeTo, RelativeSide = relativeSide, Offset = offset, ScaleControl = scaleControl });
		return axis;
	}

	/// <summary>
	/// Holds one side of the node at relativeTo's relativeSide plus offset (null relativeTo: the parent).
	/// Two sides on an axis give the node's size on it; a size from AddSimpleConstraint on that axis is
	/// replaced. A constraint on a side already held replaces the old one.
	/// </summary>
	public void AddConstraint(Sides side, FNode relativeTo, Sides relativeSide, float offset, ScaleControls scaleControl = ScaleControls.Unbound)
	{
		bool isX = IsXSide(side, relativeSide);
		AxisConstraint axis = isX ? mConstraintX : mConstraintY;
		if (axis == null || axis.HasSize) axis = new AxisConstraint();
		axis.Pins.RemoveAll(c => c.Side == side);
		if (axis.Pins.Count >= 2) axis.Pins.RemoveAt(0);
		axis.Pins.Add(new Constraint { Side = side, RelativeTo = relativeTo, RelativeSide = relativeSide, Offset = offset, ScaleControl = scaleControl });
		if (isX) { mConstraintX = axis; mScaleControlX = scaleControl; }
		else { mConstraintY = axis; mScaleControlY = scaleControl; }
	}

	private static bool IsXSide(Sides side, Sides relativeSide)
	{
		if (side == Sides.Left || side == Sides.Right || side == Sides.CenterX) return true;
		if (side == Sides.Top || side == Sides.Bottom || side == Sides.CenterY || side == Sides.Middle) return false;
		return relativeSide == Sides.Left || relativeSide == Sides.Right || relativeSide == Sides.CenterX;
	}

	public bool HasConstraints()
	{
		return mConstraintX != null || mConstraintY != null;
	}

	/// <summary>The rect the constraints give, in the parent's space (valid after CalculateExtents).</summary>
	public Rect Extents { get { return mExtents; } }

	/// <summary>
	/// Works out mExtents, in the parent's space, from the constraints. An axis without constraints keeps
	/// the node's current position and its content's size. False when there are no constraints.
	/// </summary>
	public bool CalculateExtents()
	{
		if (!HasConstraints()) return false;
		Rect content = GetContentRectInParent();
		float xMin = content.xMin, xMax = content.xMax, yMin = content.yMin, yMax = content.yMax;
		if (mConstraintX != null) SolveAxis(mConstraintX, true, ref xMin, ref xMax);
		if (mConstraintY != null) SolveAxis(mConstraintY, false, ref yMin, ref yMax);
		mExtents = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
		return true;
	}

	/// <summary>The node's own content rect (without constraints) in the parent's space, axis aligned.</summary>
	private Rect GetContentRectInParent()
	{
		AxisConstraint savedX = mConstraintX, savedY = mConstraintY;
		mConstraintX = null;
		mConstraintY = null;
		Rect local = GetLocalRect();
		mConstraintX = savedX;
		mConstraintY = savedY;
		return new Rect(mPosition.x + local.x * mScaleX, mPosition.y + local.y * mScaleY, local.width * mScaleX, local.height * mScaleY);
	}

	private void SolveAxis(AxisConstraint axis, bool isX, ref float min, ref float max)
	{
		if (axis.HasSize)
		{
			Constraint pin = axis.Pins[0];
			float scale = Futile.Screen.GetLayoutScale(pin.ScaleControl);
			float size = axis.Size * scale;
			float target = RelativeEdge(pin, isX) + pin.Offset * scale;
			switch (SideFraction(pin.Side))
			{
				case 0: min = target; break;
				case 1: min = target - size; break;
				default: min = target - size * 0.5f; break;
			}
			max = min + size;
			return;
		}
		float center = 0.5f * (min + max);
		float size0 = max - min;
		bool minSet = false, maxSet = false;
		foreach (Constraint pin in axis.Pins)
		{
			float scale = Futile.Screen.GetLayoutScale(pin.ScaleControl);
			float target = RelativeEdge(pin, isX) + pin.Offset * scale;
			switch (SideFraction(pin.Side))
			{
				case 0: min = target; minSet = true; break;
				case 1: max = target; maxSet = true; break;
				default: center = target; break;
			}
		}
		if (minSet && !maxSet) max = axis.Pins.Count > 1 ? 2 * center - min : min + size0;
		else if (maxSet && !minSet) min = axis.Pins.Count > 1 ? 2 * center - max : max - size0;
		else if (!minSet && !maxSet) { min = center - size0 * 0.5f; max = center + size0 * 0.5f; }
	}

	/// <summary>0 for the low side of an axis (Left, Bottom), 1 for the high side (Right, Top), 2 for the middle.</summary>
	private static int SideFraction(Sides side)
	{
		switch (side)
		{
			case Sides.Left:
			case Sides.Bottom: return 0;
			case Sides.Right:
			case Sides.Top: return 1;
			default: return 2;
		}
	}

	/// <summary>The coordinate, in this node's parent space, of the pin's side of the node it is held to.</summary>
	private float RelativeEdge(Constraint pin, bool isX)
	{
		Rect rect = RelativeRectInParent(pin.RelativeTo);
		float min = isX ? rect.xMin : rect.yMin;
		float max = isX ? rect.xMax : rect.yMax;
		switch (SideFraction(pin.RelativeSide))
		{
			case 0: return min;
			case 1: return max;
			default: return 0.5f * (min + max);
		}
	}

	/// <summary>
	/// The rect of the node a constraint refers to, in this node's parent space. For the parent (null):
	/// its own rect when it is constrained, else the screen. For another node: its rect, by way of the
	/// stage's space.
	/// </summary>
	private Rect RelativeRectInParent(FNode relativeTo)
	{
		if (relativeTo == null || relativeTo == mContainer)
		{
			FNode parent = mContainer;
			if (parent != null && parent.HasConstraints()) return parent.GetLocalRect();
			return ScreenRectIn(parent);
		}
		Rect local = relativeTo.GetLocalRect();
		FMatrix toGlobal = relativeTo.GetConcatenatedMatrixNow();
		FMatrix toParent = mContainer != null ? mContainer.GetConcatenatedMatrixNow().GetInverse() : new FMatrix();
		return TransformRect(local, toGlobal, toParent);
	}

	/// <summary>The whole screen in a node's space (the stage's space when node is null).</summary>
	private static Rect ScreenRectIn(FNode node)
	{
		FScreen screen = Futile.Screen;
		Rect global = new Rect(-screen.HalfWidth, -screen.HalfHeight, screen.Width, screen.Height);
		if (node == null) return global;
		return TransformRect(global, new FMatrix(), node.GetConcatenatedMatrixNow().GetInverse());
	}

	private static Rect TransformRect(Rect rect, FMatrix first, FMatrix second)
	{
		FMatrix both = new FMatrix();
		both.ConcatAndCopyValues(first, second);
		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		Vector2[] corners =
		{
			new Vector2(rect.xMin, rect.yMin), new Vector2(rect.xMax, rect.yMin),
			new Vector2(rect.xMin, rect.yMax), new Vector2(rect.xMax, rect.yMax)
		};
		foreach (Vector2 corner in corners)
		{
			Vector2 p = both.GetNewTransformedVector(corner);
			minX = Mathf.Min(minX, p.x);
			minY = Mathf.Min(minY, p.y);
			maxX = Mathf.Max(maxX, p.x);
			maxY = Mathf.Max(maxY, p.y);
		}
		return new Rect(minX, minY, maxX - minX, maxY - minY);
	}

	// ---- XML ----

	/// <summary>
	/// Builds a node tree from the XML file at path under Resources (without extension) and adds it to
	/// parent when one is given. Each element is a node: its tag names the node class (FNode or a class
	/// derived from it with a (string name) constructor), its attributes set the node's properties by
	/// name (name, position="x,y", scale, rotation, alpha, visible, sortZ and any other public property
	/// of a plain type), and its child elements are its children. Null when the file is missing.
	/// </summary>
	public static FNode CreateFromXmlFile(FNode parent, string path)
	{
		TextAsset asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			Debug.LogError("FNode.CreateFromXmlFile: no file " + path);
			return null;
		}
		XmlDocument document = new XmlDocument();
		document.LoadXml(asset.text);
		FNode node = CreateFromXml(document.DocumentElement);
		if (parent != null) parent.AddChild(node);
		return node;
	}

	/// <summary>
	/// The node an XML element describes, with its children. The tag names the class (FNode or a class
	/// derived from it, made with its (string name) constructor when it has one); each attribute sets the
	/// public property of that name (any case) of type string, float, int, bool, an enum or Vector2
	/// (written "x,y", as position="10,-100").
	/// </summary>
	public static FNode CreateFromXml(XmlElement element)
	{
		Type type = typeof(FNode).Assembly.GetType(element.Name);
		if (type == null || !typeof(FNode).IsAssignableFrom(type))
		{
			throw new FormatException("FNode.CreateFromXml: " + element.Name + " is not a node class");
		}
		string name = element.GetAttribute("name");
		System.Reflection.ConstructorInfo named = type.GetConstructor(new Type[] { typeof(string) });
		FNode node = named != null ? (FNode)named.Invoke(new object[] { name }) : (FNode)Activator.CreateInstance(type);
		foreach (XmlAttribute attribute in element.Attributes)
		{
			System.Reflection.PropertyInfo property = type.GetProperty(attribute.Name,
				System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
			if (property == null || !property.CanWrite)
			{
				throw new FormatException("FNode.CreateFromXml: " + element.Name + " has no property " + attribute.Name);
			}
			property.SetValue(node, ParseXmlValue(attribute.Value, property.PropertyType));
		}
		foreach (XmlNode child in element.ChildNodes)
		{
			XmlElement childElement = child as XmlElement;
			if (childElement != null) node.AddChild(CreateFromXml(childElement));
		}
		return node;
	}

	private static object ParseXmlValue(string text, Type type)
	{
		System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
		if (type == typeof(string)) return text;
		if (type == typeof(float)) return float.Parse(text, invariant);
		if (type == typeof(int)) return int.Parse(text, invariant);
		if (type == typeof(bool)) return bool.Parse(text);
		if (type.IsEnum) return Enum.Parse(type, text, true);
		if (type == typeof(Vector2))
		{
			string[] parts = text.Split(',');
			return new Vector2(float.Parse(parts[0], invariant), float.Parse(parts[1], invariant));
		}
		throw new FormatException("FNode.CreateFromXml: no reading of " + type.Name + " values");
	}

	public override string ToString()
	{
		return GetType().Name + " " + mName;
	}
}
