/*
 * Tests of the save file with its hash check and back-up, typed XML attribute reads, text lookup
 * fallbacks, replayable random rolls and query-string parsing. xUnit builds a new instance for
 * each test. The constructor points GAME_DATA_PATH at a unique temp folder, so every save lands
 * there, and Dispose clears the variable and deletes the folder.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

/// <summary>
/// The rules of the game's data helpers: save files with their hash and back-up, typed XML
/// reading, text fallbacks, replayable random numbers and URL queries.
/// </summary>
public class GameDataTests : IDisposable
{
	/// <summary>
	/// The "N" GUID format gives a folder name with no dashes, unique to each test so no two share
	/// a save file.
	/// </summary>
	private readonly string mDataPath = Path.Combine(Path.GetTempPath(), "GameDataTests-" + Guid.NewGuid().ToString("N"));

	public GameDataTests()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", mDataPath);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		if (Directory.Exists(mDataPath)) Directory.Delete(mDataPath, true);
	}

	private static FSaveFile NewSaveFile()
	{
		// The back-up is on because the fallback test needs the previous save.
		return new FSaveFile("Save.xml", saveDefaultOnMissing: true, xmlFormatted: true, createBackUp: true,
			useCloud: false, outputDataFailureMessages: null, rootElementName: null);
	}

	private static XmlElement Root(int gold)
	{
		XmlElement root = FUtil.CreateXmlDoc("Save", "Version", "1");
		root.AddChild("Gold", gold);
		return root;
	}

	private static int Gold(FSaveFile file)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(file.DataAsUTF8String);
		return doc.DocumentElement.GetChildValue("Gold", -1);
	}

	[Fact]
	public void SaveFileRoundTripsAndAnEditOutsideTheGameRaisesBadHashEvent()
	{
		int badHashes = 0;
		Action onBadHash = () => badHashes++;
		// The event is static, so the handler is removed in the finally block; otherwise later
		// tests would still bump this counter.
		FSaveFile.BadHashEvent += onBadHash;
		try
		{
			NewSaveFile().Save(Root(120));
			FSaveFile file = NewSaveFile();
			file.Load();
			Assert.Equal(120, Gold(file));
			Assert.Equal(0, badHashes);

			string path = Path.Combine(mDataPath, "Save.xml");
			// Gold goes from 120 to 99999 without the stored hash changing. Load still returns the
			// edited data and raises BadHashEvent once.
			File.WriteAllText(path, File.ReadAllText(path).Replace(">120<", ">99999<"));
			file.Load();
			Assert.Equal(99999, Gold(file));
			Assert.Equal(1, badHashes);
		}
		finally
		{
			FSaveFile.BadHashEvent -= onBadHash;
		}
	}

	[Fact]
	public void SaveFileFallsBackOnThePreviousSaveWhenTheFileIsGone()
	{
		FSaveFile file = NewSaveFile();
		file.Load();
		// Before any save, Load finds no file and leaves the data null.
		Assert.Null(file.DataAsUTF8String);
		file.Save(Root(1));
		// The second save keeps the first as the back-up, so once the main file is deleted, Load
		// reads Gold 1.
		file.Save(Root(2));
		File.Delete(Path.Combine(mDataPath, "Save.xml"));

		file.Load();
		Assert.Equal(1, Gold(file));
	}

	[Fact]
	public void GetAttribGivesTheDefaultForAMissingOrMalformedValue()
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<Level Size=\"7\" Speed=\"fast\" Swap=\"0.5\" Hints=\"maybe\" Name=\"\"/>");
		XmlElement level = doc.DocumentElement;

		Assert.Equal(7, level.GetAttrib("Size", 1));
		// "fast" is no int, so the default 3 comes back. Likewise "maybe" gives the default true,
		// the empty Name gives "Grass", and a missing attribute with no default gives null.
		Assert.Equal(3, level.GetAttrib("Speed", 3));
		Assert.Equal(0.5f, level.GetAttrib("Swap", 0.1f));
		Assert.Equal(0.1f, level.GetAttrib("Missing", 0.1f));
		Assert.True(level.GetAttrib("Hints", true));
		Assert.Equal("Grass", level.GetAttrib("Name", "Grass"));
		Assert.Null(level.GetAttrib("Missing"));
	}

	[Fact]
	public void MissingTextShowsItsKeyUnlessOptional()
	{
		Assert.Equal("OK", FLoc.GetString("OkButton"));
		Assert.Equal("NoSuchKey", FLoc.GetString("NoSuchKey"));
		// With the optional flag, a missing key gives an empty string rather than the key.
		Assert.Equal(string.Empty, FLoc.GetString("ItemType.NoSuchItem.UnlockDetails", true));
		Assert.Equal("3 turns left", FLoc.Format("TurnsLeftShort", "3"));
	}

	[Fact]
	public void RandomStateCopiedBeforeRollsReplaysThem()
	{
		FRandom random = new FRandom();
		random.SetSeed(42);
		// The state is copied after seeding and before any roll, so restoring it replays all three
		// rolls. A second generator seeded with 42 gives the same first roll.
		ulong state = random.CopyState();
		int[] first = { random.RangeIntExclusive(0, 1000), random.RangeInt(0, 1000), random.RangeIntExclusive(0, 1000) };

		random.SetState(state);
		Assert.Equal(first, new[] { random.RangeIntExclusive(0, 1000), random.RangeInt(0, 1000), random.RangeIntExclusive(0, 1000) });
		FRandom other = new FRandom();
		other.SetSeed(42);
		Assert.Equal(first[0], other.RangeIntExclusive(0, 1000));
	}

	[Fact]
	public void RequestIdsAreFoundInsideAnEscapedTargetUrl()
	{
		// The target URL sits percent-encoded inside target_url, with its own request_ids value
		// encoded once more, so it is unescaped before its query is read.
		string url = "fb123://authorize/?target_url=https%3A%2F%2Fapps.example%2Fgame%2F%3Frequest_ids%3D11%252C12%26ref%3Dnotif#_=_";
		string target = url.parseQueryString()["target_url"];
		Assert.Equal("11,12", Uri.UnescapeDataString(target).parseQueryString()["request_ids"]);
		// A URL without a query gives null rather than an empty map.
		Assert.Null("game://AskToRate".parseQueryString());
	}
}
