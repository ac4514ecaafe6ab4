using System;
using UnityEngine;

/// <summary>
/// A label showing a whole number that rolls (counts) to each new value set with SetNumber over a
/// given time, as a pinball score does, and then shows exactly that value. It counts while on stage.
/// </summary>
public class FUIPinballText : FLabel
{
	protected float mShown;
	protected int mFrom;
	protected int mTarget;
	protected float mDuration;
	protected float mElapsed;
	protected bool mCounting;
	protected string mSuffix = string.Empty;

	/// <summary>text is what shows until the first SetNumber.</summary>
	public FUIPinballText(string fontName, string text) : base(fontName, text)
	{
		mUpdateOnStage = true;
		FormatString = "{0}";
	}

	/// <summary>How the number is written (string.Format with the number as {0}), such as "{0:n0}".</summary>
	public string FormatString { get; set; }

	/// <summary>
	/// Rolls the shown number to number over duration seconds (at once when 0), from the number shown
	/// or, with fromZero, from 0; suffix is written after the number.
	/// </summary>
	public void SetNumber(int number, float duration, bool fromZero = false, string suffix = "")
	{
		mFrom = fromZero ? 0 : Mathf.RoundToInt(mShown);
		mTarget = number;
		mDuration = duration;
		mElapsed = 0.0f;
		mSuffix = suffix ?? string.Empty;
		mCounting = duration > 0.0f;
		Show(mCounting ? mFrom : mTarget);
	}

	private void Show(float value)
	{
		mShown = value;
		Text = string.Format(FormatString, Mathf.RoundToInt(value)) + mSuffix;
	}

	/// <summary>Advances the count; at the end of its time the number shown is the target exactly.</summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		if (!mCounting) return;
		mElapsed += Time.deltaTime;
		if (mElapsed >= mDuration)
		{
			mCounting = false;
			Show(mTarget);
			return;
		}
		Show(mFrom + (mTarget - mFrom) * (mElapsed / mDuration));
	}
}
