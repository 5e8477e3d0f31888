/*
 * Abstract base giving each strength brush a read-write name and key.
 */
using System;

[Serializable()]
public abstract class cStrengthBrush : object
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
}
