using System.Collections.Generic;

/// <summary>
/// Groups a count into a range for the level reports, so that they compare a few ranges instead
/// of every value: "0", "1-2", "3-5", ..., "51+". Each kind of count has its own bounds.
/// </summary>
public static class FBucketer
{
	/// <summary>
	/// The lowest value of each range after the first, which starts at 0, for each kind of count.
	/// </summary>
	private static readonly Dictionary<string, int[]> sBounds = new Dictionary<string, int[]>
	{
		{ "Turns", new int[] { 1, 3, 6, 11, 21 } },
		{ "UnitCount", new int[] { 1, 2, 4, 7, 11 } },
		{ "GameResources", new int[] { 1, 51, 101, 251, 501, 1001 } },
		{ "TurnDamageTaken", new int[] { 1, 6, 11, 26, 51 } },
	};

	/// <summary>
	/// Bounds for a kind of count not listed above.
	/// </summary>
	private static readonly int[] sDefaultBounds = new int[] { 1, 10, 100, 1000 };

	/// <summary>
	/// The range that value falls in: "low-high", "low" for a range of one value, "low+" for the
	/// last; a negative value falls in the first.
	/// </summary>
	public static string Bucket(string kind, int value)
	{
		int[] bounds;
		if (kind == null || !sBounds.TryGetValue(kind, out bounds))
		{
			bounds = sDefaultBounds;
		}
		int low = 0;
		foreach (int next in bounds)
		{
			if (value < next)
			{
				int high = next - 1;
				return low == high ? low.ToString() : low + "-" + high;
			}
			low = next;
		}
		return low + "+";
	}
}
