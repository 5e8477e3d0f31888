/*
 * Holds the result of one path search as four lists with one entry per step: the point, a
 * transition index, a waypoint index and a line-of-sight start point. Add, Reverse and Clear
 * always act on all four lists together, so the lists stay the same length. The class also records
 * whether the path changed maps, which transitions were used or tried, how long the search took,
 * and the failure flags that SuccessfulPath reads. A caller fills it with Add, may flip it with
 * Reverse, then reads steps by index, and DeepClone gives a copy that shares no lists with the
 * original.
 */
using System;
using System.Collections.Generic;
[Serializable]
public class AStarPath
{
	/// <summary>
	/// Failure flags set by the code that runs the search. A fresh instance has every flag false,
	/// and any flag set to true makes SuccessfulPath false.
	/// </summary>
	[Serializable]
	public class FailReason
	{
		public bool NoStart = false;
		public bool NoDestination = false;
		public bool NoProfileLoaded = false;
		public bool StartingObstacle = false;
		public bool StartingOutOfRange = false;
		public bool ForcedMaxStepsExceeded = false;
		public bool ForcedPercentOfDirectDistanceExceeded = false;
		public bool ForcedPercentOfMapAreaSearchedExceeded = false;
		public bool ForcedNoLineOfSight = false;
		public bool PathNotFound = false;
		public bool UnknownStartingLandType = false;
		public bool Unknown = false;
	}
	private System.Collections.Generic.List<PointMap> mPath = new System.Collections.Generic.List<PointMap>();
	private System.Collections.Generic.List<PointMap> mPathLOSStart = new System.Collections.Generic.List<PointMap>();
	private System.Collections.Generic.List<short> mPathTransitionAt = new System.Collections.Generic.List<short>();
	private System.Collections.Generic.List<short> mPathWaypointAt = new System.Collections.Generic.List<short>();
	private AStarPath.FailReason mFailReason = new AStarPath.FailReason();
	private bool mCrossedMaps = false;
	/// <summary>
	/// The constructor sets this to -1, and it stays -1 until TimeTaken is assigned.
	/// </summary>
	private long mTimeTaken = 0;
	private System.Collections.Generic.List<ushort> mUsedTransitions = new System.Collections.Generic.List<ushort>();
	private System.Collections.Generic.List<ushort> mTriedUsedTransitions = new System.Collections.Generic.List<ushort>();

	public AStarPath()
	{
		mTimeTaken = -1;
	}

	/// <summary>
	/// Appends one step to all four lists at once, so index i names the same step in each list.
	/// When two neighbouring steps carry different MapKey values, for example a step on map 1
	/// followed by one on map 2, the crossed-maps flag turns true and stays true until Clear.
	/// </summary>
	public void Add(PointMap pm, short transAt, short waypointAt, PointMap LOSStartAt)
	{
		mPath.Add(pm);
		mPathTransitionAt.Add(transAt);
		mPathWaypointAt.Add(waypointAt);
		mPathLOSStart.Add(LOSStartAt);
		if (!mCrossedMaps && mPath.Count >= 2 && mPath[mPath.Count - 1].MapKey != mPath[mPath.Count - 2].MapKey)
		{
			mCrossedMaps = true;
		}
	}

	/// <summary>
	/// Reverses all four lists in place so they stay aligned. The crossed-maps flag needs no change
	/// because reversing keeps the same neighbouring pairs.
	/// </summary>
	public void Reverse()
	{
		mPath.Reverse();
		mPathLOSStart.Reverse();
		mPathTransitionAt.Reverse();
		mPathWaypointAt.Reverse();
	}

	public short Count
	{
		get
		{
			// Convert.ToInt16 throws OverflowException once the path holds more than 32767 steps,
			// and each index accessor below takes a short index.
			return Convert.ToInt16(mPath.Count);
		}
	}

	public PointMap Item(short i)
	{
		return mPath[i];
	}

	public PointMap LOSStartItem(short i)
	{
		return mPathLOSStart[i];
	}

	public short TransitionAtItem(short i)
	{
		return mPathTransitionAt[i];
	}

	public short WaypointAtItem(short i)
	{
		return mPathWaypointAt[i];
	}

	public void SetWaypointAtItem(short i, short value)
	{
		mPathWaypointAt[i] = value;
	}

	/// <summary>
	/// Empties the step lists and resets the crossed-maps flag, but leaves the failure flags, both
	/// transition lists and the time taken as they were.
	/// </summary>
	public void Clear()
	{
		mPath.Clear();
		mPathLOSStart.Clear();
		mPathTransitionAt.Clear();
		mPathWaypointAt.Clear();
		mCrossedMaps = false;
	}

	public bool CrossedMaps
	{
		get
		{
			return mCrossedMaps;
		}
	}

	public bool UsesTransitions
	{
		get
		{
			return mUsedTransitions.Count > 0;
		}
	}

	/// <summary>
	/// The setter stores the caller's list itself, so later changes the caller makes to that list
	/// show up here.
	/// </summary>
	public System.Collections.Generic.List<ushort> UsedTransitions
	{
		get
		{
			return mUsedTransitions;
		}
		set
		{
			mUsedTransitions = value;
		}
	}

	public bool AttemptedToUseTransitions
	{
		get
		{
			return mTriedUsedTransitions.Count > 0;
		}
	}

