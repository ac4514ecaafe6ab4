// Engine stand-in: pixel formats of textures.
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24,
		RGBA32,
	}
}
