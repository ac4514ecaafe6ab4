using UnityEngine;

/// <summary>
/// A popup over an item on the board (FPageGame.StartUnitPopup): its name and what it does, or why
/// its power cannot be used now.
/// </summary>
public class FUIPopupUnit : FUIPopup
{
	public FUIPopupUnit(string name) : base(name)
	{
	}

	/// <summary>Points the popup at the item; a failed power's reason replaces the item's text.</summary>
	public void SetItem(FItem item, FUnit.FPowerResults result)
	{
		string details;
		switch (result)
		{
			case FUnit.FPowerResults.FailNoPower: details = FLoc.GetString("PopupUnitNoPower"); break;
			case FUnit.FPowerResults.FailNoTarget: details = FLoc.GetString("PopupUnitNoTarget"); break;
			default: details = FLoc.GetString("ItemType." + item.Type.Name + ".DetailText"); break;
		}
		SetString(item.MainVisual, true, Vector2.zero, item.Type.VisibleName, details, string.Empty, true, false);
	}
}