	public System.Collections.Generic.List<ushort> AttemptedUsedTransitions
	{
		get
		{
			return mTriedUsedTransitions;
		}
		set
		{
			mTriedUsedTransitions = value;
		}
	}

	public long TimeTaken
	{
		get
		{
			return mTimeTaken;
		}
		set
		{
			mTimeTaken = value;
		}
	}

	/// <summary>
	/// True only when every failure flag is false. A single flag such as PathNotFound set to true
	/// makes it false, whatever steps are stored.
	/// </summary>
	public bool SuccessfulPath
	{
		get
		{
			if (mFailReason.NoStart == true)
			{
				return false;
			}
			if (mFailReason.NoDestination == true)
			{
				return false;
			}
			if (mFailReason.NoProfileLoaded == true)
			{
				return false;
			}
			if (mFailReason.StartingObstacle == true)
			{
				return false;
			}
			if (mFailReason.StartingOutOfRange == true)
			{
				return false;
			}
			if (mFailReason.ForcedMaxStepsExceeded == true)
			{
				return false;
			}
			if (mFailReason.ForcedPercentOfDirectDistanceExceeded == true)
			{
				return false;
			}
			if (mFailReason.ForcedPercentOfMapAreaSearchedExceeded == true)
			{
				return false;
			}
			if (mFailReason.ForcedNoLineOfSight == true)
			{
				return false;
			}
			if (mFailReason.PathNotFound == true)
			{
				return false;
			}
			if (mFailReason.UnknownStartingLandType == true)
			{
				return false;
			}
			return (mFailReason.Unknown != true);
		}
	}

	public AStarPath.FailReason FailedReason
	{
		get
		{
			return mFailReason;
		}
		set
		{
			mFailReason = value;
		}
	}

	/// <summary>
	/// Copies each step's two points through PointMap.Clone and copies the short values, so the
	/// clone's step lists can change without touching this path.
	/// </summary>
	public AStarPath DeepClone()
	{
		AStarPath lClone = new AStarPath();
		int i = 0;
		if (0 < mPath.Count)
		{
			System.Collections.Generic.List<PointMap> lPath;
			System.Collections.Generic.List<PointMap> lPathLOSStart;
			System.Collections.Generic.List<short> lPathTransitionAt;
			System.Collections.Generic.List<short> lPathWaypointAt;
			lPath = lClone.mPath;
			lPathLOSStart = lClone.mPathLOSStart;
			lPathTransitionAt = lClone.mPathTransitionAt;
			lPathWaypointAt = lClone.mPathWaypointAt;
			do
			{
				lPath.Add((PointMap)mPath[i].Clone());
				lPathLOSStart.Add((PointMap)mPathLOSStart[i].Clone());
				lPathTransitionAt.Add(mPathTransitionAt[i]);
				lPathWaypointAt.Add(mPathWaypointAt[i]);
				i++;
			}
			while (i < mPath.Count);
		}
		// The clone already owns its own FailReason from its field initializer, so the flags are
		// copied field by field instead of sharing this instance's object.
		AStarPath.FailReason tmpReason = lClone.mFailReason;
		tmpReason.NoStart = mFailReason.NoStart;
		tmpReason.NoDestination = mFailReason.NoDestination;
		tmpReason.NoProfileLoaded = mFailReason.NoProfileLoaded;
		tmpReason.StartingObstacle = mFailReason.StartingObstacle;
		tmpReason.StartingOutOfRange = mFailReason.StartingOutOfRange;
		tmpReason.ForcedMaxStepsExceeded = mFailReason.ForcedMaxStepsExceeded;
		tmpReason.ForcedPercentOfDirectDistanceExceeded = mFailReason.ForcedPercentOfDirectDistanceExceeded;
		tmpReason.ForcedPercentOfMapAreaSearchedExceeded = mFailReason.ForcedPercentOfMapAreaSearchedExceeded;
		tmpReason.ForcedNoLineOfSight = mFailReason.ForcedNoLineOfSight;
		tmpReason.PathNotFound = mFailReason.PathNotFound;
		tmpReason.UnknownStartingLandType = mFailReason.UnknownStartingLandType;
		tmpReason.Unknown = mFailReason.Unknown;
		lClone.mCrossedMaps = mCrossedMaps;
		// Both transition lists are copied element by element into the clone's own lists, so
		// editing one path's transitions leaves the other's alone.
		int k = 0;
		if (0 < mUsedTransitions.Count)
		{
			System.Collections.Generic.List<ushort> lUsedTransitions;
			lUsedTransitions = lClone.mUsedTransitions;
			do
			{
				lUsedTransitions.Add(mUsedTransitions[k]);
				k++;
			}
			while (k < mUsedTransitions.Count);
		}
		int ii = 0;
		if (0 < mTriedUsedTransitions.Count)
		{
			System.Collections.Generic.List<ushort> lTriedUsedTransitions;
			lTriedUsedTransitions = lClone.mTriedUsedTransitions;
			do
			{
				lTriedUsedTransitions.Add(mTriedUsedTransitions[ii]);
				ii++;
			}
			while (ii < mTriedUsedTransitions.Count);
		}
		lClone.mTimeTaken = mTimeTaken;
		return lClone;
	}
} //end of AStarPath
