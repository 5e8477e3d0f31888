/*
 * Abstract contract giving a profile a name, a key, a SizeNOffset rectangle and an InitialDir
 * byte.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

[Serializable()]
public abstract class cProfile : object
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

    public abstract System.Drawing.Rectangle SizeNOffset
    {
        get;
        set;
    }

    public abstract byte InitialDir
    {
        get;
        set;
    }
}
