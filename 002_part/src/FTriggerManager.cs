using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// A level's scripted events, read from its &lt;Triggers&gt; element. Each &lt;Trigger&gt; fires
/// once, when the round reaches Round: &lt;Trigger Round="3" Action="ActivateTip" Name="Swap"/&gt;
/// (DeactivateTip likewise), or &lt;Trigger Round="5" Action="Spawn" Name="Wolf" X="2" Y="4"/&gt;.
/// </summary>
public class FTriggerManager
{
	protected List<XmlElement> mPending = new List<XmlElement>();

	public int NumberPending { get { return mPending.Count; } }

	public static FTriggerManager CreateFromXml(XmlElement element)
	{
		FTriggerManager manager = new FTriggerManager();
		foreach (XmlNode node in element.ChildNodes)
		{
			XmlElement trigger = node as XmlElement;
			if (trigger != null && trigger.Name == "Trigger")
			{
				manager.mPending.Add(trigger);
			}
		}
		return manager;
	}

	/// <summary>
	/// Fires the triggers whose round has come, while the level is in play.
	/// </summary>
	public void Update(float deltaTime)
	{
		if (FApp.World == null || !FApp.World.Active)
		{
			return;
		}
		for (int i = 0; i < mPending.Count; ++i)
		{
			if (mPending[i].GetAttrib("Round", 1) <= FApp.World.NumberRounds)
			{
				XmlElement trigger = mPending[i];
				mPending.RemoveAt(i);
				--i;
				Fire(trigger);
			}
		}
	}

	protected void Fire(XmlElement trigger)
	{
		string name = trigger.GetAttrib("Name", string.Empty);
		switch (trigger.GetAttrib("Action", string.Empty))
		{
		case "ActivateTip":
			FApp.World.ActivateTip(name, true);
			break;
		case "DeactivateTip":
			FApp.World.ActivateTip(name, false);
			break;
		case "Spawn":
			FApp.World.SpawnItem(new FPoint2(trigger.GetAttrib("X", 0), trigger.GetAttrib("Y", 0)), name, 0.0f, 0.0f, true);
			break;
		default:
			FLog.LogWarning("FTriggerManager: unknown action " + trigger.GetAttrib("Action", string.Empty));
			break;
		}
	}
}
