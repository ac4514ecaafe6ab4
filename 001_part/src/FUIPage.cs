using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A screen or dialog of the game, which a page stack puts on the HUD stage and takes off. A page
/// builds its nodes in Initialize (and in Layout, which HandleResize runs again when the screen
/// changes size), shows its dialog node with TransitionIn from HandleAddedToStage and closes it with
/// TransitionOut: when that transition ends, the page takes itself off its container and raises
/// SignalTransitionedOut, so a stack can drop it. With DarkenLowerPages the page lays a dark quad over
/// the pages under it, faded with its transitions. It also keeps the popups it shows (StartPopup,
/// FinishPopup, ClearPopups) and per-frame work (HandleUpdate runs every frame while on stage).
/// </summary>
public class FUIPage : FNode
{
	/// <summary>
	/// How TransitionIn / TransitionOut move the dialog node: Fade (alpha), Scale, Position (between
	/// TransitionOutPosition and TransitionInPosition), ScalePosition (both), or sliding from and back
	/// to the Top, Bottom or Right of the screen.
	/// </summary>
	public enum TransitionStyles
	{
		Fade,
		Scale,
		Position,
		ScalePosition,
		Top,
		Bottom,
		Right
	}

	/// <summary>The darkness of the quad over the pages below (DarkenLowerPages) once faded in.</summary>
	protected const float cDarkenAlpha = 0.5f;
	protected const string cTapElement = "TapHint.png";

	protected LayoutStyles mLayoutStyle = LayoutStyles.NotYetLaidOut;
	protected Vector2 mLayoutScreenSize;
	protected List<FUIPopup> mPopups = new List<FUIPopup>();
	protected FSprite mDarken;
	protected FNode mTapHint;
	protected Transition mTransition;

	/// <summary>Raised once a TransitionOut has ended and the page has taken itself off its container.</summary>
	public event Action<FUIPage> SignalTransitionedOut;

