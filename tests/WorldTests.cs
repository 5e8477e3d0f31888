/*
 * Exercises world pieces outside a full search. The tests cover AllowedDirs string parsing and
 * Profile land affinities with their defaults, and Transition map bounds and Equals. They also
 * cover StrengthBrush picture reading, how RotateFlip reaches a unit's self obstacle, and key
 * lookup by name with unique names.
 */
using System;
using System.Drawing;
using APF;
using Xunit;

public class WorldTests
{
	[Fact]
	public void AllowedDirsReadTheirBinaryStringAndLandAffinityUpdatesInPlace()
	{
		// Characters 0, 2 and 7 set East, North and SouthEast.
		Profile.AllowedDirs dirs = new Profile.AllowedDirs("10100001");
		Assert.True(dirs.East && dirs.North && dirs.SouthEast);
		Assert.False(dirs.NorthEast || dirs.West || dirs.South);
		Assert.Equal("10100001", dirs.DeepClone().GetStringEquivalent());
		// A string that is not 8 characters leaves every direction off.
		Assert.Equal("00000000", new Profile.AllowedDirs("1").GetStringEquivalent());

		using (RunObject run = new RunObject())
		{
			Profile profile = Worlds.GrassMap(run.World, 2, 2, false);
			// A weight of 0 reads back as 1.
			profile.LandAffinity(0, true, 2f, dirs, "Mud");
			Assert.Equal(1, profile.GetLandWeight("Mud"));
			// A second affinity for Mud replaces the first, so Mud appears once with the new
			// values.
			profile.LandAffinity(50, false, 3f, Worlds.All, "Mud");
			Assert.Equal(new[] { "Grass", "Mud" }, profile.AffinityLandTypeNames);
			Assert.Equal(50, profile.GetLandWeight("Mud"));
			Assert.False(profile.GetLandSightObstacle("Mud"));
			Assert.Equal(3f, profile.GetStrengthModifier("Mud"));
			// Wall has no affinity here: weight 0, strength modifier 1 and no directions allowed.
			Assert.Equal(0, profile.GetLandWeight("Wall"));
			Assert.Equal(1f, profile.GetStrengthModifier("Wall"));
			Assert.Equal("00000000", profile.GetAllowedDirections("Wall").GetStringEquivalent());
			Assert.Equal(new Rectangle(0, 0, 1, 1), profile.SizeNOffset);
		}
	}

	[Fact]
	public void TransitionOnAMapAndEquals()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 4, 3, false);
			cPFO world = run.World;
			cMap map = run.World.Maps[0];
			Transition a = new Transition(ref world, 0, "A");
			// A new transition is not on the map. On a 4 x 3 map, (3,2) is the last square inside,
			// while x=4 and y=-1 lie outside.
			Assert.False(a.OnAMap(ref map));
			a.Location = new PointMap(3, 2, 0);
			Assert.True(a.OnAMap(ref map));
			a.Location = new PointMap(4, 2, 0);
			Assert.False(a.OnAMap(ref map));
			a.Location = new PointMap(1, -1, 0);
			Assert.False(a.OnAMap(ref map));

			// The clone equals its source, and both Steps and Mode take part in Equals.
			Transition b = a.ParentlessDeepClone();
			Assert.True(a.Equals(b));
			b.Steps = 3;
			Assert.False(a.Equals(b));
			b.Steps = 0;
			b.Mode = Transition.eMode.Leave;
			Assert.False(a.Equals(b));
		}
	}

	[Fact]
	public void StrengthBrushReadsItsPictureAndRotateFlipRecachesUnits()
	{
		string file = Worlds.BrushPicture();
		using (RunObject run = new RunObject())
		{
			Profile profile = Worlds.GrassMap(run.World, 4, 4, false);
			cPFO world = run.World;
			StrengthBrush brush = new StrengthBrush(ref world, 0, "Brush", file);
			Assert.True(brush.LastImageLoadedOK);
			Assert.False(new StrengthBrush(ref world, 1, "Missing", file + ".none").LastImageLoadedOK);
			run.World.StrengthBrushes.Add(0, brush);
			float left = 0f, right = 1f, mid = 0f, weakest = 2f, strongest = 6f;
			// Position 0 reads the black pixel as the weakest value 2, and position 1 reads the
			// white pixel as the strongest value 6.
			Assert.Equal(2f, brush.StrengthAt(ref left, ref mid, ref weakest, ref strongest));
			Assert.Equal(6f, brush.StrengthAt(ref right, ref mid, ref weakest, ref strongest));

			// The 2 x 1 footprint at (1,1) covers x=1 and 2. x=3 is outside it, where
			// GetStrengthAt gives float.MinValue.
			profile.SizeNOffset = new Rectangle(0, 0, 2, 1);
			Unit unit = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(1, 1));
			unit.SelfObstacle.Weakest = 2f;
			unit.SelfObstacle.Strongest = 6f;
			unit.SelfObstacle.SBrush = 0;
			unit.SelfObstacle.GradientStyle = cUnit.eGradient.Brush;
			short x = 1, y = 1, outside = 3;
			cMap map = run.World.Maps[0];
			Assert.Equal(2f, unit.SelfObstacle.GetStrengthAt(ref x, ref y, ref map));
			Assert.Equal(float.MinValue, unit.SelfObstacle.GetStrengthAt(ref outside, ref y, ref map));
			// Flipping swaps the pixels, and the unit's obstacle sees 6 without being set up
			// again.
			brush.RotateFlip(RotateFlipType.RotateNoneFlipX);
			Assert.Equal(6f, brush.StrengthAt(ref left, ref mid, ref weakest, ref strongest));
			Assert.Equal(6f, unit.SelfObstacle.GetStrengthAt(ref x, ref y, ref map));
		}
		// The picture is deleted only after the run object has been disposed.
		System.IO.File.Delete(file);
	}

	[Fact]
	public void LookUpsByNameAndNamesStayUnique()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 2, 2, false);
			Worlds.AddUnit(run.World, 3, 0, new Point(0, 0), new Point(1, 1));
			cPFO world = run.World;
			run.World.Transitions.Add(2, new Transition(ref world, 2, "Door"));
			Assert.Equal(0, run.World.MapKeyByName("Map0"));
			Assert.Equal(0, run.World.ProfileKeyByName("Walker"));
			Assert.Equal(3, run.World.UnitKeyByName("Unit3"));
			Assert.Equal(2, run.World.TransitionKeyByName("Door"));
			// No brush exists and no map is named "", so both lookups give -1.
			Assert.Equal(-1, run.World.StrengthBrushKeyByName("Brush"));
			Assert.Equal(-1, run.World.MapKeyByName(""));
			Assert.Equal(-1, run.World.UnitKeyByName("Nobody"));
			// A name that is already taken leaves the new item's Name empty, even under a new key.
			Assert.Equal("", new Map(ref world, 1, new Size(1, 1), "Map0", "Grass", 1f).Name);
			Assert.Equal("", new Profile(ref world, 1, "Walker").Name);
			Assert.Equal("", new Unit(ref world, 0, 4, "Unit3").Name);
		}
	}
}
