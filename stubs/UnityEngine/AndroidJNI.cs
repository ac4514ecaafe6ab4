using System;
using System.Collections.Generic;

// Engine stand-in: the raw JNI calls into the Android side, without a Java VM. Handles stand for
// strings, method names and objects; a void method call goes to the stand-in object it names.
namespace UnityEngine
{
	public static class AndroidJNI
	{
		private static readonly Dictionary<IntPtr, object> sHandles = new Dictionary<IntPtr, object>();
		private static long sNextHandle = 1;

		internal static IntPtr NewHandle(object target)
		{
			IntPtr handle = new IntPtr(sNextHandle++);
			sHandles[handle] = target;
			return handle;
		}

		internal static object FromHandle(IntPtr handle)
		{
			object target;
			sHandles.TryGetValue(handle, out target);
			return target;
		}

		public static IntPtr NewStringUTF(string text)
		{
			return NewHandle(text);
		}

		/// <summary>Calls the method (a handle from AndroidJNIHelper.GetMethodID) on the object, with string arguments.</summary>
		public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
			AndroidJavaObject target = FromHandle(obj) as AndroidJavaObject;
			string method = FromHandle(methodID) as string;
			if (target == null || method == null)
			{
				Debug.LogError("AndroidJNI: no such object or method");
				return;
			}
			object[] values = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				values[i] = FromHandle(args[i].l);
			}
			target.Call(method, values);
		}
	}
}
