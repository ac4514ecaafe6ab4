using System;

// Engine stand-in: a Java object, here the game's activity with the publisher's SDK (billing, more
// games) and no store behind it. Billing answers unpaid: a payment sends Yodo1CallbackFailed with the
// callback to the scene object "zFYodo1PayCallback" on the next frame, as the SDK answers through
// UnitySendMessage. Nothing here can answer paid; only a test's own call to the callback can.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		private const string cPayCallbackObject = "zFYodo1PayCallback";

		private readonly IntPtr mHandle;

		public string ClassName { get; private set; }

		public AndroidJavaObject(string className)
		{
			ClassName = className;
			mHandle = AndroidJNI.NewHandle(this);
		}

		public IntPtr GetRawObject()
		{
			return mHandle;
		}

		public IntPtr GetRawClass()
		{
			return AndroidJNI.NewHandle(ClassName);
		}

		public void Call(string methodName, params object[] args)
		{
			if (methodName == "yodo1_pay" && args.Length == 2)
			{
				string callback = args[1] as string;
				Debug.Log("Billing: " + args[0] + " not paid (no store in this build)");
				EngineLoop.Post(() =>
				{
					GameObject receiver = GameObject.Find(cPayCallbackObject);
					if (receiver != null)
					{
						receiver.SendMessage("Yodo1CallbackFailed", callback);
					}
				});
				return;
			}
			Debug.Log("AndroidJavaObject: " + methodName + " is not available in this build");
		}
	}
}
