/*
 * Drives the module from the command line in two modes. With "edit", it runs CreateObject and
 * EditObject on a zeroed 64-byte edit record. With a map picture and two "X,Y" squares, it creates
 * a run object and reaches its world through the handle kept in the run record. It then builds a
 * one-map world with a Walker profile and one unit, and starts a path search with
 * UnitSeparateThreadPathFind. It polls UnitSeparateThreadPathFindDone until that returns nonzero,
 * prints the path squares or the fail reasons that are set, saves the world beside the picture and
 * destroys the run object. Exit codes are 2 for bad arguments, 1 when the picture did not import
 * and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using APF;

// Plays the host's part: the editor (edit) or the run time (a map picture, a start and a destination).
public static unsafe class Program
{
	[STAThread]
	public static int Main(string[] args)
	{
		if (args.Length == 1 && args[0] == "edit")
		{
			IntPtr edPtr = Zeroed(64);
			Console.WriteLine("CreateObject: " + Module1.CreateObject(null, null, (tagEDATA_V1*)edPtr));
			Console.WriteLine("EditObject: " + Module1.EditObject(null, null, null, (tagEDATA_V1*)edPtr));
			Marshal.FreeHGlobal(edPtr);
			return 0;
		}
		if (args.Length != 3)
		{
			Console.WriteLine("usage: Example.exe edit | Example.exe MAP.png STARTX,STARTY DESTX,DESTY");
			return 2;
		}
		PointMap start = Square(args[1]);
		PointMap destination = Square(args[2]);

		// The run record's size comes from the module, and the record is zeroed before
		// CreateRunObject fills it.
		int size = Module1.GetRunObjectDataSize(null, null);
		tagRDATA* rdPtr = (tagRDATA*)Zeroed(size);
		Console.WriteLine("CreateRunObject: " + Module1.CreateRunObject(rdPtr, null, null));
		// Reads the 32-bit slot at byte offset 360 of the run record as a WorldHandle pointer, and
		// GetWorld turns it back into the world object.
		PFO world = Module1.GetWorld((WorldHandle*)*(int*)((IntPtr)rdPtr + 360));
		// The Map, Profile and Unit constructors take the world by ref as a cPFO, so a local of
		// that type is needed.
		cPFO cworld = world;
		world.LandTypes.Add("Grass");
		world.LandTypes.Add("Wall");
		Map map = new Map(ref cworld, 0, new Size(0, 0), "Map0", "", 1f);
		// Colour key 0 (white) and key 1 (black) are the indexes of the Grass and Wall land types
		// added just above, in that order.
		map.ImportPNG(args[0], new SortedList<short, Color> { { 0, Color.White }, { 1, Color.Black } }, 1f);
		Console.WriteLine("ImportPNG: LastPNGImportOK " + map.LastPNGImportOK + ", " + map.GetSize().Width + " x " + map.GetSize().Height);
		if (map.LastPNGImportOK)
		{
			world.Maps.Add(0, map);
			Profile profile = new Profile(ref cworld, 0, "Walker");
			profile.LandAffinity(100, false, 1f, new Profile.AllowedDirs("11111111"), "Grass");
			world.Profiles.Add(0, profile);
			Unit unit = new Unit(ref cworld, 0, 0, "Unit0");
			unit.Start = start;
			unit.Destination = destination;
			world.Units.Add(0, unit);

			// The search is only started here, so unit.Path is read only after the Done call
			// returns nonzero.
			Module1.UnitSeparateThreadPathFind(rdPtr, 0, 0);
			while (Module1.UnitSeparateThreadPathFindDone(rdPtr, 0, 0) == 0)
			{
				Thread.Sleep(10);
			}
			AStarPath path = unit.Path;
			if (path.SuccessfulPath)
			{
				Console.WriteLine("Path of " + path.Count + " squares:");
				for (short i = 0; i < path.Count; i++)
				{
					Console.WriteLine("  " + path.Item(i).X + "," + path.Item(i).Y);
				}
			}
			else
			{
				Console.Write("No path:");
				// Each FailReason field is a bool, and the name of every field that is true is
				// printed.
				foreach (FieldInfo reason in typeof(AStarPath.FailReason).GetFields())
				{
					if ((bool)reason.GetValue(path.FailedReason))
					{
						Console.Write(" " + reason.Name);
					}
				}
				Console.WriteLine();
			}

			// For example, maps/a.png is saved as maps/a.apf.
			string saved = Path.ChangeExtension(args[0], ".apf");
			world.Save(saved, new SaveItem(world));
			Console.WriteLine("WorldSaveOK: " + Module1.WorldSaveOK(rdPtr, 0, 0) + " (" + saved + ")");
		}
		// Runs whether or not the import succeeded, and the run record is freed only after the
		// destroy call.
		Console.WriteLine("DestroyRunObject: " + Module1.DestroyRunObject(rdPtr, 0));
		Marshal.FreeHGlobal((IntPtr)rdPtr);
		return map.LastPNGImportOK ? 0 : 1;
	}

	/// <summary>
	/// AllocHGlobal leaves the memory uninitialised, so each byte is cleared here. The caller frees
	/// the block with FreeHGlobal.
	/// </summary>
	static IntPtr Zeroed(int size)
	{
		IntPtr p = Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++)
		{
			((byte*)p)[i] = 0;
		}
		return p;
	}

	/// <summary>
	/// "3,7" becomes square (3,7) on map key 0. Input with no comma throws
	/// IndexOutOfRangeException, and a value outside short range makes Convert.ToInt16 throw
	/// OverflowException.
	/// </summary>
	static PointMap Square(string xy)
	{
		string[] parts = xy.Split(',');
		return new PointMap(Convert.ToInt16(parts[0]), Convert.ToInt16(parts[1]), 0);
	}
}
