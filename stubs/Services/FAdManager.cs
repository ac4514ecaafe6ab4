using UnityEngine;

/// <summary>
/// Stand-in of the ad and cross-promotion networks and the rate-this-app prompt: no ads are
/// fetched or shown; it keeps
/// the player's answer to the rate prompt so the prompt is not offered again after Yes or Never.
/// </summary>
public static class FAdManager
{
	private const string cStoreURL = "market://details?id=com.example.game";

	/// <summary>The player answered the rate prompt for good (Yes or Never).</summary>
	public static bool RateAnswered { get; private set; }

	public static void PossiblyShowAd()
	{
		Debug.Log("FAdManager: no ad (no ad network in this build)");
	}

	public static void ShowCrossPromotion()
	{
		Debug.Log("FAdManager: no cross-promotion (no promotion network in this build)");
	}

	public static void ShowUserRateDialog()
	{
		if (!RateAnswered && FApp.HUD != null && !FApp.HUD.PageRateApp.OnStage)
		{
			FApp.HUD.PushPage(FApp.HUD.PageRateApp);
		}
	}

	public static void UserRateYes()
	{
		RateAnswered = true;
		Application.OpenURL(cStoreURL);
	}

	public static void UserRateNever()
	{
		RateAnswered = true;
	}

	public static void UserRateDeclined()
	{
		Debug.Log("FAdManager: rating declined for now");
	}
}
