/*
 * Checks that CreateRunObject leaves a nonzero handle at offset 360 and an empty world, and that
 * disposing clears the world's maps.
 */
using System;
using APF;
using Xunit;

public unsafe class Module1Tests
{
	[Fact]
	public void CreateRunObjectLeavesAnEmptyWorldAndDestroyFreesIt()
	{
		RunObject run = new RunObject();
		int slot = *(int*)((IntPtr)run.rdPtr + 360);
		Assert.InRange(slot, 1, int.MaxValue);
		PFO world = run.World;
		cPFO world0 = world;
		Assert.Empty(world.Maps);
		Assert.Empty(world.Profiles);
		Assert.Empty(world.Units);
		Assert.Empty(world.LandTypes);
		world.Maps.Add(0, new Map(ref world0, 0, new System.Drawing.Size(2, 2), "Map0", "Grass", 1f));
		run.Dispose();
		Assert.Empty(world.Maps);
	}
}
