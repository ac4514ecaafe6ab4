/*
 * Bridges in-app purchases between the Unity game and the Android activity. Yodo1Pay folds store
 * product IDs into short item names and calls the activity's Java method yodo1_pay through raw
 * JNI, passing a callback string along with the name. Results arrive through the public instance
 * methods Yodo1CallbackSuccess and Yodo1CallbackFailed, which update FApp player data and HUD
 * pages and then save. Init must run first, so that a persistent object named zFYodo1PayCallback
 * carries this component.
 */
using UnityEngine;
using System;
public class FYodo1PayCallback : MonoBehaviour {
	
	static public FYodo1PayCallback Instance;
	
	/// <summary>
	/// Keeps the object alive across scene loads. Calling Init again makes a second object and
	/// points Instance at it, while the first object stays.
	/// </summary>
	static public void Init() {
		GameObject go = new GameObject("zFYodo1PayCallback");
		DontDestroyOnLoad(go);
		Instance = go.AddComponent<FYodo1PayCallback>();
	}
	
	static public void Yodo1Pay(string product_unlock, string callback) {	
	
		// The three tiers of a product share one name, so "com.example.game.maxlives2" becomes
		// "maxlives". An ID that matches none of these is sent unchanged, and a null ID throws at
		// Equals.
		if (product_unlock.Equals("com.example.game.maxlives") ||
		    product_unlock.Equals("com.example.game.maxlives2") ||
		    product_unlock.Equals("com.example.game.maxlives3")) {
			
			product_unlock = "maxlives";
		}		
		else if (product_unlock.Equals("com.example.game.startingpower1") ||
		    product_unlock.Equals("com.example.game.startingpower2") ||
		    product_unlock.Equals("com.example.game.startingpower3")) {
			
			product_unlock = "startingpower";
		}
		else if (product_unlock.Equals("com.example.game.maximumpower4") ||
		    product_unlock.Equals("com.example.game.maximumpower5") ||
		    product_unlock.Equals("com.example.game.maximumpower6")) {
			
			product_unlock = "maximumpower";
		}
		else if (product_unlock.Equals("com.example.game.turnstyle1") ||
		    product_unlock.Equals("com.example.game.turnstyle2") ||
		    product_unlock.Equals("com.example.game.turnstyle3")) {
			
			product_unlock = "turnstyle";
		}
		else if (product_unlock.Equals("com.example.game.storelives")) {
			
			product_unlock = "storelives";
		}
		else if (product_unlock.Equals("com.example.game.ultraprops")) {
			
			product_unlock = "ultraprops";
		}
		else if (product_unlock.Equals("com.example.game.miniproduction")) {
			
			product_unlock = "miniproduction";
		}
		else if (product_unlock.Equals("com.example.game.superproduction")) {
			
			product_unlock = "superproduction";
		}
		else if (product_unlock.Equals("com.example.game.unlock")) {
			
			product_unlock = "unlock";
		}
		else if (product_unlock.Equals("com.example.game.golddoubler")) {
			
			product_unlock = "golddoubler";
		}
		else if (product_unlock.Equals("com.example.game.turns")) {
			
			product_unlock = "turns";
		}
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		// Finds the void yodo1_pay(String, String) method on the current activity's class. The two
		// new Java strings are passed in that order.
		IntPtr method = AndroidJNIHelper.GetMethodID(jo.GetRawClass(), "yodo1_pay", "(Ljava/lang/String;Ljava/lang/String;)V");
		jvalue[] _jvalue = new jvalue[2];
        _jvalue[0].l = AndroidJNI.NewStringUTF(product_unlock);
        _jvalue[1].l = AndroidJNI.NewStringUTF(callback);
        AndroidJNI.CallVoidMethod(jo.GetRawObject(), method, _jvalue);
    }
	/// <summary>
	/// Public and per-instance, so it can be invoked on the zFYodo1PayCallback object, and it ends
	/// the application.
	/// </summary>
	public void Yodo1ExitGmaeCallback() {
		Application.Quit();
	}
	
	static public void Yodo1ShowMoreGames() {
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("Yodo1ShowMoreGames", new object[0]);
    }
	static public void Yodo1ExitGmae() {
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("Yodo1ExitGmae", new object[0]);
    }
	public void Yodo1CallbackSuccess(string callback) {
		// The callback is matched against full product IDs, not the short names Yodo1Pay sends.
		// Success on "unlock" sets Production_Unlock and clears Production_Unlock1.
		if (callback.Equals("com.example.game.turns")) {
			
			FApp.HUD.PageGameOutOfTurns.MovesPurchaseComplete();
		} else if (callback.Equals("com.example.game.unlock")) {
			
			FApp.PlayerData.Production_Unlock = true;
			FApp.PlayerData.Production_Unlock1 = false;
			
			FApp.HUD.PageGameOver.CallBack();
		}
		// Every success, whatever the product, reaches the store, confirms the purchase page,
		// refreshes the store and saves.
		FStorekit.PurchaseComplete(callback, true);
		FApp.HUD.PagePurchaseItem.ConfirmIAPPurchase();
		FApp.HUD.PageStore.Refresh();	
		
		FApp.PlayerData.Save();
    }
	
	public void Yodo1CallbackFailed(string callback) {
		// A failed unlock returns to the main menu and sets the two flags the opposite way to a
		// success. Any other failure cancels the pending purchase page.
		if (callback.Equals("com.example.game.unlock")) {
			
			FApp.HUD.PushPage(FApp.HUD.PageMainMenu);
			FApp.PlayerData.Production_Unlock = false;
			FApp.PlayerData.Production_Unlock1 = true;
		}
		else {
			FApp.HUD.PagePurchaseItem.CancelIAPPurchase();
		}
		
		FApp.PlayerData.Save();
    }
}
