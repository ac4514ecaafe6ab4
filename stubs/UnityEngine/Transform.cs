// Engine stand-in: the position of a GameObject in the scene.
namespace UnityEngine
{
	public class Transform
	{
		public Vector3 position;
	}
}
