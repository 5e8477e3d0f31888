/*
 * Builds worlds in one run object, saves them to a temporary file, and loads them into a fresh run
 * object to check that paths, unit obstacles, land types and strengths come back unchanged. Each
 * test gets its own file path from NewFile and deletes the file straight after loading.
 * Module1.WorldSaveOK and WorldLoadOK read the outcome of the last save or load through the run
 * object's rdPtr, giving 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using APF;
using Xunit;

public unsafe class SaveLoadTests
{
	static string NewFile()
	{
		// The Guid makes every name distinct, so tests never share a file. Nothing is created on
		// disk here, which is what the missing-file case relies on.
		return Path.Combine(Path.GetTempPath(), "apf-world-" + Guid.NewGuid() + ".apf");
	}

	[Fact]
	public void AWholeWorldSavesAndLoadsIntoAnotherRunObject()
	{
		string file = NewFile();
		List<Point> found;
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, false);
			Worlds.Paint(run.World, 0, 5, 0, 6, 9, "Wall");
			Unit unit = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(8, 1));
			// After loading, the unit is expected among the unit obstacles of its start node
			// (1,1).
			unit.SelfObstacle.IsOn = true;
			found = Worlds.Points(unit.FindPath(null));
			run.World.Save(file, new SaveItem(run.World));
			Assert.Equal(1, Module1.WorldSaveOK(run.rdPtr, 0, 0));
			// Finding the path again after Save shows that saving leaves the live world's pathing
			// as it was.
			Assert.Equal(found, Worlds.Points(unit.FindPath(null)));
		}
		using (RunObject run = new RunObject())
		{
			// A fresh run object has loaded nothing yet, so the flag reads 0 until Load succeeds.
			Assert.Equal(0, Module1.WorldLoadOK(run.rdPtr, 0, 0));
			run.World.Load(file);
			// The file is deleted before the asserts, so a failing assert leaves no temp file
			// behind.
			File.Delete(file);
			Assert.Equal(1, Module1.WorldLoadOK(run.rdPtr, 0, 0));
			Unit unit = (Unit)run.World.Units[0];
			Assert.Contains(unit, ((Map)run.World.Maps[0]).NodeAt(1, 1).UnitObstaclesHere);
			Assert.Equal(found, Worlds.Points(unit.FindPath(null)));
		}
	}

	[Fact]
	public void AMapLoadsIntoAWorldWhoseLandTypesStandInAnotherOrder()
	{
		string file = NewFile();
		Map saved;
		List<string> savedLandTypes;
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 4, 3, false);
			Worlds.Paint(run.World, 0, 1, 1, 3, 3, "Wall");
			saved = (Map)run.World.Maps[0];
			saved.NodeAt(2, 2).LandTypeStrength = 5f;
			savedLandTypes = new List<string>(run.World.LandTypes);
			// This SaveItem holds a single map together with the world's land type names, so the
			// loader can match node land types by name.
			run.World.Save(file, new SaveItem(saved, run.World.LandTypes));
			Assert.True(run.World.LastSaveOK);
		}
		using (RunObject run = new RunObject())
		{
			// The new world lists its land types in another order, so the saved indices differ
			// from this world's. That is why the check below compares names, each looked up
			// through its own world's list.
			run.World.LandTypes.AddRange(new[] { "Sand", "Wall" });
			run.World.Load(file);
			File.Delete(file);
			Assert.True(run.World.LastLoadOK);
			Map loaded = (Map)run.World.Maps[0];
			for (short x = 0; x < 4; x++)
			{
				for (short y = 0; y < 3; y++)
				{
					Assert.Equal(savedLandTypes[saved.NodeAt(x, y).LandType], run.World.LandTypes[loaded.NodeAt(x, y).LandType]);
					// The strength of 5 set at (2,2) must also survive the load.
					Assert.Equal(saved.NodeAt(x, y).LandTypeStrength, loaded.NodeAt(x, y).LandTypeStrength);
				}
			}
		}
	}

	[Serializable]
	public class NotAWorld
	{
		/// <summary>
		/// This is static and is set only if deserialization rebuilds a NotAWorld. Test
		/// parallelization is off for the assembly, so no other test touches it at the same time.
		/// </summary>
		public static bool Made;

		[OnDeserialized]
		void Deserialized(StreamingContext lContext)
		{
			Made = true;
		}
	}

	[Fact]
	public void LoadingAMissingFileOrOneOfAnotherTypeGivesWorldLoadOKZero()
	{
		using (RunObject run = new RunObject())
		{
			// NewFile's path was never written, so Load meets a missing file.
			run.World.Load(NewFile());
			Assert.Equal(0, Module1.WorldLoadOK(run.rdPtr, 0, 0));
			string file = NewFile();
			using (FileStream stream = new FileStream(file, FileMode.Create))
			{
				new BinaryFormatter().Serialize(stream, new NotAWorld());
			}
			run.World.Load(file);
			File.Delete(file);
			Assert.Equal(0, Module1.WorldLoadOK(run.rdPtr, 0, 0));
			Assert.False(NotAWorld.Made);
		}
	}
}
