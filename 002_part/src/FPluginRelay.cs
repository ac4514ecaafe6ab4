/*
 * Connects engine and plugin callbacks to the game: a single persistent relay object receives
 * string-argument calls for lifecycle, version, custom-URL and status events and forwards them to
 * FApp, FVersionInfo, the HUD and other managers. Custom URLs are queued until AppInitComplete is
 * called and then routed. Item links request a signed grant from a server, and ParseItemResponse
 * checks the signature before applying packs. Update flushes pending player saves every frame, and
 * ReportBug captures the screen, exports player data and mails both with the log files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

public class FPluginRelay : MonoBehaviour
{
	/// <summary>
	/// Assigned only by Init; the static ReportBug dereferences it, so Init must run first.
	/// </summary>
	public static FPluginRelay Instance;

	/// <summary>
	/// Stays false until AppInitComplete; HandleCustomURL queues URLs in mPendingURLs while it is
	/// false.
	/// </summary>
	protected bool mReadyForURLs;

	protected List<string> mPendingURLs = new List<string>();

	/// <summary>
	/// Set by BadHashEvent when FSaveFile raises its BadHashEvent; nothing in this class clears it.
	/// </summary>
	public bool BadHashHackFlag = false;

	public static void Init()
	{
		// The relay object is created only in play mode; DontDestroyOnLoad keeps it, and its
		// pending URL queue, alive across scene loads.
		if (Application.isPlaying)
		{
			GameObject wGO = new GameObject("zPluginRelay");
			UnityEngine.Object.DontDestroyOnLoad(wGO);

			Instance = wGO.AddComponent<FPluginRelay>();

			FSaveFile.BadHashEvent += Instance.BadHashEvent;
		}

		// This check runs even outside play mode and sets the static flag for exactly these five
		// device model strings.
		if (SystemInfo.deviceModel == "Amazon KFSOWI" ||
			SystemInfo.deviceModel == "Amazon KFTHWI" ||
			SystemInfo.deviceModel == "Amazon KFTHWA" ||
			SystemInfo.deviceModel == "Amazon KFAPWI" ||
			SystemInfo.deviceModel == "Amazon KFAPWA")
		{
			mNeedsLandscapeReverseHack = true;
		}
	}

	public void BadHashEvent()
	{
		BadHashHackFlag = true;
	}

	public void Update()
	{
		// Requests raised during a frame lead to at most one RealSave call in that frame's Update.
		if (FApp.Instance != null && FApp.PlayerData != null)
		{
			if (FApp.PlayerData.NeedSave || FApp.PlayerData.QueuedSave)
			{
				FApp.PlayerData.RealSave();
			}
		}
	}

	public void OnApplicationPause(bool pause)
	{
		// Going to the background always calls WillResignActive; the in-game pause page is shown
		// only when Yodo1_Pause is set and Yodo1_Pause_Other is not.
		if (pause)
		{
			FApp.WillResignActive();
			if (Yodo1Manage.Yodo1_Pause && !Yodo1Manage.Yodo1_Pause_Other)
			{
				// Returning here avoids clearing popups and pushing a second pause page over a
				// game that is already paused.
				if (FApp.World.Paused == true)
				{
					return;
				}
				
				FApp.HUD.ClearPopups();
				FApp.World.PauseGame();
				FApp.HUD.PushPage(FApp.HUD.PagePause);
			}
		}
		else
		{
			FApp.DidBecomeActive();
		}
	}

	public void OnApplicationFocus(bool focus)
	{
	}

	public void NewsUpdated(string newsJSON)
	{
		// not implemented right now
	}

	public void SetVersionString(string versionStr)
	{
		FVersionInfo.SetVersionString(versionStr);
	}

	public void FAppConfigSaved(string unused)
	{
		FApp.ConfigSaved();
	}

	public void SetBuildNumber(string buildNumberStr)
	{
		FVersionInfo.SetBuildNumber(buildNumberStr);
	}

	public void HandleCustomURL(string url)
	{
		if (mReadyForURLs == false)
		{
			// The URL is queued unparsed; AppInitComplete replays it through this method.
			mPendingURLs.Add(url);
			return;
		}

		string wFacebookURLPrefix = "";

		string wAppURLPath = null;

		if (url.StartsWith("cavemania://"))
		{
			wAppURLPath = url.TrimPrefix("cavemania://");
		}
		else if (url.StartsWith("http://cavemania.example/"))
		{
			wAppURLPath = url.TrimPrefix("http://cavemania.example/");
		}

		if (wAppURLPath != null)
		{
			if (wAppURLPath == "AskToRate")
			{
				FAdManager.ShowUserRateDialog();
			}
			else if (wAppURLPath.StartsWith("Items/"))
			{
				// Continuing the example, "Items/abc" gives the item id "abc", which is sent to
				// the server and later compared with the response's id attribute.
				string id = wAppURLPath.TrimPrefix("Items/");
				FApp.TrackEvent("ItemsURL");

				//use a 'random' string to make the hashing more robust
				byte[] wNonceBytes = new byte[4];
				using (RandomNumberGenerator wRng = RandomNumberGenerator.Create())
				{
					wRng.GetBytes(wNonceBytes);
				}
				// Masking the sign bit makes the nonce non-negative before it is combined with the
				// player GUID.
				int wNonce = (BitConverter.ToInt32(wNonceBytes, 0) & 0x7FFFFFFF) % 2147483646;
				string wRandom = wNonce.ToString() + FApp.PlayerData.PlayerGuid;
				// The hashed value goes to the server as the r parameter and into
				// ParseItemResponse, so the expected signature depends on this request's nonce.
				wRandom = wRandom.SHA1HashToString();

				string wPath = string.Format("https://items.cavemania.example/grant/?id={0}&app=Cavemania&r={1}", id, wRandom);

				try
				{
					HTTP.Request wRequest = new HTTP.Request("GET", wPath);
					wRequest.Send((response) =>
					             {
						// The callback keeps id and wRandom from this call, so each response is
						// checked against its own request.
						ParseItemResponse(response.Text, id, wRandom);
					});
				}
				catch (System.Exception)
				{
				}
			}
		}
		// proces-ass FB URLs
		else if (url.StartsWith(wFacebookURLPrefix))
		{
			// Other URLs are treated as query strings: target_url is unescaped and parsed again,
			// and any request_ids value in it opens the requests view.
			Dictionary<string, string> wURLData = url.parseQueryString();

			if (wURLData == null)
			{
				return;
			}

			string wTargetURL;

			if (!wURLData.TryGetValue("target_url", out wTargetURL) || wTargetURL == null)
				return;

			Dictionary<string, string> wTargetQueryDict = Uri.UnescapeDataString(wTargetURL).parseQueryString();

			string wRequestIDsStr = null;

			if (wTargetQueryDict != null)
			{
				wTargetQueryDict.TryGetValue("request_ids", out wRequestIDsStr);
			}

			if (wRequestIDsStr != null)
			{
				if (FApp.HUD != null)
				{
					FApp.HUD.ShowRequests();
				}

				return;
			}
		}
		else
		{
			Application.OpenURL(url);
		}
	}

	public static void ReportBug()
	{
		// Runs DoReportBug as a coroutine on the relay, because it must wait for frames to finish
		// rendering.
		Instance.StartCoroutine(Instance.DoReportBug());
	}

	public IEnumerator DoReportBug()
	{
		int oldAntiAliasing = QualitySettings.antiAliasing;

		// With anti-aliasing on, it is switched off and one frame is allowed to render without it
		// before the capture.
		if (oldAntiAliasing != 0)
		{
			QualitySettings.antiAliasing = 0;
			yield return new WaitForEndOfFrame();
		}

		// ReadPixels reads the frame only after rendering has finished at end of frame.
		yield return new WaitForEndOfFrame();

		string wPath = Application.persistentDataPath + "/temp.png";

		// Removes any earlier screenshot; File.Delete does not throw when the file is absent.
		File.Delete(wPath);

		Texture2D tempTex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

		tempTex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		tempTex.Apply();
		byte[] pngBytes = tempTex.EncodeToPNG();
		// The temporary texture is destroyed once the PNG bytes have been taken.
		UnityEngine.Object.Destroy(tempTex);

		File.WriteAllBytes(wPath, pngBytes);

		// Restores the setting saved at the start, including after the extra frame it skipped.
		QualitySettings.antiAliasing = oldAntiAliasing;

		string body = "Comments: \n\n\n";
		body += "-------------------------------------------------------\n";

		if (FApp.World != null)
		{
			body += "Level: " + FApp.World.VisibleName + "(" + FApp.World.Name + ")" + "\n";
		}

		body += "-------------------------------------------------------\n\n";

		string subject = "Combo Bug Report -- version: " + FVersionInfo.GetVersionString() + " (" + DateTime.Now.ToString() + ")";

		List<string> wFileNameList = new List<string>();
		// Log file names come first; the exported player data file is appended after them.
		FLog.AddFilenameList(wFileNameList);

		string wPlayerXmlFilePath = Application.persistentDataPath + "/PlayerData_export.xml";

		// Writes a copy of the player data to its own path so it can be attached to the report.
		FApp.PlayerData.RealSave(wPlayerXmlFilePath);

		wFileNameList.Add(wPlayerXmlFilePath);

		FEmail.SendWithImageAndFiles("support@cavemania.example", subject, body, wPath, 0.9f, wFileNameList.ToArray());

    }

    // when the app inits, it might get a URL before it is ready to parse it
	// so this little stub is to save the URL and run it later when ready
	public void AppInitComplete()
	{
		// The flag is set before replaying so that HandleCustomURL handles each URL instead of
		// adding it back to the list being enumerated.
		mReadyForURLs = true;

		foreach (string url in mPendingURLs)
		{
			HandleCustomURL(url);
		}

		// Cleared only after every queued URL has been handled.
		mPendingURLs.Clear();
	}

	public void ChartboostDidShowInterstitial(string param)
	{

	}

	public void ChartboostDidFailToLoadInterstitial(string param)
	{

	}

	// ITEMS URL CODE

	public static bool ParseItemResponse(string text, string id, string random)
	{
		// Returns true only when the response is a grant element whose id matches the request,
		// whose sig matches the hash, and when a HUD exists to show the granted items.
		if (String.IsNullOrEmpty(text))
		{
			return false;
		}

		XmlDocument wDoc = new XmlDocument();
		// With no resolver set, XmlDocument does not fetch external entities or DTDs referenced in
		// the response.
		wDoc.XmlResolver = null;

		try
		{
			wDoc.LoadXml(text);

			XmlElement wRootElement = wDoc.DocumentElement;

			if (wRootElement == null)
			{
				return false;
			}

			if (wRootElement.Name != "grant")
			{
				return false;
			}

			string wSigAttrib = wRootElement.GetAttrib("sig");

			if (String.IsNullOrEmpty(wSigAttrib))
			{
				return false;
			}

			string wIDAttrib = wRootElement.GetAttrib("id");

			if (String.IsNullOrEmpty(wIDAttrib))
			{
				return false;
			}

			if (id != wIDAttrib)
			{
				return false;
			}

			byte[] wBytes = Encoding.UTF8.GetBytes(cSlightlyObfuscatedSalt);
			
			for (int zi = 0; zi < wBytes.Length; zi++)
			{
				wBytes[zi] -= cObfuscator[zi % cObfuscator.Length];
			}

			string wUnObfuscatedSalt = Encoding.UTF8.GetString(wBytes);

			// The hash input begins with salt, then requested id, then the nonce from
			// HandleCustomURL.
			string wHashString = wUnObfuscatedSalt + id + random;

			string wItemNames = String.Empty;

			bool wFirstItem = true;

			// Each element child with a name and a positive amount adds name then amount; for
			// example name="gems" amount="5" appends "gems5", in document order.
			foreach (XmlNode wNode in wRootElement.ChildNodes)
			{
				if (wNode.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement wElement = wNode as XmlElement;

				string wName = wElement.GetAttrib("name");

				if (wName == null)
				{
					continue;
				}

				int wAmount = wElement.GetAttrib("amount", 0);

				if (wAmount <= 0)
				{
					continue;
				}

				wHashString += wName;
				wHashString += wAmount.ToString();
			}

			string wCompareHashString = wHashString.SHA1HashToString();

			// On a mismatch nothing is applied, so both passes must filter children by the same
			// rules.
			if (wCompareHashString != wSigAttrib)
			{
				return false;
			}

			foreach (XmlNode wNode in wRootElement.ChildNodes)
			{
				if (wNode.NodeType != XmlNodeType.Element)
				{
					continue;
				}

				XmlElement wElement = wNode as XmlElement;

				string wName = wElement.GetAttrib("name");

				if (wName == null)
				{
					continue;
				}

				int wAmount = wElement.GetAttrib("amount", 0);

				if (wAmount <= 0)
				{
					continue;
				}

				// Names with no matching pack count toward the signature but are skipped here and
				// left out of the dialog.
				FIAPPack wPack = FIAPManager.GetPack(wName);

				if (wPack == null)
				{
					continue;
				}

				wPack.Apply(true);

				if (wFirstItem == false)
				{
					wItemNames += "\n";
				}

				wItemNames += wPack.VisibleName;

				wFirstItem = false;
			}

			// Without a HUD, packs have still been applied, yet the method returns false.
			if (FApp.HUD != null)
			{
				FApp.HUD.OpenOkDialog(FLoc.GetString("ItemLink.Title"), wItemNames, null, FPageOkDialog.Styles.Normal, FUIPage.TransitionStyles.Fade);
				
				return true;
			}
		}
		catch (Exception)
		{
			// Any XML or processing exception rejects the whole response with false.
			return false;
		}

		return false;
	}

	public void OnGooglePlayGamesInit(string status) 
	{
		// Only the exact strings "Succeeded" and "Failed" are recognised; anything else is logged
		// as a failure along with the raw status.
		switch(status)
		{
		case "Succeeded":
			Debug.Log("Google play games init succeeded");
			break;
		case "Failed":
			Debug.Log("Google play games init failed");
			break;
		default:
			Debug.Log("Google play games init failed (Unknown status string '" + status + "'");
			break;
		}
	}
	
	public void OnGooglePlayGamesAuth(string status)
	{
		switch(status)
		{
		case "Succeeded":
			Debug.Log("Google play games auth succeeded");
			break;
		case "Failed":
			Debug.Log("Google play games auth failed");
			break;
		default:
			Debug.Log("Google play games auth failed (Unknown status string '" + status + "'");
			break;
		}
	}

    #region OBFUSCATION CODE
    /// <summary>
    /// Set by Init for the listed device models.
    /// </summary>
    protected static bool mNeedsLandscapeReverseHack = false;

    protected static byte[] cObfuscator = new byte[]
	{
		0x00
	};

    protected static string cSlightlyObfuscatedSalt = "ITEM_GRANT_SALT_PLACEHOLDER";

    #endregion
}
