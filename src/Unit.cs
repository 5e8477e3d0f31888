/*
 * A unit keeps its name, keys, start and destination squares and its last path, and owns two
 * obstacle objects that describe how it marks the map. FindPath first removes this unit from the
 * unit-obstacle and path-obstacle lists of every node on every map. It then runs AStar with the
 * unit itself passed in, and afterwards marks the footprint around Start as a unit obstacle and
 * each path square as a path obstacle. The footprint is the profile's SizeNOffset, or the single
 * Start square when the profile is absent. UnitObstacle works out a strength for each footprint
 * square once and answers lookups from that cache until a property that shapes it changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace APF
{
    [Serializable]
    public sealed class Unit : cUnit
    {
        private string mName;
        private ushort mKey;
        private short mProfileKey;
        /// <summary>
        /// UnitObstacle copies this world reference when it is built, so setting SetPFO here does
        /// not change the obstacle's copy, which it uses for strength brushes. That copy has its
        /// own SetPFO.
        /// </summary>
        private cPFO mPFO;
        private PointMap mStart;
        private PointMap mDestination;
        /// <summary>
        /// This is null until the first FindPath, which is its only writer.
        /// </summary>
        private AStarPath mPath;
        private cUnitObstacle mSelfObstacle;
        private cPathObstacle mPathedObstacle;

        /// <summary>
        /// The name is kept only if it is empty or no unit in the world already has it
        /// (UnitKeyByName gives -1). A duplicate name leaves mName "". A profile key outside short
        /// range, or a key above 65535, makes Convert throw OverflowException.
        /// </summary>
        public Unit(ref cPFO lPFO, int lProfileKey, uint lKey, string lName)
        {
            mPFO = lPFO;
            mProfileKey = Convert.ToInt16(lProfileKey);
            mKey = Convert.ToUInt16(lKey);
            mName = "";
            if (lName == "" || lPFO.UnitKeyByName(lName) == -1)
            {
                mName = lName;
            }
            mSelfObstacle = new UnitObstacle(this);
            mPathedObstacle = new PathObstacle();
        }

        public override string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public override ushort Key
        {
            get { return mKey; }
            set { mKey = value; }
        }

        public override short WithWhichProfileKey
        {
            get { return mProfileKey; }
            set { mProfileKey = value; }
        }

        public cPFO SetPFO
        {
            set
            {
                mPFO = value;
            }
        }

        public PointMap Start
        {
            get { return mStart; }
            set { mStart = value; }
        }

        public PointMap Destination
        {
            get { return mDestination; }
            set { mDestination = value; }
        }

        /// <summary>
        /// Start doubles as the unit's position, so the obstacle lookups follow whatever Start is
        /// set to.
        /// </summary>
        public override PointMap Position
        {
            get { return mStart; }
        }

        public AStarPath Path
        {
            get { return mPath; }
        }

        public override cUnitObstacle SelfObstacle
        {
            get { return mSelfObstacle; }
            set { mSelfObstacle = value; }
        }

        public override cPathObstacle PathedObstacle
        {
            get { return mPathedObstacle; }
            set { mPathedObstacle = value; }
        }

        public AStarPath FindPath(List<PointMap> lWayPoints)
        {
            return FindPath(lWayPoints, false, new Rectangle());
        }

        public AStarPath FindPath(List<PointMap> lWayPoints, bool lUseZones, Rectangle lWithinZone)
        {
            // The search runs with no marks of this unit left on any node.
            SetUnitObstaclesAndPathObstacles(true);
            // `this` cannot be passed by ref, so a local copy of the reference is used.
            cUnit lMe = this;
            // mPath is replaced even when the search fails.
            mPath = AStar.FindPath(ref mPFO, mStart, mDestination, mProfileKey, ref lMe, lUseZones, lWithinZone, false, lWayPoints);
            // Marks the footprint at the current Start and every square of the new path.
            SetUnitObstaclesAndPathObstacles(false);
            return mPath;
        }

        /// <summary>
        /// With clean set, it walks every node of every map (width × height each) and returns.
        /// Without it, it only adds marks, so earlier marks stay until a clean call. The Contains
        /// checks keep each unit at most once per list.
        /// </summary>
        public override void SetUnitObstaclesAndPathObstacles(bool clean)
        {
            if (clean)
            {
                foreach (cMap lMap in mPFO.Maps.Values)
                {
                    Size lSize = lMap.GetSize();
                    for (short y = 0; y <= Convert.ToInt16(lSize.Height - 1); y++)
                    {
                        for (short x = 0; x <= Convert.ToInt16(lSize.Width - 1); x++)
                        {
                            // Every entry of Maps must be a Map here, or the cast throws
                            // InvalidCastException.
                            Node lNode = ((Map)lMap).NodeAt(x, y);
                            lNode.UnitObstaclesHere.Remove(this);
                            lNode.PathObstaclesHere.Remove(this);
                        }
                    }
                }
                return;
            }
            // With no Start, or a Start on an unknown map, only the path squares get marked.
            if (mStart != null && mPFO.Maps.ContainsKey(mStart.MapKey))
            {
                Map lMap = (Map)mPFO.Maps[mStart.MapKey];
                Rectangle lFootprint = Footprint();
                for (short y = 0; y <= Convert.ToInt16(lFootprint.Height - 1); y++)
                {
                    for (short x = 0; x <= Convert.ToInt16(lFootprint.Width - 1); x++)
                    {
                        // The footprint is offset from Start. For example, Start (5,5) with
                        // SizeNOffset (-1,-1,3,3) covers squares 4..6 by 4..6.
                        Node lNode = lMap.NodeAt(Convert.ToInt16(mStart.X + lFootprint.X + x), Convert.ToInt16(mStart.Y + lFootprint.Y + y));
                        // Nodes whose LocationSquare.X is -1 are never marked.
                        if (lNode.LocationSquare.X != -1 && !lNode.UnitObstaclesHere.Contains(this))
                        {
                            lNode.UnitObstaclesHere.Add(this);
                        }
                    }
                }
            }
            if (mPath != null)
            {
                // Path squares on maps the world doesn't hold are skipped.
                for (short i = 0; i <= Convert.ToInt16(mPath.Count - 1); i++)
                {
                    PointMap lPoint = mPath.Item(i);
                    if (mPFO.Maps.ContainsKey(lPoint.MapKey))
                    {
                        Node lNode = ((Map)mPFO.Maps[lPoint.MapKey]).NodeAt(lPoint);
                        if (lNode.LocationSquare.X != -1 && !lNode.PathObstaclesHere.Contains(this))
                        {
                            lNode.PathObstaclesHere.Add(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A profile key of -1, or a key with no profile, gives a 1×1 footprint at offset 0, which
        /// is just Start. Any other negative key passes the first test and makes Convert.ToUInt16
        /// throw.
        /// </summary>
        private Rectangle Footprint()
        {
            if (mProfileKey != -1 && mPFO.Profiles.ContainsKey(Convert.ToUInt16(mProfileKey)))
            {
                return mPFO.Profiles[Convert.ToUInt16(mProfileKey)].SizeNOffset;
            }
            return new Rectangle(0, 0, 1, 1);
        }

        [Serializable]
        public sealed class UnitObstacle : cUnitObstacle
        {
            private Unit mUnit;
            private cPFO mPFO;
            private bool mIsOn = false;
            /// <summary>
            /// Every setter that shapes the strengths clears this flag, and GetStrengthAt rebuilds
            /// the cache when it is false. IsOn, LandType and AddNotOverride do not clear it, and
            /// neither does a change to the profile's SizeNOffset, so the cached footprint stays
            /// until the flag is cleared.
            /// </summary>
            private bool mCalledCacheBefore = false;
            private short mLandType = -1;
            private bool mAddNotOverride = false;
            private float mWeakest = 1f;
            private float mStrongest = 1f;
            private eGradient mGradientStyle = eGradient.None;
            private float mLinearAngle = 0f;
            private short mSBrush = -1;
            private float mMinThreshold = 0f;
            /// <summary>
            /// With the default thresholds only negative strengths are cut.
            /// </summary>
            private float mMaxThreshold = float.MaxValue;
            private Rectangle mCachedFootprint;
            /// <summary>
            /// Indexed [x, y] from the footprint's top-left corner.
            /// </summary>
            private float[,] mCachedStrengths;

            public UnitObstacle(Unit lUnit)
            {
                mUnit = lUnit;
                mPFO = lUnit.mPFO;
            }

            public override cPFO SetPFO
            {
                set { mPFO = value; }
            }

            public override bool IsOn
            {
                get { return mIsOn; }
                set { mIsOn = value; }
            }

            public override bool CalledCacheBefore
            {
                get { return mCalledCacheBefore; }
                set { mCalledCacheBefore = value; }
            }

            public override short LandType
            {
                get { return mLandType; }
                set { mLandType = value; }
            }

            public override bool AddNotOverride
            {
                get { return mAddNotOverride; }
                set { mAddNotOverride = value; }
            }

            public override float Weakest
            {
                get { return mWeakest; }
                set { mWeakest = value; mCalledCacheBefore = false; }
            }

            public override float Strongest
            {
                get { return mStrongest; }
                set { mStrongest = value; mCalledCacheBefore = false; }
            }

            public override eGradient GradientStyle
            {
                get { return mGradientStyle; }
                set { mGradientStyle = value; mCalledCacheBefore = false; }
            }

            public override float LinearAngle
            {
                get { return mLinearAngle; }
                set { mLinearAngle = value; mCalledCacheBefore = false; }
            }

            public override short SBrush
            {
                get { return mSBrush; }
                set { mSBrush = value; mCalledCacheBefore = false; }
            }

            public override float MinThreshold
            {
                get { return mMinThreshold; }
                set { mMinThreshold = value; mCalledCacheBefore = false; }
            }

            public override float MaxThreshold
            {
                get { return mMaxThreshold; }
                set { mMaxThreshold = value; mCalledCacheBefore = false; }
            }

            /// <summary>
            /// For Linear, Square and Circle, it draws a white-to-black gradient into a w×h bitmap
            /// and maps each pixel's blue value b (0..1) to b×Strongest + (1−b)×Weakest. For
            /// example, with Weakest 1, Strongest 5 and blue 51, b is 0.2 and the strength is 0.2×5
            /// + 0.8×1 = 1.8. Brush style asks the strength brush, and None or an unknown brush
            /// gives Weakest.
            /// </summary>
            public override void CacheStrengths()
            {
                mCachedFootprint = mUnit.Footprint();
                int w = mCachedFootprint.Width;
                int h = mCachedFootprint.Height;
                // For the three drawn gradients, a zero-width or zero-height footprint makes new
                // Bitmap throw ArgumentException.
                mCachedStrengths = new float[w, h];
                Rectangle zone = new Rectangle(0, 0, w, h);
                Bitmap bm = null;
                if (mGradientStyle == eGradient.Linear || mGradientStyle == eGradient.Square || mGradientStyle == eGradient.Circle)
                {
                    bm = new Bitmap(w, h);
                    Graphics g = Graphics.FromImage(bm);
                    if (mGradientStyle == eGradient.Linear)
                    {
                        LinearGradientBrush lgb = new LinearGradientBrush(zone, Color.White, Color.Black, mLinearAngle);
                        g.FillRectangle(lgb, zone);
                        lgb.Dispose();
                    }
                    else
                    {
                        GraphicsPath gp = new GraphicsPath();
                        if (mGradientStyle == eGradient.Square)
                        {
                            gp.AddRectangle(zone);
                        }
                        else
                        {
                            // PathGradientBrush paints only inside the ellipse, so the corners
                            // keep the green fill. Its blue is 0, which gives those corners
                            // Weakest.
                            g.Clear(Color.Green);
                            gp.AddEllipse(zone);
                        }
                        PathGradientBrush pgb = new PathGradientBrush(gp);
                        pgb.CenterColor = Color.White;
                        pgb.SurroundColors = new[] { Color.Black };
                        g.FillRectangle(pgb, zone);
                        pgb.Dispose();
                        gp.Dispose();
                    }
                    g.Dispose();
                }
                for (int x = 0; x < w; x++)
                {
                    for (int y = 0; y < h; y++)
                    {
                        float strength = mWeakest;
                        if (bm != null)
                        {
                            // Only blue is read, because the drawn gradients run from white to
                            // black.
                            double b = bm.GetPixel(x, y).B / 255d;
                            strength = Convert.ToSingle(b * mStrongest + (1 - b) * mWeakest);
                        }
                        else if (mGradientStyle == eGradient.Brush && mPFO.StrengthBrushes.ContainsKey(Convert.ToUInt16(mSBrush)))
                        {
                            // For example, with w = 5, x = 0..4 gives 0, 0.25, 0.5, 0.75 and 1. A
                            // width of 1 gives 0 and avoids dividing by zero.
                            float xPercent = w > 1 ? x / (float)(w - 1) : 0f;
                            float yPercent = h > 1 ? y / (float)(h - 1) : 0f;
                            // SBrush must hold a non-negative key when the style is Brush, because
                            // -1 makes Convert.ToUInt16 throw OverflowException.
                            strength = ((StrengthBrush)mPFO.StrengthBrushes[Convert.ToUInt16(mSBrush)]).StrengthAt(ref xPercent, ref yPercent, ref mWeakest, ref mStrongest);
                        }
                        // With MinThreshold 2, a square worth 1.8 becomes float.MinValue, which is
                        // the same value GetStrengthAt returns outside the footprint.
                        if (strength < mMinThreshold || strength > mMaxThreshold)
                        {
                            strength = float.MinValue;
                        }
                        mCachedStrengths[x, y] = strength;
                    }
                }
                bm?.Dispose();
                // The flag is set only at the end, so a throw partway through leaves the cache to
                // be rebuilt on the next lookup.
                mCalledCacheBefore = true;
            }

            /// <summary>
            /// Maps a map square onto a footprint cell. With Position (5,5) and footprint
            /// (-1,-1,3,3), square (4,6) gives dx 0, dy 2 and so cell [0,2]; square (7,5) gives dx
            /// 3, which is not below the width of 3, so it returns MinValue. A null position or a
            /// different map also returns MinValue.
            /// </summary>
            public override float GetStrengthAt(ref short x, ref short y, ref cMap map)
            {
                if (!mCalledCacheBefore)
                {
                    CacheStrengths();
                }
                // The position is read on each call, so moving Start needs no recache, but the
                // footprint is the one taken when the cache was built.
                PointMap lPosition = mUnit.Position;
                if (lPosition == null || map.Key != lPosition.MapKey)
                {
                    return float.MinValue;
                }
                int dx = x - (lPosition.X + mCachedFootprint.X);
                int dy = y - (lPosition.Y + mCachedFootprint.Y);
                if (dx < 0 || dy < 0 || dx >= mCachedFootprint.Width || dy >= mCachedFootprint.Height)
                {
                    return float.MinValue;
                }
                return mCachedStrengths[dx, dy];
            }
        }

        /// <summary>
        /// Holds settings only: off by default, land type -1, strength 1 and priority 0.
        /// </summary>
        [Serializable]
        public sealed class PathObstacle : cPathObstacle
        {
            private bool mIsOn = false;
            private short mLandType = -1;
            private bool mAddNotOverride = false;
            private float mStrength = 1f;
            private ushort mPriority = 0;

            public override bool IsOn
            {
                get { return mIsOn; }
                set { mIsOn = value; }
            }

            public override short LandType
            {
                get { return mLandType; }
                set { mLandType = value; }
            }

            public override bool AddNotOverride
            {
                get { return mAddNotOverride; }
                set { mAddNotOverride = value; }
            }

            public override float Strength
            {
                get { return mStrength; }
                set { mStrength = value; }
            }

            public override ushort Priority
            {
                get { return mPriority; }
                set { mPriority = value; }
            }
        }
    }
}
