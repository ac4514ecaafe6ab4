using System;

// Engine stand-in: one argument of a JNI call (only the object reference member is used).
namespace UnityEngine
{
	public struct jvalue
	{
		public IntPtr l;
	}
}
