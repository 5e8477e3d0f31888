/*
 * Describes a transition at a PointMap location, with a mode of Both, Enter or Leave, a step
 * count, an allowed size and two cache lists. It is owned by a cPFO, which the constructor checks
 * to refuse a name that is already taken. Equals compares placement and movement settings, Clone
 * gives a shallow copy, and ParentlessDeepClone gives one with no owner.
 */
using System;
using System.Collections.Generic;
[Serializable]
public sealed partial class Transition : cTransition, IEquatable<Transition>, ICloneable
{
	public enum eMode : byte
	{
		Both = 0,
		Leave = 2,
		Enter = 1
	}
	private string mName;
	private ushort mKey;
	private cPFO mPFO;
	private PointMap mLocation;
	private Transition.eMode mMode = Transition.eMode.Both;
	private short mSteps = 0;
	private short mAllowedSize = 1;
	private short mTransitOn = 0;
	private bool mFakeWaypoint = false;
	private System.Collections.Generic.List<Transition> mIsCached = new System.Collections.Generic.List<Transition>();
	private System.Collections.Generic.List<ushort> mCache = new System.Collections.Generic.List<ushort>();

	/// <summary>
	/// If another transition in the owner already uses the name, the name is dropped and the empty
	/// name is kept.
	/// </summary>
	public Transition(ref cPFO lPFO, ushort lKey, string lName)
	{
		mPFO = lPFO;
		mKey = lKey;
		mName = "";
		if (FreeName(lName))
		{
			mName = lName;
		}
	}

	/// <summary>
	/// The empty name is free without reading the owner. Otherwise each transition in the owner's
	/// Transitions is compared by name.
	/// </summary>
	private bool FreeName(string lName)
	{
		if (lName == "")
		{
			return true;
		}
		short i = 0;
		if (i <= Convert.ToInt16(mPFO.Transitions.Count - 1))
		{
			do
			{
				if (mPFO.Transitions.Values[i].Name == lName)
				{
					return false;
				}
				i++;
			}
			while (i <= Convert.ToInt16(mPFO.Transitions.Count - 1));
		}
		return true;
	}

	public override string Name
	{
		get
		{
			return mName;
		}
		set
		{
			mName = value;
		}
	}

	public override ushort Key
	{
		get
		{
			return mKey;
		}
		set
		{
			mKey = value;
		}
	}

	public cPFO SetPFO
	{
		set
		{
			mPFO = value;
		}
	}

	public PointMap Location
	{
		get
		{
			return mLocation;
		}
		set
		{
			mLocation = value;
		}
	}

	/// <summary>
	/// Checks only that the location lies inside the given map's bounds, 0 to Width - 1 and 0 to
	/// Height - 1, so on a map 10 wide X = 9 passes and X = 10 fails. The location's MapKey is not
	/// compared with the map, and a null location returns false.
	/// </summary>
	public bool OnAMap(ref cMap lcMap)
	{
		if (mLocation == null)
		{
			return false;
		}
		if (mLocation.X < 0)
		{
			return false;
		}
		if (mLocation.X > lcMap.GetSize().Width - 1)
		{
			return false;
		}
		if (mLocation.Y < 0)
		{
			return false;
		}
		if (mLocation.Y > lcMap.GetSize().Height - 1)
		{
			return false;
		}
		return true;
	}

	public System.Collections.Generic.List<Transition> IsCached
	{
		get
		{
			return mIsCached;
		}
	}

	public System.Collections.Generic.List<ushort> Cache
	{
		get
		{
			return mCache;
		}
	}

	public Transition.eMode Mode
	{
		get
		{
			return mMode;
		}
		set
		{
			mMode = value;
		}
	}

	public override short Steps
	{
		get
		{
			return mSteps;
		}
		set
		{
			// Negative step counts are stored as 0.
			mSteps = Math.Max(Convert.ToInt16(0), value);
		}
	}

	public override short AllowedSize
	{
		get
		{
			return mAllowedSize;
		}
		set
		{
			// Sizes below 1 are stored as 1.
			mAllowedSize = Convert.ToInt16(Math.Max(Convert.ToInt16(1), value));
		}
	}

	public override short TransitsOn
	{
		get
		{
			return mTransitOn;
		}
		set
		{
			mTransitOn = value;
		}
	}

	public override bool FakeWaypoint
	{
		get
		{
			return mFakeWaypoint;
		}
		set
		{
			mFakeWaypoint = value;
		}
	}

	/// <summary>
	/// The copy gets a null owner, the empty name, a cloned location when one exists, and the
	/// scalar settings. Its two cache lists start empty and are not copied.
	/// </summary>
	public Transition ParentlessDeepClone()
	{
		cPFO mPFO = null;
		Transition lTransition = new Transition(ref mPFO, Key, "");
		lTransition.mLocation = (PointMap)mLocation?.Clone();
		lTransition.mMode = mMode;
		lTransition.mSteps = mSteps;
		lTransition.mAllowedSize = mAllowedSize;
		lTransition.mTransitOn = mTransitOn;
		lTransition.mFakeWaypoint = mFakeWaypoint;
		return lTransition;
	}

	/// <summary>
	/// Two transitions are equal when mode, location map key, X, Y, steps and allowed size all
	/// match. Name, key, TransitsOn, FakeWaypoint and the caches are ignored, and two null
	/// locations compare equal on the location checks.
	/// </summary>
	public bool Equals(Transition other)
	{
		if (mMode == other.mMode)
		{
			if (mLocation?.MapKey == other.mLocation?.MapKey)
			{
				if (mLocation?.X == other.mLocation?.X)
				{
					if (mLocation?.Y == other.mLocation?.Y)
					{
						if (mSteps == other.mSteps)
						{
							if (mAllowedSize == other.mAllowedSize)
							{
								return true;
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// MemberwiseClone copies field values only, so the clone shares the location object and both
	/// cache lists with this transition.
	/// </summary>
	public object Clone()
	{
		return this.MemberwiseClone();
	}
} //end of Transition
