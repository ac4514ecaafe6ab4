// Engine stand-in: the device's description.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "Host " + System.Environment.OSVersion.Platform; } }
	}
}
