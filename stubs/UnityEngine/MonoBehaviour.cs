using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

// Engine stand-in: a script on a GameObject. EngineLoop calls its Awake, Start, Update,
// OnApplicationPause and OnDestroy by name, as the engine does, and runs its coroutines.
namespace UnityEngine
{
	public class MonoBehaviour : Object
	{
		private static readonly Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();

		internal bool mStarted;

		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public bool enabled { get; set; } = true;

		public override string name
		{
			get { return gameObject != null ? gameObject.name : base.name; }
			set { if (gameObject != null) gameObject.name = value; else base.name = value; }
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.Stop();
		}

		public void StopAllCoroutines()
		{
			EngineLoop.StopCoroutines(this);
		}

		/// <summary>Calls the method of that name, public or not, declared here or in a base class, if there is one.</summary>
		internal object CallMessage(string methodName, params object[] args)
		{
			MethodInfo method = FindMethod(GetType(), methodName, args.Length);
			if (method == null) return null;
			return method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
		}

		private static MethodInfo FindMethod(Type type, string methodName, int argCount)
		{
			string key = type.FullName + ":" + methodName + ":" + argCount;
			MethodInfo found;
			lock (sMethods)
			{
				if (sMethods.TryGetValue(key, out found)) return found;
			}
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int count = method.GetParameters().Length;
					if (method.Name == methodName && (count == argCount || (count == 0 && argCount == 1)))
					{
						found = method;
						if (count == argCount) break;
					}
				}
			}
			lock (sMethods)
			{
				sMethods[key] = found;
			}
			return found;
		}

		internal override void OnDestroyed()
		{
			CallMessage("OnDestroy");
			EngineLoop.StopCoroutines(this);
			EngineLoop.Unregister(this);
		}
	}
}
