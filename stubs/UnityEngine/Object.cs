// Engine stand-in: the base of the engine's objects. A destroyed object compares equal to null, as in the engine.
namespace UnityEngine
{
	public class Object
	{
		internal bool mDestroyed;

		public virtual string name { get; set; }

		public static void Destroy(Object obj)
		{
			if ((object)obj != null && !obj.mDestroyed)
			{
				obj.mDestroyed = true;
				obj.OnDestroyed();
			}
		}

		/// <summary>There is only one scene, so every object outlives the loading of another.</summary>
		public static void DontDestroyOnLoad(Object target) { }

		internal virtual void OnDestroyed() { }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.mDestroyed;
			bool bNull = (object)b == null || b.mDestroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object obj) { return obj != null; }

		public override bool Equals(object other) { return ReferenceEquals(this, other); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }
	}
}
