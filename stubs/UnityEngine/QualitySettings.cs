// Engine stand-in: render quality settings; nothing is rendered, the value is only kept.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
	}
}
