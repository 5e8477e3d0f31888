/*
 * Describes how a unit using this profile is weighed on each land type, and holds its search
 * limits, fail behaviour, size and movement flags. For each land type it stores a weight, whether
 * the land blocks sight, a strength modifier and which of eight directions are allowed. These
 * settings live in a list keyed by name: LandAffinity adds or overwrites an entry, and the Get
 * methods look one up and return fixed defaults when the name is absent. The profile keeps its
 * owning cPFO, which it uses to refuse a duplicate name and to re-cache the units tied to this
 * profile when its width changes. ParentlessDeepClone makes a copy with no owner.
 */
using System;
using System.Collections.Generic;
[Serializable]
public sealed partial class Profile : cProfile
{
	/// <summary>
	/// Eight direction flags that convert to and from an eight-character string of 0s and 1s, in
	/// the order East, NorthEast, North, NorthWest, West, SouthWest, South, SouthEast.
	/// </summary>
	[Serializable]
	public class AllowedDirs
	{
		public bool East = false;
		public bool NorthEast = false;
		public bool North = false;
		public bool NorthWest = false;
		public bool West = false;
		public bool SouthWest = false;
		public bool South = false;
		public bool SouthEast = false;

		/// <summary>
		/// Reads the first eight characters and sets a direction only where its character is
		/// exactly 1, so 10100000 allows East and North only. A string shorter than eight
		/// characters, including the empty string, leaves all eight false, and characters after the
		/// eighth are ignored.
		/// </summary>
		public AllowedDirs(string binaryString)
		{
			if (binaryString.Length >= 8)
			{
				if (binaryString.Substring(0, 1) == "1")
				{
					East = true;
				}
				if (binaryString.Substring(1, 1) == "1")
				{
					NorthEast = true;
				}
				if (binaryString.Substring(2, 1) == "1")
				{
					North = true;
				}
				if (binaryString.Substring(3, 1) == "1")
				{
					NorthWest = true;
				}
				if (binaryString.Substring(4, 1) == "1")
				{
					West = true;
				}
				if (binaryString.Substring(5, 1) == "1")
				{
					SouthWest = true;
				}
				if (binaryString.Substring(6, 1) == "1")
				{
					South = true;
				}
				if (binaryString.Substring(7, 1) == "1")
				{
					SouthEast = true;
				}
			}
		}

		/// <summary>
		/// Builds the eight-character form in the same order the constructor reads it, so passing
		/// the result back to the constructor rebuilds the same flags.
		/// </summary>
		public string GetStringEquivalent()
		{
			string lStr = "";
			if (East == true)
			{
				lStr = lStr + "1";
			}
			else
			{
				lStr = lStr + "0";
			}
			if (NorthEast == true)
			{
				lStr = lStr + "1";
			}
			else
			{
				lStr = lStr + "0";
			}
			if (North == true)
			{
				lStr = lStr + "1";
			}
			else
			{
				lStr = lStr + "0";
			}
			if (NorthWest == true)
			{
				lStr = lStr + "1";
			}
			else
			{
				lStr = lStr + "0";
			}
			if (West == true)
			{
				lStr = lStr + "1";
			}
			else
			{
				lStr = lStr + "0";
			}
			if (SouthWest == true)
			{
				lStr = lStr + "1";
			}
			else
			{
				lStr = lStr + "0";
			}
			if (South == true)
			{
				lStr = lStr + "1";
			}
			else
			{
				lStr = lStr + "0";
			}
			if (SouthEast == true)
			{
				lStr = lStr + "1";
			}
			else
			{
				lStr = lStr + "0";
			}
			return lStr;
		}

		/// <summary>
		/// Copies by passing through the string form, which yields a new object with identical
		/// flags.
		/// </summary>
		public Profile.AllowedDirs DeepClone()
		{
			return new Profile.AllowedDirs(GetStringEquivalent());
		}
	}

	[Serializable]
	public class LandTypes
	{
		private string mName;
		private byte mWeight;
		private bool mSightObstacle;
		private float mLandStrengthModifier = 1.0f;
		private Profile.AllowedDirs mAllowedDirections;

		/// <summary>
		/// Weight is set through its property, so it is raised to at least 1. The strength modifier
		/// is written straight to the field, so it does not pass through the zero floor in
		/// StrengthModifier.
		/// </summary>
		public LandTypes(string pName, byte pWeight, bool pSightObstacle, float pLandStrengthModifier, Profile.AllowedDirs pAllowedDirections)
		{
			mName = pName;
			Weight = pWeight;
			mSightObstacle = pSightObstacle;
			mLandStrengthModifier = pLandStrengthModifier;
			mAllowedDirections = pAllowedDirections;
		}

