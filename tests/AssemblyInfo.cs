using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in has one frame loop for the process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestBoards
{
	/// <summary>Every level fills its board from one seed, so a test meets the same board each run.</summary>
	[ModuleInitializer]
	internal static void FixTheFillSeed()
	{
		typeof(FWorld).GetField("sLevelRandomSeed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
	}
}
