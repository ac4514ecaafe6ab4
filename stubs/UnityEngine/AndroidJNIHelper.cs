using System;

// Engine stand-in: looks up a method of a Java class by name; the handle carries the name.
namespace UnityEngine
{
	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
		{
			return AndroidJNI.NewHandle(methodName);
		}
	}
}
