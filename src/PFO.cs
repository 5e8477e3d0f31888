using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace APF
{
	
	[Serializable()]public sealed class PFO : cPFO
	{				
		
		private List<string> mLandTypes;
		
		private SortedList<ushort, cMap> mMaps;
		
		private SortedList<ushort, cProfile> mProfiles;
		
		private SortedList<ushort, cUnit> mUnits;
		
		private SortedList<ushort, cTransition> mTransitions;
		
		private SortedList<ushort, cStrengthBrush> mStrengthBrushes;
		
		private bool mLastSaveOK;
		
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
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(this.CurrentDomain_AssemblyResolveEventHandler);
		}
		
		public PFO Me
		{
			get
			{
				return this;
			}
		}
		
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

		
	}
}
