/*
 * Holds one map square's data for search: its land type and strength, its location, lists of units
 * acting as obstacles there, cache flags, and a growable list of per-transit records with G and H
 * values, state, parent link, step number and waypoint flag. Records are indexed by a short
 * transit number. Every Get and Set first grows the list up to that index. Every setter also sets
 * CleanMe, and Clean drops all records and cache flags and resets it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

[Serializable()]
public class Node : object, ICloneable
{
    /// <summary>
    /// One record per transit index. A fresh record starts with State Clean, zero G, H and step
    /// counts, and its own empty parent link, so reading an index that was never set yields these
    /// defaults.
    /// </summary>
    [Serializable()]
    private class PathfindingNodeUse
    {
        public int StepNumber;
        public bool WaypointHere;
        public eState State;
        public int G;
        public int H;
        public short ItsOwnParentXTimes;
        public TransitedPointMap ParentSquare;

        public PathfindingNodeUse()
        {
            ParentSquare = new TransitedPointMap();
        }
    }

    public enum eState : byte
    {
        Clean,
        Open,
        Pathed
    }

    private float mLandTypeStrength;

    /// <summary>
    /// Indexed by transit number. It grows on demand through PrepareUpTo and is emptied only by
    /// Clean.
    /// </summary>
    private List<PathfindingNodeUse> mPathfinding;
    private short mLastLoneG;

    public PointMap LocationSquare;

    /// <summary>
    /// Within this class, each Set method sets it and only Clean clears it.
    /// </summary>
    public bool CleanMe;
    public short LandType;
    public List<cUnit> UnitObstaclesHere;
    public List<cUnit> PathObstaclesHere;
    public bool WeightIsCached;
    public bool SightAtIsCached;
    public float CachedWeight;
    public bool CachedSightAt;

    /// <summary>
    /// Appends default records until index i exists; for i = 3 on a list of 1 it adds three, making
    /// Count 4. A negative i adds none, so the indexer that follows throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private void PrepareUpTo(ref short i)
    {
        if (Convert.ToInt32(i) >= mPathfinding.Count)
        {
            do
                mPathfinding.Add(new PathfindingNodeUse());
            while (Convert.ToInt32(i) >= mPathfinding.Count);
        }
    }

    public Node(short lLandType, float lLandTypeStrength, PointMap lLocationSquare)
        : base()
    {
        LandType = lLandType;
        // Clamped to at least float.Epsilon, so a zero or negative strength is stored as the
        // smallest positive float; the LandTypeStrength setter keeps the same floor.
        mLandTypeStrength = Math.Max(float.Epsilon, lLandTypeStrength);
        LocationSquare = lLocationSquare;
        mPathfinding = new List<PathfindingNodeUse>();
        UnitObstaclesHere = new List<cUnit>();
        PathObstaclesHere = new List<cUnit>();
    }

    public float LandTypeStrength
    {
        get
        {
            return mLandTypeStrength;
        }
        set
        {
            mLandTypeStrength = Math.Max(float.Epsilon, value);
        }
    }

    /// <summary>
    /// Reading grows the list too, but unlike the setters it does not set CleanMe.
    /// </summary>
    public int GetG(short i)
    {
        PrepareUpTo(ref i);
        return mPathfinding[Convert.ToInt32(i)].G;
    }

    /// <summary>
    /// Each setter follows this pattern: grow the list, update the record, store it back at the
    /// same index, then set CleanMe.
    /// </summary>
    public void SetG(short i, int value)
    {
        PrepareUpTo(ref i);
        PathfindingNodeUse nPathfindingNode = mPathfinding[Convert.ToInt32(i)];
        nPathfindingNode.G = value;
        mPathfinding[i] = nPathfindingNode;
        CleanMe = true;
    }

    public int GetH(short i)
    {
        PrepareUpTo(ref i);
        return mPathfinding[Convert.ToInt32(i)].H;
    }

    public short LastLoneDirtyG
    {
        get
        {
            return mLastLoneG;
        }
        set
        {
            mLastLoneG = value;
        }
    }

    public void SetH(short i, int value)
    {
        PrepareUpTo(ref i);
        PathfindingNodeUse nPathfindingNode = mPathfinding[Convert.ToInt32(i)];
        nPathfindingNode.H = value;
        mPathfinding[i] = nPathfindingNode;
        CleanMe = true;
    }

    public bool GetWaypointHere(short i)
    {
        PrepareUpTo(ref i);
        return mPathfinding[Convert.ToInt32(i)].WaypointHere;
    }

    public void SetWaypointHere(short i, bool value)
    {
        PrepareUpTo(ref i);
        PathfindingNodeUse nPathfindingNode = mPathfinding[Convert.ToInt32(i)];
        nPathfindingNode.WaypointHere = value;
        mPathfinding[i] = nPathfindingNode;
        CleanMe = true;
    }

    public eState GetState(short i)
    {
        PrepareUpTo(ref i);
        return mPathfinding[Convert.ToInt32(i)].State;
    }

    public void SetState(short i, eState value)
    {
        PrepareUpTo(ref i);
        PathfindingNodeUse nPathfindingNode = mPathfinding[Convert.ToInt32(i)];
        nPathfindingNode.State = value;
        mPathfinding[i] = nPathfindingNode;
        CleanMe = true;
    }

    public short GetItsOwnParentXTimes(short i)
    {
        PrepareUpTo(ref i);
        return mPathfinding[Convert.ToInt32(i)].ItsOwnParentXTimes;
    }

    public void SetItsOwnParentXTimes(short i, short value)
    {
        PrepareUpTo(ref i);
        PathfindingNodeUse nPathfindingNode = mPathfinding[Convert.ToInt32(i)];
        nPathfindingNode.ItsOwnParentXTimes = value;
        mPathfinding[i] = nPathfindingNode;
        CleanMe = true;
    }

    public TransitedPointMap GetParentSquare(short i)
    {
        PrepareUpTo(ref i);
        return mPathfinding[Convert.ToInt32(i)].ParentSquare;
    }

    public void SetParentSquare(short i, TransitedPointMap value)
    {
        PrepareUpTo(ref i);
        PathfindingNodeUse nPathfindingNode = mPathfinding[Convert.ToInt32(i)];
        nPathfindingNode.ParentSquare = value;
        mPathfinding[i] = nPathfindingNode;
        CleanMe = true;
    }

    public int GetStepNumber(short i)
    {
        PrepareUpTo(ref i);
        return mPathfinding[Convert.ToInt32(i)].StepNumber;
    }

    public void SetStepNumber(short i, int value)
    {
        PrepareUpTo(ref i);
        PathfindingNodeUse nPathfindingNode = mPathfinding[Convert.ToInt32(i)];
        nPathfindingNode.StepNumber = value;
        mPathfinding[i] = nPathfindingNode;
        CleanMe = true;
    }

    /// <summary>
    /// Scans from the highest index down and returns the first whose State is not Clean; for states
    /// [Open, Clean, Pathed, Clean] it returns 2. It also returns 0 when the list is empty or every
    /// record is Clean, so 0 alone doesn't show that index 0 is in use.
    /// </summary>
    public short LastUncleanTransit()
    {
        short transit = Convert.ToInt16(mPathfinding.Count - 1);
        while (transit >= 0)
        {
            if (mPathfinding[transit].State != eState.Clean)
                return transit;
            transit = (short)(transit - 1);
        }
        return 0;
    }

    /// <summary>
    /// Resets both cache flags and discards every record, leaving land data, location, obstacle
    /// lists, CachedWeight, CachedSightAt and LastLoneDirtyG as they were.
    /// </summary>
    public void Clean()
    {
        WeightIsCached = false;
        SightAtIsCached = false;
        mPathfinding.Clear();
        CleanMe = false;
    }

    /// <summary>
    /// The copy shares no objects with this node. It gets the land type, the clamped strength and a
    /// cloned location, but starts with no records, empty obstacle lists and cleared flags.
    /// </summary>
    public object Clone()
    {
        var nNodeClone = new Node(LandType, mLandTypeStrength, (PointMap)LocationSquare.Clone());
        return nNodeClone;
    }

    /// <summary>
    /// Wraps a PointMap reference together with a transit number. X, Y and MapKey read and write
    /// through to the wrapped PointMap, so a PointMap shared with another owner changes for both.
    /// </summary>
    [Serializable()]
    public class TransitedPointMap : object
    {
        private short mTransit;

        private PointMap mPointMap;

        public TransitedPointMap()
            : base()
        {
            mPointMap = new PointMap();
        }

        public short X
        {
            get
            {
                return mPointMap.X;
            }

            set
            {
                mPointMap.X = value;
            }
        }

        public short Y
        {
            get
            {
                return mPointMap.Y;
            }

            set
            {
                mPointMap.Y = value;
            }
        }

        public ushort MapKey
        {
            get
            {
                return mPointMap.MapKey;
            }

            set
            {
                mPointMap.MapKey = value;
            }
        }

        public PointMap CPointMap
        {
            get
            {
                return mPointMap;
            }

            set
            {
                mPointMap = value;
            }
        }

        public short Transit
        {
            get
            {
                return mTransit;
            }

            set
            {
                mTransit = value;
            }
        }

        /// <summary>
        /// Stores the passed PointMap object itself, not a copy, so later changes to it show
        /// through this wrapper; neither ref argument is written back.
        /// </summary>
        public void LoadPointMap(ref PointMap lPointMap, ref short lTransit)
        {
            mPointMap = lPointMap;
            mTransit = lTransit;
        }

        /// <summary>
        /// Two nulls compare equal and one null compares unequal; otherwise the result is equal
        /// when MapKey, X, Y and Transit all match. Equals and GetHashCode are not overridden, so
        /// collections still compare by reference.
        /// </summary>
        public static bool operator ==(TransitedPointMap value1, TransitedPointMap other)
        {
            if (ReferenceEquals(value1, null) ^ ReferenceEquals(other, null))
            {
                return false;
            }
            else if (ReferenceEquals(value1, null))
            {
                return true;
            }
            else if (value1.mPointMap.MapKey == other.mPointMap.MapKey && value1.X == other.X && value1.Y == other.Y && value1.mTransit == other.mTransit)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(TransitedPointMap value1, TransitedPointMap other)
        {
            if (ReferenceEquals(value1, null) ^ ReferenceEquals(other, null))
            {
                return true;
            }
            else if (ReferenceEquals(value1, null))
            {
                return false;
            }
            else if (value1.mPointMap.MapKey == other.mPointMap.MapKey && value1.X == other.X && value1.Y == other.Y && value1.mTransit == other.mTransit)
            {
                return false;
            }
            return true;
        }
    }
}
