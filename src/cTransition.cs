/*
 * Abstract contract for a transition: a name and key plus Steps, AllowedSize and TransitsOn shorts
 * and a FakeWaypoint flag.
 */
using System;
using System.Windows.Forms;

[Serializable()]
public abstract class cTransition : object
{
    public abstract string Name
    {
        get;
        set;
    }

    public abstract ushort Key
    {
        get;
        set;
    }

    public abstract short Steps
    {
        get;
        set;
    }

    public abstract short AllowedSize
    {
        get;
        set;
    }

    public abstract short TransitsOn
    {
        get;
        set;
    }

    public abstract bool FakeWaypoint
    {
        get;
        set;
    }
}
