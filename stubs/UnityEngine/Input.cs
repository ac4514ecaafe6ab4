using System.Collections.Generic;

// Engine stand-in: the touches and key presses of the frame. The host (or a test) queues frames of
// touches and key presses; each EngineLoop.Step takes the next queued of each (none: nothing this frame).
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
		private static readonly Queue<KeyCode> sKeysQueued = new Queue<KeyCode>();
		private static KeyCode? sKeyDown;

		public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }
		public static int touchCount { get { return sTouches.Length; } }
		public static Touch GetTouch(int index) { return sTouches[index]; }

		/// <summary>Whether the key went down this frame.</summary>
		public static bool GetKeyDown(KeyCode key) { return sKeyDown == key; }

		/// <summary>Presses a key (down and up) in a coming frame, one key a frame.</summary>
		public static void QueueKey(KeyCode key)
		{
			sKeysQueued.Enqueue(key);
		}

		/// <summary>Queues the touches of one coming frame.</summary>
		public static void QueueFrame(params Touch[] frame)
		{
			sQueued.Enqueue(frame);
		}

		/// <summary>Frames queued and not yet taken.</summary>
		public static int QueuedFrames { get { return System.Math.Max(sQueued.Count, sKeysQueued.Count); } }

		internal static void NextFrame()
		{
			sTouches = sQueued.Count > 0 ? sQueued.Dequeue() : new Touch[0];
			sKeyDown = sKeysQueued.Count > 0 ? sKeysQueued.Dequeue() : (KeyCode?)null;
		}

		internal static void Clear()
		{
			sQueued.Clear();
			sTouches = new Touch[0];
			sKeysQueued.Clear();
			sKeyDown = null;
		}
	}
}
