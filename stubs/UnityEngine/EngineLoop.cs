using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

// Engine stand-in: the frame loop that the host (or a test) steps. Each Step runs the actions posted
// from other threads, the Start of new behaviours, every Update, the coroutines that are due, and
// last the coroutines that wait for the end of the frame.
namespace UnityEngine
{
	public static class EngineLoop
	{
		private static readonly List<GameObject> sObjects = new List<GameObject>();
		private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		private static readonly ConcurrentQueue<Action> sPosted = new ConcurrentQueue<Action>();

		/// <summary>Set by Application.Quit; the host ends its loop.</summary>
		public static bool QuitRequested;

		/// <summary>Queues an action to run on the frame loop at the start of the next step (safe from any thread).</summary>
		public static void Post(Action action)
		{
			sPosted.Enqueue(action);
		}

		public static void Step(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			Input.NextFrame();

			Action action;
			while (sPosted.TryDequeue(out action))
			{
				Run(action);
			}

			foreach (MonoBehaviour behaviour in sBehaviours.ToArray())
			{
				if (!behaviour.mStarted && !behaviour.mDestroyed && behaviour.enabled)
				{
					behaviour.mStarted = true;
					Run(() =>
					{
						object result = behaviour.CallMessage("Start");
						if (result is IEnumerator) behaviour.StartCoroutine((IEnumerator)result);
					});
				}
			}
			foreach (MonoBehaviour behaviour in sBehaviours.ToArray())
			{
				if (behaviour.mStarted && !behaviour.mDestroyed && behaviour.enabled)
				{
					Run(() => behaviour.CallMessage("Update"));
				}
			}

			RunCoroutines(false);
			RunCoroutines(true);
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine coroutine in sCoroutines.ToArray())
			{
				if (!coroutine.IsDone && coroutine.mAtEndOfFrame == endOfFrame && coroutine.mStepFrame != Time.frameCount && !coroutine.IsWaiting)
				{
					Run(() =>
					{
						try { coroutine.Advance(); }
						catch { coroutine.Stop(); throw; }
					});
				}
			}
			sCoroutines.RemoveAll(c => c.IsDone);
		}

		/// <summary>As in the engine, an exception in one script is logged and the frame goes on.</summary>
		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
				Debug.LogError(e);
			}
		}

		/// <summary>Tells every behaviour that the application was paused or resumed (OnApplicationPause).</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour behaviour in sBehaviours.ToArray())
			{
				if (!behaviour.mDestroyed) behaviour.CallMessage("OnApplicationPause", paused);
			}
		}

		/// <summary>Destroys every object and sets the clock back, for a fresh start.</summary>
		public static void Reset()
		{
			foreach (GameObject gameObject in sObjects.ToArray())
			{
				Object.Destroy(gameObject);
			}
			sObjects.Clear();
			sBehaviours.Clear();
			sCoroutines.Clear();
			Action ignored;
			while (sPosted.TryDequeue(out ignored)) { }
			Time.time = 0f;
			Time.deltaTime = 0f;
			Time.frameCount = 0;
			QuitRequested = false;
			Input.Clear();
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(owner, routine);
			coroutine.Advance();
			if (!coroutine.IsDone) sCoroutines.Add(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine coroutine in sCoroutines)
			{
				if (coroutine.mOwner == owner) coroutine.Stop();
			}
		}

		internal static GameObject FindObject(string name) { return sObjects.Find(o => o.name == name); }
		internal static void Register(GameObject gameObject) { sObjects.Add(gameObject); }
		internal static void Register(MonoBehaviour behaviour) { sBehaviours.Add(behaviour); }
		internal static void Unregister(GameObject gameObject) { sObjects.Remove(gameObject); }
		internal static void Unregister(MonoBehaviour behaviour) { sBehaviours.Remove(behaviour); }
	}
}
