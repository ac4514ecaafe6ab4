using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

// Replacement of the HTTP plug-in's websocket (HTTP.WebSocket), written from its callers: a text
// websocket over System.Net.WebSockets. Messages sent before the connection is up wait for it, in
// order; messages received are handed to OnTextMessageRecv on the frame loop by the Dispatcher coroutine.
namespace HTTP
{
	public class WebSocket
	{
		private readonly ClientWebSocket mSocket = new ClientWebSocket();
		private readonly ConcurrentQueue<string> mReceived = new ConcurrentQueue<string>();
		private readonly object mLock = new object();
		/// <summary>The connect and the sends, one after another in the order asked.</summary>
		private Task mQueue = Task.CompletedTask;

		public event Action<string> OnTextMessageRecv;

		/// <summary>Connects to the url (http:// is ws://, https:// is wss://) and starts receiving.</summary>
		public void Connect(string url)
		{
			Uri uri = new Uri(url.StartsWith("https:") ? "wss:" + url.Substring(6) : url.StartsWith("http:") ? "ws:" + url.Substring(5) : url);
			Enqueue(async () =>
			{
				await mSocket.ConnectAsync(uri, CancellationToken.None);
				_ = Task.Run(Receive);
			});
		}

		public void Send(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			Enqueue(() => mSocket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None));
		}

		/// <summary>Run as a coroutine: each frame, hands the messages received to OnTextMessageRecv.</summary>
		public IEnumerator Dispatcher()
		{
			while (true)
			{
				string message;
				while (mReceived.TryDequeue(out message))
				{
					if (OnTextMessageRecv != null) OnTextMessageRecv(message);
				}
				yield return null;
			}
		}

		/// <summary>Runs the step once the steps before it are done; after a failure (logged) the rest are dropped.</summary>
		private void Enqueue(Func<Task> step)
		{
			lock (mLock) mQueue = After(mQueue, step);
		}

		private static async Task After(Task before, Func<Task> step)
		{
			await before;
			try
			{
				await step();
			}
			catch (Exception e)
			{
				EngineLoop.Post(() => Debug.LogWarning("WebSocket: " + e.Message));
				throw;
			}
		}

		private async Task Receive()
		{
			byte[] buffer = new byte[8192];
			MemoryStream message = new MemoryStream();
			try
			{
				while (mSocket.State == WebSocketState.Open)
				{
					WebSocketReceiveResult result = await mSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
					if (result.MessageType == WebSocketMessageType.Close) break;
					message.Write(buffer, 0, result.Count);
					if (result.EndOfMessage)
					{
						if (result.MessageType == WebSocketMessageType.Text) mReceived.Enqueue(Encoding.UTF8.GetString(message.ToArray()));
						message.SetLength(0);
					}
				}
			}
			catch (Exception e)
			{
				EngineLoop.Post(() => Debug.LogWarning("WebSocket: " + e.Message));
			}
		}
	}
}
