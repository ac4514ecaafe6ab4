using System;
using UnityEngine;

/// <summary>
/// A small box of text a page shows near a node or a touch (FUIPage.StartPopup, SetString,
/// FUIPage.FinishPopup): an optional title, the details and an optional button that closes it. It
/// pops out of the point it refers to, closes by itself after Timeout seconds (when DoTimeout), and
/// shrinks away when closed. A modal popup lays a collider over the whole screen under its box, so
/// nothing below it can be pressed.
/// </summary>
public class FUIPopup : FNode
{
	protected const float cWidth = 440.0f;
	protected const float cPadding = 20.0f;
	protected const float cGap = 10.0f;
	protected const float cTitleHeight = 44.0f;
	protected const float cDetailsHeight = 110.0f;
	protected const float cButtonHeight = 72.0f;
	protected const float cButtonWidth = 200.0f;
	protected const float cScreenMargin = 10.0f;
	protected const float cShowTime = 0.25f;
	protected const float cCloseTime = 0.15f;
	protected const float cFlashTime = 0.5f;

	protected FNode mNode;
	protected bool mAtNode;
	protected Vector2 mPoint;
	protected Vector2 mFrom;
	protected bool mAbove;
	protected bool mBelow;
	protected string mTitle = string.Empty;
	protected string mDetails = string.Empty;
	protected string mButtonText = string.Empty;
	protected bool mClosed;

	/// <summary>Raised when the popup starts to close.</summary>
	public event Action<FUIPopup> SignalClosed;

	public FUIPopup(string name) : base(name)
	{
		DoTimeout = true;
		Timeout = 3.0f;
	}

	/// <summary>The popup closes by itself Timeout seconds after it shows.</summary>
	public bool DoTimeout { get; set; }
	public float Timeout { get; set; }

	/// <summary>Nothing outside the popup can be pressed while it is open.</summary>
	public bool Modal { get; set; }

	/// <summary>The node the popup refers to flashes while the popup is open.</summary>
	public bool FlashNode { get; set; }

	/// <summary>
	/// The node the popup refers to is kept above the popup (and its modal collider), so the button a
	/// forced flow asks for can still be pressed.
	/// </summary>
	public bool DoForcedFlowButtonLayout { get; set; }

	/// <summary>Points the popup at the item's visual.</summary>
	public void SetItem(FItem item, string title, string details, string buttonText)
	{
		SetString(item.MainVisual, true, Vector2.zero, title, details, buttonText, true, false);
	}

	/// <summary>
	/// The text of a popup about a node. atNode: the popup is placed at the node, moved by point; else
	/// at point (a stage position, such as a touch's). above / below: the box sits over / under that
	/// place (over / under the node's edge when at the node) instead of on it. Empty title and button
	/// text leave them out.
	/// </summary>
	public void SetString(FNode node, bool atNode, Vector2 point, string title, string details, string buttonText, bool above, bool below)
	{
		mNode = node;
		mAtNode = atNode && node != null;
		mPoint = point;
		mFrom = mAtNode ? NodeRect().center : point;
		mAbove = above;
		mBelow = below;
		SetText(title, details, buttonText);
	}

	/// <summary>The text of a popup that pops out of from (a stage position) to sit at point.</summary>
	public void SetString(Vector2 from, Vector2 point, string title, string details, string buttonText)
	{
		mNode = null;
		mAtNode = false;
		mPoint = point;
		mFrom = from;
		mAbove = false;
		mBelow = false;
		SetText(title, details, buttonText);
	}

	private void SetText(string title, string details, string buttonText)
	{
		mTitle = title ?? string.Empty;
		mDetails = details ?? string.Empty;
		mButtonText = buttonText ?? string.Empty;
	}

	/// <summary>Whether the node is the popup, inside it, or the node (or inside the node) it refers to.</summary>
	public bool Contains(FNode node)
	{
		for (FNode n = node; n != null; n = n.Container)
		{
			if (n == this || (mNode != null && n == mNode)) return true;
		}
		return false;
	}

	/// <summary>Builds the box from the text, places it on screen and pops it out (FUIPage.FinishPopup).</summary>
	public void Show()
	{
		float height = cPadding * 2 + cDetailsHeight;
		if (mTitle.Length > 0) height += cTitleHeight + cGap;
		if (mButtonText.Length > 0) height += cButtonHeight + cGap;

		if (Modal)
		{
			FUICollider blocker = new FUICollider(Name + "Blocker");
			blocker.SetSize(Futile.Screen.Width, Futile.Screen.Height);
			AddChild(blocker);
		}

		FSlicedSprite background = new FSlicedSprite("DialogBG02.png");
		background.AddConstraint(Sides.Left, null, Sides.Left, 0.0f);
		background.AddConstraint(Sides.Right, null, Sides.Right, 0.0f);
		background.AddConstraint(Sides.Top, null, Sides.Top, 0.0f);
		background.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f);
		AddChild(background);

