using System;
using System.Collections.Generic;

/// <summary>
/// A primed power's reach: the items a use would hit, shown with the power target effect.
/// </summary>
public class FPowerReadyEntry
{
	protected List<FItem> mTargets = new List<FItem>();

	public FPowerEntry Power { get; protected set; }
	public List<FItem> Targets { get { return mTargets; } }

	public FPowerReadyEntry(FPowerEntry power)
	{
		Power = power;
	}

	public bool ContainsTarget(FItem item)
	{
		return (item != null) && mTargets.Contains(item);
	}
}
