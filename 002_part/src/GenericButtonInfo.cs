using System;
using UnityEngine;

/// <summary>
/// One button of a dialog (FPageOkDialog.SetupDoubleGenericButton): its text, point size, size and
/// what a press does (null: the button only closes the dialog).
/// </summary>
public class GenericButtonInfo
{
	public string buttonText;
	public int pointSize = 48;
	public Vector2 size = new Vector2(256.0f, 82.0f);
	public Action press;
}