		public string Name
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

		public byte Weight
		{
			get
			{
				return mWeight;
			}
			set
			{
				// Floors the weight at 1: setting 0 stores 1, while values from 1 to 255 are kept
				// as given.
				mWeight = Convert.ToByte(Math.Max(Convert.ToByte(1), value));
			}
		}

		public bool SightObstacle
		{
			get
			{
				return mSightObstacle;
			}
			set
			{
				mSightObstacle = value;
			}
		}

		public float StrengthModifier
		{
			get
			{
				return mLandStrengthModifier;
			}
			set
			{
				// Floors the modifier at 0, so -0.5 is stored as 0.
				mLandStrengthModifier = Math.Max(Convert.ToSingle(0), value);
			}
		}

		public Profile.AllowedDirs AllowedDirections
		{
			get
			{
				return mAllowedDirections;
			}
			set
			{
				mAllowedDirections = value;
			}
		}
	}
	public enum eOnFailDo : byte
	{
		NoPath = 0,
		Closest = 1,
		Furthest = 2
	}
	public enum eLOSFailing : byte
	{
		Off = 0,
		Dead = 1,
		OneStep = 2
	}
	private string mName;
	private ushort mKey;
	private cPFO mPFO;
	private bool mDiagonal;
	private short mSelfObstacleType;	
	private System.Collections.Generic.List<Profile.LandTypes> mLandTypeAffinitys = new System.Collections.Generic.List<Profile.LandTypes>();	
	private short mFailAfter = 0;
	private double mFailAfterPercentage = 0;	
	private float mFailSearchPercentage = 0;	
	private Profile.eOnFailDo mOnFail = Profile.eOnFailDo.NoPath;	
	private float mBestPathRatio = 1f;
	private sbyte mTurningCost = 1;
	private byte mInitialDir = 0;	
	private System.Drawing.Rectangle mSizeNOffset;	
	private bool mDiagSpace = false;	
	private Profile.eLOSFailing mFailLineOfSightMode = Profile.eLOSFailing.Off;	
	private bool mWrap = false;	
	private bool mDontWalkOntoPaths = false;	
	private bool mExcludeUnitsAndPathsForInitialWeight = false;	
	private bool mGuaranteed = false;

	/// <summary>
	/// Convert.ToUInt16 throws OverflowException for keys above 65535. If another profile in the
	/// owner already uses the name, the name is not taken and the profile keeps the empty name
	/// instead.
	/// </summary>
	public Profile(ref cPFO lPFO, uint lKey, string lName)
	{
		mPFO = lPFO;
		mKey = Convert.ToUInt16(lKey);
		mSizeNOffset = new System.Drawing.Rectangle(0, 0, 1, 1);
		mName = "";
		if (FreeName(lName))
		{
			mName = lName;
		}
	}

