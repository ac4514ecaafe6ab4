using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// A save file under Application.persistentDataPath holding an XML document. Each save ends the
/// file with a salted hash of its data, so an edit made outside the game is found on load: the
/// data is still loaded, and BadHashEvent is raised. With createBackUp, each save first copies the
/// previous file to a backup, which Load falls back on when the file is missing or unreadable.
/// </summary>
public class FSaveFile
{
	/// <summary>
	/// Raised when a loaded file's data does not match its hash (or has none).
	/// </summary>
	public static event Action BadHashEvent;

	protected const string cHashStart = "\n<!--hash:";
	protected const string cHashEnd = "-->\n";
	protected const string cHashSalt = "FSaveFile:";
	protected const string cBackUpExtension = ".bak";

	protected static readonly Encoding sEncoding = new UTF8Encoding(false);

	protected string mFilename;
	protected bool mSaveDefaultOnMissing;
	protected bool mXmlFormatted;
	protected bool mCreateBackUp;
	protected List<string> mOutputDataFailureMessages;
	protected string mRootElementName;

	protected string mData = null;

	/// <summary>
	/// filename: relative to Application.persistentDataPath. saveDefaultOnMissing: when there is no
	/// file, Load saves an empty document with a root named rootElementName (when one is given).
	/// xmlFormatted: saved indented. outputDataFailureMessages: when given, collects the messages of
	/// failed loads and saves (they are logged either way). useCloud: there is no cloud store on
	/// this platform, so the file is kept on the device only.
	/// </summary>
	public FSaveFile(string filename, bool saveDefaultOnMissing, bool xmlFormatted, bool createBackUp, bool useCloud,
		List<string> outputDataFailureMessages, string rootElementName)
	{
		mFilename = filename;
		mSaveDefaultOnMissing = saveDefaultOnMissing;
		mXmlFormatted = xmlFormatted;
		mCreateBackUp = createBackUp;
		mOutputDataFailureMessages = outputDataFailureMessages;
		mRootElementName = rootElementName;
	}

	protected string FilePath
	{
		get
		{
			return Path.Combine(Application.persistentDataPath, mFilename);
		}
	}

	/// <summary>
	/// The loaded or last saved data; null when there is none.
	/// </summary>
	public string DataAsUTF8String
	{
		get
		{
			return mData;
		}
	}

	public void Load()
	{
		mData = null;
		bool hashValid;
		string data = Read(FilePath, out hashValid);

		if (data == null && mCreateBackUp)
		{
			data = Read(FilePath + cBackUpExtension, out hashValid);
			if (data != null)
			{
				Fail("loaded from the back-up");
			}
		}

		if (data == null)
		{
			if (mSaveDefaultOnMissing && mRootElementName.Valid() && !File.Exists(FilePath))
			{
				XmlDocument doc = new XmlDocument();
				Save((XmlElement)doc.AppendChild(doc.CreateElement(mRootElementName)));
			}
			return;
		}

		mData = data;
		if (!hashValid)
		{
			Fail("the data does not match its hash");
			if (BadHashEvent != null)
			{
				BadHashEvent();
			}
		}
	}

	public void Save(XmlElement root)
	{
		XmlWriterSettings settings = new XmlWriterSettings();
		settings.Indent = mXmlFormatted;
		settings.IndentChars = "\t";
		settings.Encoding = sEncoding;
		string data;
		using (MemoryStream stream = new MemoryStream())
		{
			using (XmlWriter writer = XmlWriter.Create(stream, settings))
			{
				writer.WriteStartDocument();
				root.WriteTo(writer);
				writer.WriteEndDocument();
			}
			data = sEncoding.GetString(stream.ToArray());
		}

		string path = FilePath;
		string tempPath = path + ".tmp";
		try
		{
			File.WriteAllText(tempPath, data + cHashStart + Hash(data) + cHashEnd, sEncoding);
			if (mCreateBackUp && File.Exists(path))
			{
				File.Copy(path, path + cBackUpExtension, true);
			}
			File.Move(tempPath, path, true);
			mData = data;
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Fail("cannot save: " + e.Message);
		}
	}

	/// <summary>
	/// Deletes the file and its back-up.
	/// </summary>
	public void Delete()
	{
		mData = null;
		try
		{
			File.Delete(FilePath);
			File.Delete(FilePath + cBackUpExtension);
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Fail("cannot delete: " + e.Message);
		}
	}

	/// <summary>
	/// The data of the file at path, or null when it is missing, unreadable or empty; hashValid
	/// tells whether the data matches the hash at its end.
	/// </summary>
	protected string Read(string path, out bool hashValid)
	{
		hashValid = false;
		string text;
		try
		{
			if (!File.Exists(path))
			{
				return null;
			}
			text = File.ReadAllText(path, sEncoding);
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Fail("cannot read " + Path.GetFileName(path) + ": " + e.Message);
			return null;
		}
		if (text.Trim().Length == 0)
		{
			Fail(Path.GetFileName(path) + " is empty");
			return null;
		}

		int hashStart = text.LastIndexOf(cHashStart, StringComparison.Ordinal);
		if (hashStart < 0 || !text.EndsWith(cHashEnd, StringComparison.Ordinal))
		{
			return text;
		}
		string data = text.Substring(0, hashStart);
		int start = hashStart + cHashStart.Length;
		string hash = text.Substring(start, text.Length - cHashEnd.Length - start);
		hashValid = hash == Hash(data);
		return data;
	}

	protected static string Hash(string data)
	{
		return (cHashSalt + data).SHA1HashToString();
	}

	protected void Fail(string message)
	{
		FLog.LogWarning("FSaveFile " + mFilename + ": " + message);
		if (mOutputDataFailureMessages != null)
		{
			mOutputDataFailureMessages.Add(mFilename + ": " + message);
		}
	}
}
