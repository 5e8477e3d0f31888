/*
 * Runs unit path searches on small grass maps that Worlds sets up inside a fresh run object per
 * test. The tests cover walking round walls, fail reasons and OnFailDoWhat fallbacks, self and
 * pathed obstacles, waypoints, and crossing maps by transitions. They also cover clearing an
 * AStarPath and the cost trade-off of guaranteed transitions. Results are mostly checked as the
 * plain Points list of a path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using APF;
using Xunit;

public class UnitTests
{
	/// <summary>
	/// Checks that each step reaches a neighbouring square. With diagonals, max(dx,dy) must be 1,
	/// so (1,1) to (2,2) passes. Without them, dx+dy must be 1. A repeated point gives 0 and fails
	/// either way.
	/// </summary>
	static void AssertWalk(List<Point> points, Point start, Point end, bool diagonal)
	{
		Assert.Equal(start, points[0]);
		Assert.Equal(end, points[points.Count - 1]);
		for (int i = 1; i < points.Count; i++)
		{
			int dx = Math.Abs(points[i].X - points[i - 1].X);
			int dy = Math.Abs(points[i].Y - points[i - 1].Y);
			Assert.True(diagonal ? Math.Max(dx, dy) == 1 : dx + dy == 1, "step " + points[i - 1] + " -> " + points[i]);
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void PathGoesRoundAWallTheProfileHasNoAffinityFor(bool diagonal)
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, diagonal);
			// The checks below expect (5,9) to be the only open square at x=5. The zone's far
			// corner (6,9) therefore lies just past the painted wall.
			Worlds.Paint(run.World, 0, 5, 0, 6, 9, "Wall");
			Unit unit = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(8, 1));
			AStarPath path = unit.FindPath(null);
			Assert.True(path.SuccessfulPath);
			Assert.Same(path, unit.Path);
			List<Point> points = Worlds.Points(path);
			AssertWalk(points, new Point(1, 1), new Point(8, 1), diagonal);
			Assert.Contains(new Point(5, 9), points);
			// The path crosses the wall column only through the gap at (5,9).
			Assert.DoesNotContain(points, p => p.X == 5 && p.Y < 9);
		}
	}
}

public class UnitFailTests
{
	[Fact]
	public void FailReasonsAUserMeets()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, false);
			// Running the zone to y=10 closes the whole column at x=5, so nothing right of it can
			// be reached.
			Worlds.Paint(run.World, 0, 5, 0, 6, 10, "Wall");

			// Profile key -1 names no profile. No points come back.
			AStarPath noProfile = Worlds.AddUnit(run.World, 0, -1, new Point(1, 1), new Point(3, 1)).FindPath(null);
			Assert.True(noProfile.FailedReason.NoProfileLoaded);
			Assert.Equal(0, noProfile.Count);

			// (20,1) lies outside the 10 x 10 map.
			AStarPath outOfRange = Worlds.AddUnit(run.World, 1, 0, new Point(20, 1), new Point(3, 1)).FindPath(null);
			Assert.True(outOfRange.FailedReason.StartingOutOfRange);
			Assert.False(outOfRange.SuccessfulPath);

			// (5,1) is on the wall. The path holds just that start point.
			AStarPath onWall = Worlds.AddUnit(run.World, 2, 0, new Point(5, 1), new Point(3, 1)).FindPath(null);
			Assert.True(onWall.FailedReason.StartingObstacle);
			Assert.Equal(new[] { new Point(5, 1) }, Worlds.Points(onWall));
		}
	}

	/// <summary>
	/// NoPath ends where it starts. Closest ends at (4,1), 4 squares from the destination (8,1),
	/// the least of any reachable square. Furthest ends at (4,9), which is 3+8=11 steps from the
	/// start (1,1).
	/// </summary>
	[Theory]
	[InlineData(Profile.eOnFailDo.NoPath, 1, 1)]
	[InlineData(Profile.eOnFailDo.Closest, 4, 1)]
	[InlineData(Profile.eOnFailDo.Furthest, 4, 9)]
	public void WalledOffDestination(Profile.eOnFailDo onFail, int endX, int endY)
	{
		using (RunObject run = new RunObject())
		{
			Profile profile = Worlds.GrassMap(run.World, 10, 10, false);
			profile.OnFailDoWhat = onFail;
			Worlds.Paint(run.World, 0, 5, 0, 6, 10, "Wall");
			AStarPath path = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(8, 1)).FindPath(null);
			Assert.False(path.SuccessfulPath);
			Assert.True(path.FailedReason.PathNotFound);
			List<Point> points = Worlds.Points(path);
			Assert.Equal(new Point(1, 1), points[0]);
			Assert.Equal(new Point(endX, endY), points[points.Count - 1]);
		}
	}
}

public class UnitObstacleTests
{
	[Fact]
	public void ABlockingSelfObstacleIsWalkedRound()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, false);
			// A stationary unit at (5,1) whose self obstacle paints Wall.
			// SetUnitObstaclesAndPathObstacles puts it onto the map.
			Unit blocker = Worlds.AddUnit(run.World, 1, 0, new Point(5, 1), new Point(5, 1));
			blocker.SelfObstacle.IsOn = true;
			blocker.SelfObstacle.LandType = (short)run.World.LandTypes.IndexOf("Wall");
			blocker.SetUnitObstaclesAndPathObstacles(false);
			Unit unit = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(8, 1));
			List<Point> points = Worlds.Points(unit.FindPath(null));
			Assert.Equal(new Point(8, 1), points[points.Count - 1]);
			Assert.DoesNotContain(new Point(5, 1), points);
		}
	}

	[Fact]
	public void APassableAddedSelfObstacleCostsMore()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, false);
			Unit unit = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(8, 1));
			Map map = (Map)run.World.Maps[0];
			Assert.True(unit.FindPath(null).SuccessfulPath);
			// This G at the destination is the baseline cost with nothing in the way.
			int plainCost = map.NodeAt(8, 1).GetG(0);

			cPFO cworld = run.World;
			Profile wide = new Profile(ref cworld, 1, "Column");
			run.World.Profiles.Add(1, wide);
			// A 1-wide, 10-tall footprint placed at (5,0) spans every row at x=5, so the walker
			// cannot get past it.
			wide.SizeNOffset = new Rectangle(0, 0, 1, 10);
			Unit column = Worlds.AddUnit(run.World, 1, 1, new Point(5, 0), new Point(5, 0));
			run.World.LandTypes.Add("Mud");
			((Profile)run.World.Profiles[0]).LandAffinity(100, false, 1f, Worlds.All, "Mud");
			column.SelfObstacle.IsOn = true;
			column.SelfObstacle.AddNotOverride = true;
			column.SelfObstacle.LandType = (short)run.World.LandTypes.IndexOf("Mud");
			column.SetUnitObstaclesAndPathObstacles(false);
			List<Point> points = Worlds.Points(unit.FindPath(null));
			Assert.Equal(new Point(8, 1), points[points.Count - 1]);
			// Passing through the added Mud has to raise the destination's G above the baseline.
			Assert.True(map.NodeAt(8, 1).GetG(0) > plainCost);
		}
	}

	/// <summary>
	/// The first unit keeps its unset Priority. At priority 0 the second unit's path from (4,0) to
	/// (4,3) must keep off every square of the first path. At priority 1 it crosses it.
	/// </summary>
	[Theory]
	[InlineData(0, false)]
	[InlineData(1, true)]
	public void AFoundPathIsAvoidedByEqualPriorityOnly(ushort priority, bool crosses)
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, false);
			Unit first = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(8, 1));
			first.PathedObstacle.IsOn = true;
			first.PathedObstacle.LandType = (short)run.World.LandTypes.IndexOf("Wall");
			List<Point> firstPath = Worlds.Points(first.FindPath(null));
			Unit second = Worlds.AddUnit(run.World, 1, 0, new Point(4, 0), new Point(4, 3));
			second.PathedObstacle.Priority = priority;
			List<Point> points = Worlds.Points(second.FindPath(null));
			Assert.Equal(new Point(4, 3), points[points.Count - 1]);
			Assert.Equal(crosses, points.Exists(p => firstPath.Contains(p)));
		}
	}

	[Fact]
	public void WaypointsAreVisitedInOrder()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, false);
			Unit unit = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(1, 8));
			// The waypoint (8,4) on map 0 lies between start and end.
			AStarPath path = unit.FindPath(new List<PointMap> { new PointMap(8, 4, 0) });
			Assert.True(path.SuccessfulPath);
			List<Point> points = Worlds.Points(path);
			Assert.Equal(new Point(1, 8), points[points.Count - 1]);
			Assert.Contains(new Point(8, 4), points);
		}
	}

	[Fact]
	public void TwoMapsJoinedByATransitionPair()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, false);
			cPFO cworld = run.World;
			// Map 1 is added next to map 0.
			run.World.Maps.Add(1, new Map(ref cworld, 1, new Size(10, 10), "Map1", "Grass", 1f));
			Transition there = new Transition(ref cworld, 0, "There");
			// Transition 0 sits at (8,1) on map 0, and transition 1 at (2,2) on map 1.
			there.Location = new PointMap(8, 1, 0);
			run.World.Transitions.Add(0, there);
			Transition back = new Transition(ref cworld, 1, "Back");
			back.Location = new PointMap(2, 2, 1);
			run.World.Transitions.Add(1, back);
			Unit unit = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(6, 6));
			// This replaces the map-0 destination that AddUnit set.
			unit.Destination = new PointMap(6, 6, 1);
			AStarPath path = unit.FindPath(null);
			Assert.True(path.SuccessfulPath);
			Assert.True(path.CrossedMaps);
			// The transitions are listed in the order they were used.
			Assert.Equal(new List<ushort> { 0, 1 }, path.UsedTransitions);
			PointMap end = path.Item((short)(path.Count - 1));
			Assert.Equal(new PointMap(6, 6, 1), end);
		}
	}

	[Fact]
	public void AClearedPathKeepsNothingOfItsOldPoints()
	{
		AStarPath path = new AStarPath();
		path.Add(new PointMap(1, 1, 0), 3, 2, new PointMap(0, 0, 0));
		// This second point is on map 1, which would mark the path as having crossed maps.
		path.Add(new PointMap(2, 2, 1), 3, 2, new PointMap(0, 0, 0));
		path.Clear();
		// After Clear, only the new point's values may show: -1 for transition and waypoint, and
		// its own LOS start. CrossedMaps must read false.
		path.Add(new PointMap(5, 5, 0), -1, -1, new PointMap(5, 5, 0));
		Assert.Equal(1, path.Count);
		Assert.Equal(-1, path.TransitionAtItem(0));
		Assert.Equal(-1, path.WaypointAtItem(0));
		Assert.Equal(new PointMap(5, 5, 0), path.LOSStartItem(0));
		Assert.False(path.CrossedMaps);
	}

	// A walk of 164 squares of weight 200 costs 65600; a pair waiting 10 steps at each end costs 8800.
	// A walk of 7 squares of weight 100 costs 1400; a pair waiting 200 steps at each end costs 80400.
	[Theory]
	[InlineData(167, 2f, 10, true)]
	[InlineData(10, 1f, 200, false)]
	public void GuaranteedTransitionsAreTakenOnlyWhenCheaperThanTheWalk(int width, float strength, short steps, bool taken)
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, width, 3, false).GuaranteedTransitions = true;
			Map map = (Map)run.World.Maps[0];
			for (short x = 0; x < width; x++)
			{
				for (short y = 0; y < 3; y++)
				{
					map.NodeAt(x, y).LandTypeStrength = strength;
				}
			}
			cPFO cworld = run.World;
			for (ushort key = 0; key < 2; key++)
			{
				Transition end = new Transition(ref cworld, key, "End" + key);
				// The ends sit at x=2 and x=width-3 on row 1, one square in from the start (1,1)
				// and the destination (width-2,1). With width 167 they are at 2 and 164.
				end.Location = new PointMap((short)(key == 0 ? 2 : width - 3), 1, 0);
				end.Steps = steps;
				run.World.Transitions.Add(key, end);
			}
			Unit unit = Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(width - 2, 1));
			AStarPath path = unit.FindPath(null);
			Assert.True(path.SuccessfulPath);
			// Only the first case, where waiting is cheaper than walking, uses the transitions.
			Assert.Equal(taken, path.UsesTransitions);
		}
	}
}
