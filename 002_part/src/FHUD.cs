using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's interface: the stack of pages on the UI stage (bottom first; the last pushed takes
/// touches first), one instance of each page, made and initialized when first asked for, the
/// dialogs (OK, yes/no, with a picture) and the screen-wide effects (fireworks, rain).
/// A page leaves the stack when it has transitioned out (FUIPage.SignalTransitionedOut) or is
/// removed; PopPage starts its transition out.
/// </summary>
public class FHUD
{
	public const string DefaultBodyFont = FLabel.Fonts.DimboBody;
	public const string DefaultTitleFont = FLabel.Fonts.DimboBodyStroke;

	/// <summary>
	/// Puts a screen-sized collider on a dialog page, so nothing under it can be pressed.
	/// </summary>
	public static void AddScreenBlocker(FUIPage page)
	{
		FUICollider back = new FUICollider(page.Name + "Collider", false);
		back.SetSize(Futile.Screen.Width, Futile.Screen.Height);
		back.AddSimpleConstraintX(Futile.Screen.Width, null, FNode.Sides.Center, FNode.Sides.Center);
		back.AddSimpleConstraintY(Futile.Screen.Height, null, FNode.Sides.Middle, FNode.Sides.Middle);
		page.AddChild(back);
	}

	protected const string cRainPrefab = "Prefabs/FX/FXDefeat";

	protected List<FUIPage> mPages = new List<FUIPage>();
	protected FGameObjectNode mRain;

	protected FPageMainMenu mPageMainMenu;
	protected FPageMetaMap mPageMetaMap;
	protected FPageGame mPageGame;
	protected FPageObjectives mPageObjectives;
	protected FPageGameOver mPageGameOver;
	protected FPageGameOutOfTurns mPageGameOutOfTurns;
	protected FPagePause mPagePause;
	protected FPageOptions mPageOptions;
	protected FPageHelp mPageHelp;
	protected FPageAbout mPageAbout;
	protected FPageProfiles mPageProfiles;
	protected FPagePromoteItem mPagePromoteItem;
	protected FPagePurchaseItem mPagePurchaseItem;
	protected FPageRateApp mPageRateApp;
	protected FPageStore mPageStore;
	protected FPageUpgrades mPageUpgrades;
	protected FPageRequests mPageRequests;

	public FHUD()
	{
		UIStage = Futile.GetStage("UI");
	}

	/// <summary>The stage the pages are put on.</summary>
	public FStage UIStage { get; protected set; }

	// ---- Pages (made and initialized on first use) ----

	public FPageMainMenu PageMainMenu { get { return Make(ref mPageMainMenu, () => new FPageMainMenu("MainMenu")); } }
	public FPageMetaMap PageMetaMap { get { return Make(ref mPageMetaMap, () => new FPageMetaMap("MetaMap")); } }
	public FPageGame PageGame { get { return Make(ref mPageGame, () => new FPageGame()); } }
	public FPageObjectives PageObjectives { get { return Make(ref mPageObjectives, () => new FPageObjectives()); } }
	public FPageGameOver PageGameOver { get { return Make(ref mPageGameOver, () => new FPageGameOver("GameOver")); } }
	public FPageGameOutOfTurns PageGameOutOfTurns { get { return Make(ref mPageGameOutOfTurns, () => new FPageGameOutOfTurns("GameOutOfTurns")); } }
	public FPagePause PagePause { get { return Make(ref mPagePause, () => new FPagePause("Pause")); } }
	public FPageOptions PageOptions { get { return Make(ref mPageOptions, () => new FPageOptions("Options")); } }
	public FPageHelp PageHelp { get { return Make(ref mPageHelp, () => new FPageHelp()); } }
	public FPageAbout PageAbout { get { return Make(ref mPageAbout, () => new FPageAbout()); } }
	public FPageProfiles PageProfiles { get { return Make(ref mPageProfiles, () => new FPageProfiles("Profiles")); } }
	public FPagePromoteItem PagePromoteItem { get { return Make(ref mPagePromoteItem, () => new FPagePromoteItem("PromoteItem")); } }
	public FPagePurchaseItem PagePurchaseItem { get { return Make(ref mPagePurchaseItem, () => new FPagePurchaseItem("PurchaseItem")); } }
	public FPageRateApp PageRateApp { get { return Make(ref mPageRateApp, () => new FPageRateApp()); } }
	public FPageStore PageStore { get { return Make(ref mPageStore, () => new FPageStore("Store")); } }
	public FPageUpgrades PageUpgrades { get { return Make(ref mPageUpgrades, () => new FPageUpgrades("Upgrades")); } }
	public FPageRequests PageRequests { get { return Make(ref mPageRequests, () => new FPageRequests()); } }

