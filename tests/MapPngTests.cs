/*
 * Checks Map's PNG round trip and colour matching. The first test paints a 6×4 grass map with a
 * wall block and gives every square its own strength. It exports with two colours and a scale of
 * 12, then imports into a 2×2 map and expects size 6×4, the same land types, and strengths within
 * 12/255 of the originals. The second test expects a white pixel to map to land type 0, an
 * unlisted red pixel to map to -1 and the size to follow the picture, and it expects a re-import
 * after the file is deleted to fail.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using APF;
using Xunit;

public class MapPngTests
{
	[Fact]
	public void ExportThenImportKeepsSizeLandTypesAndStrengths()
	{
		string file = Path.Combine(Path.GetTempPath(), "apf-export-" + Guid.NewGuid() + ".png");
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 6, 4, false);
			Map map = (Map)run.World.Maps[0];
			Worlds.Paint(run.World, 0, 3, 1, 5, 3, "Wall");
			for (short x = 0; x < 6; x++)
			{
				for (short y = 0; y < 4; y++)
				{
					// Strengths run from 0.3 at (0,0) to 0.3 + 5×1.7 + 3 = 11.8 at (5,3), so all
					// stay below the 12 passed to ExportPNG and ImportPNG.
					map.NodeAt(x, y).LandTypeStrength = 0.3f + x * 1.7f + y;
				}
			}
			map.ExportPNG(file, new List<Color> { Color.FromArgb(40, 200, 60), Color.FromArgb(90, 70, 50) }, 12f);
			Assert.True(map.LastPNGExportOK);

			cPFO world = run.World;
			// The 2×2 size and Grass land are replaced by what the picture holds.
			Map imported = new Map(ref world, 1, new Size(2, 2), "Imported", "Grass", 1f);
			imported.ImportPNG(file, new SortedList<short, Color> { { 0, Color.FromArgb(40, 200, 60) }, { 1, Color.FromArgb(90, 70, 50) } }, 12f);
			File.Delete(file);
			Assert.True(imported.LastPNGImportOK);
			Assert.Equal(new Size(6, 4), imported.GetSize());
			for (short x = 0; x < 6; x++)
			{
				for (short y = 0; y < 4; y++)
				{
					Assert.Equal(map.NodeAt(x, y).LandType, imported.NodeAt(x, y).LandType);
					Assert.InRange(imported.NodeAt(x, y).LandTypeStrength - map.NodeAt(x, y).LandTypeStrength, -12f / 255, 12f / 255);
				}
			}
		}
	}

	[Fact]
	public void AnUnknownColourImportsAsNoLandTypeAndAMissingFileFails()
	{
		string file = Path.Combine(Path.GetTempPath(), "apf-import-" + Guid.NewGuid() + ".png");
		using (Bitmap picture = new Bitmap(2, 1))
		{
			picture.SetPixel(0, 0, Color.White);
			picture.SetPixel(1, 0, Color.Red);
			picture.Save(file, System.Drawing.Imaging.ImageFormat.Png);
		}
		using (RunObject run = new RunObject())
		{
			Worlds.GrassMap(run.World, 3, 3, false);
			Map map = (Map)run.World.Maps[0];
			map.ImportPNG(file, new SortedList<short, Color> { { 0, Color.White } }, 1f);
			File.Delete(file);
			Assert.True(map.LastPNGImportOK);
			Assert.Equal(new Size(2, 1), map.GetSize());
			Assert.Equal(0, map.NodeAt(0, 0).LandType);
			Assert.Equal(-1, map.NodeAt(1, 0).LandType);

			// The file was deleted at 717, so this import has to report failure.
			map.ImportPNG(file, new SortedList<short, Color> { { 0, Color.White } }, 1f);
			Assert.False(map.LastPNGImportOK);
		}
	}
}
