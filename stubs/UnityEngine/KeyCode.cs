// Engine stand-in: the keys the game asks about (the device's back key comes in as Escape).
namespace UnityEngine
{
	public enum KeyCode
	{
		Escape = 27
	}
}
