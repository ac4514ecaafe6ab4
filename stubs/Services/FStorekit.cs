using UnityEngine;

/// <summary>
/// Stand-in of the app store's transaction queue: there is no store; each purchase the game reports
/// finished is logged.
/// </summary>
public static class FStorekit
{
	public static void PurchaseComplete(string productID, bool success)
	{
		Debug.Log("FStorekit: " + productID + (success ? " purchased" : " not purchased"));
	}
}
