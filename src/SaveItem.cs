/*
 * Wraps one thing for saving: a whole world, one map, profile, unit, transition or brush, or a
 * keyed list of one of these. A tag records which kind it is, and for maps and units it also
 * carries the land type names their indexes refer to. Every constructor except the one for a whole
 * world sets the objects' SetPFO links to null before serialization, and PFO.Save sets them again
 * afterwards. The map constructors also visit every node and record the key of each unit found
 * among its unit or path obstacles, calling SetUnitObstaclesAndPathObstacles(true) on it once.
 */
using System;
using System.Collections.Generic;

namespace APF
{
	
	[Serializable]public class SaveItem
	{
		
		/// <summary>
		/// Null unless a map or unit constructor set it; PFO.Load remaps indexes only when it is
		/// present.
		/// </summary>
		private List<string> mLandTypes;
		
		private object mItem;
		
		private SaveItem.eItemType mItemType;
		
		/// <summary>
		/// Keys of units touched by the map constructors, each listed once; null for every other
		/// kind.
		/// </summary>
		private List<ushort> mResetUnits;
	
		
		public List<string> LandTypes
		{
			get
			{
				return this.mLandTypes;
			}
		}
		
		public object Item
		{
			get
			{
				return this.mItem;
			}
		}
		
		public SaveItem.eItemType ItemType
		{
			get
			{
				return this.mItemType;
			}
		}

		public List<ushort> UnitsToReset
		{
			get
			{
				return this.mResetUnits;
			}
		}
	
		/// <summary>
		/// Clears each brush's link; the guard skips the do-while when the list is empty.
		/// </summary>
		public SaveItem(SortedList<ushort, StrengthBrush> lAllStrengthBrushes)
		{
			int num = 0;
			if (0 < lAllStrengthBrushes.Count)
			{
				do
				{
					lAllStrengthBrushes.Values[num].SetPFO = null;
					num++;
				}
				while (num < lAllStrengthBrushes.Count);
			}
			this.mItem = lAllStrengthBrushes;
			this.mItemType = SaveItem.eItemType.AllStrengthBrushes;
		}
		
		public SaveItem(StrengthBrush lStrengthBrush)
		{
			lStrengthBrush.SetPFO = null;
			this.mItem = lStrengthBrush;
			this.mItemType = SaveItem.eItemType.StrengthBrush;
		}
		
		/// <summary>
		/// Same pattern as the strength brush list constructor, for transitions.
		/// </summary>
		public SaveItem(SortedList<ushort, Transition> lAllTransitions)
		{
			int num = 0;
			if (0 < lAllTransitions.Count)
			{
				do
				{
					lAllTransitions.Values[num].SetPFO = null;
					num++;
				}
				while (num < lAllTransitions.Count);
			}
			this.mItem = lAllTransitions;
			this.mItemType = SaveItem.eItemType.AllTransitions;
		}
		
		public SaveItem(Transition lTransition)
		{
			lTransition.SetPFO = null;
			this.mItem = lTransition;
			this.mItemType = SaveItem.eItemType.Transition;
		}
		
		/// <summary>
		/// For each map, visits rows y from 0 to Height-1 and columns x from 0 to Width-1,
		/// rereading the size after each step. A 3 by 2 map gives six nodes, and a height of 0
		/// makes the bound -1, so no row is visited. Contains keeps a unit on many nodes to one key
		/// and one true call.
		/// </summary>
		public SaveItem(SortedList<ushort, Map> lAllMaps, List<string> lLandTypes)
		{
			this.mResetUnits = new List<ushort>();
			Node node = null;
			int mapIndex = 0;
			if (0 < lAllMaps.Count)
			{
				do
				{
					System.Drawing.Size size = lAllMaps.Values[mapIndex].GetSize();
					short y = 0;
					if (0 <= Convert.ToInt16(size.Height - 1))
					{
						do
						{
							short x = 0;
							size = lAllMaps.Values[mapIndex].GetSize();
							if (0 <= Convert.ToInt16(size.Width - 1))
							{
								do
								{
									node = lAllMaps.Values[mapIndex].NodeAt(x, y);
									short unitIndex = 0;
									short pathIndex;
									// A Count of 0 makes the bound -1, so the loop is skipped;
									// otherwise indexes run from 0 to Count-1.
									if (0 <= Convert.ToInt16(node.UnitObstaclesHere.Count - 1))
									{
										do
										{
											if (!this.mResetUnits.Contains(node.UnitObstaclesHere[unitIndex].Key))
											{
												this.mResetUnits.Add(node.UnitObstaclesHere[unitIndex].Key);
												node.UnitObstaclesHere[unitIndex].SetUnitObstaclesAndPathObstacles(true);
											}
											// checked makes an index past 32767 throw
											// OverflowException instead of wrapping.
											unitIndex = checked((short)(unitIndex + 1));
										}
										while (unitIndex <= Convert.ToInt16(node.UnitObstaclesHere.Count - 1));
									}
									pathIndex = 0;
									if (0 <= Convert.ToInt16(node.PathObstaclesHere.Count - 1))
									{
										do
										{
											if (!this.mResetUnits.Contains(node.PathObstaclesHere[pathIndex].Key))
											{
												this.mResetUnits.Add(node.PathObstaclesHere[pathIndex].Key);
												node.PathObstaclesHere[pathIndex].SetUnitObstaclesAndPathObstacles(true);
											}
											pathIndex = checked((short)(pathIndex + 1));
										}
										while (pathIndex <= Convert.ToInt16(node.PathObstaclesHere.Count - 1));
									}
									x = checked((short)(x + 1));
									size = lAllMaps.Values[mapIndex].GetSize();
								}
								while (x <= Convert.ToInt16(size.Width - 1));
							}
							y = checked((short)(y + 1));
							size = lAllMaps.Values[mapIndex].GetSize();
						}
						while (y <= Convert.ToInt16(size.Height - 1));
					}
					// The map's own link is cleared only after all its nodes were scanned.
					lAllMaps.Values[mapIndex].SetPFO = null;
					mapIndex++;
				}
				while (mapIndex < lAllMaps.Count);
			}
			this.mItem = lAllMaps;
			this.mLandTypes = lLandTypes;
			this.mItemType = SaveItem.eItemType.AllMaps;
		}
		
		/// <summary>
		/// Same node scan as the map list constructor, for one map.
		/// </summary>
		public SaveItem(Map lMap, List<string> lLandTypes)
		{
			this.mResetUnits = new List<ushort>();
			short y = 0;
			System.Drawing.Size size = lMap.GetSize();
			if (0 <= Convert.ToInt16(size.Height - 1))
			{
				do
				{
					short x = 0;
					size = lMap.GetSize();
					if (0 <= Convert.ToInt16(size.Width - 1))
					{
						do
						{
							Node node = lMap.NodeAt(x, y);
							short unitIndex = 0;
							short pathIndex;
							if (0 <= Convert.ToInt16(node.UnitObstaclesHere.Count - 1))
							{
								do
								{
									if (!this.mResetUnits.Contains(node.UnitObstaclesHere[unitIndex].Key))
									{
										this.mResetUnits.Add(node.UnitObstaclesHere[unitIndex].Key);
										node.UnitObstaclesHere[unitIndex].SetUnitObstaclesAndPathObstacles(true);
									}
									unitIndex = checked((short)(unitIndex + 1));
								}
								while (unitIndex <= Convert.ToInt16(node.UnitObstaclesHere.Count - 1));
							}
							pathIndex = 0;
							if (0 <= Convert.ToInt16(node.PathObstaclesHere.Count - 1))
							{
								do
								{
									if (!this.mResetUnits.Contains(node.PathObstaclesHere[pathIndex].Key))
									{
										this.mResetUnits.Add(node.PathObstaclesHere[pathIndex].Key);
										node.PathObstaclesHere[pathIndex].SetUnitObstaclesAndPathObstacles(true);
									}
									pathIndex = checked((short)(pathIndex + 1));
								}
								while (pathIndex <= Convert.ToInt16(node.PathObstaclesHere.Count - 1));
							}
							x = checked((short)(x + 1));
							size = lMap.GetSize();
						}
						while (x <= Convert.ToInt16(size.Width - 1));
					}
					y = checked((short)(y + 1));
					size = lMap.GetSize();
				}
				while (y <= Convert.ToInt16(size.Height - 1));
			}
			lMap.SetPFO = null;
			this.mItem = lMap;
			this.mLandTypes = lLandTypes;
			this.mItemType = SaveItem.eItemType.Map;
		}
		
		public SaveItem(SortedList<ushort, Profile> lAllProfiles)
		{
			int num = 0;
			if (0 < lAllProfiles.Count)
			{
				do
				{
					lAllProfiles.Values[num].SetPFO = null;
					num++;
				}
				while (num < lAllProfiles.Count);
			}
			this.mItem = lAllProfiles;
			this.mItemType = SaveItem.eItemType.AllProfiles;
		}
		
		public SaveItem(Profile lProfile)
		{
			lProfile.SetPFO = null;
			this.mItem = lProfile;
			this.mItemType = SaveItem.eItemType.Profile;
		}
		
		/// <summary>
		/// SelfObstacle is cleared as well, matching what PFO.SetPFOOf sets again for a unit.
		/// </summary>
		public SaveItem(SortedList<ushort, Unit> lAllUnits, List<string> lLandTypes)
		{
			int num = 0;
			if (0 < lAllUnits.Count)
			{
				do
				{
					lAllUnits.Values[num].SetPFO = null;
					lAllUnits.Values[num].SelfObstacle.SetPFO = null;
					num++;
				}
				while (num < lAllUnits.Count);
			}
			this.mItem = lAllUnits;
			this.mLandTypes = lLandTypes;
			this.mItemType = SaveItem.eItemType.AllUnits;
		}
		
		public SaveItem(Unit lUnit, List<string> lLandTypes)
		{
			lUnit.SetPFO = null;
			lUnit.SelfObstacle.SetPFO = null;
			this.mItem = lUnit;
			this.mLandTypes = lLandTypes;
			this.mItemType = SaveItem.eItemType.Unit;
		}

		/// <summary>
		/// Keeps the world's links and stores no land type list, so PFO.Load does no remapping for
		/// this kind.
		/// </summary>
		public SaveItem(cPFO lcPFO)
		{
			this.mItem = lcPFO;
			this.mItemType = SaveItem.eItemType.PFO;
		}
		
		/// <summary>
		/// Stored as one byte. PFO.Load tests only for PFO, and other kinds are told apart by
		/// Item's runtime type.
		/// </summary>
		public enum eItemType : byte
		{
			Transition = 4,
			AllStrengthBrushes = 10,
			AllTransitions = 9,
			AllMaps = 8,
			AllProfiles = 7,
			AllUnits = 6,
			StrengthBrush = 5,
			Map = 3,
			Profile = 2,
			PFO = 0,
			Unit = 1
		}
	}
}
