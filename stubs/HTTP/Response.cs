using System.IO;
using System.Text;

// Replacement of the HTTP plug-in's response (HTTP.Response): the answer to a Request, whose body
// grows while it is read.
namespace HTTP
{
	public class Response
	{
		private readonly MemoryStream mBody = new MemoryStream();

		/// <summary>The body so far, as UTF-8 text.</summary>
		public string Text
		{
			get { lock (mBody) return Encoding.UTF8.GetString(mBody.GetBuffer(), 0, (int)mBody.Length); }
		}

		internal void Append(byte[] bytes, int count)
		{
			lock (mBody) mBody.Write(bytes, 0, count);
		}
	}
}
