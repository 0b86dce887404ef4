/*
 * Holds float values keyed by lower-cased names. AddName registers a name with 0, and the indexer
 * reads case-insensitively, returning 0 for unknown names. Values are changed through the public
 * dictionary, because the indexer has no setter.
 */
using System;
using System.Collections.Generic;

internal sealed class ValueBag
{
    //========================================================================
    // Fields

    public SkeletonJoint sourceMap;

    public Dictionary<string, float> valuesByName = new Dictionary<string, float>();

    public List<string> namesLowered = new List<string>();

    //========================================================================
    // Constructors
    public ValueBag()
    {
    }

    //========================================================================
    // Methods
    public void AddName(string name)
    {
        // The list entry is added before the dictionary entry. A duplicate such as "Knee" after
        // "knee" therefore still lands in namesLowered before Dictionary.Add throws
        // ArgumentException.
        this.namesLowered.Add(name.ToLower());
        this.valuesByName.Add(name.ToLower(), 0f);
    }

    public float this[string name]
    {
        get
        {
            // A null name throws NullReferenceException here instead of returning 0.
            if (this.valuesByName.ContainsKey(name.ToLower()))
            {
                return this.valuesByName[name.ToLower()];
            }
            return 0f;
        }
    }
}
