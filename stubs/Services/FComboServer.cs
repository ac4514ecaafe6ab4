using System;

/// <summary>
/// Stand-in of the game's server and its sign-in: there is no server in this build, so it cannot be
/// reached and the player is never signed in (LoginSuccessEvent is never raised).
/// </summary>
public static class FComboServer
{
	public static event Action LoginSuccessEvent;

	public static bool IsReachable { get { return false; } }

	public static bool IsLoggedIn()
	{
		return LoginSuccessEvent != null && IsReachable;
	}
}
