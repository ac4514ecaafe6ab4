using UnityEngine;

/// <summary>
/// One sound or piece of music the sound manager started. Sound output is not in this build, so
/// nothing is heard; it keeps what is playing: the set's name, volume, pitch, whether it loops, and
/// a fade-out in progress (it stops once the fade's time has passed).
/// </summary>
public class FAudioHelper
{
	protected float mStopTime = -1.0f;
	protected bool mStopped;

	public string Name { get; protected set; }
	public float Volume { get; protected set; }
	public float Pitch { get; protected set; }
	public bool Loop { get; protected set; }

	public FAudioHelper(string name, float volume, float pitch, bool loop)
	{
		Name = name;
		Volume = volume;
		Pitch = pitch;
		Loop = loop;
	}

	/// <summary>Still heard: not stopped and not past the end of a fade-out.</summary>
	public bool Playing
	{
		get { return !mStopped && (mStopTime < 0.0f || Time.time < mStopTime); }
	}

	/// <summary>
	/// Fades out over duration seconds (0: at once); stop ends it for good at the end, otherwise
	/// only the volume drops to nothing.
	/// </summary>
	public void FadeOut(float duration, bool stop)
	{
		if (stop)
		{
			if (duration <= 0.0f)
			{
				mStopped = true;
			}
			else
			{
				mStopTime = Time.time + duration;
			}
		}
		else
		{
			Volume = 0.0f;
		}
	}
}
