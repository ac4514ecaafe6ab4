using UnityEngine;

/// <summary>
/// Runs the board after a move: after the start delay it collects every line on the board
/// (FWorld.CheckForMatch), lets the pieces fall and fills the gaps from the top, and repeats while
/// the refill makes new lines (a cascade; each pass scores with a multiplier one higher). When the
/// board is still, Running turns false (the player waiting on the match ends its turn then).
/// </summary>
public class FMatchManager
{
	protected enum Steps { Idle, Match, Settle };

	protected Steps mStep = Steps.Idle;
	protected float mTimer;
	protected int mCascade;
	protected bool mLastSettleMoved;

	/// <summary>
	/// A run is under way: the board is not still yet.
	/// </summary>
	public bool Running { get { return mStep != Steps.Idle; } }

	/// <summary>
	/// How many passes of the current (or last) run collected lines.
	/// </summary>
	public int Cascade { get { return mCascade; } }

	/// <summary>
	/// Starts a run after delay seconds (the swap's animation). False, and nothing changes, while
	/// a run is under way.
	/// </summary>
	public bool Start(float delay)
	{
		if (Running)
		{
			return false;
		}
		mStep = Steps.Match;
		mTimer = delay;
		mCascade = 0;
		mLastSettleMoved = true;
		return true;
	}

	public void Update(float deltaTime)
	{
		if (!Running)
		{
			return;
		}
		FWorld world = FApp.World;
		if (world == null || world.TileMap == null)
		{
			mStep = Steps.Idle;
			return;
		}
		mTimer -= deltaTime;
		if (mTimer > 0.0f || world.WaitingOnItems)
		{
			return;
		}

		if (mStep == Steps.Match)
		{
			float timeToDelay;
			if (world.CheckForMatch(true, mCascade + 1, out timeToDelay))
			{
				++mCascade;
				mStep = Steps.Settle;
				mTimer = Mathf.Max(timeToDelay, world.SwipeDuration * 0.5f);
			}
			else if (mLastSettleMoved && world.HasEmptyFillableTiles())
			{
				mStep = Steps.Settle;
				mTimer = 0.0f;
			}
			else
			{
				mStep = Steps.Idle;
			}
		}
		else
		{
			mTimer = Settle(world) + world.MatchTimeBuffer;
			mStep = Steps.Match;
		}
	}

	/// <summary>
	/// Pieces fall straight down and the top gaps are filled; past the level's CascadeLimit (when
	/// above 0) the refill makes no new lines. When nothing could fall or be filled, pieces slide
	/// diagonally into the gaps under holes instead. Returns how long the falls take.
	/// </summary>
	protected float Settle(FWorld world)
	{
		bool preventMatches = (world.CascadeLimit > 0) && (mCascade >= world.CascadeLimit);
		float time = world.SlideTiles2();
		time = Mathf.Max(time, world.FillTiles2(string.Empty, preventMatches));
		if (time <= 0.0f)
		{
			int guard = world.TileMap.Size.x * world.TileMap.Size.y;
			for (int i = 0; i < guard; ++i)
			{
				float diagonal = world.SlideTilesDiagonal2();
				if (diagonal <= 0.0f)
				{
					break;
				}
				time = Mathf.Max(time, diagonal);
			}
		}
		mLastSettleMoved = time > 0.0f;
		return time;
	}
}
