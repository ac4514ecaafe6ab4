/*
 * Runs the HTTP examples as components inside a stepped frame loop and checks what they print,
 * with the example server either running in this process or never started. The constructor sends
 * console output into a shared writer and resets the loop, and Dispose undoes both and stops any
 * server. Each test adds one component, then calls StepUntil to advance frames until the captured
 * log or the server shows the expected result. A test that never starts the server expects
 * connection-refused exceptions instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The HTTP plug-in's examples run as the host runs them, against the example server in this process
/// (or with it stopped), and the native SDK call.
/// </summary>
public class NetworkExamplesTests : IDisposable
{
	/// <summary>
	/// Kept so Dispose can put the console back; otherwise later tests would write into this
	/// instance's writer.
	/// </summary>
	private readonly TextWriter mConsole = Console.Out;
	private readonly StringWriter mOut = new StringWriter();
	private readonly TextWriter mWriter;
	private ExampleServer mServer;

	public NetworkExamplesTests()
	{
		// The synchronized wrapper locks on itself, so the lock on mWriter in Log keeps reads from
		// overlapping writes made on other threads.
		mWriter = TextWriter.Synchronized(mOut);
		Console.SetOut(mWriter);
		// Clears frames and objects left over from an earlier test before this one adds its own.
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		// mServer stays null in tests that leave the server stopped.
		if (mServer != null) mServer.Stop();
		Console.SetOut(mConsole);
	}

	/// <summary>What the frame loop (and the server) printed so far.</summary>
	private string Log
	{
		get { lock (mWriter) return mOut.ToString(); }
	}

	private void StartServer()
	{
		mServer = new ExampleServer();
		mServer.Start();
	}

	/// <summary>Steps frames of dt game seconds, a few real milliseconds apart, until done or 5 real seconds have passed.</summary>
	private void StepUntil(Func<bool> done, float dt = 0.05f)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < 5)
		{
			EngineLoop.Step(dt);
			Thread.Sleep(5);
		}
		// Checks once more, so a condition that becomes true exactly at the timeout still passes;
		// a failure prints the whole log.
		Assert.True(done(), "timed out; the log:\n" + Log);
	}

	private static int Count(string text, string part)
	{
		// The number of pieces minus one is the number of occurrences: "a,b,a" split on "a" gives
		// three pieces, so 2.
		return text.Split(part).Length - 1;
	}

	[Fact]
	public void KeepAlive_LogsEachOfTheThirtyAnswersThenFinished()
	{
		StartServer();
		new GameObject("x").AddComponent<KeepAlive>();
		// Larger frames of 0.25 game seconds let the thirty requests finish within the real-time
		// limit.
		StepUntil(() => Log.Contains("Finished."), 0.25f);
		Assert.Equal(30, Count(Log, "Hello from gamma.local, request"));
		Assert.DoesNotContain("Exception", Log);
	}

	[Fact]
	public void KeepAlive_ServerStopped_LogsEachRequestsException()
	{
		new GameObject("x").AddComponent<KeepAlive>();
		StepUntil(() => Log.Contains("Finished."), 0.25f);
		// The thirty exception lines plus the closing "Finished." line make 31.
		string[] last = Log.Split('\n').Where(l => l.StartsWith("System.Net.Http.HttpRequestException") || l.StartsWith("Finished.")).TakeLast(31).ToArray();
		Assert.All(last.Take(30), l => Assert.Contains("Connection refused (gamma.local:1337)", l));
		Assert.DoesNotContain("Hello from", Log);
	}

	[Fact]
	public void WebSocketExample_TheThreeMessagesComeBack()
	{
		StartServer();
		new GameObject("x").AddComponent<WebSocketExample>();
		StepUntil(() => Log.Contains("-> Goodbye"));
		// Splitting on '\n' can leave a trailing '\r' from the platform's newline.
		string[] replies = Log.Split('\n').Where(l => l.StartsWith("Reply came from server")).Select(l => l.TrimEnd('\r')).ToArray();
		Assert.Equal(new[] { "Reply came from server -> Hello", "Reply came from server -> Hello again!", "Reply came from server -> Goodbye" }, replies);
	}

	[Fact]
	public void WWWFormTest_ServerGetsTheFieldAndTheFile()
	{
		StartServer();
		new GameObject("x").AddComponent<WWWFormTest>();
		StepUntil(() => mServer.Printed.Any(l => l.StartsWith("www.site.example: file")));
		Assert.Contains("www.site.example: field hello=world", mServer.Printed);
		Assert.Contains("www.site.example: file file (file.dat, 4 bytes): AAAA", mServer.Printed);
		Assert.DoesNotContain("Exception", Log);
	}

	[Fact]
	public void FetchStream_ReadsTheStreamedBodyAsItComes()
	{
		StartServer();
		new GameObject("x").AddComponent<FetchStream>();
		// A request of its own to the same stream shows the first part read while the rest is still to come.
		HTTP.Request request = new HTTP.Request("GET", "http://nodes.site.example:1337/");
		request.Send();
		StepUntil(() => request.response != null && request.response.Text.Contains("part 1"));
		// The request is still open after "part 1" arrives, which shows the body is read while it
		// streams in.
		Assert.False(request.isDone);
		StepUntil(() => request.isDone);
		Assert.Equal("part 1\npart 2\npart 3\npart 4\npart 5\n", request.response.Text);
		// Two stream ends are expected: one for the component's request and one for this test's
		// own request.
		StepUntil(() => Count(Log, "nodes.site.example: stream ended") == 2);
		Assert.DoesNotContain("Exception", Log);
		StepUntil(() => Log.Contains("Stream has finished"));
	}

	[Fact]
	public void FetchStream_ServerStopped_LogsTheExceptionAndFinishes()
	{
		new GameObject("x").AddComponent<FetchStream>();
		StepUntil(() => Log.Contains("Stream has finished"));
		Assert.Contains("HttpRequestException: Connection refused (nodes.site.example:1337)", Log);
	}

	[Fact]
	public void Yodo1Manage_IsMusicAvailable_GivesTheLibrarysAnswer()
	{
		Assert.True(Yodo1Manage.IsMusicAvailable());
	}
}
