/*
 * Starts a unit's path search on a background thread through Module1, keyed by unit, and polls the
 * done flag until it reports completion. The resulting path is then compared with a synchronous
 * search. The second test shows that destroying the run object stops a search still in progress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using APF;
using Xunit;

public unsafe class ThreadTests
{
	[Fact]
	public void APathFoundOnASeparateThreadIsTheUnitsPath()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 30, 30, true);
			Worlds.Paint(run.World, 0, 15, 0, 16, 28, "Wall");
			Unit unit = Worlds.AddUnit(run.World, 4, 0, new Point(1, 1), new Point(28, 1));
			List<Point> expected = Worlds.Points(unit.FindPath(null));

			// No unit has key 9, so nothing starts: the call returns 0 and the done flag stays 0.
			Assert.Equal(0, Module1.UnitSeparateThreadPathFind(run.rdPtr, 9, 0));
			Assert.Equal(0, Module1.UnitSeparateThreadPathFindDone(run.rdPtr, 0, 0));
			Assert.Equal(1, Module1.UnitSeparateThreadPathFind(run.rdPtr, 4, 0));
			int polls = 0;
			// Polls every 5 ms and fails after 2000 polls, roughly 10 seconds.
			while (Module1.UnitSeparateThreadPathFindDone(run.rdPtr, 0, 0) == 0)
			{
				Thread.Sleep(5);
				Assert.True(++polls < 2000);
			}
			Assert.Equal(expected, Worlds.Points(unit.Path));
		}
	}

	[Fact]
	public void DestroyingTheRunObjectEndsARunningPathFindFirst()
	{
		RunObject run = new RunObject();
		Worlds.GrassMap(run.World, 200, 200, true);
		// The painted row y=190 and column x=190 fence in the corner holding (195,195). This gives
		// the search a 200 x 200 map to work through.
		Worlds.Paint(run.World, 0, 190, 190, 200, 191, "Wall");
		Worlds.Paint(run.World, 0, 190, 190, 191, 200, "Wall");
		Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(195, 195));
		Assert.Equal(1, Module1.UnitSeparateThreadPathFind(run.rdPtr, 0, 0));
		// The thread is fetched before Dispose, because Dispose frees the record it is read from.
		Thread search = Module1.GetThread((ThreadHandle*)*(int*)((IntPtr)run.rdPtr + 364));
		run.Dispose();
		// The thread must be dead the moment Dispose returns, so DestroyRunObject ends it before
		// it frees anything.
		Assert.False(search.IsAlive);
	}
}
