/// <summary>
/// Stand-in of the character customization service: the customization screen is not in this build,
/// so no choice has been made and every choice answers null (the caller's default).
/// </summary>
public static class FCustomizationManager
{
	public static string GetCustomizationChoice(string itemType, string option, bool forPlayer)
	{
		return null;
	}
}
