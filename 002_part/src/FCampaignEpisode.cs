using System;

/// <summary>
/// A run of campaign levels that opens as a whole (its button on the meta map is named after it).
/// Its levels are those inside its &lt;Episode&gt; in Resources/Data/Campaign.xml.
/// </summary>
public class FCampaignEpisode
{
	public string Name { get; protected set; }

	public FCampaignEpisode(string name)
	{
		Name = name;
	}
}
