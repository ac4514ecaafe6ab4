using System;

/// <summary>
/// The player's record of one level: how often it was played past the first round, and won.
/// </summary>
public class FLevelInfo
{
	public int Attempts { get; set; }

	public int Wins { get; set; }
}
