// Engine stand-in: a Java class seen from the scripts. Its only static field in use is the
// player's "currentActivity", the one stand-in activity (AndroidJavaObject).
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		private static AndroidJavaObject sCurrentActivity;

		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			if (fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
			{
				if (sCurrentActivity == null)
				{
					sCurrentActivity = new AndroidJavaObject("android.app.Activity");
				}
				return (T)(object)sCurrentActivity;
			}
			Debug.LogWarning("AndroidJavaClass: no static field " + fieldName + " in " + ClassName);
			return default(T);
		}
	}
}
