using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

// Engine stand-in: a form to post, built as a multipart/form-data body (data) with its
// Content-Type header (headers).
namespace UnityEngine
{
	public class WWWForm
	{
		private readonly string mBoundary = "form-" + Guid.NewGuid().ToString("N");
		private readonly MemoryStream mParts = new MemoryStream();

		public void AddField(string fieldName, string value)
		{
			AddPart("name=\"" + fieldName + "\"", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(value));
		}

		/// <summary>A file part, named file.dat as the engine names a file given no name.</summary>
		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddPart("name=\"" + fieldName + "\"; filename=\"file.dat\"", "application/octet-stream", contents);
		}

		/// <summary>The body: every part, then the closing boundary.</summary>
		public byte[] data
		{
			get
			{
				MemoryStream body = new MemoryStream();
				mParts.WriteTo(body);
				Write(body, "--" + mBoundary + "--\r\n");
				return body.ToArray();
			}
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "multipart/form-data; boundary=" + mBoundary } }; }
		}

		private void AddPart(string disposition, string contentType, byte[] contents)
		{
			Write(mParts, "--" + mBoundary + "\r\nContent-Disposition: form-data; " + disposition + "\r\nContent-Type: " + contentType + "\r\n\r\n");
			mParts.Write(contents, 0, contents.Length);
			Write(mParts, "\r\n");
		}

		private static void Write(MemoryStream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
