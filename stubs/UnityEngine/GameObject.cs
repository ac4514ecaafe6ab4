using System.Collections.Generic;
using System.Reflection;

// Engine stand-in: a named object of the scene that holds behaviours.
namespace UnityEngine
{
	public class GameObject : Object
	{
		private readonly List<MonoBehaviour> mComponents = new List<MonoBehaviour>();
		private readonly Transform mTransform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			mTransform = new Transform(this);
			EngineLoop.Register(this);
		}

		public Transform transform { get { return mTransform; } }

		/// <summary>The first object in the scene with that name, or null.</summary>
		public static GameObject Find(string name)
		{
			return EngineLoop.FindObject(name);
		}

		/// <summary>Adds a behaviour; its Awake runs at once, its Start before its first Update.</summary>
		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			return (T)AddComponent(typeof(T));
		}

		public MonoBehaviour AddComponent(System.Type type)
		{
			MonoBehaviour behaviour = (MonoBehaviour)System.Activator.CreateInstance(type);
			behaviour.gameObject = this;
			mComponents.Add(behaviour);
			EngineLoop.Register(behaviour);
			behaviour.CallMessage("Awake");
			return behaviour;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (MonoBehaviour component in mComponents)
			{
				if (component is T && !component.mDestroyed) return component as T;
			}
			return null;
		}

		/// <summary>Calls the method of that name on every behaviour of this object that has one.</summary>
		public void SendMessage(string methodName, object value)
		{
			foreach (MonoBehaviour component in mComponents.ToArray())
			{
				component.CallMessage(methodName, value);
			}
		}

		public void SendMessage(string methodName)
		{
			foreach (MonoBehaviour component in mComponents.ToArray())
			{
				component.CallMessage(methodName);
			}
		}

		/// <summary>The object's children go with it.</summary>
		internal override void OnDestroyed()
		{
			while (mTransform.childCount > 0)
			{
				Transform child = mTransform.GetChild(mTransform.childCount - 1);
				child.SetParent(null);
				Destroy(child.gameObject);
			}
			mTransform.SetParent(null);
			foreach (MonoBehaviour component in mComponents.ToArray())
			{
				Destroy(component);
			}
			EngineLoop.Unregister(this);
		}
	}
}
