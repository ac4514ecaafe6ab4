using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music and sound sets (FApp.SoundManager). Sound output is not in this build, so nothing is heard;
/// it keeps what is playing: the current music (one piece at a time, the old one fading out) and
/// the looping sounds still on, each an FAudioHelper.
/// </summary>
public class FSoundManager
{
	protected List<FAudioHelper> mLoops = new List<FAudioHelper>();

	protected bool mMusicOn = true;
	protected bool mSoundOn = true;
	protected FAudioHelper mMusicWanted;

	/// <summary>The music playing now, or null.</summary>
	public FAudioHelper Music { get; protected set; }

	/// <summary>
	/// The player's music switch: off stops the music; the music asked for meanwhile starts when it
	/// is turned on again.
	/// </summary>
	public bool MusicOn
	{
		get { return mMusicOn; }
		set
		{
			if (value == mMusicOn)
			{
				return;
			}
			mMusicOn = value;
			if (!value && Music != null)
			{
				Music.FadeOut(0.0f, true);
			}
			else if (mMusicWanted != null)
			{
				PlayMusic(mMusicWanted.Name, mMusicWanted.Volume, 0.0f, mMusicWanted.Loop, mMusicWanted.Pitch);
			}
		}
	}

	/// <summary>The player's sound switch: off, sound sets play nothing (and give no sound back) and the loops stop.</summary>
	public bool SoundOn
	{
		get { return mSoundOn; }
		set
		{
			mSoundOn = value;
			if (!value)
			{
				Loops.ForEach(loop => loop.FadeOut(0.0f, true));
			}
		}
	}

	/// <summary>The sound set played last.</summary>
	public string LastSoundSet { get; protected set; }

	/// <summary>The looping sounds still playing.</summary>
	public List<FAudioHelper> Loops
	{
		get
		{
			mLoops.RemoveAll(s => !s.Playing);
			return mLoops;
		}
	}

	public void PlayMusic(string name)
	{
		PlayMusic(name, 1.0f, 0.0f, true, 1.0f);
	}

	public void PlayMusic(string name, float volume, float fadeTime)
	{
		PlayMusic(name, volume, fadeTime, true, 1.0f);
	}

	/// <summary>
	/// Starts a piece of music; the one playing fades out over fadeTime. The same looping piece
	/// already playing goes on undisturbed.
	/// </summary>
	public void PlayMusic(string name, float volume, float fadeTime, bool loop, float pitch)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		mMusicWanted = new FAudioHelper(name, volume, pitch, loop);
		if (!mMusicOn)
		{
			return;
		}
		if (Music != null && Music.Playing)
		{
			if (Music.Name == name && Music.Loop && loop)
			{
				return;
			}
			Music.FadeOut(fadeTime, true);
		}
		Music = new FAudioHelper(name, volume, pitch, loop);
	}

	public void FadeOutMusic(float duration)
	{
		mMusicWanted = null;
		if (Music != null)
		{
			Music.FadeOut(duration, true);
		}
	}

	public FAudioHelper PlaySoundSet(string name)
	{
		return PlaySoundSet(name, 1.0f, 1.0f, false);
	}

	/// <summary>Plays one sound of the set; a looping one stays on until it is faded out.</summary>
	public FAudioHelper PlaySoundSet(string name, float volume, float pitch, bool loop)
	{
		if (string.IsNullOrEmpty(name) || !mSoundOn)
		{
			return null;
		}
		LastSoundSet = name;
		FAudioHelper sound = new FAudioHelper(name, volume, pitch, loop);
		if (loop)
		{
			Loops.Add(sound);
		}
		return sound;
	}

	/// <summary>A sound of the set heard from a point of the world (without output, where it is heard from does not matter).</summary>
	public FAudioHelper PlaySoundSetAtPoint(string name, Vector3 point, float volume, float pitch, bool loop, bool positional)
	{
		return PlaySoundSet(name, volume, pitch, loop);
	}
}
