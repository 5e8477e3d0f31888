/*
 * Abstract contract for a unit: name, key, profile key, a read-only position, and two nested
 * obstacle descriptions, one for the unit itself and one for its path. StrengthBrush.RotateFlip
 * reads SelfObstacle's SBrush and GradientStyle and calls CacheStrengths, so these members link
 * units to brushes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

[Serializable()]
public abstract class cUnit : object
{
    /// <summary>
    /// This is distinct from cMap.eGradient even though the members match; RotateFlip compares
    /// GradientStyle with this type's Brush.
    /// </summary>
    public enum eGradient : byte
    {
        None,
        Linear,
        Square,
        Circle,
        Brush
    }

    public enum eTrail : byte
    {
        All,
        Forwards,
        Backwards,
        Position,
        None,
        Custom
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

    public abstract short WithWhichProfileKey
    {
        get;
        set;
    }

    public abstract PointMap Position
    {
        get;
    }

    [Serializable()]
    public abstract class cUnitObstacle
    {
        public abstract bool IsOn
        {
            get;
            set;
        }

        public abstract bool CalledCacheBefore
        {
            get;
            set;
        }

        public abstract short LandType
        {
            get;
            set;
        }

        public abstract bool AddNotOverride
        {
            get;
            set;
        }

        public abstract float Weakest
        {
            get;
            set;
        }

        public abstract float Strongest
        {
            get;
            set;
        }

        public abstract eGradient GradientStyle
        {
            get;
            set;
        }

        public abstract float LinearAngle
        {
            get;
            set;
        }

        /// <summary>
        /// Holds a strength brush key as a short; RotateFlip compares it by value with the brush's
        /// ushort key.
        /// </summary>
        public abstract short SBrush
        {
            get;
            set;
        }

        public abstract float MinThreshold
        {
            get;
            set;
        }

        public abstract float MaxThreshold
        {
            get;
            set;
        }
        public abstract cPFO SetPFO
        {
            set;
        }
        /// <summary>
        /// StrengthBrush.RotateFlip calls this after its bitmap changes, for obstacles that use
        /// Brush gradient with that brush.
        /// </summary>
        public abstract void CacheStrengths();
        public abstract float GetStrengthAt(ref short x, ref short y, ref cMap map);
    }

    /// <summary>
    /// Unlike cUnitObstacle, this carries a single Strength and a Priority instead of a gradient.
    /// </summary>
    [Serializable()]
    public abstract class cPathObstacle
    {
        public abstract bool IsOn
        {
            get;
            set;
        }

        public abstract short LandType
        {
            get;
            set;
        }

        public abstract bool AddNotOverride
        {
            get;
            set;
        }

        public abstract float Strength
        {
            get;
            set;
        }

        public abstract ushort Priority
        {
            get;
            set;
        }
    }

    public abstract cUnitObstacle SelfObstacle
    {
        get;
        set;
    }

    public abstract cPathObstacle PathedObstacle
    {
        get;
        set;
    }

    public abstract void SetUnitObstaclesAndPathObstacles(bool clean);
}
