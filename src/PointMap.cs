/*
 * Identifies a square by map key and X, Y position, keeping the coordinates in a
 * System.Drawing.Point and exposing them as shorts. ==, != and Equals all compare the key and both
 * coordinates, and GetHashCode mixes the same three values, so equal points hash alike in
 * dictionaries.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

[Serializable()]
public class PointMap : object, ICloneable, IEquatable<PointMap>
{
    private ushort mMapKey;
    private Point mCPoint;
    public PointMap(short lX, short lY, ushort lMapKey)
    {
        mCPoint.X = Convert.ToInt32(lX);
        mCPoint.Y = Convert.ToInt32(lY);
        mMapKey = lMapKey;
    }

    public PointMap()
        : base()
    {
    }

    public short X
    {
        get
        {
            // Convert.ToInt16 throws OverflowException if CPoint was given a coordinate outside
            // the short range.
            return Convert.ToInt16(mCPoint.X);
        }

        set
        {
            mCPoint.X = Convert.ToInt32(value);
        }
    }

    public short Y
    {
        get
        {
            return Convert.ToInt16(mCPoint.Y);
        }

        set
        {
            mCPoint.Y = Convert.ToInt32(value);
        }
    }

    public ushort MapKey
    {
        get
        {
            return mMapKey;
        }

        set
        {
            mMapKey = value;
        }
    }

    public Point CPoint
    {
        get
        {
            return mCPoint;
        }

        set
        {
            mCPoint = value;
        }
    }

    /// <summary>
    /// Two nulls are equal and one null is not; otherwise the key, X and Y must all match.
    /// </summary>
    public static bool operator ==(PointMap value1, PointMap other)
    {
        if (ReferenceEquals(value1, null) ^ ReferenceEquals(other, null))
        {
            return false;
        }
        else if (ReferenceEquals(value1, null))
        {
            return true;
        }
        else if (value1.mMapKey == other.mMapKey && value1.mCPoint.X == other.mCPoint.X && value1.mCPoint.Y == other.mCPoint.Y)
        {
            return true;
        }
        return false;
    }

    public static bool operator !=(PointMap value1, PointMap other)
    {
        if (ReferenceEquals(value1, null) ^ ReferenceEquals(other, null))
        {
            return true;
        }
        else if (ReferenceEquals(value1, null))
        {
            return false;
        }
        else if (value1.mMapKey == other.mMapKey && value1.mCPoint.X == other.mCPoint.X && value1.mCPoint.Y == other.mCPoint.Y)
        {
            return false;
        }
        return true;
    }

    public System.Object Clone()
    {
        // A shallow copy is complete here because every field is a value type, so the clone's
        // Point is independent of this one.
        return MemberwiseClone();
    }

    public bool Equals(PointMap other)
    {
        if (!ReferenceEquals(other, null) && mMapKey == other.mMapKey && mCPoint.X == other.mCPoint.X && mCPoint.Y == other.mCPoint.Y)
        {
            return true;
        }
        return false;
    }

    public override int GetHashCode()
    {
        // The key is shifted into the upper 16 bits before the XOR with the point's hash; key 3
        // becomes 196608 (0x30000).
        return (mMapKey << 16) ^ mCPoint.GetHashCode();
    }
}
