/// <summary>
/// One count kept by FStat over the level in play.
/// </summary>
public class FStatCounter
{
	protected int mCurrent = 0;

	/// <summary>
	/// The count since the level started.
	/// </summary>
	public int Current
	{
		get
		{
			return mCurrent;
		}
	}

	public void Add(int amount)
	{
		mCurrent += amount;
	}

	public void Reset()
	{
		mCurrent = 0;
	}
}
