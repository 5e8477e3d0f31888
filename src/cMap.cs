/*
 * Abstract contract for a map: name, key, size, and PNG export and import driven by a land type
 * colour table and a full-strength value.
 */
using System;

[Serializable()]
public abstract class cMap : object
{
    /// <summary>
    /// This is a separate type from cUnit.eGradient even though the members match, so values need a
    /// cast between the two.
    /// </summary>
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
    public abstract void SetSize(string newSpaceLandType, float newSpaceLandStrength, System.Drawing.Size value);
    public abstract void ExportPNG(string fileName, System.Collections.Generic.List<System.Drawing.Color> landTypeColours, float fullStrength);
    public abstract void ImportPNG(string fileName, System.Collections.Generic.SortedList<short, System.Drawing.Color> landTypeColours, float fullStrength);
}
