// Engine stand-in: a text or binary file loaded by Resources.Load.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(string name, byte[] bytes)
		{
			this.name = name;
			this.bytes = bytes;
		}

		public byte[] bytes { get; private set; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
	}
}
