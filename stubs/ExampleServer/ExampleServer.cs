using System;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

/// <summary>
/// Stand-in of the example servers that the HTTP plug-in's examples (KeepAlive, FetchStream,
/// WWWFormTest, WebSocketExample) talk to, all on 127.0.0.1 (the hosts file points their names there):
///   nodes.site.example:1337  GET: a chunked body, streamed in parts over time
///   gamma.local:1337         GET: a line of text (both names on 1337 are told apart by the Host header)
///   www.site.example:80      multipart POST: prints the fields and files it got
///   echo.example:8080        websocket echo
/// Run it as a program (dotnet run --project stubs/ExampleServer; Ctrl+C stops it), or Start/Stop it
/// from a test, which reads what it printed from Printed.
/// </summary>
public class ExampleServer
{
	private const int cStreamParts = 5;
	private const int cStreamPartMilliseconds = 300;

	private readonly List<string> mPrinted = new List<string>();
	private WebApplication mApp;
	private int mTextCount;

	public static void Main()
	{
		ExampleServer server = new ExampleServer();
		server.Start();
		server.mApp.WaitForShutdown();
	}

	/// <summary>The lines it has printed so far.</summary>
	public string[] Printed
	{
		get { lock (mPrinted) return mPrinted.ToArray(); }
	}

	public void Start()
	{
		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.ConfigureKestrel(kestrel =>
		{
			kestrel.Listen(IPAddress.Loopback, 1337);
			kestrel.Listen(IPAddress.Loopback, 80);
			kestrel.Listen(IPAddress.Loopback, 8080);
		});
		mApp = builder.Build();
		mApp.UseWebSockets();
		mApp.Run(Answer);
		mApp.StartAsync().Wait();
		Print("example server: listening on 127.0.0.1 ports 1337, 80 and 8080");
	}

	public void Stop()
	{
		mApp.StopAsync().Wait();
		mApp.DisposeAsync().AsTask().Wait();
	}

	private Task Answer(HttpContext context)
	{
		int port = context.Connection.LocalPort;
		string host = context.Request.Host.Host;
		if (port == 1337 && host == "nodes.site.example") return Stream(context);
		if (port == 1337 && host == "gamma.local") return Text(context);
		if (port == 80 && context.Request.HasFormContentType) return Form(context);
		if (port == 8080 && context.WebSockets.IsWebSocketRequest) return Echo(context);
		context.Response.StatusCode = 404;
		return Task.CompletedTask;
	}

	/// <summary>nodes.site.example: the body in parts, each flushed as a chunk of its own, some time apart.</summary>
	private async Task Stream(HttpContext context)
	{
		CancellationToken stopping = mApp.Lifetime.ApplicationStopping;
		for (int i = 1; i <= cStreamParts; i++)
		{
			await context.Response.WriteAsync("part " + i + "\n", stopping);
			await context.Response.Body.FlushAsync(stopping);
			Print("nodes.site.example: sent part " + i);
			await Task.Delay(cStreamPartMilliseconds, stopping);
		}
		Print("nodes.site.example: stream ended");
	}

	/// <summary>gamma.local: a line of text; the connection shows whether it was kept alive.</summary>
	private Task Text(HttpContext context)
	{
		int count = Interlocked.Increment(ref mTextCount);
		Print("gamma.local: request " + count + " on connection " + context.Connection.Id);
		return context.Response.WriteAsync("Hello from gamma.local, request " + count);
	}

	/// <summary>www.site.example: prints the fields and files of the multipart form.</summary>
	private async Task Form(HttpContext context)
	{
		IFormCollection form = await context.Request.ReadFormAsync();
		foreach (KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> field in form)
		{
			Print("www.site.example: field " + field.Key + "=" + field.Value);
		}
		foreach (IFormFile file in form.Files)
		{
			byte[] bytes = new byte[file.Length];
			await file.OpenReadStream().ReadExactlyAsync(bytes);
			Print("www.site.example: file " + file.Name + " (" + file.FileName + ", " + bytes.Length + " bytes): " + Encoding.UTF8.GetString(bytes));
		}
		await context.Response.WriteAsync("Got " + form.Count + " fields and " + form.Files.Count + " files");
	}

	/// <summary>echo.example: sends back each message as it came, until the other side closes.</summary>
	private async Task Echo(HttpContext context)
	{
		CancellationToken stopping = mApp.Lifetime.ApplicationStopping;
		using (WebSocket socket = await context.WebSockets.AcceptWebSocketAsync())
		{
			byte[] buffer = new byte[8192];
			while (true)
			{
				WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stopping);
				if (result.MessageType == WebSocketMessageType.Close) break;
				Print("echo.example: echoing " + Encoding.UTF8.GetString(buffer, 0, result.Count));
				await socket.SendAsync(new ArraySegment<byte>(buffer, 0, result.Count), result.MessageType, result.EndOfMessage, stopping);
			}
			await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
		}
	}

	private void Print(string line)
	{
		Console.WriteLine(line);
		lock (mPrinted) mPrinted.Add(line);
	}
}