	/// <summary>
	/// Returns true for the empty name without reading the owner. Otherwise it scans every profile
	/// in the owner's Profiles by index and returns false at the first one with an equal name.
	/// </summary>
	private bool FreeName(string lName)
	{
		if (lName == "")
		{
			return true;
		}
		short i = 0;
		// An empty Profiles collection gives Count - 1 = -1, so the loop body never runs and the
		// name counts as free.
		if (i <= Convert.ToInt16(mPFO.Profiles.Count - 1))
		{
			do
			{
				if (mPFO.Profiles.Values[i].Name == lName)
				{
					return false;
				}
				i++;
			}
			while (i <= Convert.ToInt16(mPFO.Profiles.Count - 1));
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

	/// <summary>
	/// Returns the land type names in the order they were first added, or an empty array when there
	/// are none.
	/// </summary>
	public string[] AffinityLandTypeNames
	{
		get
		{
			short i;
			string[] lArray = new string[mLandTypeAffinitys.Count];
			i = 0;
			if (i <= Convert.ToInt16(mLandTypeAffinitys.Count - 1))
			{
				do
				{
					lArray[i] = mLandTypeAffinitys[i].Name;
					i++;
				}
				while (i <= Convert.ToInt16(mLandTypeAffinitys.Count - 1));
			}
			return lArray;
		}
	}

	/// <summary>
	/// Overwrites the settings of the first entry whose name equals value, or appends a new entry
	/// when none matches. An update goes through the property setters, so the weight and modifier
	/// floors apply. A new entry goes through the constructor instead.
	/// </summary>
	public void LandAffinity(byte Weight, bool SightObstacle, float LandStrengthModifier, Profile.AllowedDirs pAllowedDirections, string value)
	{
		int i;
		i = 0;
		if (i < mLandTypeAffinitys.Count)
		{
			do
			{
				if (mLandTypeAffinitys[i].Name == value)
				{
					mLandTypeAffinitys[i].Weight = Weight;
					mLandTypeAffinitys[i].SightObstacle = SightObstacle;
					mLandTypeAffinitys[i].StrengthModifier = LandStrengthModifier;
					mLandTypeAffinitys[i].AllowedDirections = pAllowedDirections;
					return;
				}
				i++;
			}
			while (i < mLandTypeAffinitys.Count);
		}
		mLandTypeAffinitys.Add(new Profile.LandTypes(value, Weight, SightObstacle, LandStrengthModifier, pAllowedDirections));
	}

	/// <summary>
	/// Linear search by name, where the first match wins. A missing name returns 0, which no stored
	/// entry can hold because Weight is floored at 1, so 0 marks a land type this profile does not
	/// know.
	/// </summary>
	public byte GetLandWeight(string LandName)
	{
		int i;
		i = 0;
		if (i < mLandTypeAffinitys.Count)
		{
			do
			{
				if (mLandTypeAffinitys[i].Name == LandName)
				{
					return mLandTypeAffinitys[i].Weight;
				}
				i++;
			}
			while (i < mLandTypeAffinitys.Count);
		}
		return 0;
	}

	public bool GetLandSightObstacle(string LandName)
	{
		int i;
		i = 0;
		if (i < mLandTypeAffinitys.Count)
		{
			do
			{
				if (mLandTypeAffinitys[i].Name == LandName)
				{
					return mLandTypeAffinitys[i].SightObstacle;
				}
				i++;
			}
			while (i < mLandTypeAffinitys.Count);
		}
		// Unknown land types do not block sight.
		return false;
	}

	public float GetStrengthModifier(string LandName)
	{
		int i;
		i = 0;
		if (i < mLandTypeAffinitys.Count)
		{
			do
			{
				if (mLandTypeAffinitys[i].Name == LandName)
				{
					return mLandTypeAffinitys[i].StrengthModifier;
				}
				i++;
			}
			while (i < mLandTypeAffinitys.Count);
		}
		// Unknown land types get a modifier of 1.
		return 1f;
	}

	public Profile.AllowedDirs GetAllowedDirections(string LandName)
	{
		int i;
		i = 0;
		if (i < mLandTypeAffinitys.Count)
		{
			do
			{
				if (mLandTypeAffinitys[i].Name == LandName)
				{
					return mLandTypeAffinitys[i].AllowedDirections;
				}
				i++;
			}
			while (i < mLandTypeAffinitys.Count);
		}
		// For an unknown land type, returns a new object built from the empty string, with all
		// eight directions false.
		Profile.AllowedDirs lReturn = new Profile.AllowedDirs("");
		return lReturn;
	}

	public bool DiagonalTraveller
	{
		get
		{
			return mDiagonal;
		}
		set
		{
			mDiagonal = value;
		}
	}

	public bool Wrap
	{
		get
		{
			return mWrap;
		}
		set
		{
			mWrap = value;
		}
	}

	public bool GuaranteedTransitions
	{
		get
		{
			return mGuaranteed;
		}
		set
		{
			mGuaranteed = value;
		}
	}

	public short FailAfter
	{
		get
		{
			return mFailAfter;
		}
		set
		{
			mFailAfter = value;
		}
	}

	public double FailAfterPercentage
	{
		get
		{
			return mFailAfterPercentage;
		}
		set
		{
			mFailAfterPercentage = value;
		}
	}

	public float FailAfterSearchPercentage
	{
		get
		{
			return mFailSearchPercentage;
		}
		set
		{
			mFailSearchPercentage = value;
		}
	}

	public Profile.eOnFailDo OnFailDoWhat
	{
		get
		{
			return mOnFail;
		}
		set
		{
			mOnFail = value;
		}
	}

	public float BestPathRatio
	{
		get
		{
			return mBestPathRatio;
		}
		set
		{
			mBestPathRatio = value;
		}
	}

	public sbyte TurningCost
	{
		get
		{
			return mTurningCost;
		}
		set
		{
			mTurningCost = value;
		}
	}

	public override byte InitialDir
	{
		get
		{
			return mInitialDir;
		}
		set
		{
			mInitialDir = value;
		}
	}

	public override System.Drawing.Rectangle SizeNOffset
	{
		get
		{
			return mSizeNOffset;
		}
		set
		{
			// Width and height are floored at 1 first, so a rectangle of width 0 is stored with
			// width 1.
			value.Width = Math.Max(1, value.Width);
			value.Height = Math.Max(1, value.Height);		
			// Only a change of width triggers re-caching; a change of height or offset alone just
			// stores the value. The new rectangle is stored before the loop, so it is already in
			// place when each matching unit's SelfObstacle.CacheStrengths runs.
			if (value.Width != mSizeNOffset.Width)
			{
				mSizeNOffset = value;			
				short i = 0;
				if (i <= Convert.ToInt16(mPFO.Units.Count - 1))
				{
					do
					{
						cUnit lUnit = mPFO.Units.Values[i];
						if (lUnit.WithWhichProfileKey == mKey)
						{
							lUnit.SelfObstacle.CacheStrengths();
						}
						i++;
					}
					while (i <= Convert.ToInt16(mPFO.Units.Count - 1));
				}
			}
			else
			{
				mSizeNOffset = value;
			}
		}
	}

	public bool DiagonalSpace
	{
		get
		{
			return mDiagSpace;
		}
		set
		{
			mDiagSpace = value;
		}
	}

	public bool DontWalkOntoPaths
	{
		get
		{
			return mDontWalkOntoPaths;
		}
		set
		{
			mDontWalkOntoPaths = value;
		}
	}

	public bool ExcludeUnitsAndPathsForInitialWeight
	{
		get
		{
			return mExcludeUnitsAndPathsForInitialWeight;
		}
		set
		{
			mExcludeUnitsAndPathsForInitialWeight = value;
		}
	}

	public Profile.eLOSFailing FailLineOfSightMode
	{
		get
		{
			return mFailLineOfSightMode;
		}
		set
		{
			mFailLineOfSightMode = value;
		}
	}

	/// <summary>
	/// The new profile gets a null owner and the empty name, and the empty name lets FreeName
	/// return without reading that null owner. Each land type entry is rebuilt with its own
	/// AllowedDirs copy, so the clone shares no land settings objects with this profile.
	/// </summary>
	public Profile ParentlessDeepClone()
	{
		cPFO mPFO = null;
		Profile lProfile = new Profile(ref mPFO, Key, "");
		lProfile.mDiagonal = mDiagonal;
		lProfile.mSelfObstacleType = mSelfObstacleType;
		int i = 0;
		if (i < mLandTypeAffinitys.Count)
		{
			System.Collections.Generic.List<Profile.LandTypes> lLandTypeAffinitys = lProfile.mLandTypeAffinitys;
			do
			{
				lLandTypeAffinitys.Add(new Profile.LandTypes(mLandTypeAffinitys[i].Name, mLandTypeAffinitys[i].Weight, mLandTypeAffinitys[i].SightObstacle, mLandTypeAffinitys[i].StrengthModifier, mLandTypeAffinitys[i].AllowedDirections.DeepClone()));
				i = i + 1;
			}
			while (i < mLandTypeAffinitys.Count);
		}
		lProfile.mFailAfter = mFailAfter;
		lProfile.mFailAfterPercentage = mFailAfterPercentage;
		lProfile.mFailSearchPercentage = mFailSearchPercentage;
		lProfile.mOnFail = mOnFail;
		lProfile.mBestPathRatio = mBestPathRatio;
		lProfile.mTurningCost = mTurningCost;
		lProfile.mInitialDir = mInitialDir;
		// The size rectangle is copied into the clone's field directly. This skips the SizeNOffset
		// setter and its re-caching loop, which would read the clone's null owner.
		lProfile.mSizeNOffset.X = mSizeNOffset.X;
		lProfile.mSizeNOffset.Y = mSizeNOffset.Y;
		lProfile.mSizeNOffset.Width = mSizeNOffset.Width;
		lProfile.mSizeNOffset.Height = mSizeNOffset.Height;
		lProfile.mDiagSpace = mDiagSpace;
		lProfile.mFailLineOfSightMode = mFailLineOfSightMode;
		lProfile.mDontWalkOntoPaths = mDontWalkOntoPaths;
		lProfile.mExcludeUnitsAndPathsForInitialWeight = mExcludeUnitsAndPathsForInitialWeight;
		lProfile.mGuaranteed = mGuaranteed;
		lProfile.mWrap = mWrap;
		return lProfile;
	}
} //end of Profile
