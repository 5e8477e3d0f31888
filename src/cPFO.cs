/*
 * Abstract root that owns the land type names and the keyed collections of maps, profiles, units,
 * transitions and strength brushes, with a name-to-key lookup for each.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

[Serializable()]
public abstract class cPFO : object
{
    public abstract List<string> LandTypes
    {
        get;
        set;
    }

    public abstract SortedList<ushort, cMap> Maps
    {
        get;
        set;
    }

    public abstract SortedList<ushort, cProfile> Profiles
    {
        get;
        set;
    }

    public abstract SortedList<ushort, cUnit> Units
    {
        get;
        set;
    }

    public abstract SortedList<ushort, cTransition> Transitions
    {
        get;
        set;
    }

    public abstract SortedList<ushort, cStrengthBrush> StrengthBrushes
    {
        get;
        set;
    }

    /// <summary>
    /// Lookups return short while the collections are keyed by ushort, so a result must be
    /// converted before it can index them.
    /// </summary>
    public abstract short MapKeyByName(string mapName);
    public abstract short ProfileKeyByName(string profileName);
    public abstract short UnitKeyByName(string unitName);
    public abstract short TransitionKeyByName(string transitionName);
    public abstract short StrengthBrushKeyByName(string strengthBrushName);
}