	protected static T Make<T>(ref T page, Func<T> create) where T : FUIPage
	{
		if (page == null)
		{
			page = create();
			page.Initialize();
		}
		return page;
	}

	// ---- The page stack ----

	/// <summary>The page on top of the stack (null when none).</summary>
	public FUIPage TopPage
	{
		get
		{
			Prune();
			return mPages.Count > 0 ? mPages[mPages.Count - 1] : null;
		}
	}

	/// <summary>Whether the page is in the stack.</summary>
	public bool PageOpen(FUIPage page)
	{
		Prune();
		return page != null && mPages.Contains(page);
	}

	/// <summary>Puts the page on top (a page already in the stack moves to the top and comes in again).</summary>
	public void PushPage(FUIPage page)
	{
		if (page == null) return;
		Take(page);
		mPages.Add(page);
		UIStage.AddChild(page);
	}

	/// <summary>Puts the page just under another in the stack (on top when the other is not in it).</summary>
	public void PushPageUnder(FUIPage page, FUIPage above)
	{
		if (page == null) return;
		if (page == above || !PageOpen(above))
		{
			PushPage(page);
			return;
		}
		Take(page);
		int index = mPages.IndexOf(above);
		mPages.Insert(index, page);
		UIStage.AddChild(page);
		for (int i = index + 1; i < mPages.Count; i++)
		{
			mPages[i].MoveToTop();
		}
	}

	/// <summary>
	/// The page goes out the way it came in, and leaves the stack when it is out (at once when it has
	/// nothing to transition). Null: the top page.
	/// </summary>
	public void PopPage(FUIPage page = null)
	{
		if (page == null) page = TopPage;
		if (!PageOpen(page)) return;
		if (!page.TransitionOut())
		{
			RemovePage(page);
		}
	}

	/// <summary>Takes the page out of the stack and off the stage at once.</summary>
	public void RemovePage(FUIPage page)
	{
		if (page == null) return;
		Take(page);
	}

	/// <summary>Takes every page under this one out of the stack and off the stage.</summary>
	public void RemovePagesUnder(FUIPage page)
	{
		if (!PageOpen(page)) return;
		while (mPages[0] != page)
		{
			Take(mPages[0]);
		}
	}

	/// <summary>Every page in the stack shows what changed (Refresh).</summary>
	public void RefreshPages()
	{
		foreach (FUIPage page in mPages.ToArray())
		{
			page.Refresh();
		}
	}

	/// <summary>
	/// Closes the popups of every page in the stack (but those holding dismissingNode unless forced);
	/// returns how many closed.
	/// </summary>
	public int ClearPopups(FNode dismissingNode = null, bool force = false)
	{
		int closed = 0;
		foreach (FUIPage page in mPages.ToArray())
		{
			closed += page.ClearPopups(dismissingNode, force);
		}
		return closed;
	}

	/// <summary>The Android back key goes to the top page; false when no page handled it.</summary>
	public bool HandleAndroidBackButton()
	{
		FUIPage top = TopPage;
		return top != null && top.HandleAndroidBackButton();
	}

	protected void Take(FUIPage page)
	{
		mPages.Remove(page);
		page.SignalTransitionedOut -= HandlePageTransitionedOut;
		page.RemoveFromContainer();
		page.SignalTransitionedOut += HandlePageTransitionedOut;
	}

	protected void HandlePageTransitionedOut(FUIPage page)
	{
		mPages.Remove(page);
	}

	/// <summary>Drops pages that left the stage some other way.</summary>
	protected void Prune()
	{
		mPages.RemoveAll(page => page.Container != UIStage);
	}

	// ---- Dialogs ----

	/// <summary>A dialog with a title, text and an OK button; callback (may be null) runs once it has closed.</summary>
	public FPageOkDialog OpenOkDialog(string title, string details, Action callback,
	                                  FPageOkDialog.Styles style = FPageOkDialog.Styles.Normal,
	                                  FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade,
	                                  FPageOkDialog.AndroidBackButtonType backButton = FPageOkDialog.AndroidBackButtonType.Button0)
	{
		FPageOkDialog dialog = new FPageOkDialog("OkDialog");
		dialog.TransitionStyle = transition;
		dialog.SetupText(title, details, false);
		dialog.SetupButton(FLoc.GetString("OkButton"), callback);
		dialog.SetupBackButton(backButton);
		dialog.SetupFinalize();
		PushPage(dialog);
		return dialog;
	}

