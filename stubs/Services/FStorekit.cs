using UnityEngine;

/// <summary>
/// Stand-in of the app store's transaction queue: there is no store; a purchase the game reports
/// finished is handed to FIAPManager (which grants the pack only when paid) and logged.
/// </summary>
public static class FStorekit
{
	public static void PurchaseComplete(string productID, bool success)
	{
		FIAPManager.PurchaseComplete(productID, success);
		Debug.Log("FStorekit: " + productID + (success ? " purchased" : " not purchased"));
	}
}
