// Engine stand-in: a coroutine that yields this resumes at the end of the frame, after every Update.
namespace UnityEngine
{
	public class WaitForEndOfFrame
	{
	}
}
