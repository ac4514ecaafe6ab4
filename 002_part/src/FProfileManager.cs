using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

/// <summary>
/// Static registry of player profiles, each with its own player-data file, stored together in one
/// XML list.
/// </summary>
public class FProfileManager
{
	protected const string cProfilesFilename = "PlayerProfiles.xml";
	protected const string cDefaultProfileName = "Default";

	private FProfileManager()
	{
	}

	protected static FSaveFile sSaveFile = null;

	protected static Dictionary<string, Profile> sProfiles = new Dictionary<string, Profile>();
	public static Dictionary<string, Profile> Profiles
	{
		get
		{
			return sProfiles;
		}
	}
	public static List<Profile> ProfilesSorted
	{
		get
		{
			List<string> nameList = new List<string>(sProfiles.Keys);
			// Default sorts first; the other names follow string CompareTo order.
			nameList.Sort(delegate(string a, string b)
			              {
				if(a == b)
					return 0;
				if(a == cDefaultProfileName)
					return -1;
				if(b == cDefaultProfileName)
					return 1;
				return a.CompareTo(b);
			});
			List<Profile> profiles = new List<Profile>(sProfiles.Count);
			foreach(string name in nameList)
			{
				profiles.Add(sProfiles[name]);
			}
			return profiles;
		}
	}

	protected static string sActiveProfileName = null;
	public static Profile ActiveProfile
	{
		get
		{
			// Throws if the active name is missing from the dictionary.
			return sProfiles[sActiveProfileName];
		}
		set
		{
			// Unknown profiles and the already active one are ignored.
			if(sProfiles.ContainsKey(value.Name) && value.Name != sActiveProfileName)
			{
				// The outgoing profile's summary is refreshed from current player data before
				// switching.
				sProfiles[sActiveProfileName].Update();
				sActiveProfileName = value.Name;
				Save();
				// Player data is reloaded only after the new active name is saved.
				FApp.ReloadPlayerData();
				if(ActiveChanged != null)
					ActiveChanged();
			}
		}
	}

	public static event Action ActiveChanged;
	public static event Action ProfileListChanged;


	public static void Init()
	{
		sSaveFile = new FSaveFile(
			cProfilesFilename,
			saveDefaultOnMissing: true,
			xmlFormatted: true,
			createBackUp: true,
			useCloud: true,
			outputDataFailureMessages: null,
			rootElementName: null
		);
		sSaveFile.Load();
		
		string xmlStr = sSaveFile.DataAsUTF8String;
		// No stored list: start with only the Default profile.
		if(xmlStr == null)
		{
			PopulateDefault();
			return;
		}
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		try
		{
			doc.LoadXml(xmlStr);
			XmlElement root = doc.DocumentElement;
			if(root == null)
			{
				return;
			}

			Load(root);
			return;
		}
		catch (System.Exception)
		{
			// An unreadable list is taken as a missing one.
			sProfiles.Clear();
			PopulateDefault();
		}
	}
	
	public static void AddProfile(string name = null)
	{
		if(name == null)
		{
			// Picks the first unused single letter, starting at A.
			int c = (int)'A';
			do
			{
				name = ((char)c++).ToString();
			}
			while(sProfiles.ContainsKey(name));
		}
		// An explicit name that already exists is ignored without notice.
		if(sProfiles.ContainsKey(name))
			return;
		Profile profile = new Profile(name);
		sProfiles.Add(name, profile);
		
		Save();
		
		if(ProfileListChanged != null)
			ProfileListChanged();
	}
	
	public static void DeleteProfile(string name)
	{
		Profile profile;
		if(sProfiles.TryGetValue(name, out profile))
		{
			sProfiles.Remove(name);
			profile.CleanUp();
			
			Save();
			
			if(ProfileListChanged != null)
				ProfileListChanged();
		}
	}

	protected static void Save()
	{
		XmlElement rootXml = FUtil.CreateXmlDoc("ComboProfiles", "Active", sActiveProfileName);
		foreach(KeyValuePair<string, Profile> pair in sProfiles)
		{
			rootXml.AppendChild(pair.Value.ToXmlElement(rootXml.OwnerDocument));
		}
		sSaveFile.Save(rootXml);
	}
	
	protected static void Load(XmlElement root)
	{
		Profile profile;
		XmlNodeList profiles = root.SelectNodes("Profile");
		foreach(XmlNode pNode in profiles)
		{
			profile = Profile.Create(pNode as XmlElement);
			// A duplicate name throws here; during Init that is caught and resets to the default
			// list.
			sProfiles.Add(profile.Name, profile);
		}
		string activeName = root.GetAttribute("Active");
		if(sProfiles.ContainsKey(activeName))
		{
			sActiveProfileName = activeName;
		}
		else
		{
			// An active name that matches no loaded profile falls back to Default.
			sActiveProfileName = cDefaultProfileName;
		}
	}

