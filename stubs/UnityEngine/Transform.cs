using System.Collections.Generic;

// Engine stand-in: the place of a GameObject in the scene, under its parent's (no rotation or scale).
namespace UnityEngine
{
	public class Transform
	{
		private readonly List<Transform> mChildren = new List<Transform>();
		private Transform mParent;

		/// <summary>The place relative to the parent's (the scene's when it has none).</summary>
		public Vector3 localPosition;

		internal Transform(GameObject gameObject)
		{
			this.gameObject = gameObject;
		}

		public GameObject gameObject { get; private set; }

		public Vector3 position
		{
			get { return mParent != null ? mParent.position + localPosition : localPosition; }
			set { localPosition = mParent != null ? value - mParent.position : value; }
		}

		public Transform parent { get { return mParent; } }

		public int childCount { get { return mChildren.Count; } }

		public Transform GetChild(int index) { return mChildren[index]; }

		/// <summary>Moves the object under parent (null: the scene), keeping its local place.</summary>
		public void SetParent(Transform parent)
		{
			if (mParent != null) mParent.mChildren.Remove(this);
			mParent = parent;
			if (mParent != null) mParent.mChildren.Add(this);
		}
	}
}
