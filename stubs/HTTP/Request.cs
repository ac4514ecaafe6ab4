using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

// Replacement of the HTTP plug-in's request (HTTP.Request), written from its callers: one HTTP request,
// sent in the background through one shared pool of kept-alive connections (System.Net.Http). Its
// body is read as it arrives, so response.Text grows while a streamed (chunked) body comes in.
namespace HTTP
{
	public class Request
	{
		/// <summary>A few kept-alive connections to a host, which the requests to it take turns on.</summary>
		private const int cConnectionsPerHost = 4;

		/// <summary>The one pool of connections every request shares; the plug-in spoke to the host itself, through no proxy.</summary>
		private static readonly HttpClient sClient = new HttpClient(new SocketsHttpHandler { UseProxy = false, MaxConnectionsPerServer = cConnectionsPerHost });

		private readonly HttpMethod mMethod;
		private readonly string mUrl;
		private readonly WWWForm mForm;

		/// <summary>The answer, there once its headers have come; its body fills in as it arrives.</summary>
		public Response response { get; private set; }
		/// <summary>Why the request failed, if it did.</summary>
		public Exception exception { get; private set; }
		/// <summary>True once the whole body has come, or the request has failed.</summary>
		public bool isDone { get; private set; }

		public Request(string method, string url)
		{
			mMethod = new HttpMethod(method);
			mUrl = url;
		}

		/// <summary>A POST of the form, as multipart/form-data.</summary>
		public Request(string url, WWWForm form) : this("POST", url)
		{
			mForm = form;
		}

		public void Send()
		{
			Send(null);
		}

		/// <summary>Sends the request; once the whole answer has come, the callback runs on the frame loop (not on a failure).</summary>
		public void Send(Action<Response> callback)
		{
			Task.Run(() => Run(callback));
		}

		private async Task Run(Action<Response> callback)
		{
			try
			{
				HttpRequestMessage message = new HttpRequestMessage(mMethod, mUrl);
				if (mForm != null)
				{
					message.Content = new ByteArrayContent(mForm.data);
					foreach (KeyValuePair<string, string> header in mForm.headers)
					{
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				}
				using (HttpResponseMessage answer = await sClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead))
				using (Stream body = await answer.Content.ReadAsStreamAsync())
				{
					Response wResponse = new Response();
					response = wResponse;
					byte[] buffer = new byte[8192];
					int count;
					while ((count = await body.ReadAsync(buffer, 0, buffer.Length)) > 0)
					{
						wResponse.Append(buffer, count);
					}
				}
			}
			catch (Exception e)
			{
				exception = e;
			}
			isDone = true;
			if (callback != null && exception == null) EngineLoop.Post(() => callback(response));
		}
	}
}