		float top = -cPadding;
		if (mTitle.Length > 0)
		{
			FLabel title = new FLabel(FLabel.Fonts.DimboBody, mTitle);
			title.PointSize = 36.0f;
			title.ShrinkToFitContainer(true, 36.0f);
			title.AddSimpleConstraintX(cWidth - cPadding * 2, null, Sides.CenterX, Sides.CenterX);
			title.AddSimpleConstraintY(cTitleHeight, null, Sides.Top, Sides.Top, top);
			AddChild(title);
			top -= cTitleHeight + cGap;
		}

		FLabel details = new FLabel(FLabel.Fonts.DimboBody, mDetails);
		details.PointSize = 30.0f;
		details.ClipAndWrap(true);
		details.ShrinkToFitContainer(true, 30.0f);
		details.AddSimpleConstraintX(cWidth - cPadding * 2, null, Sides.CenterX, Sides.CenterX);
		details.AddSimpleConstraintY(cDetailsHeight, null, Sides.Top, Sides.Top, top);
		AddChild(details);

		if (mButtonText.Length > 0)
		{
			FUIButton button = new FUIButton(Name + "Button");
			button.SetBackground("ButtonConfirm.png");
			button.SetText(mButtonText, FLabel.Fonts.DimboBodyStroke, 36.0f);
			button.HandleRelease += (b, touch) => Close();
			button.AddSimpleConstraintX(cButtonWidth, null, Sides.CenterX, Sides.CenterX);
			button.AddSimpleConstraintY(cButtonHeight, null, Sides.Bottom, Sides.Bottom, cPadding);
			AddChild(button);
		}

		Place(height);
		Visible = true;

		if (mNode != null && DoForcedFlowButtonLayout && mNode.Container == Container) mNode.MoveToTop();
		if (mNode != null && FlashNode)
		{
			Go.to(mNode, cFlashTime, new GoTweenConfig()
				.colorProp("AdditiveTintColor", new Color(0.35f, 0.35f, 0.35f, 0.0f))
				.setIterations(-1, GoLoopType.PingPong));
		}

		Vector2 rest = Position;
		Position = Container.GlobalToLocal(mFrom);
		Scale = 0.0f;
		AddAction(new FNodeActionSpawn(
			new FNodeActionTweenPropertyToFloat(cShowTime, "Scale", 1.0f, GoEaseType.BackOut),
			new FNodeActionTweenPropertyToVector2(cShowTime, "Position", rest, GoEaseType.QuadOut)));
		if (DoTimeout) AddAction(new FNodeActionSequence(new FNodeActionDelay(Timeout), new FNodeActionCallMethod(Close)));
	}

	/// <summary>
	/// Sizes the popup to its box and puts the box where SetString asked, kept on screen, by
	/// constraints in its container's space (so its parts lay out within it).
	/// </summary>
	private void Place(float height)
	{
		FScreen screen = Futile.Screen;
		Vector2 centre = mPoint;
		float top = mPoint.y, bottom = mPoint.y;
		if (mAtNode)
		{
			Rect nodeRect = NodeRect();
			centre = nodeRect.center + mPoint;
			top = nodeRect.yMax + mPoint.y;
			bottom = nodeRect.yMin + mPoint.y;
		}
		if (mAbove) centre.y = top + cGap + height * 0.5f;
		else if (mBelow) centre.y = bottom - cGap - height * 0.5f;
		float maxX = Mathf.Max(0.0f, screen.HalfWidth - cScreenMargin - cWidth * 0.5f);
		float maxY = Mathf.Max(0.0f, screen.HalfHeight - cScreenMargin - height * 0.5f);
		centre = new Vector2(Mathf.Clamp(centre.x, -maxX, maxX), Mathf.Clamp(centre.y, -maxY, maxY));

		// A constraint to the container is measured from its rect's centre: its own rect when it is
		// constrained, else the screen's.
		Vector2 local = Container.GlobalToLocal(centre);
		Vector2 origin = Container.HasConstraints() ? Container.GetLocalRect().center : Container.GlobalToLocal(Vector2.zero);
		AddSimpleConstraintX(cWidth, null, Sides.CenterX, Sides.CenterX, local.x - origin.x);
		AddSimpleConstraintY(height, null, Sides.CenterY, Sides.CenterY, local.y - origin.y);
		HandleResize();

		// The modal collider covers the screen around the box.
		if (Modal) GetChildAt(0).Position = GlobalToLocal(Vector2.zero);
	}

	/// <summary>The node's rect in stage space.</summary>
	private Rect NodeRect()
	{
		Rect screenRect = mNode.GetScreenRect();
		Vector2 min = Futile.Screen.ScreenToGlobal(new Vector2(screenRect.xMin, screenRect.yMin));
		return new Rect(min.x, min.y, screenRect.width, screenRect.height);
	}

	/// <summary>Closes the popup: it stops the flash, tells its page and shrinks away.</summary>
	public void Close()
	{
		if (mClosed) return;
		mClosed = true;
		if (mNode != null && FlashNode)
		{
			Go.killAllTweensWithTarget(mNode);
			mNode.AdditiveTintColor = Color.clear;
		}
		if (SignalClosed != null) SignalClosed(this);
		StopAllActions();
		AddAction(new FNodeActionSequence(
			new FNodeActionTweenPropertyToFloat(cCloseTime, "Scale", 0.0f, GoEaseType.QuadIn),
			new FNodeActionCallMethod(Dispose)));
	}
}
