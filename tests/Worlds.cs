using System.Collections.Generic;
using System.Drawing;
using APF;

// Builds worlds inside a run object's PFO, the way the host's actions would.
public static class Worlds
{
	/// <summary>
	/// All eight directions on.
	/// </summary>
	public static readonly Profile.AllowedDirs All = new Profile.AllowedDirs("11111111");

	// A w x h map of "Grass" keyed 0, a profile 0 that walks on Grass (weight 100) and knows "Wall" not.
	public static Profile GrassMap(PFO world, int w, int h, bool diagonal)
	{
		cPFO cworld = world;
		world.Maps.Add(0, new Map(ref cworld, 0, new Size(w, h), "Map0", "Grass", 1f));
		// Wall gets no affinity in the profile, so it reads weight 0 there and paths go round it.
		world.LandTypes.Add("Wall");
		Profile profile = new Profile(ref cworld, 0, "Walker");
		profile.LandAffinity(100, false, 1f, All, "Grass");
		profile.DiagonalTraveller = diagonal;
		world.Profiles.Add(0, profile);
		return profile;
	}

	/// <summary>
	/// Paints from (x0,y0) up to but not including (x1,y1). The corners may come in either order,
	/// with flat strength and no brush.
	/// </summary>
	public static void Paint(PFO world, ushort mapKey, int x0, int y0, int x1, int y1, string landType)
	{
		StrengthBrush none = null;
		((Map)world.Maps[mapKey]).SetZone(new Point(x0, y0), new Point(x1, y1), landType, Map.eGradient.None, 1f, 1f, 0f, 0f, 1000f, false, false, ref none);
	}

	public static Unit AddUnit(PFO world, ushort key, short profileKey, Point start, Point destination)
	{
		cPFO cworld = world;
		// Name lookups find the unit by "Unit" + key.
		Unit unit = new Unit(ref cworld, profileKey, key, "Unit" + key);
		// Start and destination always go on map 0.
		unit.Start = new PointMap((short)start.X, (short)start.Y, 0);
		unit.Destination = new PointMap((short)destination.X, (short)destination.Y, 0);
		world.Units.Add(key, unit);
		return unit;
	}

	// A 2 x 1 picture for a strength brush: black on the left, white on the right.
	public static string BrushPicture()
	{
		string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "apf-brush-" + System.Guid.NewGuid() + ".png");
		using (Bitmap picture = new Bitmap(2, 1))
		{
			picture.SetPixel(0, 0, Color.Black);
			picture.SetPixel(1, 0, Color.White);
			picture.Save(file, System.Drawing.Imaging.ImageFormat.Png);
		}
		return file;
	}

	/// <summary>
	/// CPoint keeps x and y only, so points on different maps can compare equal.
	/// </summary>
	public static List<Point> Points(AStarPath path)
	{
		List<Point> points = new List<Point>();
		for (short i = 0; i < path.Count; i++)
		{
			points.Add(path.Item(i).CPoint);
		}
		return points;
	}
}
