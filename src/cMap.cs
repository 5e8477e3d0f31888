using System;

[Serializable()]
public abstract class cMap : object
{
    public enum eGradient : byte
    {
        None,
        Linear,
        Square,
        Circle,
        Brush
    }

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
    public abstract System.Drawing.Size GetSize();
    public abstract void SetSize(string p0, float p1, System.Drawing.Size p2);
    public abstract void ExportPNG(string p0, System.Collections.Generic.List<System.Drawing.Color> p1, float p2);
    public abstract void ImportPNG(string p0, System.Collections.Generic.SortedList<short, System.Drawing.Color> p1, float p2);
}
