using System.Collections;
using System.Collections.Generic;

// Engine stand-in: a running coroutine. It steps its routine, and the routines that routine yields,
// waiting on null (next frame), WaitForSeconds, WaitForEndOfFrame or another Coroutine.
namespace UnityEngine
{
	public class Coroutine
	{
		private readonly Stack<IEnumerator> mRoutines = new Stack<IEnumerator>();
		internal readonly MonoBehaviour mOwner;
		internal float mResumeAt;
		internal bool mAtEndOfFrame;
		internal Coroutine mWaitingOn;
		internal int mStepFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			mOwner = owner;
			mRoutines.Push(routine);
		}

		public bool IsDone { get; private set; }

		internal void Stop() { IsDone = true; }

		internal bool IsWaiting
		{
			get { return (mWaitingOn != null && !mWaitingOn.IsDone) || Time.time < mResumeAt; }
		}

		/// <summary>Runs the routine to its next yield and notes what it waits for.</summary>
		internal void Advance()
		{
			mStepFrame = Time.frameCount;
			mAtEndOfFrame = false;
			mWaitingOn = null;
			while (!IsDone)
			{
				if (mOwner != null && mOwner.mDestroyed) { IsDone = true; return; }
				IEnumerator top = mRoutines.Peek();
				if (!top.MoveNext())
				{
					mRoutines.Pop();
					if (mRoutines.Count == 0) IsDone = true;
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					mRoutines.Push((IEnumerator)current);
					continue;
				}
				if (current is WaitForSeconds) mResumeAt = Time.time + ((WaitForSeconds)current).Seconds;
				else if (current is WaitForEndOfFrame) mAtEndOfFrame = true;
				else if (current is Coroutine) mWaitingOn = (Coroutine)current;
				return;
			}
		}
	}
}
