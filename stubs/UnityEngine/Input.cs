using System.Collections.Generic;

// Engine stand-in: the touches of the frame. The host (or a test) queues frames of touches; each
// EngineLoop.Step takes the next queued frame (none: no touches this frame).
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId;
		/// <summary>Pixels from the bottom-left corner of the screen, y up.</summary>
		public Vector2 position;
		public TouchPhase phase;

		public Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			this.fingerId = fingerId;
			this.position = position;
			this.phase = phase;
		}
	}

	public static class Input
	{
		private static readonly Queue<Touch[]> sQueued = new Queue<Touch[]>();
		private static Touch[] sTouches = new Touch[0];

		public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }
		public static int touchCount { get { return sTouches.Length; } }
		public static Touch GetTouch(int index) { return sTouches[index]; }

		/// <summary>Queues the touches of one coming frame.</summary>
		public static void QueueFrame(params Touch[] frame)
		{
			sQueued.Enqueue(frame);
		}

		/// <summary>Frames queued and not yet taken.</summary>
		public static int QueuedFrames { get { return sQueued.Count; } }

		internal static void NextFrame()
		{
			sTouches = sQueued.Count > 0 ? sQueued.Dequeue() : new Touch[0];
		}

		internal static void Clear()
		{
			sQueued.Clear();
			sTouches = new Touch[0];
		}
	}
}