	protected static void PopulateDefault()
	{
		// The default profile keeps the plain player-data file name; others get
		// PlayerData_<name>.xml.
		Profile profile = new Profile(cDefaultProfileName, "PlayerData.xml");
		profile.Update();
		sProfiles.Add(cDefaultProfileName, profile);
		sActiveProfileName = cDefaultProfileName;
	}
	
	public class Profile
	{
		protected string mName;
		protected string mFilename;
		
		protected int mGold;
		protected int mLevel;
		protected int mUpgrades;
		
		protected DateTime mLifeRegenTime = DateTime.MinValue;
		protected DateTime mSaveTime = DateTime.MinValue;
		
		public Profile(string name, string filename = null)
		{
			if(filename == null)
				filename = string.Format("PlayerData_{0}.xml", name);
			mName = name;
			mFilename = filename;
		}

		public string Name
		{
			get
			{
				return mName;
			}
		}
		public int Gold
		{
			get
			{
				return mGold;
			}
		}
		public int Level
		{
			get
			{
				return mLevel;
			}
		}
		public int Upgrades
		{
			get
			{
				return mUpgrades;
			}
		}
		public DateTime LifeRegenTime
		{
			get
			{
				return mLifeRegenTime;
			}
		}
		public DateTime SaveTime
		{
			get
			{
				return mSaveTime;
			}
		}
		public string Filename
		{
			get
			{
				return mFilename;
			}
		}
		
		public string Status
		{
			get
			{
				if(Active)
				{
					// The active profile's numbers are refreshed from live player data before
					// display.
					Update();
				}
				StringBuilder sb = new StringBuilder();
				sb.Append("Level: ");
				sb.Append(mLevel);
				sb.Append("\nGold: ");
				sb.Append(mGold);
				sb.Append("\nUpgrades: ");
				sb.Append(mUpgrades);
				sb.Append("\nSave Time: ");
				sb.Append(mSaveTime.ToLongDateString());
				return sb.ToString();
			}
		}
		
		public bool Active
		{
			get
			{
				return this == ActiveProfile;
			}
		}
		public bool IsDefault
		{
			get
			{
				return mName == cDefaultProfileName;
			}
		}
		public bool IsDeletable
		{
			get
			{
				return !Active && !IsDefault;
			}
		}
		public bool Empty
		{
			get
			{
				// A profile that was never updated keeps MinValue and counts as empty.
				return mSaveTime == DateTime.MinValue;
			}
		}
		
		public override string ToString()
		{
			return string.Format("Profile '{0}': Filename='{1}', SaveTime={2}", mName, mFilename, mSaveTime);
		}
		
		public void Update()
		{
			// With no player data loaded, the previous snapshot is kept unchanged.
			if(FApp.PlayerData != null)
			{
				mLevel = FApp.PlayerData.CurrentLevel;
				mGold = FApp.PlayerData.Gold;
				mUpgrades = FApp.PlayerData.GetUpgradesOwnedCount();
				mLifeRegenTime = FApp.PlayerData.LifeRegenTime;
				mSaveTime = DateTime.Now;
			}
		}
		
		public static Profile Create(XmlElement profileXml)
		{
			string name = profileXml.GetAttribute("Name");
			// A missing Filename gives an empty string, not null, so the name-based default is not
			// used.
			string filename = profileXml.GetChildValue("Filename", string.Empty);
			
			return new Profile(name, filename)
			{
				mGold = profileXml.GetChildValue("Gold", 0),
				mLevel = profileXml.GetChildValue("Level", 0),
				mUpgrades = profileXml.GetChildValue("Upgrades", 0),
				mLifeRegenTime = XmlConvert.ToDateTime(profileXml.GetChildValue("LifeRegenTime", string.Empty), XmlDateTimeSerializationMode.Local),
				mSaveTime = XmlConvert.ToDateTime(profileXml.GetChildValue("SaveTime", string.Empty), XmlDateTimeSerializationMode.Local),
			};
		}
		
		public XmlElement ToXmlElement(XmlDocument doc)
		{
			XmlElement profileXml = doc.CreateElement("Profile");
			profileXml.AddAttribute("Name", mName);
			profileXml.AddChild("Gold", mGold);
			profileXml.AddChild("Level", mLevel);
			profileXml.AddChild("Upgrades", mUpgrades);
			profileXml.AddChild("LifeRegenTime", XmlConvert.ToString(mLifeRegenTime, XmlDateTimeSerializationMode.Local));
			profileXml.AddChild("SaveTime", XmlConvert.ToString(mSaveTime, XmlDateTimeSerializationMode.Local));
			profileXml.AddChild("Filename", mFilename);
			return profileXml;
		}
		
		public void CleanUp()
		{
			// The default profile's data file is never deleted.
			if(!IsDefault)
			{
				FSaveFile saveFile = new FSaveFile(mFilename, true, true, false, true, null, null);
				saveFile.Delete();
			}
		}
	}
}
