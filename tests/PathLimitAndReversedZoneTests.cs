/*
 * Pathfinding and painting checks on RunObject worlds. AStarLimitTests runs the seven-move
 * straight path (1,1)→(8,1) on 10×10 grass under the FailAfter, FailAfterPercentage and
 * FailAfterSearchPercentage limits. DiagonalSpaceTests checks that with DiagonalSpace on, a
 * diagonal step squeezed between two heavy Rock squares goes round them. ReversedZoneTests checks
 * that Paint, CopyNodes and PasteNodes give the same squares whatever the corner order, mirroring
 * blocks when corners are reversed.
 */
using System.Collections.Generic;
using System.Drawing;
using APF;
using Xunit;

public class AStarLimitTests
{
	static AStarPath SevenSteps(int failAfter, double percentage, float searchPercentage)
	{
		using (RunObject run = new RunObject())
		{
			Profile profile = Worlds.GrassMap(run.World, 10, 10, false);
			profile.FailAfter = (short)failAfter;
			profile.FailAfterPercentage = percentage;
			profile.FailAfterSearchPercentage = searchPercentage;
			// Seven moves from (1,1) to (8,1), making a path of 8 squares.
			return Worlds.AddUnit(run.World, 0, 0, new Point(1, 1), new Point(8, 1)).FindPath(null);
		}
	}

	[Fact]
	public void LimitsThatAllowThePathLetItThrough()
	{
		Assert.True(SevenSteps(0, 0, 0).SuccessfulPath);
		// AStar.pathsTried is a shared static. Its count after the unlimited search becomes the
		// search limit used below.
		int searched = AStar.pathsTried.Count;
		// A FailAfter of 7 fails while 8 passes.
		Assert.False(SevenSteps(7, 0, 0).SuccessfulPath);
		foreach (AStarPath path in new[] { SevenSteps(8, 0, 0), SevenSteps(0, 99, 0), SevenSteps(0, 0, searched) })
		{
			Assert.True(path.SuccessfulPath);
			Assert.Equal(8, path.Count);
		}
		// One less than the searched count must trip ForcedPercentOfMapAreaSearchedExceeded.
		Assert.True(SevenSteps(0, 0, searched - 1).FailedReason.ForcedPercentOfMapAreaSearchedExceeded);
	}
}

public class DiagonalSpaceTests
{
	[Theory]
	[InlineData(-1, -1)]
	[InlineData(1, -1)]
	[InlineData(-1, 1)]
	[InlineData(1, 1)]
	public void ADiagonalMoveBetweenTwoHeavySquaresGoesRound(int dx, int dy)
	{
		using (RunObject run = new RunObject())
		{
			Profile profile = Worlds.GrassMap(run.World, 10, 10, true);
			profile.DiagonalSpace = true;
			profile.LandAffinity(255, false, 1f, Worlds.All, "Rock");
			// Each Paint covers one square, because the end corner is exclusive. The two Rock
			// squares are the orthogonal neighbours on either side of the diagonal. For example,
			// dx 1 and dy −1 give Rock at (6,5) and (5,4) with target (6,4).
			Worlds.Paint(run.World, 0, 5 + dx, 5, 6 + dx, 6, "Rock");
			Worlds.Paint(run.World, 0, 5, 5 + dy, 6, 6 + dy, "Rock");
			AStarPath path = Worlds.AddUnit(run.World, 0, 0, new Point(5, 5), new Point(5 + dx, 5 + dy)).FindPath(null);
			Assert.True(path.SuccessfulPath);
			// More than 2 squares means the unit did not step straight across the diagonal.
			Assert.True(path.Count > 2);
		}
	}
}

public class ReversedZoneTests
{
	static List<Point> Painted(Point from, Point to)
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 8, 8, false);
			Worlds.Paint(run.World, 0, from.X, from.Y, to.X, to.Y, "Wall");
			List<Point> painted = new List<Point>();
			for (short x = 0; x < 8; x++)
			{
				for (short y = 0; y < 8; y++)
				{
					if (((Map)run.World.Maps[0]).NodeAt(x, y).LandType == 1)
					{
						painted.Add(new Point(x, y));
					}
				}
			}
			return painted;
		}
	}

	[Fact]
	public void AllFourCornerOrdersPaintTheSameSquares()
	{
		List<Point> forwards = Painted(new Point(2, 1), new Point(6, 4));
		// Corners (2,1) and (6,4) cover x 2..5 and y 1..3, which is 12 squares.
		Assert.Equal(12, forwards.Count);
		Assert.Equal(forwards, Painted(new Point(6, 4), new Point(2, 1)));
		Assert.Equal(forwards, Painted(new Point(6, 1), new Point(2, 4)));
		Assert.Equal(forwards, Painted(new Point(2, 4), new Point(6, 1)));
		// With the x corners reversed, only column 4 and rows 0..2 are painted, so the smaller
		// coordinate is inclusive and the larger exclusive in either order.
		Assert.Equal(new List<Point> { new Point(4, 0), new Point(4, 1), new Point(4, 2) }, Painted(new Point(5, 0), new Point(4, 3)));
	}

	[Fact]
	public void AReversedCopyAndAReversedPasteGiveTheMirroredBlock()
	{
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 10, 10, false);
			Map map = (Map)run.World.Maps[0];
			for (short x = 0; x < 10; x++)
			{
				for (short y = 0; y < 10; y++)
				{
					map.NodeAt(x, y).LandTypeStrength = x * 10 + y + 1;
				}
			}
			// Reversed corners (4,3) to (1,1) copy x 1..3 and y 1..2, mirrored. Pasted at (5,5),
			// cell (5,5) gets the strength of (3,2), which is 33.
			List<List<Node>> reversed = map.CopyNodes(false, new Rectangle(4, 3, 1, 1), "", 1f);
			map.PasteNodes(new Rectangle(5, 5, 8, 7), reversed);
			List<List<Node>> forwards = map.CopyNodes(false, new Rectangle(1, 1, 4, 3), "", 1f);
			// A forward copy pasted into reversed corners (8,3) to (5,1) lands on 5..7 by 1..2,
			// mirrored.
			map.PasteNodes(new Rectangle(8, 3, 5, 1), forwards);
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 2; j++)
				{
					// Each square's strength was set to x×10 + y + 1, so this is the strength of
					// the mirrored source square (3−i, 2−j).
					float original = (3 - i) * 10 + (2 - j) + 1;
					Assert.Equal(original, map.NodeAt((short)(5 + i), (short)(5 + j)).LandTypeStrength);
					Assert.Equal(original, map.NodeAt((short)(5 + i), (short)(1 + j)).LandTypeStrength);
				}
			}
		}
	}
}
