/*
 * Stores an amount and an optional cap for each resource type known to FApp.ResourceManager, for
 * costs, payments and checks against limits. The entry list is built once from the manager's types
 * and indexed by resource ID. Name overloads resolve a type and delegate to the ID overloads. A
 * negative maximum means no cap, both per bucket and per type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// One amount and bucket cap for a single resource type; ID falls back to -1 when no type is set.
/// </summary>
public class FResourceEntry
{
    public int ID
    {
        get
        {
            if (Type == null)
            {
                return -1;
            }
            return Type.ID;
        }
    }

    public FResourceType Type
    {
        get;
        set;
    }

    public int Amount
    {
        get;
        set;
    }

    public int Maximum
    {
        get;
        set;
    }
}

/// <summary>
/// An FResourceBucket contains an amount of each resource type
/// The virtual resources are tracked/passed by this class.
/// </summary>
public class FResourceBucket
{
    /// <summary>
    /// Indexed by resource ID, so positions match type IDs only while GetType returns a non-null
    /// type for every index and each type's ID equals its index.
    /// </summary>
    protected List<FResourceEntry> mResources;

    public FResourceBucket()
    {
        mResources = null;
        Initialize();
    }

    public int NumberResources
    {
        get
        {
            // Counts the manager's types, not the entries in this bucket.
            return FApp.ResourceManager.ResourceTypes.Count;
        }
    }

    public void Initialize()
    {
        // Later calls only zero the amounts; maximums stay as set, and types added to the manager
        // since are not picked up.
        if (mResources != null)
        {
            for (int zi = 0; zi < mResources.Count; zi++)
            {
                mResources[zi].Amount = 0;
            }

            return;
        }

        mResources = new List<FResourceEntry>();

        for (int zi = 0; zi < FApp.ResourceManager.ResourceTypes.Count; zi++)
        {
            FResourceType wType = FApp.ResourceManager.GetType(zi);

            if (wType == null)
            {
                continue;
            }

            FResourceEntry entry = new FResourceEntry();

            entry.Type = wType;
            entry.Amount = 0;
            // -1 leaves the bucket uncapped, so only the type's own maximum applies.
            entry.Maximum = -1;

            mResources.Add(entry);
        }
    }

    public FResourceBucket DeepCopy()
    {
        // The copy builds its entries from the current manager types and copies amount and maximum
        // by index, sharing the type objects.
        FResourceBucket wRes = new FResourceBucket();

        for (int zi = 0; zi < mResources.Count; zi++)
        {
            wRes.mResources[zi].Amount = this.mResources[zi].Amount;
            wRes.mResources[zi].Maximum = this.mResources[zi].Maximum;
        }

        return wRes;
    }

    // sets all amounts to zero
    public void ClearAmounts()
    {
        for (int zi = 0; zi < mResources.Count; zi++)
        {
            mResources[zi].Amount = 0;
        }
    }

    public int GetPrimaryResourceID()
    {
        for (int zi = 0; zi < mResources.Count; zi++)
        {
            if (mResources[zi].Amount > 0)
            {
                // Returns the first index with a positive amount, or -1 when every amount is zero.
                return zi;
            }
        }

        return -1;
    }

    public int GetTotalAmount()
    {
        int zAmount = 0;

        for (int zi = 0; zi < mResources.Count; zi++)
        {
            zAmount += mResources[zi].Amount;
        }

        return zAmount;
    }

    public int GetAmount(int id)
    {
        // An out-of-range ID reads as zero.
        if (id >= 0 && id < mResources.Count)
        {
            return mResources[id].Amount;
        }

        return 0;
    }

    public int GetAmount(string name)
    {
        FResourceType wType = FApp.ResourceManager.GetType(name);

        if (wType == null)
        {
            return 0;
        }

        return GetAmount(wType.ID);
    }

    public bool IsMaxed(int id)
    {

        if (id >= 0 && id < mResources.Count)
        {
            // Either cap can max out the entry; a negative cap never does. For example, a bucket
            // cap of 10 with amount 10 is maxed whatever the type cap.
            if (mResources[id].Maximum >= 0 && mResources[id].Amount >= mResources[id].Maximum)
            {
                return true;
            }

            if (mResources[id].Type.Maximum >= 0 && mResources[id].Amount >= mResources[id].Type.Maximum)
            {
                return true;
            }
            return false;
        }

        return false;
    }

    public bool IsMaxed(string name)
    {
        FResourceType wType = FApp.ResourceManager.GetType(name);

        if (wType == null)
        {
            return false;
        }

        return IsMaxed(wType.ID);
    }

    public bool SetAmount(int id, int v)
    {
        if (id >= 0 && id < mResources.Count)
        {
            // Negative values are clamped to 0, then only the first applicable cap is used: the
            // bucket maximum is checked before the type maximum. For example, v=-3 gives 0, and
            // v=15 with a bucket cap of 10 gives 10.
            mResources[id].Amount = v;

            if (mResources[id].Amount < 0)
            {
                mResources[id].Amount = 0;
            }
            else if (mResources[id].Maximum >= 0 && mResources[id].Amount > mResources[id].Maximum)
            {
                mResources[id].Amount = mResources[id].Maximum;
            }
            else if (mResources[id].Type.Maximum >= 0 && mResources[id].Amount > mResources[id].Type.Maximum)
            {
                mResources[id].Amount = mResources[id].Type.Maximum;
            }

            return true;
        }

        return false;
    }

    public bool SetAmount(string name, int v)
    {
        FResourceType wType = FApp.ResourceManager.GetType(name);

        if (wType == null)
        {
            return false;
        }

        return SetAmount(wType.ID, v);
    }

    public bool AdjustAmount(int id, int v)
    {
        if (id >= 0 && id < mResources.Count)
        {
            // Goes through SetAmount, so the result is clamped the same way; the return value
            // reports only whether the ID was valid.
            return SetAmount(id, mResources[id].Amount + v);
        }

        return false;
    }

    public bool AdjustAmount(string name, int v)
    {
        FResourceType wType = FApp.ResourceManager.GetType(name);

        if (wType == null)
        {
            return false;
        }

        return AdjustAmount(wType.ID, v);
    }

    public bool SetMaximum(string name, int v)
    {
        FResourceType wResourceType = FApp.ResourceManager.GetType(name);

        if (wResourceType == null)
        {
            return false;
        }

        return SetMaximum(wResourceType.ID, v);
    }

    public bool SetMaximum(int id, int v)
    {
        if (id >= 0 && id < mResources.Count)
        {
            mResources[id].Maximum = v;
            return true;
        }

        return false;
    }

    public bool CanPayAmount(FResourceBucket b)
    {
        // Loops over this bucket's entries; IDs beyond the cost bucket's range read as cost 0.
        for (int zi = 0; zi < mResources.Count; zi++)
        {
            int zAmount = b.GetAmount(zi);

            // skip free things
            if (zAmount > 0 && GetAmount(zi) < zAmount)
            {
                return false;
            }
        }

        return true;
    }

    public bool CanPayAmount(int id, int amount)
    {
        // An invalid ID reads as 0 here, so only amounts of 0 or less can be paid.
        if (GetAmount(id) >= amount)
        {
            return true;
        }

        return false;
    }

    public bool PayAmount(FResourceBucket b)
    {
        // The check runs before any change, so a payment is applied in full or not at all.
        if (this.CanPayAmount(b) == false)
        {
            return false;
        }

        for (int zi = 0; zi < mResources.Count; zi++)
        {
            AdjustAmount(zi, -b.GetAmount(zi));
        }

        return true;
    }

    public bool PayAmount(int id, int amount)
    {
        if (CanPayAmount(id, amount) == false)
        {
            return false;
        }

        AdjustAmount(id, -amount);

        return true;
    }
}
