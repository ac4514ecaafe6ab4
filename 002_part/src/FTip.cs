using System;
using System.Xml;

/// <summary>
/// A hint for the level in play, read from a &lt;Tip&gt; or &lt;FailTip&gt; element:
/// &lt;Tip Name="Swap" Active="true" FailAttempts="2"/&gt;. Its text is "&lt;prefix&gt;.Tip.&lt;Name&gt;"
/// (the prefix being "Map.&lt;level&gt;" for a level's own tips). An active tip may be shown; a
/// fail tip is offered once the level has been lost FailAttempts times.
/// </summary>
public class FTip
{
	public int ID { get; protected set; }

	public string Name { get; protected set; }

	public bool Active { get; protected set; }

	/// <summary>
	/// Attempts at the level (the coming one included) before the tip is offered as a fail tip.
	/// </summary>
	public int FailAttempts { get; set; }

	/// <summary>
	/// The round from which an inactive tip becomes active by itself (0: never).
	/// </summary>
	public int ActiveFromRound { get; protected set; }

	/// <summary>
	/// The tip's text.
	/// </summary>
	public string Text { get; protected set; }

	public FTip(int id)
	{
		ID = id;
		Name = string.Empty;
		Text = string.Empty;
	}

	public void ReadXml(XmlElement element, string prefix)
	{
		Name = element.GetAttrib("Name", string.Empty);
		Active = element.GetAttrib("Active", true);
		FailAttempts = element.GetAttrib("FailAttempts", 1);
		ActiveFromRound = element.GetAttrib("ActiveFromRound", 0);
		Text = FLoc.GetString(prefix + ".Tip." + Name);
	}

	public void MakeActive()
	{
		Active = true;
	}

	/// <summary>
	/// Called each new round: an inactive tip with ActiveFromRound becomes active once the level
	/// reaches that round.
	/// </summary>
	public void Update()
	{
		if (!Active && (ActiveFromRound > 0) && (FApp.World != null) && (FApp.World.NumberRounds >= ActiveFromRound))
		{
			FApp.World.ActivateTip(Name, true);
		}
	}

	public void MakeInactive()
	{
		Active = false;
	}
}
