/*
 * Holds a world's land type names and five keyed collections of maps, profiles, units, transitions
 * and strength brushes, and saves or loads them as SaveItem records with BinaryFormatter. Save
 * writes a record, then sets each saved object's SetPFO link to this world again, because
 * SaveItem's constructors set those links to null. It also calls
 * SetUnitObstaclesAndPathObstacles(false) on the units the record listed. Load reads a record
 * through WorldBinder and either takes over a whole world or merges single items or dictionaries
 * into the collections by key, remapping land type indexes against this world's list. Both methods
 * catch every exception and report the outcome through LastSaveOK and LastLoadOK instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;

namespace APF
{
	
	[Serializable()]public sealed class PFO : cPFO
	{				
		
		/// <summary>
		/// Land types are referred to elsewhere by their index in this list: Node.LandType and a
		/// unit's obstacle LandType hold such an index, and Load appends and remaps against it.
		/// </summary>
		private List<string> mLandTypes;
		
		/// <summary>
		/// Each collection is keyed by the item's own Key, and Load stores an item at that key,
		/// replacing any entry already there.
		/// </summary>
		private SortedList<ushort, cMap> mMaps;
		
		private SortedList<ushort, cProfile> mProfiles;
		
		private SortedList<ushort, cUnit> mUnits;
		
		private SortedList<ushort, cTransition> mTransitions;
		
		private SortedList<ushort, cStrengthBrush> mStrengthBrushes;
		
		/// <summary>
		/// Set by Save: true only when the file was written without an exception.
		/// </summary>
		private bool mLastSaveOK;
		
		/// <summary>
		/// Set by Load: true only when the file was read and cast to SaveItem without an exception.
		/// </summary>
		private bool mLastLoadOK;

        string agim4w;

		public PFO()
		{
			this.mLandTypes = new List<string>();
			this.mMaps = new SortedList<ushort, cMap>();
			this.mProfiles = new SortedList<ushort, cProfile>();
			this.mUnits = new SortedList<ushort, cUnit>();
			this.mTransitions = new SortedList<ushort, cTransition>();
			this.mStrengthBrushes = new SortedList<ushort, cStrengthBrush>();
			// Resolution failures during deserialization fall back to any already loaded assembly
			// with the same simple name; each PFO instance adds its own handler.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(this.CurrentDomain_AssemblyResolveEventHandler);
		}
		
		public PFO Me
		{
			get
			{
				return this;
			}
		}
		
		/// <summary>
		/// The setters swap the whole collection, while Load assigns the backing fields directly.
		/// </summary>
		public override List<string> LandTypes
		{
			get
			{
				return this.mLandTypes;
			}
			set
			{
				this.mLandTypes = value;
			}
		}
		
		public override SortedList<ushort, cMap> Maps
		{
			get
			{
				return this.mMaps;
			}
			set
			{
				this.mMaps = value;
			}
		}
		
		public override SortedList<ushort, cProfile> Profiles
		{
			get
			{
				return this.mProfiles;
			}
			set
			{
				this.mProfiles = value;
			}
		}
		
		public override SortedList<ushort, cUnit> Units
		{
			get
			{
				return this.mUnits;
			}
			set
			{
				this.mUnits = value;
			}
		}
		
		public override SortedList<ushort, cTransition> Transitions
		{
			get
			{
				return this.mTransitions;
			}
			set
			{
				this.mTransitions = value;
			}
		}
		
		public override SortedList<ushort, cStrengthBrush> StrengthBrushes
		{
			get
			{
				return this.mStrengthBrushes;
			}
			set
			{
				this.mStrengthBrushes = value;
			}
		}
		
		/// <summary>
		/// Scans the values in key order and returns the key of the first map whose Name equals the
		/// argument; an empty name or no match gives -1. The ushort key is reinterpreted as short,
		/// so key 40000 comes back as -25536.
		/// </summary>
		public override short MapKeyByName(string mapName)
		{
			if (mapName == "")
			{
				return -1;
			}
			for (int num = 0; num < this.mMaps.Count; num++)
			{
				if (this.mMaps.Values[num].Name == mapName)
				{
					return (short)this.mMaps.Keys[num];
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Same scan and return rule as MapKeyByName, over profiles.
		/// </summary>
		public override short ProfileKeyByName(string profileName)
		{
			if (profileName == "")
			{
				return -1;
			}
			for (int num = 0; num < this.mProfiles.Count; num++)
			{
				if (this.mProfiles.Values[num].Name == profileName)
				{
					return (short)this.mProfiles.Keys[num];
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Same scan and return rule as MapKeyByName, over units.
		/// </summary>
		public override short UnitKeyByName(string unitName)
		{
			if (unitName == "")
			{
				return -1;
			}
			for (int num = 0; num < this.mUnits.Count; num++)
			{
				if (this.mUnits.Values[num].Name == unitName)
				{
					return (short)this.mUnits.Keys[num];
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Same scan and return rule as MapKeyByName, over transitions.
		/// </summary>
		public override short TransitionKeyByName(string transitionName)
		{
			if (transitionName == "")
			{
				return -1;
			}
			for (int num = 0; num < this.mTransitions.Count; num++)
			{
				if (this.mTransitions.Values[num].Name == transitionName)
				{
					return (short)this.mTransitions.Keys[num];
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Same scan and return rule as MapKeyByName, over strength brushes.
		/// </summary>
		public override short StrengthBrushKeyByName(string strengthBrushName)
		{
			if (strengthBrushName == "")
			{
				return -1;
			}
			for (int num = 0; num < this.mStrengthBrushes.Count; num++)
			{
				if (this.mStrengthBrushes.Values[num].Name == strengthBrushName)
				{
					return (short)this.mStrengthBrushes.Keys[num];
				}
			}
			return -1;
		}
		
		/// <summary>
		/// The MarshalAs attributes make the bool cross an interop boundary as one byte.
		/// </summary>
		public bool LastSaveOK
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.mLastSaveOK;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.mLastSaveOK = value;
			}
		}
		
		public bool LastLoadOK
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.mLastLoadOK;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.mLastLoadOK = value;
			}
		}
		
		/// <summary>
		/// Creates or overwrites file with the whole SaveItem. A failure only sets LastSaveOK to
		/// false, and the steps after the try run either way.
		/// </summary>
		public void Save(string file, SaveItem item)
		{
			try
			{
				using (FileStream stream = new FileStream(file, FileMode.Create))
				{
					new BinaryFormatter().Serialize(stream, item);
				}
				this.mLastSaveOK = true;
			}
			catch (Exception)
			{
				this.mLastSaveOK = false;
			}
			// Sets SetPFO on every map, profile, unit, transition or brush inside the item back to
			// this world.
			this.SetPFOOf(item.Item);
			// Only the map constructors of SaveItem fill this list, and they called
			// SetUnitObstaclesAndPathObstacles(true) on each listed unit. Each key must still be
			// in mUnits, or the indexer throws.
			if (item.UnitsToReset != null)
			{
				foreach (ushort key in item.UnitsToReset)
				{
					this.mUnits[key].SetUnitObstaclesAndPathObstacles(false);
				}
			}
		}

		/// <summary>
		/// On a read or cast failure LastLoadOK is false and the method returns before changing
		/// anything.
		/// </summary>
		public void Load(string file)
		{
			SaveItem item;
			try
			{
				using (FileStream stream = new FileStream(file, FileMode.Open))
				{
					item = (SaveItem)new BinaryFormatter { Binder = new WorldBinder() }.Deserialize(stream);
				}
				this.mLastLoadOK = true;
			}
			catch (Exception)
			{
				this.mLastLoadOK = false;
				return;
			}
			// Collects the objects to merge: a whole world's units, a dictionary's values, or the
			// single item.
			List<object> items = new List<object>();
			if (item.ItemType == SaveItem.eItemType.PFO)
			{
				// The loaded world's collections replace this world's by reference. Only its units
				// go on to the merge loop, where each is stored back at its own key and has its
				// obstacles set again.
				PFO world = (PFO)item.Item;
				this.mLandTypes = world.LandTypes;
				this.mMaps = world.Maps;
				this.mProfiles = world.Profiles;
				this.mUnits = world.Units;
				this.mTransitions = world.Transitions;
				this.mStrengthBrushes = world.StrengthBrushes;
				items.AddRange(this.mUnits.Values);
			}
			else if (item.Item is IDictionary)
			{
				foreach (object one in ((IDictionary)item.Item).Values)
				{
					items.Add(one);
				}
			}
			else
			{
				items.Add(item.Item);
			}
			// Runs before the merge so every loaded object already points at this world.
			this.SetPFOOf(item.Item);
			// landTypes[i] becomes this world's index for the file's i-th name, and unknown names
			// are appended. Example: file names {A, B} and a world holding {B} give A appended at
			// 1, so landTypes is {1, 0}.
			List<short> landTypes = new List<short>();
			if (item.LandTypes != null)
			{
				foreach (string landType in item.LandTypes)
				{
					if (!this.mLandTypes.Contains(landType))
					{
						this.mLandTypes.Add(landType);
					}
					landTypes.Add(Convert.ToInt16(this.mLandTypes.IndexOf(landType)));
				}
			}
			// Types other than the five handled here are skipped.
			foreach (object one in items)
			{
				if (one is Map)
				{
					Map map = (Map)one;
					this.mMaps[map.Key] = map;
					// Every node's land type is turned from the file's index into this world's
					// index, while -1 is left as it is.
					System.Drawing.Size size = map.GetSize();
					for (short y = 0; y <= Convert.ToInt16(size.Height - 1); y++)
					{
						for (short x = 0; x <= Convert.ToInt16(size.Width - 1); x++)
						{
							Node node = map.NodeAt(x, y);
							if (node.LandType != -1)
							{
								node.LandType = landTypes[node.LandType];
							}
						}
					}
				}
				else if (one is Profile)
				{
					this.mProfiles[((Profile)one).Key] = (Profile)one;
				}
				else if (one is Transition)
				{
					this.mTransitions[((Transition)one).Key] = (Transition)one;
				}
				else if (one is StrengthBrush)
				{
					this.mStrengthBrushes[((StrengthBrush)one).Key] = (StrengthBrush)one;
				}
				else if (one is Unit)
				{
					Unit unit = (Unit)one;
					this.mUnits[unit.Key] = unit;
					// A unit's own and pathed obstacle land types are remapped the same way, but
					// only when the record carried land type names.
					if (item.LandTypes != null && unit.SelfObstacle.LandType != -1)
					{
						unit.SelfObstacle.LandType = landTypes[unit.SelfObstacle.LandType];
					}
					if (item.LandTypes != null && unit.PathedObstacle.LandType != -1)
					{
						unit.PathedObstacle.LandType = landTypes[unit.PathedObstacle.LandType];
					}
					unit.SetUnitObstaclesAndPathObstacles(false);
				}
			}
		}

		/// <summary>
		/// Walks an item recursively: a world descends into its five collections, and a dictionary
		/// into its values. Each map, profile, transition, brush or unit, and a unit's
		/// SelfObstacle, gets SetPFO = this, and anything else is ignored.
		/// </summary>
		private void SetPFOOf(object item)
		{
			if (item is PFO)
			{
				PFO world = (PFO)item;
				this.SetPFOOf(world.Maps);
				this.SetPFOOf(world.Profiles);
				this.SetPFOOf(world.Units);
				this.SetPFOOf(world.Transitions);
				this.SetPFOOf(world.StrengthBrushes);
			}
			else if (item is IDictionary)
			{
				foreach (object one in ((IDictionary)item).Values)
				{
					this.SetPFOOf(one);
				}
			}
			else if (item is Map)
			{
				((Map)item).SetPFO = this;
			}
			else if (item is Profile)
			{
				((Profile)item).SetPFO = this;
			}
			else if (item is Transition)
			{
				((Transition)item).SetPFO = this;
			}
			else if (item is StrengthBrush)
			{
				((StrengthBrush)item).SetPFO = this;
			}
			else if (item is Unit)
			{
				((Unit)item).SetPFO = this;
				((Unit)item).SelfObstacle.SetPFO = this;
			}
		}

        public Assembly CurrentDomain_AssemblyResolveEventHandler(object sender, ResolveEventArgs args)
        {
            Assembly result = null;
            string text = args.Name.Split(Convert.ToChar(","))[0];
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int num = 0; num < assemblies.Length; num++)
            {
                Assembly assembly = assemblies[num];
                if (text == assembly.FullName.Split(Convert.ToChar(","))[0])
                {
                    result = assembly;
                    break;
                }
            }
            return result;
        }

		
		// Binds only what a saved world holds: this program's own types, primitives, strings, generic collections
		// and System.Drawing's values, so that a file naming any other type stops before that type is made.
		private sealed class WorldBinder : SerializationBinder
		{
			/// <summary>
			/// The name can resolve only against the assemblies returned by WorldAssembly, and
			/// Allowed must accept the type. Otherwise the SerializationException stops
			/// deserialization, and Load reports it as a failed load.
			/// </summary>
			public override Type BindToType(string lAssemblyName, string lTypeName)
			{
				Type type = Type.GetType(lTypeName + ", " + lAssemblyName, WorldBinder.WorldAssembly, null, false);
				if (type == null || !WorldBinder.Allowed(type))
				{
					throw new SerializationException("Not a type of a saved world: " + lTypeName);
				}
				return type;
			}

			/// <summary>
			/// Matches by simple name only, against the assemblies that define PFO, object,
			/// SortedList and Point; any other name yields null, so Type.GetType returns null.
			/// </summary>
			private static Assembly WorldAssembly(AssemblyName lName)
			{
				foreach (Type one in new Type[] { typeof(PFO), typeof(object), typeof(SortedList<,>), typeof(System.Drawing.Point) })
				{
					if (one.Assembly.GetName().Name == lName.Name)
					{
						return one.Assembly;
					}
				}
				return null;
			}

			/// <summary>
			/// Arrays are judged by their element type, and generic types by every argument as well
			/// as by the type itself. For example, List&lt;Map&gt; passes only if Map does.
			/// </summary>
			private static bool Allowed(Type lType)
			{
				if (lType.IsArray)
				{
					return WorldBinder.Allowed(lType.GetElementType());
				}
				if (lType.IsGenericType)
				{
					foreach (Type one in lType.GetGenericArguments())
					{
						if (!WorldBinder.Allowed(one))
						{
							return false;
						}
					}
				}
				return lType.Assembly == typeof(PFO).Assembly || lType.IsPrimitive || lType == typeof(string) || lType.Namespace == "System.Collections.Generic" || lType.Namespace == "System.Drawing";
			}
		}
	}
}
