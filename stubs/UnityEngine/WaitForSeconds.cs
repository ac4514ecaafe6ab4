// Engine stand-in: a coroutine that yields this resumes once the time has passed.
namespace UnityEngine
{
	public class WaitForSeconds
	{
		public readonly float Seconds;

		public WaitForSeconds(float seconds) { Seconds = seconds; }
	}
}
