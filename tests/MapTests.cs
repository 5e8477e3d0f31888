/*
 * Exercises Map editing on worlds from Worlds.GrassMap: SetSize growing and shrinking, SetZone for
 * each gradient and corner order, CopyNodes with cut and PasteNodes, and ParentlessDeepClone. The
 * Zone helper paints an 8×8 grass map and returns the strength of each Wall square and 0
 * elsewhere. This lets the grids be compared after the run object is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using APF;
using Xunit;

public class MapTests
{
	static Map NewMap(RunObject run, int w, int h)
	{
		Worlds.GrassMap(run.World, w, h, false);
		return (Map)run.World.Maps[0];
	}

	[Fact]
	public void SetSizeGrowsWithTheNewLandAndShrinksKeepingTheRest()
	{
		using (RunObject run = new RunObject())
		{
			Map map = NewMap(run, 3, 2);
			map.NodeAt(1, 1).LandTypeStrength = 7f;
			// Growing from 3×2 to 5×4 fills the new squares with Wall (land type 1) at strength 2
			// and keeps the old squares' data.
			map.SetSize("Wall", 2f, new Size(5, 4));
			Assert.Equal(new Size(5, 4), map.GetSize());
			Assert.Equal(7f, map.NodeAt(1, 1).LandTypeStrength);
			Assert.Equal(0, map.NodeAt(2, 1).LandType);
			Assert.Equal(1, map.NodeAt(4, 1).LandType);
			Assert.Equal(1, map.NodeAt(0, 3).LandType);
			Assert.Equal(2f, map.NodeAt(4, 3).LandTypeStrength);
			Assert.Equal(new PointMap(4, 3, 0), map.NodeAt(4, 3).LocationSquare);
			// After shrinking, (2,1) is off the map and reads land type -1.
			map.SetSize("", 1f, new Size(2, 2));
			Assert.Equal(new Size(2, 2), map.GetSize());
			Assert.Equal(7f, map.NodeAt(1, 1).LandTypeStrength);
			Assert.Equal(-1, map.NodeAt(2, 1).LandType);
		}
	}

	static float[,] Zone(Map.eGradient gradient, Point from, Point to)
	{
		using (RunObject run = new RunObject())
		{
			Map map = NewMap(run, 8, 8);
			StrengthBrush brush = null;
			if (gradient == Map.eGradient.Brush)
			{
				string file = Worlds.BrushPicture();
				cPFO world = run.World;
				brush = new StrengthBrush(ref world, 0, "Brush", file);
				System.IO.File.Delete(file);
			}
			// The zone corners (2,1) and (7,6) paint squares 2..6 by 1..5, so the second corner is
			// exclusive. The 1f and 5f bound the strengths asserted below.
			map.SetZone(from, to, "Wall", gradient, 1f, 5f, 0f, 0f, 1000f, false, false, ref brush);
			float[,] strengths = new float[8, 8];
			for (short x = 0; x < 8; x++)
			{
				for (short y = 0; y < 8; y++)
				{
					strengths[x, y] = map.NodeAt(x, y).LandType == 1 ? map.NodeAt(x, y).LandTypeStrength : 0f;
				}
			}
			return strengths;
		}
	}

	[Theory]
	[InlineData(Map.eGradient.None)]
	[InlineData(Map.eGradient.Linear)]
	[InlineData(Map.eGradient.Square)]
	[InlineData(Map.eGradient.Circle)]
	[InlineData(Map.eGradient.Brush)]
	public void SetZonePaintsTheZoneOnlyGradedByItsGradient(Map.eGradient gradient)
	{
		float[,] s = Zone(gradient, new Point(2, 1), new Point(7, 6));
		for (int x = 0; x < 8; x++)
		{
			for (int y = 0; y < 8; y++)
			{
				bool inside = x >= 2 && x <= 6 && y >= 1 && y <= 5;
				// Every inside square must be nonzero and every outside square zero.
				Assert.True(inside == (s[x, y] != 0f), x + "," + y);
				if (inside)
				{
					Assert.InRange(s[x, y], 1f, 5f);
				}
			}
		}
		// None is flat at 1. Linear and Brush must differ between the left and right ends of row
		// 3. Square and Circle must be stronger at centre (4,3) than at corner (2,1).
		switch (gradient)
		{
			case Map.eGradient.None:
				Assert.Equal(1f, s[4, 3]);
				break;
			case Map.eGradient.Linear:
			case Map.eGradient.Brush:
				Assert.True(s[2, 3] != s[6, 3]);
				break;
			default:
				Assert.True(s[4, 3] > s[2, 1]);
				break;
		}
	}

	[Fact]
	public void AReversedLinearZoneIsTheForwardZoneMirrored()
	{
		float[,] forwards = Zone(Map.eGradient.Linear, new Point(2, 1), new Point(7, 6));
		float[,] reversed = Zone(Map.eGradient.Linear, new Point(7, 6), new Point(2, 1));
		for (int x = 2; x <= 6; x++)
		{
			for (int y = 1; y <= 5; y++)
			{
				// The mirror maps x to 8 − x and y to 6 − y, so (2,1) pairs with (6,5) and both
				// stay inside 2..6 by 1..5.
				Assert.True(forwards[8 - x, 6 - y] == reversed[x, y], x + "," + y);
			}
		}
	}

	[Fact]
	public void CopiedNodesPasteElsewhereAndCutLeavesTheNewSpace()
	{
		using (RunObject run = new RunObject())
		{
			Map map = NewMap(run, 8, 8);
			Worlds.Paint(run.World, 0, 1, 1, 3, 2, "Wall");
			map.NodeAt(2, 1).LandTypeStrength = 4f;
			// The wall covers (1,1) and (2,1), and the cut leaves Grass at strength 2. The paste
			// corners (5,6) and (7,7) move the block by (+4,+5), so (2,1)'s strength 4 lands at
			// (6,6) and (7,6) stays Grass.
			List<List<Node>> cut = map.CopyNodes(true, new Rectangle(1, 1, 3, 2), "Grass", 2f);
			Assert.Equal(0, map.NodeAt(1, 1).LandType);
			Assert.Equal(2f, map.NodeAt(2, 1).LandTypeStrength);
			map.PasteNodes(new Rectangle(5, 6, 7, 7), cut);
			Assert.Equal(1, map.NodeAt(5, 6).LandType);
			Assert.Equal(4f, map.NodeAt(6, 6).LandTypeStrength);
			Assert.Equal(new PointMap(6, 6, 0), map.NodeAt(6, 6).LocationSquare);
			Assert.Equal(0, map.NodeAt(7, 6).LandType);
		}
	}

	[Fact]
	public void ParentlessDeepCloneIsEqualNodeForNode()
	{
		using (RunObject run = new RunObject())
		{
			Map map = NewMap(run, 5, 4);
			Worlds.Paint(run.World, 0, 1, 1, 4, 3, "Wall");
			map.NodeAt(3, 2).LandTypeStrength = 9f;
			// The clone's nodes must be new objects holding equal data.
			Map clone = map.ParentlessDeepClone();
			Assert.Equal(map.GetSize(), clone.GetSize());
			for (short x = 0; x < 5; x++)
			{
				for (short y = 0; y < 4; y++)
				{
					Assert.NotSame(map.NodeAt(x, y), clone.NodeAt(x, y));
					Assert.Equal(map.NodeAt(x, y).LandType, clone.NodeAt(x, y).LandType);
					Assert.Equal(map.NodeAt(x, y).LandTypeStrength, clone.NodeAt(x, y).LandTypeStrength);
					Assert.Equal(map.NodeAt(x, y).LocationSquare, clone.NodeAt(x, y).LocationSquare);
				}
			}
		}
	}
}
