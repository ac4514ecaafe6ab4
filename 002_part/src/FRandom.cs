using System;
using System.Threading;

/// <summary>
/// A random number generator whose whole state is one number, so that a level can be filled again
/// from the same seed and an undo can put the sequence back where it was (CopyState, SetState).
/// Generic serves the rolls that need no replay (effects, menus).
/// </summary>
public class FRandom
{
	private static int sInstanceCount = 0;

	/// <summary>
	/// Numbers nobody needs to replay.
	/// </summary>
	public static readonly FRandom Generic = new FRandom();

	protected ulong mState;

	/// <summary>
	/// A generator seeded from the clock, a different one for each instance.
	/// </summary>
	public FRandom()
	{
		mState = Mix((ulong)DateTime.UtcNow.Ticks + (ulong)Interlocked.Increment(ref sInstanceCount));
	}

	/// <summary>
	/// Starts the sequence that belongs to seed.
	/// </summary>
	public void SetSeed(int seed)
	{
		mState = Mix((ulong)(uint)seed);
	}

	public ulong CopyState()
	{
		return mState;
	}

	public void SetState(ulong state)
	{
		mState = state == 0 ? Mix(0) : state;
	}

	/// <summary>
	/// A whole number from min to max, both included.
	/// </summary>
	public int RangeInt(int min, int max)
	{
		return (int)RangeLong(min, (long)max + 1);
	}

	/// <summary>
	/// A whole number from min up to, not including, max; min when max is not above min.
	/// </summary>
	public int RangeIntExclusive(int min, int max)
	{
		return (int)RangeLong(min, max);
	}

	/// <summary>
	/// A number from min up to, not including, max.
	/// </summary>
	public float RangeFloat(float min, float max)
	{
		double unit = (Next() >> 11) * (1.0 / (1UL << 53));
		return (float)(min + (max - min) * unit);
	}

	protected long RangeLong(long min, long max)
	{
		if (max <= min)
		{
			return min;
		}
		return min + (long)(Next() % (ulong)(max - min));
	}

	/// <summary>
	/// xorshift64*: the next number of the sequence.
	/// </summary>
	protected ulong Next()
	{
		mState ^= mState >> 12;
		mState ^= mState << 25;
		mState ^= mState >> 27;
		return mState * 0x2545F4914F6CDD1DUL;
	}

	/// <summary>
	/// splitmix64 of value: spreads a seed over the whole state, never 0 (a state xorshift can't leave).
	/// </summary>
	protected static ulong Mix(ulong value)
	{
		ulong z = value + 0x9E3779B97F4A7C15UL;
		z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
		z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
		z ^= z >> 31;
		return z == 0 ? 0x9E3779B97F4A7C15UL : z;
	}
}
