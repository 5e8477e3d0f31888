/*
 * Holds a rectangular grid of nodes, each with a land-type index and a strength, stored as columns
 * so a cell is mMap[x][y], and edits that grid in bulk. Land-type names become indices through the
 * shared list on mPFO, which also backs the name uniqueness check, so most edits need a PFO;
 * passing an empty type or name avoids touching it. SetSize grows or trims the grid and brackets
 * the change with calls on the units found in the nodes' obstacle lists. SetZone paints a
 * rectangle with a flat value or a gradient rendered through GDI+ and read back pixel by pixel,
 * and CopyNodes and PasteNodes move blocks of values between places. ExportPNG and ImportPNG map
 * cells to coloured pixels whose alpha carries strength, and ParentlessDeepClone chains the
 * constructor, CopyNodes and PasteNodes to build a copy with no PFO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

namespace APF
{
    [Serializable]
    public sealed partial class Map : cMap
    {
        private string mName;
        /// <summary>
        /// The outer list is indexed by x (column) and the inner list by y (row), so every access
        /// reads mMap[x][y]; once SetSize has run, each column holds exactly mSize.Height nodes.
        /// </summary>
        private List<List<Node>> mMap;
        /// <summary>
        /// Starts at 0x0, which SetSize relies on when the constructor builds the grid from
        /// nothing.
        /// </summary>
        private Size mSize;
        public override string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        private ushort mKey;
        public override ushort Key
        {
            get { return mKey; }
            set { mKey = value; }
        }

        private cPFO mPFO;
        /// <summary>
        /// Write-only; a map built by ParentlessDeepClone has a null PFO and must get one here
        /// before any non-empty land type or name lookup runs on it.
        /// </summary>
        public cPFO SetPFO
        {
            set
            {
                mPFO = value;
            }
        }

        /// <summary>
        /// Convert.ToUInt16 throws OverflowException for a key above 65535. A name already used by
        /// another map in the PFO is dropped without notice and the map stays unnamed. mMap must
        /// exist before SetSize, which grows the grid from 0x0 and fills every node with the given
        /// type and strength.
        /// </summary>
        public Map(ref cPFO lPFO, uint lKey, Size lSize, string lName, string lLandType, float lLandStrength)
        {
            mPFO = lPFO;
            mKey = Convert.ToUInt16(lKey);
            mMap = new List<List<Node>>();
            mName = "";
            if (FreeName(lName))
            {
                mName = lName;
            }
            SetSize(lLandType, lLandStrength, lSize);
        }

        public sealed override Size GetSize()
        {
            return mSize;
        }

        /// <summary>
        /// Resizes in two passes, columns first and then rows, so new columns end up the right
        /// height. Example: going from 2x3 to 4x5 adds columns 2 and 3 with three nodes each; the
        /// row pass then runs over the new width and appends rows 3 and 4 to all four columns.
        /// Shrinking trims from the far end with RemoveRange and leaves lower indices untouched.
        /// Both dimensions must fit in a short, because Convert.ToInt16 throws otherwise.
        /// </summary>
        public sealed override void SetSize(string newSpaceLandType, float newSpaceLandStrength, Size value)
        {
            short row;
            short col;
            short n;
            // Collects each distinct unit from any node's two obstacle lists. Each unit gets the
            // true call once here, while the old grid and size are still in place, and the false
            // call once at the end, after mSize holds the new size.
            List<cUnit> Units = new List<cUnit>();

            for (row = 0; row <= Convert.ToInt16(mSize.Height - 1); row++)
            {
                for (col = 0; col <= Convert.ToInt16(mSize.Width - 1); col++)
                {
                    Node c = NodeAt(col, row);
                    for (n = 0; n <= Convert.ToInt16(c.UnitObstaclesHere.Count - 1); n++)
                    {
                        cUnit item = c.UnitObstaclesHere[n];
                        if (!Units.Contains(item))
                        {
                            Units.Add(item);
                            item.SetUnitObstaclesAndPathObstacles(true);
                        }
                    }
                    for (n = 0; n <= Convert.ToInt16(c.PathObstaclesHere.Count - 1); n++)
                    {
                        cUnit item = c.PathObstaclesHere[n];
                        if (!Units.Contains(item))
                        {
                            Units.Add(item);
                            item.SetUnitObstaclesAndPathObstacles(true);
                        }
                    }
                }
            }

            // Resolving the type may append it to the PFO's land type list; an empty string yields
            // -1 without touching the PFO.
            short NewLandTypeIndex = IndexOfLandtype(newSpaceLandType);

            if (value.Width < mSize.Width)
            {
                mMap.RemoveRange(value.Width, (mSize.Width - value.Width));
                mMap.Capacity = value.Width;
            }
            else if (value.Width > mSize.Width)
            {
                mMap.Capacity = value.Width;
                short x;
                for (x = Convert.ToInt16(mSize.Width); x <= Convert.ToInt16(value.Width - 1); x++)
                {
                    List<Node> newList = new List<Node>();
                    // mSize.Height is still the old height here, so new columns start that tall
                    // and the row pass below extends them.
                    newList.Capacity = mSize.Height;
                    short y;
                    for (y = 0; y <= Convert.ToInt16(mSize.Height - 1); y++)
                    {
                        newList.Add(new Node(NewLandTypeIndex, newSpaceLandStrength, new PointMap(x, y, mKey)));
                    }
                    mMap.Add(newList);
                }
            }

            short dx;
            if (value.Height < mSize.Height)
            {
                // Runs over the new width, so columns removed above are skipped and columns just
                // added are included.
                for (dx = 0; dx <= Convert.ToInt16(value.Width - 1); dx++)
                {
                    mMap[dx].RemoveRange(value.Height, (mSize.Height - value.Height));
                    mMap[dx].Capacity = value.Height;
                }
            }
            else if (value.Height > mSize.Height)
            {
                for (dx = 0; dx <= Convert.ToInt16(value.Width - 1); dx++)
                {
                    mMap[dx].Capacity = value.Height;
                    short x;
                    for (x = Convert.ToInt16(mSize.Height); x <= Convert.ToInt16(value.Height - 1); x++)
                    {
                        // In this loop x counts rows, so the new node's location is (dx, x).
                        mMap[dx].Add(new Node(NewLandTypeIndex, newSpaceLandStrength, new PointMap(dx, x, mKey)));
                    }
                }
            }

            // Stored only after both passes, because the width and height passes read mSize as the
            // old size.
            mSize = value;

            foreach (cUnit item in Units)
            {
                item.SetUnitObstaclesAndPathObstacles(false);
            }
        }

        /// <summary>
        /// A coordinate beyond the short range makes Convert.ToInt16 throw instead of reaching the
        /// bounds check below.
        /// </summary>
        public  Node NodeAt(PointMap pMap)
        {
            return NodeAt(Convert.ToInt16(pMap.X), Convert.ToInt16(pMap.Y));
        }

        public  Node NodeAt(Point p)
        {
            return NodeAt(Convert.ToInt16(p.X), Convert.ToInt16(p.Y));
        }

        /// <summary>
        /// Out-of-range coordinates return a fresh node with land type -1, strength 0 and location
        /// (-1,-1) that is not in the grid. Writes to it are lost, and callers such as CopyNodes
        /// can read past the edge without throwing.
        /// </summary>
        public  Node NodeAt(short x, short y)
        {
            if ((x < mSize.Width) & (y < mSize.Height) & (x >= 0) & (y >= 0)){
                return mMap[x][y];
            }else{
                return new Node(-1, 0, new PointMap(-1, -1, 0));
            }
            
        }

        /// <summary>
        /// Selects how SetZone derives each cell's strength; None, or any value not listed, falls
        /// through to a flat fill with Weakest.
        /// </summary>
        public enum eGradient : byte
        {
            None=0,
            Linear=1,
            Square=2,
            Circle=3,
            Brush=4}

        /// <summary>
        /// Maps a land type name to its position in the PFO's shared list and appends names not
        /// seen before. Example: with one name in the list, a new name is added and gets 1, and a
        /// repeat of the first name gets 0. An empty string means no land type and returns -1.
        /// </summary>
        private short IndexOfLandtype(string landType)
        {
            if (landType == "")
            {
                return -1;
            }
            else if (!(mPFO.LandTypes.Contains(landType)))
            {
                mPFO.LandTypes.Add(landType);
                return Convert.ToInt16(mPFO.LandTypes.Count - 1);
            }
            else
            {
                return Convert.ToInt16(mPFO.LandTypes.IndexOf(landType));
            }
        }

        /// <summary>
        /// fromPoint is inclusive and toPoint exclusive on both axes, and either corner may be the
        /// larger. Each mode computes a strength per cell, and only cells whose strength falls
        /// within MinThreshold..MaxThreshold are changed. OnlyChangeStrength keeps the cell's land
        /// type, and AddNotOverride adds to the existing strength instead of replacing it. The land
        /// type is resolved first, so a new name is registered even when the zone is degenerate.
        /// </summary>
        public void SetZone(Point fromPoint, Point toPoint, string LandType, eGradient lGradient, float Weakest, float Strongest, float Angle, float MinThreshold, float MaxThreshold, bool AddNotOverride, bool OnlyChangeStrength, ref StrengthBrush lStrengthBrush)
        {
            float StrengthToSet;
            short x; 
            short y; 

            short iLandType = IndexOfLandtype(LandType);
            short v = 1;
            short u = 1;
            //check that the zone isn't just a 1d line
            bool DonePaint = false;

            if ((toPoint.X - fromPoint.X != 0) & (toPoint.Y - fromPoint.Y != 0) & (mSize.Width > 0) & (mSize.Height > 0)){
            Point pFrom= new Point();
            Point pTo= new Point();

            pFrom.X = fromPoint.X;
            pFrom.Y = fromPoint.Y;
            // pFrom and pTo are inclusive loop bounds. The loops test y*v <= pTo.Y*v, so one
            // condition serves both directions.
            pTo.X = toPoint.X - 1;
            pTo.Y = toPoint.Y - 1;

            // On a reversed axis both bounds shift by one so the same cells are covered walking
            // backwards. Example: from Y 5 to Y 2 visits rows 4, 3, 2, the same rows as a forward
            // zone from 2 to 5.
            if (toPoint.Y < fromPoint.Y)
            {
                v = -1;
                pFrom.Y -= 1;
                pTo.Y += 1;
            }
            if (toPoint.X < fromPoint.X)
            {
                u = -1;
                pFrom.X -= 1;
                pTo.X += 1;
            }

            if (lGradient == eGradient.Linear){
                DonePaint = true;
                // Normalised zone: the top-left is the smaller corner and the size is the absolute
                // difference, so the gradient spans exactly the zone's cells.
                Rectangle zoneToFill = new Rectangle((new[]{fromPoint.X, toPoint.X}).Min(), (new[]{fromPoint.Y, toPoint.Y}).Min(), (new[]{fromPoint.X, toPoint.X}).Max() - (new[]{fromPoint.X, toPoint.X}).Min(), (new[]{fromPoint.Y, toPoint.Y}).Max() - (new[]{fromPoint.Y, toPoint.Y}).Min());
                
                // The angle's start side is white and its end side black, and the blue channel
                // later becomes the blend weight. Pixels left unpainted in the new bitmap read
                // blue 0.
                LinearGradientBrush lgb = new LinearGradientBrush(zoneToFill, Color.White, Color.Black, Angle);
                Bitmap bm = new Bitmap(mSize.Width, mSize.Height);
                Graphics g = Graphics.FromImage(bm);
                g.FillRectangle(lgb, zoneToFill);
                g.Dispose();
                lgb.Dispose();

                for (y = Convert.ToInt16(pFrom.Y); y * v <= Convert.ToInt16(pTo.Y) * v; y += v)
                {
                    if ((y >= 0) & (y <= (mSize.Height - 1)))
                    {
                        for (x = Convert.ToInt16(pFrom.X); x * u <= Convert.ToInt16(pTo.X) * u; x += u)
                        {
                            if ((x >= 0) & (x <= (mSize.Width - 1)))
                            {
                                //a reversed zone reads its gradient mirrored within the zone
                                Color pixel =bm.GetPixel(u == -1 ? zoneToFill.Left + zoneToFill.Right - 1 - x : x, v == -1 ? zoneToFill.Top + zoneToFill.Bottom - 1 - y : y);
                                // With b = B/255, strength = b*Strongest + (1-b)*Weakest, so white
                                // gives Strongest and black gives Weakest. Example: Weakest 0,
                                // Strongest 10 and B 128 give about 5.02.
                                double Mutual = (1 - (pixel.B / 255d)) * Weakest;
                                StrengthToSet = Convert.ToSingle((pixel.B / 255d) * Strongest + Mutual);
                                // The threshold test runs before any write, so cells outside the
                                // range keep both their type and their strength.
                                if ((StrengthToSet >= MinThreshold) & (StrengthToSet <= MaxThreshold))
                                {
                                    if (!OnlyChangeStrength)
                                    {
                                        mMap[x][y].LandType = iLandType;
                                    }
                                    if (!AddNotOverride)
                                    {
                                        mMap[x][y].LandTypeStrength = StrengthToSet;
                                    }
                                    else
                                    {
                                        mMap[x][y].LandTypeStrength += StrengthToSet;
                                    }
                                }
                            }
                        }
                    }
                }
                bm.Dispose();
            }else if (lGradient == eGradient.Square){
                DonePaint = true;

                Rectangle zoneToFill = new Rectangle((new[] {fromPoint.X, toPoint.X}).Min(), (new[] {fromPoint.Y, toPoint.Y}).Min(), (new[] {fromPoint.X, toPoint.X}).Max() - (new[] {fromPoint.X, toPoint.X}).Min(), (new[] {fromPoint.Y, toPoint.Y}).Max() - (new[] {fromPoint.Y, toPoint.Y}).Min());
                // Shrinking by one puts the path's edges on the zone's first and last cells
                // instead of one cell past them. Pixels the fill leaves out read blue 0 and get
                // Weakest.
                zoneToFill.Width--;
                zoneToFill.Height--;

                GraphicsPath gp = new GraphicsPath();
                gp.AddRectangle(zoneToFill);

                // A white centre and a black surround make the strength peak at the zone's centre
                // and fall to Weakest at its border.
                PathGradientBrush pgb = new PathGradientBrush(gp);

                pgb.CenterColor = Color.White;
                Color[] c = new[] { Color.Black };
                pgb.SurroundColors = c;

                Bitmap bm = new Bitmap(mSize.Width, mSize.Height);
                Graphics g = Graphics.FromImage(bm);
                g.FillRectangle(pgb, zoneToFill);
                g.Dispose();
                pgb.Dispose();
                gp.Dispose();

                for (y = Convert.ToInt16(pFrom.Y); y * v <= Convert.ToInt16(pTo.Y) * v; y += v)
                {
                    if ((y >= 0) & (y <= (mSize.Height - 1)))
                    {
                        for (x = Convert.ToInt16(pFrom.X); x * u <= Convert.ToInt16(pTo.X) * u; x += u)
                        {
                            if ((x >= 0) & (x <= (mSize.Width - 1)))
                            {
                                // Unlike the linear mode, the pixel is read at the cell's own
                                // position with no mirroring.
                                Color pixel = bm.GetPixel(x, y);
                                double mutual = (1 - (pixel.B / 255d)) * Weakest;
                                StrengthToSet = Convert.ToSingle((pixel.B / 255d) * Strongest + mutual);
                                if ((StrengthToSet >= MinThreshold) & (StrengthToSet <= MaxThreshold))
                                {
                                    if (!OnlyChangeStrength)
                                    {
                                        mMap[x][y].LandType = iLandType;
                                    }
                                    if (!AddNotOverride)
                                    {
                                        mMap[x][y].LandTypeStrength = StrengthToSet;
                                    }
                                    else
                                    {
                                        mMap[x][y].LandTypeStrength += StrengthToSet;
                                    }
                                }
                            }
                        }
                    }
                }
                bm.Dispose();
            }else if (lGradient == eGradient.Circle){
                DonePaint = true;

                Rectangle zoneToFill = new Rectangle((new[] {fromPoint.X, toPoint.X}).Min(), (new[] {fromPoint.Y, toPoint.Y}).Min(), (new[] {fromPoint.X, toPoint.X}).Max() - (new[] {fromPoint.X, toPoint.X}).Min(), (new[] {fromPoint.Y, toPoint.Y}).Max() - (new[] {fromPoint.Y, toPoint.Y}).Min());
                zoneToFill.Width--;
                zoneToFill.Height--;

                GraphicsPath gp = new GraphicsPath();
                // The ellipse is inscribed in the shrunk zone, so the zone's corners lie outside
                // it.
                gp.AddEllipse(zoneToFill);

                PathGradientBrush pgb = new PathGradientBrush(gp);

                pgb.CenterColor = Color.White;
                Color[] c = new[] { Color.Black };
                pgb.SurroundColors = c;

                Bitmap bm =new Bitmap(mSize.Width, mSize.Height);
                Graphics g = Graphics.FromImage(bm);
                // Green has a blue component of 0, so pixels the ellipse brush leaves unpainted
                // read as Weakest.
                g.Clear(Color.Green);
                g.FillRectangle(pgb, zoneToFill);
                g.Dispose();
                pgb.Dispose();
                gp.Dispose();

                for (y = Convert.ToInt16(pFrom.Y); y * v <= Convert.ToInt16(pTo.Y) * v; y += v)
                {
                    if ((y >= 0) & (y <= (mSize.Height - 1)))
                    {
                        for (x = Convert.ToInt16(pFrom.X); x * u <= Convert.ToInt16(pTo.X) * u; x += u)
                        {
                            if ((x >= 0) & (x <= (mSize.Width - 1)))
                            {
                                Color pixel = bm.GetPixel(x, y);
                                double Mutual = (1 - (pixel.B / 255d)) * Weakest;
                                StrengthToSet = Convert.ToSingle((pixel.B / 255d) * Strongest + Mutual);
                                if ((StrengthToSet >= MinThreshold) & (StrengthToSet <= MaxThreshold))
                                {
                                    if (!OnlyChangeStrength)
                                    {
                                        mMap[x][y].LandType = iLandType;
                                    }
                                    if (!AddNotOverride)
                                    {
                                        mMap[x][y].LandTypeStrength = StrengthToSet;
                                    }
                                    else
                                    {
                                        mMap[x][y].LandTypeStrength += StrengthToSet;
                                    }
                                }
                            }
                        }
                    }
                }
                bm.Dispose();
            }else if (lGradient == eGradient.Brush){
                DonePaint = true;

                Rectangle zoneToFill = new Rectangle((new[] { fromPoint.X, toPoint.X }).Min(), (new[] { fromPoint.Y, toPoint.Y }).Min(), (new[] { fromPoint.X, toPoint.X }).Max() - (new[] { fromPoint.X, toPoint.X }).Min(), (new[] { fromPoint.Y, toPoint.Y }).Max() - (new[] { fromPoint.Y, toPoint.Y }).Min());
                zoneToFill.Width--;
                zoneToFill.Height--;
                
                for (y = Convert.ToInt16(pFrom.Y); y * v <= Convert.ToInt16(pTo.Y) * v; y += v)
                {
                    if ((y >= 0) & (y <= (mSize.Height - 1)))
                    {
                        for (x = Convert.ToInt16(pFrom.X); x * u <= Convert.ToInt16(pTo.X) * u; x += u)
                        {
                            if ((x >= 0) & (x <= (mSize.Width - 1)))
                            {
                                // Position within the zone normalised to 0..1 on each axis,
                                // measured from the zone's top-left whatever the drag direction.
                                // Example: a zone from x 2 to x 7 gives X 2 and width 4, so x 2
                                // maps to 0 and x 6 maps to 1.
                                float iy = Convert.ToSingle(Convert.ToDouble(y - zoneToFill.Y) / Convert.ToSingle(zoneToFill.Height));
                                float ix = Convert.ToSingle(Convert.ToDouble(x - zoneToFill.X) / Convert.ToSingle(zoneToFill.Width));
                                // The brush object turns the position and the Weakest/Strongest
                                // range into a strength; all four values are passed by ref.
                                StrengthToSet = lStrengthBrush.StrengthAt(ref ix, ref iy, ref Weakest, ref Strongest);
                                if ((StrengthToSet >= MinThreshold) & (StrengthToSet <= MaxThreshold))
                                {
                                    if (!OnlyChangeStrength)
                                    {
                                        mMap[x][y].LandType = iLandType;
                                    }
                                    if (!AddNotOverride)
                                    {
                                        mMap[x][y].LandTypeStrength = StrengthToSet;
                                    }
                                    else
                                    {
                                        mMap[x][y].LandTypeStrength += StrengthToSet;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Flat fill: every cell gets Weakest, and Strongest is unused. The threshold test uses
            // the same value for every cell, so either the whole zone is painted or none of it is.
            if (!DonePaint)
            {
                for (x = Convert.ToInt16(pFrom.X); x * u <= Convert.ToInt16(pTo.X) * u; x += u)
                {
                    if ((x >= 0) & (x <= (mSize.Width - 1)))
                    {
                        for (y = Convert.ToInt16(pFrom.Y); y * v <= Convert.ToInt16(pTo.Y) * v; y += v)
                        {
                            if ((y >= 0) & (y <= (mSize.Height - 1)))
                            {
                                if ((Weakest >= MinThreshold) & (Weakest <= MaxThreshold))
                                {
                                    if (!OnlyChangeStrength)
                                    {
                                        mMap[x][y].LandType = iLandType;
                                    }
                                    if (!AddNotOverride)
                                    {
                                        mMap[x][y].LandTypeStrength = Weakest;
                                    }
                                    else
                                    {
                                        mMap[x][y].LandTypeStrength += Weakest;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            }
        }
        /// <summary>
        /// groupFrom's Width and Height are used as exclusive end coordinates, not as sizes.
        /// Example: (2,3,5,6) copies x 2..4 and y 3..5, a 3x3 block. Returns a list of columns of
        /// cloned nodes in visiting order, and a reversed axis stores them from the higher
        /// coordinate down. Cells off the map come back as NodeAt's placeholder.
        /// </summary>
        public List<List<Node>> CopyNodes(bool CutNotCopy, Rectangle groupFrom, string newSpaceLandType, float newSpaceLandStrength)
        {
            const bool CUT = true;
            short y;
            List<List<Node>> copiedNodes;
            // Resolved before the loops, so a new space type is registered even for a plain copy.
            short iSpace = IndexOfLandtype(newSpaceLandType);
            short v = 1;
            short u = 1;
            Point toPoint;
            Point pFrom = new Point();

            pFrom.X = groupFrom.X;
            pFrom.Y = groupFrom.Y;
            toPoint = new Point(groupFrom.Width - 1, groupFrom.Height - 1);

            // In this method v steps x and u steps y, the opposite of SetZone. Example: X 5 with
            // Width 2 visits x 4, 3, 2.
            if (groupFrom.Width < groupFrom.X)
            {
                v = -1;
                pFrom.X -= 1;
                toPoint.X += 1;
            }
            if (groupFrom.Height < groupFrom.Y)
            {
                u = -1;
                pFrom.Y -= 1;
                toPoint.Y += 1;
            }

            copiedNodes = new List<List<Node>>();

            short x;
            for (x = Convert.ToInt16(pFrom.X); x * v <= Convert.ToInt16(toPoint.X) * v; x += v)
            {
                copiedNodes.Add(new List<Node>());

                for (y = Convert.ToInt16(pFrom.Y); y * u <= Convert.ToInt16(toPoint.Y) * u; y += u)
                {
                    copiedNodes[copiedNodes.Count - 1].Add((Node)NodeAt(x, y).Clone());

                    // A cut overwrites only the original cell's land type and strength. Cutting
                    // off the map edge writes to the placeholder and has no effect.
                    if (CutNotCopy == CUT)
                    {
                        NodeAt(x, y).LandType = iSpace;
                        NodeAt(x, y).LandTypeStrength = newSpaceLandStrength;
                    }

                }
            }

            return copiedNodes;
        }

        /// <summary>
        /// groupTo follows the same convention as CopyNodes, with Width and Height as exclusive end
        /// coordinates. Values are written into the existing nodes, so node identity and any other
        /// node data stay as they were; only land type, strength and location are set.
        /// </summary>
        public void PasteNodes(Rectangle groupTo, List<List<Node>> copiedNodes)
        {
            short sourceX; 
            short sourceY;

            short v = 1;
            short u = 1;
            
            if (groupTo.Width < groupTo.X)
            {
                v = -1;
            }
            if (groupTo.Height < groupTo.Y)
            {
                u = -1;
            }

            short x;
            for (x = Convert.ToInt16(groupTo.X); x * v <= Convert.ToInt16(groupTo.Width - 1) * v; x += v)
            {
                if (x >= 0 & x <= (mSize.Width - 1))
                {
                    short y;
                    for (y = Convert.ToInt16(groupTo.Y); y * u <= Convert.ToInt16(groupTo.Height - 1) * u; y += u)
                    {
                        if (y >= 0 & y <= mSize.Height - 1)
                        {
                            // The source index is the offset from the start corner. Reversed,
                            // sourceX = X-1-x: with X 5, cell 4 reads column 0 and cell 3 reads
                            // column 1, while the first visited cell, 5, gives -1 and is skipped.
                            if (v == 1)
                            {
                                sourceX = (short)(x - Convert.ToInt16(groupTo.X));
                            }
                            else
                            {
                                sourceX = (short)(Convert.ToInt16(groupTo.X - 1) - x);
                            }

                            if (u == 1)
                            {
                                sourceY = (short)(y - Convert.ToInt16(groupTo.Y));
                            }
                            else
                            {
                                sourceY = (short)(Convert.ToInt16(groupTo.Y - 1) - y);
                            }

                            // Cells without a source entry are left alone. Every column is checked
                            // against the first column's length, so the copied block must be
                            // rectangular and contain at least one column.
                            if ((sourceX <= copiedNodes.Count - 1) & (sourceY <= copiedNodes[0].Count - 1) & (sourceX >= 0) & (sourceY >= 0))
                            {
                                short iClone = copiedNodes[sourceX][sourceY].LandType;
                                NodeAt(x, y).LandType = iClone;

                                NodeAt(x, y).LandTypeStrength = copiedNodes[sourceX][sourceY].LandTypeStrength;
                                // The location is reset to the target cell and this map's key, so
                                // the node reports where it now sits.
                                NodeAt(x, y).LocationSquare.X = x;
                                NodeAt(x, y).LocationSquare.Y = y;
                                NodeAt(x, y).LocationSquare.MapKey = mKey;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Outcome of the last ImportPNG call; that method records failure here instead of
        /// throwing.
        /// </summary>
        private bool mLastPNGImportOK;
        public bool LastPNGImportOK
        {
            get { return mLastPNGImportOK; }
            set { mLastPNGImportOK = value; }
        }
        /// <summary>
        /// Outcome of the last ExportPNG call, recorded the same way as for imports.
        /// </summary>
        private bool mLastPNGExportOK;
        public bool LastPNGExportOK
        {
            get { return mLastPNGExportOK; }
            set { mLastPNGExportOK = value; }
        }

        /// <summary>
        /// Writes one pixel per cell. Cells with land type -1 become fully transparent, and the
        /// others take their colour from landTypeColours at the land type index, with alpha set to
        /// strength as a share of fullStrength, clamped to 0..255. Example: strength 5 with
        /// fullStrength 10 gives 127.5, which Convert.ToInt32 rounds to 128. Any exception, such as
        /// a land type with no colour entry or a failed save, only sets the flag to false.
        /// </summary>
        public override void ExportPNG(string fileName, List<Color> landTypeColours, float fullStrength)
        {
            try
            {
                using (Bitmap bm = new Bitmap(mSize.Width, mSize.Height, PixelFormat.Format32bppArgb))
                {
                    for (short y = 0; y <= Convert.ToInt16(mSize.Height - 1); y++)
                    {
                        for (short x = 0; x <= Convert.ToInt16(mSize.Width - 1); x++)
                        {
                            Node n = mMap[x][y];
                            if (n.LandType == -1)
                            {
                                // Alpha 0 reads back as strength 0 on import.
                                bm.SetPixel(x, y, Color.Transparent);
                            }
                            else
                            {
                                int alpha = Convert.ToInt32(Math.Max(0f, Math.Min(255f, n.LandTypeStrength / fullStrength * 255f)));
                                bm.SetPixel(x, y, Color.FromArgb(alpha, landTypeColours[n.LandType]));
                            }
                        }
                    }
                    bm.Save(fileName, ImageFormat.Png);
                }
                mLastPNGExportOK = true;
            }
            catch (Exception)
            {
                mLastPNGExportOK = false;
            }
        }

        /// <summary>
        /// Resizes the map to the image, filling new cells with type -1 and strength float.Epsilon,
        /// then overwrites every cell from its pixel. The land type is the key of the first entry,
        /// in ascending key order, whose RGB equals the pixel's, with alpha ignored; it is -1 when
        /// nothing matches. Strength is alpha/255 times fullStrength, so alpha 128 with
        /// fullStrength 10 gives about 5.02. A failure after the resize can leave the grid partly
        /// changed.
        /// </summary>
        public override void ImportPNG(string fileName, SortedList<short, Color> landTypeColours, float fullStrength)
        {
            try
            {
                using (Bitmap bm = new Bitmap(fileName))
                {
                    // The empty land type keeps this resize from touching the PFO.
                    SetSize("", float.Epsilon, bm.Size);
                    for (short y = 0; y <= Convert.ToInt16(mSize.Height - 1); y++)
                    {
                        for (short x = 0; x <= Convert.ToInt16(mSize.Width - 1); x++)
                        {
                            Color pixel = bm.GetPixel(x, y);
                            short landType = -1;
                            foreach (KeyValuePair<short, Color> entry in landTypeColours)
                            {
                                if (entry.Value.R == pixel.R && entry.Value.G == pixel.G && entry.Value.B == pixel.B)
                                {
                                    landType = entry.Key;
                                    break;
                                }
                            }
                            mMap[x][y].LandType = landType;
                            mMap[x][y].LandTypeStrength = pixel.A / 255f * fullStrength;
                        }
                    }
                }
                mLastPNGImportOK = true;
            }
            catch (Exception)
            {
                mLastPNGImportOK = false;
            }
        }

        /// <summary>
        /// An empty name counts as free without reading the PFO, which lets unnamed maps be built
        /// with no PFO. Otherwise the name is taken when any map in mPFO.Maps has exactly that
        /// name, compared with case-sensitive string equality.
        /// </summary>
        private  bool FreeName(string lName)
        {
            if (lName == "")
            {
                return true;
            }

            short i;
            for (i = 0; i <= Convert.ToInt16(mPFO.Maps.Count - 1); i++)
            {
                if (mPFO.Maps.Values[i].Name == lName)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Clones this Map's data tree, without parents such as a PFO or lists of maps.
        /// </summary>
        public Map ParentlessDeepClone()
        {
            // Null works here only because the name and land type below are empty, so neither
            // FreeName nor IndexOfLandtype reads the PFO.
            cPFO dummyPFO = null;
            Size s = new Size(this.mSize.Width, this.mSize.Height);

            string n = "";
           
            // The constructor builds a grid of the same size filled with type -1 and
            // float.Epsilon, which PasteNodes then overwrites cell by cell. The key carries over,
            // but the name does not.
            Map returnVal = new Map(ref dummyPFO, this.Key, s, n, n, float.Epsilon);
            
            // With the origin at 0, Width and Height equal the end coordinates CopyNodes expects,
            // so the whole map is copied.
            Rectangle r = new Rectangle(0, 0, this.mSize.Width, this.mSize.Height);
            List<List<Node>> clonedNodes = CopyNodes(false, r, "", float.Epsilon);

            Rectangle dest = new Rectangle(0, 0, this.mSize.Width, this.mSize.Height);
            // Only land type, strength and location reach the clone; other node contents, such as
            // the obstacle lists, are not copied.
            returnVal.PasteNodes(dest, clonedNodes);

            // The status flags are copied field to field, because private fields are reachable on
            // another instance of the same class.
            returnVal.mLastPNGImportOK = this.mLastPNGImportOK;
            returnVal.mLastPNGExportOK = this.mLastPNGExportOK;
            
            return returnVal;

        }
    }
}