	public FUIPage(string name) : base(name)
	{
		mUpdateOnStage = true;
		mLayoutScreenSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);
		DarkenLowerPages = false;
		FullScreen = false;
		TransitionStyle = TransitionStyles.Fade;
		TransitionDialogInTime = 0.3f;
		TransitionDialogOutTime = 0.3f;
		TransitionDialogInEaseType = GoEaseType.QuadOut;
		TransitionDialogOutEaseType = GoEaseType.QuadIn;
		TransitionFadeInTime = 0.3f;
		TransitionFadeOutTime = 0.3f;
	}

	// ---- Settings ----

	/// <summary>The page lays a dark quad over the pages below it while it is on stage.</summary>
	public bool DarkenLowerPages { get; set; }

	/// <summary>The page covers the whole screen, so a stack need not show the pages below it.</summary>
	public bool FullScreen { get; set; }

	public TransitionStyles TransitionStyle { get; set; }

	/// <summary>Where the dialog node rests once in, for the Position styles (in the page's space).</summary>
	public Vector2 TransitionInPosition { get; set; }

	/// <summary>Where the dialog node comes from and goes to, for the Position styles (in the page's space).</summary>
	public Vector2 TransitionOutPosition { get; set; }

	public float TransitionDialogInTime { get; set; }
	public float TransitionDialogOutTime { get; set; }
	public GoEaseType TransitionDialogInEaseType { get; set; }
	public GoEaseType TransitionDialogOutEaseType { get; set; }

	/// <summary>How long the darkening quad (and the fade sprite given to a transition) takes to fade in and out.</summary>
	public float TransitionFadeInTime { get; set; }
	public float TransitionFadeOutTime { get; set; }

	/// <summary>The style of the last Layout.</summary>
	public LayoutStyles LayoutStyle { get { return mLayoutStyle; } }

	// ---- Building and layout ----

	/// <summary>Builds the page; subclasses build their nodes after calling this. Here: the darkening quad.</summary>
	public virtual void Initialize()
	{
		mDarken = new FSprite(Name + "Darken", "WhiteSquare.png");
		mDarken.Color = new Color(0.0f, 0.0f, 0.0f, cDarkenAlpha);
		mDarken.AddConstraint(Sides.Left, null, Sides.Left, 0.0f);
		mDarken.AddConstraint(Sides.Right, null, Sides.Right, 0.0f);
		mDarken.AddConstraint(Sides.Top, null, Sides.Top, 0.0f);
		mDarken.AddConstraint(Sides.Bottom, null, Sides.Bottom, 0.0f);
	}

	/// <summary>Lays the page out in a style; subclasses set their constraints after calling this.</summary>
	public virtual void Layout(LayoutStyles style)
	{
		mLayoutStyle = style;
		mLayoutScreenSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);
	}

	/// <summary>
	/// Lays the page out again in its style when the screen changed size since the last Layout, then
	/// re-applies the constraints; a running transition keeps its place.
	/// </summary>
	public override void HandleResize()
	{
		if (mLayoutScreenSize.x != Futile.Screen.Width || mLayoutScreenSize.y != Futile.Screen.Height)
		{
			Layout(mLayoutStyle);
		}
		base.HandleResize();
		if (mTransition != null && mTransition.Running) mTransition.Apply();
	}

	/// <summary>Puts the darkening quad under the page (when set) and starts the per-frame HandleUpdate.</summary>
	public override void HandleAddedToStage()
	{
		if (mDarken != null)
		{
			if (DarkenLowerPages)
			{
				mDarken.Alpha = 1.0f;
				AddChildAtIndex(mDarken, 0);
				mDarken.HandleResize();
			}
			else
			{
				RemoveChild(mDarken);
			}
		}
		base.HandleAddedToStage();
	}

	/// <summary>
	/// Stops the per-frame HandleUpdate and a running transition: one coming in stops where it is, one
	/// going out ends its exit (OnCompleteTransitionOut and SignalTransitionedOut).
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		Transition transition = mTransition;
		bool goingOut = transition != null && transition.Running && !transition.ComingIn;
		if (transition != null) transition.Stop();
		base.HandleRemovedFromStage();
		if (goingOut) HandleTransitionComplete(transition, transition.Tween);
	}

	/// <summary>The Android back key: true when the page handled it. Here the page goes out the way it came in.</summary>
	public virtual bool HandleAndroidBackButton()
	{
		return TransitionOut();
	}

	// ---- Transitions ----

	/// <summary>
	/// Brings the node in by TransitionStyle over TransitionDialogInTime (eased by
	/// TransitionDialogInEaseType), and fades the darkening quad and the fade sprite (if any) in over
	/// TransitionFadeInTime; OnCompleteTransitionIn follows when all of it is done. A transition
	/// already running is stopped where it is.
	/// </summary>
	public void TransitionIn(FNode node, FSprite fade = null)
	{
		StartTransition(node, fade, true);
	}

	/// <summary>
	/// Takes the node out by TransitionStyle over TransitionDialogOutTime and fades the darkening quad
	/// and the fade sprite out; then OnCompleteTransitionOut takes the page off its container.
	/// </summary>
	public void TransitionOut(FNode node, FSprite fade = null)
	{
		StartTransition(node, fade, false);
	}

	/// <summary>Takes out what the last TransitionIn brought in; false when nothing came in.</summary>
	public virtual bool TransitionOut()
	{
		if (mTransition == null) return false;
		TransitionOut(mTransition.Node, mTransition.Fade);
		return true;
	}

	/// <summary>The transition in has ended. Nothing to do here: the page is in place.</summary>
	protected virtual void OnCompleteTransitionIn(AbstractGoTween tween)
	{
	}

	/// <summary>The transition out has ended: the page leaves its container, its dialog set back as it rests.</summary>
	protected virtual void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		RemoveFromContainer();
		if (mTransition != null) mTransition.Apply(1.0f, 1.0f);
	}

	private void StartTransition(FNode node, FSprite fade, bool comingIn)
	{
		if (mTransition != null) mTransition.Stop();
		Transition transition = new Transition(this, node, fade, comingIn);
		mTransition = transition;
		transition.Apply();
		transition.Tween = Go.to(transition, transition.Duration, new GoTweenConfig()
			.floatProp("Elapsed", transition.Duration)
			.onComplete(tween => HandleTransitionComplete(transition, tween)));
	}

	private void HandleTransitionComplete(Transition transition, AbstractGoTween tween)
	{
		transition.Running = false;
		if (transition.ComingIn)
		{
			OnCompleteTransitionIn(tween);
			return;
		}
		OnCompleteTransitionOut(tween);
		if (SignalTransitionedOut != null) SignalTransitionedOut(this);
	}

	/// <summary>
	/// One run of TransitionIn or TransitionOut. The tween moves Elapsed from 0 to Duration; each value
	/// places the node (eased over the dialog time) and the fades (over the fade time).
	/// </summary>
	protected class Transition
	{
		public readonly FNode Node;
		public readonly FSprite Fade;
		public readonly bool ComingIn;
		public readonly float Duration;
		public GoTween Tween;
		public bool Running = true;

		private readonly FUIPage mPage;
		private readonly TransitionStyles mStyle;
		private readonly float mDialogTime;
		private readonly float mFadeTime;
		private readonly GoEaseType mEase;
		private readonly Vector2 mRest;
		private readonly Vector2 mAway;
		private float mElapsed;

		public Transition(FUIPage page, FNode node, FSprite fade, bool comingIn)
		{
			mPage = page;
			Node = node;
			Fade = fade;
			ComingIn = comingIn;
			mStyle = page.TransitionStyle;
			mDialogTime = comingIn ? page.TransitionDialogInTime : page.TransitionDialogOutTime;
			mFadeTime = comingIn ? page.TransitionFadeInTime : page.TransitionFadeOutTime;
			mEase = comingIn ? page.TransitionDialogInEaseType : page.TransitionDialogOutEaseType;
			bool fades = fade != null || (page.mDarken != null && page.mDarken.Container == page);
			Duration = Mathf.Max(mDialogTime, fades ? mFadeTime : 0.0f);

			if (mStyle == TransitionStyles.Position || mStyle == TransitionStyles.ScalePosition)
			{
				mRest = page.TransitionInPosition;
				mAway = page.TransitionOutPosition;
				return;
			}
			mRest = node.HasConstraints() && node.CalculateExtents() ? node.Extents.center : node.Position;
			FScreen screen = Futile.Screen;
			switch (mStyle)
			{
				case TransitionStyles.Top: mAway = mRest + new Vector2(0.0f, screen.Height); break;
				case TransitionStyles.Bottom: mAway = mRest - new Vector2(0.0f, screen.Height); break;
				case TransitionStyles.Right: mAway = mRest + new Vector2(screen.Width, 0.0f); break;
				default: mAway = mRest; break;
			}
		}

		public float Elapsed
		{
			get { return mElapsed; }
			set { mElapsed = value; Apply(); }
		}

		/// <summary>Places everything for the time elapsed.</summary>
		public void Apply()
		{
			float dialog = GoTween.ease(mEase, Fraction(mDialogTime));
			float fade = Fraction(mFadeTime);
			Apply(ComingIn ? dialog : 1.0f - dialog, ComingIn ? fade : 1.0f - fade);
		}

		/// <summary>Places the node shown by that much (0 away, 1 at rest) and the fades at that alpha.</summary>
		public void Apply(float shown, float faded)
		{
			bool scales = mStyle == TransitionStyles.Scale || mStyle == TransitionStyles.ScalePosition;
			if (mStyle == TransitionStyles.Fade) Node.Alpha = shown;
			if (scales) Node.Scale = shown;
			if (mRest != mAway) Node.Position = mAway + (mRest - mAway) * shown;
			if (Fade != null) Fade.Alpha = faded;
			if (mPage.mDarken != null) mPage.mDarken.Alpha = faded;
		}

		/// <summary>Stops the tween where it is, without the completion hook.</summary>
		public void Stop()
		{
			Running = false;
			if (Tween != null) Tween.destroy();
		}

		private float Fraction(float time)
		{
			return time > 0.0f ? Mathf.Clamp01(mElapsed / time) : 1.0f;
		}
	}

	// ---- Popups ----

	/// <summary>
	/// A new popup under parent (null: the page), hidden until FinishPopup shows it once its text is set;
	/// null while a modal popup is open.
	/// </summary>
	public FUIPopup StartPopup(FNode parent = null)
	{
		foreach (FUIPopup open in mPopups)
		{
			if (open.Modal) return null;
		}
		FUIPopup popup = new FUIPopup(Name + "Popup");
		AddPopup(popup, parent);
		return popup;
	}

	/// <summary>Adds a popup made elsewhere (a subclass of FUIPopup) the way StartPopup does.</summary>
	protected void AddPopup(FUIPopup popup, FNode parent)
	{
		popup.Visible = false;
		(parent ?? this).AddChild(popup);
		mPopups.Add(popup);
		popup.SignalClosed += HandlePopupClosed;
	}

	/// <summary>Shows a popup from StartPopup.</summary>
	public void FinishPopup(FUIPopup popup)
	{
		popup.Show();
	}

	public bool HasPopups()
	{
		return mPopups.Count > 0;
	}

	/// <summary>Whether an open popup holds the node (or points at it).</summary>
	public bool HasPopupsThatContain(FNode node)
	{
		foreach (FUIPopup popup in mPopups)
		{
			if (popup.Contains(node)) return true;
		}
		return false;
	}

	/// <summary>
	/// Closes the open popups and gives their number; a popup holding the dismissing node (the one just
	/// pressed) stays open unless forced.
	/// </summary>
	public virtual int ClearPopups(FNode dismissingNode = null, bool force = false)
	{
		int closed = 0;
		foreach (FUIPopup popup in mPopups.ToArray())
		{
			if (!force && dismissingNode != null && popup.Contains(dismissingNode)) continue;
			popup.Close();
			closed++;
		}
		return closed;
	}

	private void HandlePopupClosed(FUIPopup popup)
	{
		mPopups.Remove(popup);
	}

	// ---- Hints ----

	/// <summary>
	/// Shows a tap hint at a position in the parent's space: it pops up, waits, fades and goes.
	/// With removePrevious, the hint shown before is taken away first.
	/// </summary>
	public void ShowTap(Vector2 position, FNode parent, bool removePrevious)
	{
		if (removePrevious && mTapHint != null) mTapHint.Dispose();
		FSprite tap = new FSprite(Name + "Tap", cTapElement);
		tap.Position = position;
		tap.Scale = 0.0f;
		parent.AddChild(tap);
		tap.AddAction(new FNodeActionSequence(
			new FNodeActionTweenPropertyToFloat(0.3f, "Scale", 1.0f, GoEaseType.BackOut),
			new FNodeActionDelay(1.0f),
			new FNodeActionTweenPropertyToFloat(0.4f, "Alpha", 0.0f, GoEaseType.Linear),
			new FNodeActionCallMethod(tap.Dispose)));
		mTapHint = tap;
	}
}