	/// <summary>A dialog with yes and no buttons; the back key answers no. Either callback may be null.</summary>
	public FPageOkDialog OpenYesNoDialog(string title, string details, string yesText, Action yes, string noText, Action no = null)
	{
		FPageOkDialog dialog = new FPageOkDialog("YesNoDialog");
		dialog.SetupText(title, details, false);
		dialog.SetupButton(yesText, yes);
		dialog.SetupButton(noText, no);
		dialog.SetupBackButton(FPageOkDialog.AndroidBackButtonType.Button1);
		dialog.SetupFinalize();
		PushPage(dialog);
		return dialog;
	}

	/// <summary>An OK dialog with a picture (the visual's node, playing animName when given) over the text.</summary>
	public FPageOkDialog OpenVisualOKDialog(FVisualDefinition visual, string animName, string title, string details,
	                                        Action callback = null,
	                                        FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Bottom,
	                                        FPageOkDialog.AndroidBackButtonType backButton = FPageOkDialog.AndroidBackButtonType.Button0,
	                                        bool flipModel = false)
	{
		FPageOkDialog dialog = new FPageOkDialog("VisualOkDialog");
		dialog.TransitionStyle = transition;
		dialog.SetupText(title, details, false);
		dialog.SetupModel(visual, animName, flipModel);
		dialog.SetupButton(FLoc.GetString("OkButton"), callback);
		dialog.SetupBackButton(backButton);
		dialog.SetupFinalize();
		PushPage(dialog);
		return dialog;
	}

	/// <summary>The next age's story: an OK dialog with the age's name and text.</summary>
	public FPageOkDialog OpenAgeUp(FAge age)
	{
		return OpenOkDialog(age.VisibleName, FLoc.Format("AgeUpDetails", age.VisibleName), null);
	}

	/// <summary>What a building with in-game upgrades can become: its popup on the game page.</summary>
	public void OpenBuildingPicker(FItem item)
	{
		FUIPopupUnit popup = PageGame.StartUnitPopup();
		if (popup != null)
		{
			popup.SetItem(item, FUnit.FPowerResults.None);
			PageGame.FinishPopup(popup);
		}
	}

	/// <summary>The friends' requests page.</summary>
	public void ShowRequests()
	{
		PushPage(PageRequests);
	}

	// ---- The level ----

	/// <summary>
	/// Loads a level again (a replay: any life was taken by the caller) and brings the game page in
	/// under the page on top, which is going out.
	/// </summary>
	public bool LoadLevel(string levelName)
	{
		if (!FApp.LoadWorld(levelName)) return false;
		RemovePage(PageGame);
		FUIPage top = TopPage;
		if (top != null)
		{
			PushPageUnder(PageGame, top);
		}
		else
		{
			PushPage(PageGame);
		}
		return true;
	}

	// ---- Screen ----

	/// <summary>The screen is taller than wide.</summary>
	public bool Portrait { get { return Futile.Screen.Height >= Futile.Screen.Width; } }

	/// <summary>Whether a stage point (origin at the screen's centre) is on the screen.</summary>
	public bool IsOnScreen(Vector2 stagePoint)
	{
		return Mathf.Abs(stagePoint.x) <= Futile.Screen.HalfWidth && Mathf.Abs(stagePoint.y) <= Futile.Screen.HalfHeight;
	}

	/// <summary>The first node of that name on the UI stage (depth first, top page first); null when none.</summary>
	public FNode GetNodeByName(string name)
	{
		return FindByName(UIStage, name);
	}

	protected static FNode FindByName(FNode node, string name)
	{
		for (int i = node.ChildCount - 1; i >= 0; i--)
		{
			FNode child = node.GetChildAt(i);
			if (child.Name == name) return child;
			FNode found = FindByName(child, name);
			if (found != null) return found;
		}
		return null;
	}

	// ---- Effects ----

	/// <summary>A short-lived effect at a stage point, over the pages.</summary>
	public void CreateFirework(Vector2 stagePoint, string prefabName)
	{
		FGameObjectNode firework = new FGameObjectNode(prefabName);
		firework.sortZ = 1000.0f;
		firework.Position = stagePoint;
		firework.BeginLifespan(1.5f);
		UIStage.AddChild(firework);
		FApp.SoundManager.PlaySoundSet("Firework");
	}

	/// <summary>Rain over the screen for that many seconds (or until StopRain).</summary>
	public void MakeItRain(float seconds)
	{
		StopRain();
		mRain = new FGameObjectNode(cRainPrefab);
		mRain.sortZ = 1000.0f;
		mRain.Position = new Vector2(0.0f, Futile.Screen.HalfHeight);
		mRain.BeginLifespan(seconds);
		UIStage.AddChild(mRain);
	}

	public void StopRain()
	{
		if (mRain != null)
		{
			mRain.RemoveFromContainer();
			mRain.Dispose();
			mRain = null;
		}
	}
}
