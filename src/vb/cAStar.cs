/*
 * Finds a grid path for one unit across one or more maps held by a shared cPFO object. It uses an
 * A* search whose per-square cost comes from the profile's land-type weights, from the obstacles
 * other units place, and from optional turning and line-of-sight rules. FindPath is the entry
 * point: it stores the cPFO in mPFO, builds per-land-type lookup arrays from the profile, checks
 * start and destination, and lets BestTransitionWays pick a chain of transitions between
 * waypoints. It then searches one leg per transit index, closes nodes into pathsTried, and walks
 * parents back to build the AStarPath. Per-square results are cached on Node objects and flagged
 * CleanMe, and CleanMap clears them. All working state sits in static fields, which a nested
 * FindPath started by TransitionDistance reuses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using APF;

/// <summary>
/// Every member is static; mPFO must be set by FindPath before any helper that reads maps or
/// transitions through it runs.
/// </summary>
public sealed class AStar
{
    /// <summary>
    /// The cPFO passed to the latest FindPath call; SightFailsAt, TransitionDistance,
    /// TransitionSteps and BestTransitionWays look up maps and transitions through it.
    /// </summary>
    private static cPFO mPFO;

    /// <summary>
    /// Points closed by the search, in the order they were taken off the open list; its last entry
    /// is compared with the leg's target to decide whether a leg reached it. FindPath clears it on
    /// entry, and the guaranteed branch of TransitionDistance clears it after each nested search.
    /// </summary>
    public static List<PointMap> pathsTried = new List<PointMap>();
    // nw-1,y-1             n   x,y-1       ne+1,y-1
    //
    // w   x-1,y            c   x, y        e   x+1,y
    //
    // sw  x-1,y+1          s   x,y+1       se+1,y+1
    //

    private static Point alteredDest;
    /// <summary>
    /// Scratch result for the short-coordinate ConvertWrapCoordinates; Point is a struct, so
    /// callers receive a copy and a later call does not change a value already returned.
    /// </summary>
    private static Point returnPoint;
    /// <summary>
    /// Separate scratch result for the Point overload of ConvertWrapCoordinates.
    /// </summary>
    private static Point returnPoint2;
    /// <summary>
    /// Scratch values for WeightAt: the square's land weight, the summed weight of additive
    /// obstacles, the summed weight and count of overriding obstacles on passable land types, and
    /// whether an overriding obstacle on an impassable land type was met with no passable one
    /// counted.
    /// </summary>
    private static float preLandWeight;
    private static float blockingWeight;
    private static float blockers;
    private static short blockerCount;
    private static bool hasLengthyBlocker;
    /// <summary>
    /// Scratch values for ForAllowedDirs: the square's own land type, plus the best count, the list
    /// position being read and the winning position while obstacle land types are tallied.
    /// </summary>
    private static short nodeLandValue;
    private static short largestCount;
    private static short largestKey;
    private static short largestIndex;
    /// <summary>
    /// Land type whose allowed directions FreeOfObstacles applies; WeightAt and SightAt declare
    /// locals of the same name, which hide this field inside them.
    /// </summary>
    private static short tLandValue;
    /// <summary>
    /// Corner coordinates FreeOfObstacles computes for its diagonal squeeze test; despite the
    /// names, tWidth and tHeight hold the X and Y of the second corner square.
    /// </summary>
    private static short tX;
    private static short tY;
    private static short tWidth;
    private static short tHeight;
    /// <summary>
    /// Count of squares under the unit's current footprint that have no path obstacles, used by
    /// FreeOfPathObstacles.
    /// </summary>
    private static int tCounter;
    /// <summary>
    /// Target of a move after DifferentDirectionCost pulls a wrapped coordinate back beside the
    /// node being expanded.
    /// </summary>
    private static Point moveToPoint;
    /// <summary>
    /// Numbers of sight-blocking and sight-clear unit obstacles SightAt counts on one square.
    /// </summary>
    private static short blockingCount;
    private static short clearCount;
    /// <summary>
    /// pathG serves TransitionDistance's guaranteed branch; the fields after it hold running route
    /// costs in BestTransitionWays.
    /// </summary>
    private static int pathG;
    private static int tDist;
    private static int tPTwo;
    private static int joinedDistance;
    private static int joinedToEndDistance;

    /// <summary>
    /// Scales a land weight by a strength, blended by a modifier: the result equals lWeight * (1 +
    /// (lStrength - 1) * lStrengthModifier). With weight 10, strength 3 and modifier 0.5, (30 - 10)
    /// * 0.5 + 10 gives 20. A modifier of 0 keeps 10, and a modifier of 1 gives the full 30. The
    /// ref parameters are only read.
    /// </summary>
    private static float CalculatedWeight(ref byte lWeight, ref float lStrength, ref float lStrengthModifier)
    {
        double weight = lWeight;
        return (float)(((lStrength * weight - weight) * lStrengthModifier) + weight);
    }

    /// <summary>
    /// Picks which of the nine copies of pTo, shifted by -1, 0 or +1 map widths and heights, lies
    /// closest to from by Manhattan distance, and returns that copy, which may lie outside the map.
    /// On a 10 wide map with from.X 1 and pTo.X 9, the copy at 9 - 10 = -1 is 2 away against 8 for
    /// the unshifted one, so X -1 is returned.
    /// </summary>
    private static Point BestWrapDestination(Point from, Point pTo, Size mapSize)
    {
        short tDist;
        short cDist = short.MaxValue;
        short tWrapX;
        short cWrapX = 0;
        short tWrapY;
        short cWrapY = 0;
        // Strict less-than keeps the first best offset met, so ties go to the lower Y wrap, then
        // to the lower X wrap.
        for (tWrapY = -1; tWrapY <= 1; tWrapY++)
        {
            for (tWrapX = -1; tWrapX <= 1; tWrapX++)
            {
                // from2LWrapX folds the wrap shift and the subtraction of from into one term, so
                // pTo.X plus it is the X gap from from to the shifted copy.
                int from2LWrapX = mapSize.Width * tWrapX - from.X;
                int fromPoint2LWrapX = (short)Math.Abs(pTo.X + from2LWrapX);
                int from2LWrapY = mapSize.Height * tWrapY - from.Y;
                tDist = (short)(Math.Abs(pTo.Y + from2LWrapY) + fromPoint2LWrapX);
                if (tDist < cDist)
                {
                    cDist = tDist;
                    cWrapX = tWrapX;
                    cWrapY = tWrapY;
                }
            }
        }

        // alteredDest is a shared static field; the Point returned is a copy of it.
        int destWrappedX = mapSize.Width * cWrapX;
        alteredDest.X = pTo.X + destWrappedX;
        int destWrappedY = mapSize.Height * cWrapY;
        alteredDest.Y = pTo.Y + destWrappedY;
        return alteredDest;
    }

    /// <summary>
    /// Convert out of bounds coordinates back into bounds from predacted over world edge.
    /// </summary>
    /// <param name="x">int - x point</param>
    /// <param name="y">int - y point</param>
    /// <param name="mapSize">System.Drawing.Size - Size of a map</param>
    /// <returns>System.Drawing.Point</returns>
    /// <remarks>Returned Point is not the out of bounds map point but the reference its a for instance -1 away from thus the need for this sub.</remarks>
    private static Point ConvertWrapCoordinates(short x, short y, Size mapSize)
    {
        // Adding the width before the remainder turns -1 into the last column and Width into 0:
        // with Width 10, x of -1 gives 9 % 10 = 9 and x of 10 gives 20 % 10 = 0. Inputs below
        // -Width stay negative, since C# % keeps the sign of the dividend.
        int destWrappedX = x + mapSize.Width;
        returnPoint.X = destWrappedX % mapSize.Width;

        int destWrappedY = y + mapSize.Height;
        returnPoint.Y = destWrappedY % mapSize.Height;

        return returnPoint;
    }
    /// <summary>
    /// Same wrap as the short overload but for a Point; it writes into returnPoint2 rather than
    /// reusing returnPoint.
    /// </summary>
    private static Point ConvertWrapCoordinates(Point p, Size mapSize)
    {
        int destWrappedX = mapSize.Width + p.X;
        returnPoint2.X = destWrappedX % mapSize.Width;

        int destWrappedY = mapSize.Height + p.Y;
        returnPoint2.Y = destWrappedY % mapSize.Height;

        return returnPoint2;
    }

    /// <summary>
    /// Returns the cost of standing on square X,Y for this profile: 0 means impassable, and any
    /// other result lies between 1 and 255. The value comes from the square's land weight, from
    /// additive obstacles that add to it, and from overriding obstacles that replace it with their
    /// own average. Every result is cached on the node, which is flagged CleanMe. The cache is not
    /// keyed by includeUnits or lMyUnit, so callers pass resetCache true when they need a fresh
    /// value.
    /// </summary>
    public static float WeightAt(ref short X, ref short Y, ref byte[] lLandAffinitys,
                    ref float[] lStrengthModifiers, ref Map lMap, ref cUnit lMyUnit, bool includeUnits, bool resetCache)
    {
        var here = lMap.NodeAt(X, Y);
        // Clearing the flag first makes the cache check below miss, forcing a recompute.
        if (resetCache == true) { here.WeightIsCached = false; }
        if (here.WeightIsCached == true) { return here.CachedWeight; }
        short tLandValue = here.LandType;

        // Land type -1 or an affinity of 0 makes the land itself impassable. Otherwise
        // float.Epsilon keeps the weight above 0, the value tested later as impassable.
        if (tLandValue != -1 && lLandAffinitys[tLandValue] != 0)
        {
            float tLandStrength = here.LandTypeStrength;
            preLandWeight = Math.Max(float.Epsilon, CalculatedWeight(ref lLandAffinitys[tLandValue], ref tLandStrength, ref lStrengthModifiers[tLandValue]));
        }
        else
        {
            preLandWeight = 0;
        }

        // These statics hold leftovers from the previous call, so they are reset before any
        // obstacle is summed.
        blockingWeight = 0;
        blockers = 0;
        blockerCount = 0;
        hasLengthyBlocker = false;
        // bCount stays false when units are excluded, which sends the result to the land-only
        // branches below.
        bool bCount = false;

        if (includeUnits == true)
        {
            //foreach unit as a unit
            foreach (var currentUnit in here.UnitObstaclesHere)
            {
                // Only obstacles of other units that are switched on and have a profile key count;
                // the unit being routed never blocks itself.
                if (currentUnit != lMyUnit && currentUnit.SelfObstacle.IsOn == true && currentUnit.WithWhichProfileKey != -1)
                {
                    // Additive obstacles on a passable land type add their calculated weight on
                    // top of the land weight. Those on an impassable land type add nothing.
                    if (currentUnit.SelfObstacle.AddNotOverride == true)
                    {
                        if (currentUnit.SelfObstacle.LandType != -1 && lLandAffinitys[currentUnit.SelfObstacle.LandType] != 0)
                        {
                            // A ref argument must match the parameter type exactly, so the Map is
                            // held in a cMap local in order to pass it by ref.
                            cMap tStrengthMap = lMap;
                            // GetStrengthAt returning float.MinValue means the obstacle has no
                            // strength at this square and contributes nothing.
                            if (currentUnit.SelfObstacle.GetStrengthAt(ref X, ref Y, ref tStrengthMap) != float.MinValue)
                            {
                                // The local is reset to lMap so the second call sees the same map
                                // even if the first call wrote through the ref.
                                tStrengthMap = lMap;
                                float tStrength = currentUnit.SelfObstacle.GetStrengthAt(ref X, ref Y, ref tStrengthMap);
                                blockingWeight = CalculatedWeight(ref lLandAffinitys[currentUnit.SelfObstacle.LandType], ref tStrength, ref lStrengthModifiers[currentUnit.SelfObstacle.LandType]) + blockingWeight;
                            }
                        }
                    }
                    else
                    {
                        // Overriding obstacles replace the land weight instead of adding to it.
                        cMap tStrengthMap = lMap;
                        if (currentUnit.SelfObstacle.GetStrengthAt(ref X, ref Y, ref tStrengthMap) != float.MinValue)
                        {
                            //if its land type can be passed through
                            if (currentUnit.SelfObstacle.LandType != -1 && lLandAffinitys[currentUnit.SelfObstacle.LandType] != 0)
                            {
                                // A passable overriding obstacle clears the impassable flag, so a
                                // passable one wins whatever the order. Impassable then passable
                                // ends false, and passable then impassable never sets the flag,
                                // because blockerCount is already above 0.
                                hasLengthyBlocker = false;
                                tStrengthMap = lMap;
                                float tStrength = currentUnit.SelfObstacle.GetStrengthAt(ref X, ref Y, ref tStrengthMap);
                                blockers = CalculatedWeight(ref lLandAffinitys[currentUnit.SelfObstacle.LandType], ref tStrength, ref lStrengthModifiers[currentUnit.SelfObstacle.LandType]) + blockers;
                                blockerCount = (short)(blockerCount + 1);
                            }
                            else if (blockerCount == 0)
                            {
                                // Set only while no passable overriding obstacle has been counted;
                                // the square is then reported as blocked.
                                hasLengthyBlocker = true;
                            }
                        }
                    }
                }
            }
            //foreach unit as a pathed obstacle
            foreach (var currentUnit in here.PathObstaclesHere)
            {
                // Path obstacles count only when their priority is at least the routed unit's own,
                // and they use their fixed Strength instead of a per-square strength.
                if (currentUnit != lMyUnit && currentUnit.PathedObstacle.Priority >= lMyUnit.PathedObstacle.Priority && currentUnit.PathedObstacle.IsOn == true && currentUnit.WithWhichProfileKey != -1)
                {
                    if (currentUnit.PathedObstacle.AddNotOverride == true)
                    {
                        if (currentUnit.PathedObstacle.LandType != -1 && lLandAffinitys[currentUnit.PathedObstacle.LandType] != 0)
                        {
                            float tStrength = currentUnit.PathedObstacle.Strength;
                            blockingWeight = CalculatedWeight(ref lLandAffinitys[currentUnit.PathedObstacle.LandType], ref tStrength, ref lStrengthModifiers[currentUnit.PathedObstacle.LandType]) + blockingWeight;
                        }
                    }
                    else
                    {
                        //if its land type can be passed through
                        if (currentUnit.PathedObstacle.LandType != -1 && lLandAffinitys[currentUnit.PathedObstacle.LandType] != 0)
                        {
                            hasLengthyBlocker = false;
                            float tStrength = currentUnit.PathedObstacle.Strength;
                            blockers = CalculatedWeight(ref lLandAffinitys[currentUnit.PathedObstacle.LandType], ref tStrength, ref lStrengthModifiers[currentUnit.PathedObstacle.LandType]) + blockers;
                            blockerCount = (short)(blockerCount + 1);
                        }
                        else if (blockerCount == 0)
                        {
                            hasLengthyBlocker = true;
                        }
                    }
                }
            }

            // The averaged override branch below applies only when at least one passable
            // overriding obstacle was counted.
            if (blockerCount > 0)
            {
                bCount = true;
            }
            else
            {
                bCount = false;
            }
        }

        // The average of the overriding weights plus any additive weight replaces the land weight.
        // Two overrides of 10 and 30 with 5 additive give 20 + 5 = 25, clamped to 1..255. The land
        // of the square plays no part in this branch.
        if (hasLengthyBlocker == false && bCount == true)
        {
            here.WeightIsCached = true;
            float tWeight = Math.Min(255f, Math.Max(1f, (float)((double)blockers / blockerCount + blockingWeight)));
            here.CachedWeight = tWeight;
            here.CleanMe = true;
            return tWeight;
        }
        // An impassable overriding obstacle with no passable one blocks the square even on good
        // land.
        if (hasLengthyBlocker == true)
        {
            here.WeightIsCached = true;
            here.CachedWeight = 0;
            here.CleanMe = true;
            return 0f;
        }
        // Impassable land blocks even when additive obstacles would add weight.
        if (preLandWeight == 0f)
        {
            here.WeightIsCached = true;
            here.CachedWeight = 0;
            here.CleanMe = true;
            return 0f;
        }
        else
        {
            here.WeightIsCached = true;
            // Land weight plus additive weight, clamped to 1..255, so a land weight of
            // float.Epsilon becomes 1.
            float tWeight = Math.Min(255f, Math.Max(1f, blockingWeight + preLandWeight));
            here.CachedWeight = tWeight;
            here.CleanMe = true;
            return tWeight;
        }
    }
    /// <summary>
    /// Narrows the Point to short coordinates and forwards to the short overload.
    /// </summary>
    public static float WeightAt(ref Point p, ref byte[] lLandAffinitys, ref float[] lStrengthModifiers, ref Map lMap, ref cUnit lMyUnit, bool includeUnits, bool resetCache)
    {
        short pointY = (short)p.Y;
        short pointX = (short)p.X;
        return WeightAt(ref pointX, ref pointY, ref lLandAffinitys, ref lStrengthModifiers,
            ref lMap, ref lMyUnit, includeUnits, resetCache);
    }
    /// <summary>
    /// Returns the land type index whose allowed directions govern leaving lNode. With units
    /// included, overriding obstacles of other qualifying units decide. The result is the most
    /// frequent land type among them, ignoring -1, or -1 when -1 is the only type found. Additive
    /// obstacles are not counted, and when none remain the node's own land type is returned.
    /// </summary>
    public static short ForAllowedDirs(Node lNode, ref cUnit lMyUnit, bool includeUnits)
    {
        nodeLandValue = lNode.LandType;

        //First look for units on this square and determine their allowed land directions
        if (includeUnits == true)
        {
            // This count includes additive obstacles, but they are filtered out below, so the
            // tally can still end empty and fall through to the land type.
            if (lNode.UnitObstaclesHere.Count > 0 || lNode.PathObstaclesHere.Count > 0)
            {
                // Maps land type to how many obstacles here use it; SortedList keeps keys
                // ascending, so -1 comes first.
                SortedList<short, short> foundLandTypes = new SortedList<short, short>();
                foreach (var currentUnit in lNode.UnitObstaclesHere)
                {
                    if (currentUnit != lMyUnit && currentUnit.SelfObstacle.IsOn == true && currentUnit.WithWhichProfileKey != -1 && !(currentUnit.SelfObstacle.AddNotOverride))
                    {
                        if (!foundLandTypes.ContainsKey(currentUnit.SelfObstacle.LandType))
                        {
                            foundLandTypes.Add(currentUnit.SelfObstacle.LandType, 1);
                        }
                        else
                        {
                            foundLandTypes[currentUnit.SelfObstacle.LandType] += 1;
                        }
                    }
                }
                foreach (var currentUnit in lNode.PathObstaclesHere)
                {
                    if (currentUnit != lMyUnit && currentUnit.PathedObstacle.IsOn == true && currentUnit.PathedObstacle.Priority >= lMyUnit.PathedObstacle.Priority && currentUnit.WithWhichProfileKey != -1 && !(currentUnit.PathedObstacle.AddNotOverride))
                    {
                        if (!foundLandTypes.ContainsKey(currentUnit.PathedObstacle.LandType))
                        {
                            foundLandTypes.Add(currentUnit.PathedObstacle.LandType, 1);
                        }
                        else
                        {
                            foundLandTypes[currentUnit.PathedObstacle.LandType] += 1;
                        }
                    }
                }
                //If unit/s exist on this square thats allowed directions dictate
                if (foundLandTypes.Count > 0)
                {
                    // Only -1 types are present, so -1 is returned, which FreeOfObstacles treats
                    // as no direction allowed.
                    if (foundLandTypes.Count == 1 && foundLandTypes.Keys[0] == -1)
                    {
                        return -1;
                    }
                    else
                    {
                        // Walks the sorted list, keeping the first land type with the highest
                        // count; strict greater-than sends ties to the lower key. For counts
                        // {-1:3, 2:1, 5:1}, -1 is skipped and 2 wins over 5.
                        largestCount = 0;
                        largestKey = 0;
                        if (largestKey < foundLandTypes.Count)
                        {
                            do
                            {
                                if (foundLandTypes.Keys[largestKey] != -1)
                                {
                                    if (foundLandTypes.Values[largestKey] > largestCount)
                                    {
                                        largestIndex = largestKey;
                                        largestCount = foundLandTypes.Values[largestKey];
                                    }
                                }
                                largestKey += 1;
                            } while (largestKey < foundLandTypes.Count);
                        }
                        // largestIndex is a static left from earlier calls, but here at least one
                        // key is not -1, so the loop above sets it before this read.
                        return foundLandTypes.Keys[largestIndex];
                    }
                }
            }
        }
        //No units on this square so dictate allowed directions via the land type.
        return nodeLandValue;
    }

    /// <summary>
    /// Decides whether a unit with footprint lSizeNOffset may move from lParentSquare by
    /// xDifference,yDifference, where 0,0 tests standing in place. Three checks run in order.
    /// First, every square of the footprint at the new place must have a weight other than 0 and
    /// 255. Second, the allowed directions at the parent's footprint origin must permit the move.
    /// Third, when lDiagSpace is set, a diagonal move is refused if both orthogonal corner squares
    /// weigh exactly 255.
    /// </summary>
    public static bool FreeOfObstacles(short xDifference, short yDifference, ref PointMap lParentSquare, ref Rectangle lSizeNOffset, ref bool lDiagSpace, ref bool lWrap,
        ref byte[] lLandAffinitys, ref float[] lLandStrengthModifiers, ref Profile.AllowedDirs[] lLandAllowedDirections, ref Map hMap, ref cUnit lUnit, bool includeUnits, bool resetCache)
    {
        //xDifference and yDifference are stored in PointMap for the parent not for the actual Node we now want to get in position before running LOS/LOF or Affinity checks so apply these differences to the pointmap we supply the ongoing checks.
        short cx;
        short cy;
        Size tSize;
        Point tFirst;
        Point tSecond;
        // Footprint rows run from parent.Y + yDifference + offset Y over Height rows. With offset
        // (0,0,2,2), parent (5,5) and a move east, squares X 6..7 and Y 5..6 are tested.
        cy = Convert.ToInt16(yDifference + (lParentSquare.Y + lSizeNOffset.Y));
        while (cy <= Convert.ToInt16(lSizeNOffset.Height + (yDifference + lParentSquare.Y - 1 + lSizeNOffset.Y)))
        {
            cx = Convert.ToInt16(xDifference + (lParentSquare.X + lSizeNOffset.X));
            while (cx <= Convert.ToInt16(lSizeNOffset.Width + (xDifference + lParentSquare.X - 1 + lSizeNOffset.X)))
            {
                if (lWrap == true)
                {
                    tSize = hMap.GetSize();
                    Point tWrapped = ConvertWrapCoordinates(cx, cy, tSize);
                    // The weight is truncated to short before comparing, so 254.9 passes, while
                    // exactly 255, the clamp ceiling of WeightAt, blocks like 0.
                    switch ((short)WeightAt(ref tWrapped, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache))
                    {
                        case 0: // blocked!
                            return false;
                        case 255:
                            return false;
                    }
                }
                else
                {
                    // Without wrap the raw coordinates go straight to NodeAt, so the caller keeps
                    // the footprint on the map.
                    switch ((short)WeightAt(ref cx, ref cy, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache))
                    {
                        case 0: // blocked!
                            return false;
                        case 255:
                            return false;
                    }
                }

                cx = (short)(cx + 1);
            }
            cy = (short)(cy + 1);
        }
        // The origin square of the parent's footprint is always wrapped here, whether or not the
        // profile wraps.
        tSize = hMap.GetSize();
        //This is also limited to one allowed direction type per unit square/land type.
        var tNode = hMap.NodeAt(ConvertWrapCoordinates((short)(lSizeNOffset.X + lParentSquare.X), (short)(lSizeNOffset.Y + lParentSquare.Y), tSize));
        // Directions are read from the square being left, not from the one being entered.
        tLandValue = ForAllowedDirs(tNode, ref lUnit, includeUnits);

        // Each nested case breaks out of its switch when the direction flag is set and otherwise
        // returns false, so a negative land type fails every move. A move of (0,0), or one larger
        // than a single square, matches no case and passes.
        switch (xDifference)
        {
            case 0:
                switch (yDifference)
                {
                    case -1:
                        if (tLandValue >= 0)
                        {
                            if (lLandAllowedDirections[tLandValue].North == true)
                            {
                                break;
                            }
                        }
                        return false;
                    case 1:
                        if (tLandValue >= 0)
                        {
                            if (lLandAllowedDirections[tLandValue].South == true)
                            {
                                break;
                            }
                        }
                        return false;
                }
                break;
            case -1:
                switch (yDifference)
                {
                    case -1:
                        if (tLandValue >= 0)
                        {
                            if (lLandAllowedDirections[tLandValue].NorthWest == true)
                            {
                                break;
                            }
                        }
                        return false;
                    case 0:
                        if (tLandValue >= 0)
                        {
                            if (lLandAllowedDirections[tLandValue].West == true)
                            {
                                break;
                            }
                        }
                        return false;
                    case 1:
                        if (tLandValue >= 0)
                        {
                            if (lLandAllowedDirections[tLandValue].SouthWest == true)
                            {
                                break;
                            }
                        }
                        return false;

                }
                break;
            case 1:
                switch (yDifference)
                {
                    case -1:
                        if (tLandValue >= 0)
                        {
                            if (lLandAllowedDirections[tLandValue].NorthEast == true)
                            {
                                break;
                            }
                        }
                        return false;
                    case 0:
                        if (tLandValue >= 0)
                        {
                            if (lLandAllowedDirections[tLandValue].East == true)
                            {
                                break;
                            }
                        }
                        return false;
                    case 1:
                        if (tLandValue >= 0)
                        {
                            if (lLandAllowedDirections[tLandValue].SouthEast == true)
                            {
                                break;
                            }
                        }
                        return false;
                }
                break;
        }
        // Diagonal squeeze test: the two squares sharing an edge with both the parent and the
        // target are checked. The move fails only if both weigh exactly 255; squares weighing 0 do
        // not block it here.
        if (lDiagSpace == true)
        {
            if (Math.Abs(xDifference) + Math.Abs(yDifference) == 2)
            {
                switch (yDifference)
                {
                    case -1:
                        switch (xDifference)
                        {
                            case -1:
                                // With a 1x1 footprint at offset 0 and parent (5,5), a north-west
                                // move checks (5,4) and (4,5). The other diagonals pair squares
                                // the same way, such as (5,4) and (6,5) for north-east.
                                tX = Convert.ToInt16(lSizeNOffset.Width + (lParentSquare.X - 1 + lSizeNOffset.X));
                                tY = Convert.ToInt16(lSizeNOffset.Y + (lParentSquare.Y - 1));
                                tWidth = Convert.ToInt16(lSizeNOffset.X + (lParentSquare.X - 1));
                                tHeight = Convert.ToInt16(lSizeNOffset.Height + (lParentSquare.Y - 1 + lSizeNOffset.Y));
                                tSize = hMap.GetSize();
                                tFirst = ConvertWrapCoordinates(tX, tY, tSize);
                                if (WeightAt(ref tFirst, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache) == 255d)
                                {
                                    tSize = hMap.GetSize();
                                    tSecond = ConvertWrapCoordinates(tWidth, tHeight, tSize);
                                    if (WeightAt(ref tSecond, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache) == 255d)
                                    {
                                        return false;
                                    }
                                }
                                break;
                            case 1:
                                tX = Convert.ToInt16(lSizeNOffset.X + lParentSquare.X);
                                tY = Convert.ToInt16(lSizeNOffset.Y + (lParentSquare.Y - 1));
                                tWidth = Convert.ToInt16(lSizeNOffset.Width + (lParentSquare.X + lSizeNOffset.X));
                                tHeight = Convert.ToInt16(lSizeNOffset.Height + (lParentSquare.Y - 1 + lSizeNOffset.Y));
                                tSize = hMap.GetSize();
                                tFirst = ConvertWrapCoordinates(tX, tY, tSize);
                                if (WeightAt(ref tFirst, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache) == 255d)
                                {
                                    tSize = hMap.GetSize();
                                    tSecond = ConvertWrapCoordinates(tWidth, tHeight, tSize);
                                    if (WeightAt(ref tSecond, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache) == 255d)
                                    {
                                        return false;
                                    }
                                }
                                break;
                        }
                        break;
                    case 1:
                        switch (xDifference)
                        {
                            case -1:
                                tX = Convert.ToInt16(lSizeNOffset.Width + (lParentSquare.X - 1 + lSizeNOffset.X));
                                tY = Convert.ToInt16(lSizeNOffset.Height + (lParentSquare.Y + lSizeNOffset.Y));
                                tWidth = Convert.ToInt16(lSizeNOffset.X + (lParentSquare.X - 1));
                                tHeight = Convert.ToInt16(lSizeNOffset.Y + lParentSquare.Y);
                                tSize = hMap.GetSize();
                                tFirst = ConvertWrapCoordinates(tX, tY, tSize);
                                if (WeightAt(ref tFirst, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache) == 255d)
                                {
                                    tSize = hMap.GetSize();
                                    tSecond = ConvertWrapCoordinates(tWidth, tHeight, tSize);
                                    if (WeightAt(ref tSecond, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache) == 255d)
                                    {
                                        return false;
                                    }
                                }
                                break;
                            case 1:
                                tX = Convert.ToInt16(lSizeNOffset.X + lParentSquare.X);
                                tY = Convert.ToInt16(lSizeNOffset.Height + (lParentSquare.Y + lSizeNOffset.Y));
                                tWidth = Convert.ToInt16(lSizeNOffset.Width + (lParentSquare.X + lSizeNOffset.X));
                                tHeight = Convert.ToInt16(lSizeNOffset.Y + lParentSquare.Y);
                                tSize = hMap.GetSize();
                                tFirst = ConvertWrapCoordinates(tX, tY, tSize);
                                if (WeightAt(ref tFirst, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache) == 255d)
                                {
                                    tSize = hMap.GetSize();
                                    tSecond = ConvertWrapCoordinates(tWidth, tHeight, tSize);
                                    if (WeightAt(ref tSecond, ref lLandAffinitys, ref lLandStrengthModifiers, ref hMap, ref lUnit, includeUnits, resetCache) == 255d)
                                    {
                                        return false;
                                    }
                                }
                                break;
                        }
                        break;
                }
            }
        }

        // All three checks passed.
        return true;
    }

    /// <summary>
    /// Stops a unit from walking onto squares that hold path obstacles unless at least one square
    /// of its current footprint already holds one. For each square of the shifted footprint that
    /// has a path obstacle, the current footprint is scanned, and if all of it is free the move is
    /// refused. A 1x1 unit on a free square cannot step onto a path square, but a unit already on a
    /// path can.
    /// </summary>
    public static bool FreeOfPathObstacles(ref short xDiff, ref short yDiff, ref PointMap from, ref Profile myProfile, ref Map hMap)
    {
        // tPoint is the footprint origin at the current position; its MapKey is set, but only X
        // and Y are read below.
        PointMap tPoint = new PointMap();
        tPoint.X = Convert.ToInt16(myProfile.SizeNOffset.X + from.X);
        tPoint.Y = Convert.ToInt16(myProfile.SizeNOffset.Y + from.Y);
        tPoint.MapKey = hMap.Key;

        short cy;// For the 8 - the central is also done
        for (cy = Convert.ToInt16(tPoint.Y + yDiff); cy <= Convert.ToInt16(myProfile.SizeNOffset.Height + (yDiff + tPoint.Y - 1)); cy++)
        {
            short cx;
            for (cx = Convert.ToInt16(tPoint.X + xDiff); cx <= Convert.ToInt16(myProfile.SizeNOffset.Width + (xDiff + tPoint.X - 1)); cx++)
            {
                Node tMyNode;
                if (myProfile.Wrap == true)
                {
                    Size tSize = hMap.GetSize();
                    tMyNode = hMap.NodeAt(ConvertWrapCoordinates(cx, cy, tSize));
                }
                else
                {
                    tMyNode = hMap.NodeAt(cx, cy);
                }
                if (tMyNode.PathObstaclesHere.Count > 0)
                {
                    tCounter = 0;
                    short cy2;// For the Unit square to search for occurances of [existing] path obstacles
                    for (cy2 = Convert.ToInt16(tPoint.Y); cy2 <= Convert.ToInt16(myProfile.SizeNOffset.Height + (tPoint.Y - 1)); cy2++)
                    {
                        short cx2;
                        for (cx2 = Convert.ToInt16(tPoint.X); cx2 <= Convert.ToInt16(myProfile.SizeNOffset.Width + (tPoint.X - 1)); cx2++)
                        {
                            Node tempNode;
                            if (myProfile.Wrap == true)
                            {
                                Size tSize = hMap.GetSize();
                                tempNode = hMap.NodeAt(ConvertWrapCoordinates(cx2, cy2, tSize));
                            }
                            else
                            {
                                tempNode = hMap.NodeAt(cx2, cy2);
                            }
                            if (tempNode.PathObstaclesHere.Count == 0)
                            {
                                tCounter = tCounter + 1;
                            }
                        }
                    }
                    // Every square of the current footprint is free of path obstacles, so this
                    // move would step onto a path.
                    if (tCounter == myProfile.SizeNOffset.Width * myProfile.SizeNOffset.Height)
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Estimate of remaining cost: the Manhattan distance to the destination, or to its nearest
    /// wrapped copy when the map wraps, times lastG * 2.2, plus lastG, all scaled by pRatio * 7 +
    /// 1. With distance 4, lastG 10 and ratio 0 this gives 4 * 22 + 10 = 98. A ratio of 1
    /// multiplies that by 8 to 784, making H outweigh G.
    /// </summary>
    private static int Heuristic(ref Point A, ref Point destination, ref float pRatio, ref bool lWraps, ref Size lMapSize, float lastG)
    {
        if (lWraps == true)
        {
            Point wrappedDestination = BestWrapDestination(A, destination, lMapSize);
            return (int)(((Math.Abs(wrappedDestination.Y - A.Y) + Math.Abs(wrappedDestination.X - A.X)) * (lastG * (double)2.2f) + lastG) * (pRatio * 7d + 1d));
        }
        return (int)(((Math.Abs(destination.X - A.X) + Math.Abs(destination.Y - A.Y)) * (lastG * (double)2.2f) + lastG) * (pRatio * 7d + 1d));
    }

    /// <summary>
    /// Extra G for the turn a move makes, scaled by lCost, by extraCost / 128 and by pRatio + 1; an
    /// extraCost of 128 gives a factor of 1. Away from the start it compares the new step with the
    /// step that reached lFrom. On the start node it uses lInitialDir and a fixed table instead.
    /// Returns 0 when no case matches.
    /// </summary>
    private static int DifferentDirectionCost(ref PointMap lStart, ref byte lInitialDir, ref Node lFrom, ref PointMap lMoveTo, ref sbyte lCost, ref float pRatio, ref short lCurrentTransit, float extraCost)
    {

        moveToPoint.X = lMoveTo.X;
        moveToPoint.Y = lMoveTo.Y;

        // On a wrapping map a neighbour across the edge has a coordinate far from lFrom, and this
        // pulls it back to the adjacent value. With width 10, lFrom X 0 and lMoveTo X 9 give -1,
        // while lFrom X 9 and lMoveTo X 0 give 10.
        if (Math.Abs(lFrom.LocationSquare.X - lMoveTo.X) > 1)
        {
            if (lFrom.LocationSquare.X > lMoveTo.X)
            {
                moveToPoint.X = lFrom.LocationSquare.X + 1;
            }
            else
            {
                moveToPoint.X = lFrom.LocationSquare.X - 1;
            }
        }
        if (Math.Abs(lFrom.LocationSquare.Y - lMoveTo.Y) > 1)
        {
            if (lFrom.LocationSquare.Y > lMoveTo.Y)
            {
                moveToPoint.Y = lFrom.LocationSquare.Y + 1;
            }
            else
            {
                moveToPoint.Y = lFrom.LocationSquare.Y - 1;
            }
        }
        if (lFrom.LocationSquare != lStart)
        {
            // Stepping back onto the parent square costs lCost * 4, scaled.
            if (lFrom.GetParentSquare(lCurrentTransit).CPointMap.CPoint == moveToPoint)
            {
                return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
            }
            else
            {
                // moveToPoint plus turnX equals (moveTo - from) - (from - parent), the change
                // between the two steps. Its size summed over both axes is 0 when going straight
                // and 2 for a right-angle turn. Turning from east to north gives (0,-1) - (1,0),
                // so 1 + 1 = 2. With lCost 2, extraCost 64 and ratio 0, the cost is 2 * 0.5 * 8 *
                // 1 = 8.
                int turnX = lFrom.GetParentSquare(lCurrentTransit).X - lFrom.LocationSquare.X - lFrom.LocationSquare.X;
                int turnY = lFrom.GetParentSquare(lCurrentTransit).Y - lFrom.LocationSquare.Y - lFrom.LocationSquare.Y;
                return (int)(Convert.ToSingle(Math.Abs(moveToPoint.Y + turnY) + Math.Abs(moveToPoint.X + turnX)) * (extraCost * (1 / 128d)) * (lCost * 4d) * (pRatio + 1d));
            }
        }
        else
        {
            // From the start there is no previous step, so lInitialDir selects a table; 1 to 8 run
            // N, NE, E, SE, S, SW, W, NW, as the case comments mark. The move's X and Y offsets
            // pick a cell, mostly lCost * 4 times 1 to 4. One cell per table instead uses
            // sign-clamped lCost times pRatio * extraCost, without the /128 scale.
            switch (lInitialDir)
            {
                case 0: // first step... irrelevant just return the total % distance
                    return (int)((pRatio + 1d) * (extraCost * (1 / 128d)));
                case 1: // N
                    switch (moveToPoint.X - lFrom.LocationSquare.X)
                    {
                        case -1: // point is WEST
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 4d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                            }
                            break;
                        case 0: // same column
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                            }
                            break;
                        case 1: // east
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                // This cell uses lCost alone, without the factor of 4.
                                case 0: return (int)((pRatio + 1d) * (extraCost * (1 / 128d)) * lCost);
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                            }
                            break;
                    }
                    break;
                case 2: // NE
                    switch (moveToPoint.X - lFrom.LocationSquare.X)
                    {
                        case -1: // point is WEST
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 4d * (pRatio + 1d));
                            }
                            break;
                        case 0: // same column
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                            }
                            break;
                        case 1: // east
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                // Math.Max and Math.Min clamp lCost to -1..1, so a turning cost of
                                // 3 gives 1 * pRatio * extraCost.
                                case -1: return (int)(Math.Max((sbyte)-1, Math.Min((sbyte)1, lCost)) * ((double)pRatio * extraCost));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                            }
                            break;
                    }
                    break;
                case 3: // E
                    switch (moveToPoint.X - lFrom.LocationSquare.X)
                    {
                        case -1: // point is west
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                            }
                            break;
                        case 0: // same column
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(Math.Max((sbyte)-1, Math.Min((sbyte)1, lCost)) * ((double)pRatio * extraCost));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 4d * (pRatio + 1d));
                            }
                            break;
                        case 1: // east
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                            }
                            break;
                    }
                    break;
                case 4: // SE
                    switch (moveToPoint.X - lFrom.LocationSquare.X)
                    {
                        case -1: // point is west
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(Math.Max((sbyte)-1, Math.Min((sbyte)1, lCost)) * ((double)pRatio * extraCost));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                            }
                            break;
                        case 0: // same column
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                            }
                            break;
                        case 1: // east
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 4d * (pRatio + 1d));
                            }
                            break;
                    }
                    break;
                case 5: // S
                    switch (moveToPoint.X - lFrom.LocationSquare.X)
                    {
                        case -1: // point is west
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 0: return (int)(Math.Max((sbyte)-1, Math.Min((sbyte)1, lCost)) * ((double)pRatio * extraCost));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                            }
                            break;
                        case 0: // same column
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                            }
                            break;
                        case 1: // east
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 4d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                            }
                            break;
                    }
                    break;
                case 6: // SW
                    switch (moveToPoint.X - lFrom.LocationSquare.X)
                    {
                        case -1: // point is west
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 1: return (int)(Math.Max((sbyte)-1, Math.Min((sbyte)1, lCost)) * ((double)pRatio * extraCost));
                            }
                            break;
                        case 0: // same column
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                            }
                            break;
                        case 1: // east
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 4d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                            }
                            break;
                    }
                    break;
                case 7: // W
                    switch (moveToPoint.X - lFrom.LocationSquare.X)
                    {
                        case -1: // point is west
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                            }
                            break;
                        case 0: // same column
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 4d * (pRatio + 1d));
                                case 1: return (int)(Math.Max((sbyte)-1, Math.Min((sbyte)1, lCost)) * ((double)pRatio * extraCost));
                            }
                            break;
                        case 1: // east
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                            }
                            break;
                    }
                    break;
                case 8: // NW
                    switch (moveToPoint.X - lFrom.LocationSquare.X)
                    {
                        case -1: // point is west
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 4d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                            }
                            break;
                        case 0: // same column
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 3d * (pRatio + 1d));
                                case 1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                            }
                            break;
                        case 1: // east
                            switch (moveToPoint.Y - lFrom.LocationSquare.Y)
                            {
                                case -1: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * 2d * (pRatio + 1d));
                                case 0: return (int)(lCost * 4d * (extraCost * (1 / 128d)) * (pRatio + 1d));
                                case 1: return (int)(Math.Max((sbyte)-1, Math.Min((sbyte)1, lCost)) * ((double)pRatio * extraCost));
                            }
                            break;
                    }
                    break;
            }
        }
        // Reached for an lInitialDir above 8 or for a move offset with no matching case.
        return 0;
    }

    /// <summary>
    /// Returns true when sight passes through square X,Y and false when it is blocked. Land the
    /// profile marks as a sight obstacle blocks, but overriding obstacles of other qualifying units
    /// take over when present, deciding by majority. Results are cached on the node and flagged
    /// CleanMe, and as in WeightAt the cache is not keyed by includeUnits or unit.
    /// </summary>
    public static bool SightAt(ref short X, ref short Y, ref bool[] lSightAffinitys, ref Map lMap, ref cUnit lMyUnit, bool includeUnits, bool resetCache)
    {
        var here = lMap.NodeAt(X, Y);
        if (resetCache == true) { here.SightAtIsCached = false; }

        if (here.SightAtIsCached == true)
        {
            return here.CachedSightAt;
        }

        bool preBlockCheck;
        // A node whose LocationSquare.X is -1 is treated as blocking sight.
        if (here.LocationSquare.X != -1)
        {
            short tLandValue = here.LandType;
            // lSightAffinitys true marks a land type as a sight obstacle; land type -1 does not
            // block.
            if (tLandValue == -1 || lSightAffinitys[tLandValue] != true)
            {
                preBlockCheck = true;
            }
            else
            {
                preBlockCheck = false;
            }
        }
        else
        {
            preBlockCheck = false;
        }
        // isClear ends true only when qualifying obstacles were found and all have land type -1. A
        // -1 obstacle sets it only while both counts are 0, and any typed obstacle resets it to
        // false.
        bool isClear = false;
        blockingCount = 0;
        clearCount = 0;
        short loop;

        if (includeUnits == true)
        {
            foreach (var currentUnit in here.UnitObstaclesHere)
            {
                if (currentUnit != lMyUnit && currentUnit.SelfObstacle.IsOn == true && currentUnit.WithWhichProfileKey != -1 && !currentUnit.SelfObstacle.AddNotOverride)
                {
                    if (currentUnit.SelfObstacle.LandType == -1)
                    {
                        if (blockingCount == 0 && (clearCount == 0))
                        {
                            isClear = true;
                            //If no unit with a land type is found -1 land types are clear.
                        }
                    }
                    else
                    {
                        isClear = false;
                        // A typed obstacle blocks if its land type is a sight obstacle for this
                        // profile; otherwise it votes clear.
                        if (lSightAffinitys[currentUnit.SelfObstacle.LandType] == true)
                        {
                            blockingCount = (short)(blockingCount + 1);
                        }
                        else
                        {
                            clearCount = (short)(clearCount + 1);
                        }
                    }
                }
            }
            foreach (var currentUnit in here.PathObstaclesHere)
            {
                if (currentUnit != lMyUnit && currentUnit.PathedObstacle.IsOn == true && currentUnit.PathedObstacle.Priority >= lMyUnit.PathedObstacle.Priority && currentUnit.WithWhichProfileKey != -1 && !currentUnit.PathedObstacle.AddNotOverride)
                {
                    if (currentUnit.PathedObstacle.LandType == -1)
                    {
                        if (blockingCount == 0 && (clearCount == 0))
                        {
                            isClear = true;
                        }
                    }
                    else
                    {
                        isClear = false;
                        if (lSightAffinitys[currentUnit.PathedObstacle.LandType] == true)
                        {
                            blockingCount = (short)(blockingCount + 1);
                        }
                        else
                        {
                            clearCount = (short)(clearCount + 1);
                        }
                    }
                }
            }
            if (isClear == true)
            {
                here.SightAtIsCached = true;
                here.CachedSightAt = true;
                here.CleanMe = true;
                return true;
            }
            // loop is 1 exactly when some obstacle blocks, so the vote below runs whenever any
            // typed obstacle was counted.
            if (blockingCount > 0)
            {
                loop = 1;
            }
            else
            {
                loop = 0;
            }
        }
        else
        {
            loop = 0;
        }
        if (clearCount > 0 || loop == 1)
        {
            // Ties block: 2 blocking and 2 clear return false, while 1 blocking and 2 clear return
            // true.
            if (blockingCount >= clearCount)
            {
                here.SightAtIsCached = true;
                here.CachedSightAt = false;
                here.CleanMe = true;
                return false;
            }
            else
            {
                here.SightAtIsCached = true;
                here.CachedSightAt = true;
                here.CleanMe = true;
                return true;
            }
        }
        else
        {
            // No typed obstacles were counted, so the land's own result stands.
            here.SightAtIsCached = true;
            here.CachedSightAt = preBlockCheck;
            here.CleanMe = true;
            return preBlockCheck;
        }
    }

    /// <summary>
    /// Walks the straight line from A, shifted by the footprint offset, toward B, testing each
    /// square with SightAt except B itself, and returns B when nothing blocks. On a block it
    /// returns the blocked square in OneStep mode and otherwise the square before it. Different
    /// maps, or a start already at B, return the shifted start. Mode Off with both ends on the map
    /// returns B without walking.
    /// </summary>
    public static PointMap SightFailsAt(ref PointMap A, ref PointMap B, ref bool[] lMySightObstacles, ref Rectangle lSizeNOffset, ref cUnit lMyUnit, ref Profile.eLOSFailing LOSFailMode, bool includeUnits, bool resetCache)
    {
        // Cloned, so moving the result does not change A.
        PointMap start = (PointMap)A.Clone();
        start.X = Convert.ToInt16(lSizeNOffset.X + A.X);
        start.Y = Convert.ToInt16(lSizeNOffset.Y + A.Y);

        PointMap finish = B;
        if (A.MapKey != finish.MapKey)
        {
            return start;
        }
        if (start.X == finish.X && start.Y == B.Y)
        {
            return start;
        }

        Map tMap = null;
        tMap = (Map)mPFO.Maps[A.MapKey];

        // In Off mode with an end off the map, the line is still walked.
        if (LOSFailMode == Profile.eLOSFailing.Off && B.X >= 0 && B.X < tMap.GetSize().Width && B.Y >= 0 && B.Y < tMap.GetSize().Height && start.X >= 0 && start.X < tMap.GetSize().Width && start.Y >= 0 && start.Y < tMap.GetSize().Height)
        {
            return B;
        }

        //The difference from current location to the end point on the X
        short xDist = (short)Math.Abs(B.X - start.X);
        short yDist = (short)Math.Abs(B.Y - start.Y);
        //This is to calculate how far from integer coords we are as we move directly between 2 points that are not in a line vertically or horizontally.
        float v = 0;
        float pOne;
        float pTwo;

        // Steps one square at a time along the axis with the larger spread while v accumulates the
        // slope on the other axis; Convert.ToInt16 rounds half to even. From (0,0) to (4,2) the
        // slope is 0.5, and the squares tested are (0,0), (1,0), (2,1) and (3,2), since 0.5 rounds
        // to 0 and 1.5 rounds to 2.
        if (xDist > yDist)
        {
            //X is the larger spread between the 2 points so loop X
            if (B.X > start.X)
            {
                pOne = 1;
            }
            else
            {
                pOne = -1;
            }
            pTwo = (float)((B.Y - start.Y) / (double)xDist);
            short fromX = start.X;
            while (fromX != B.X)
            {
                short sightY = Convert.ToInt16(start.Y + v);
                if (!SightAt(ref fromX, ref sightY, ref lMySightObstacles, ref tMap, ref lMyUnit, includeUnits, resetCache))
                {
                    if (LOSFailMode == Profile.eLOSFailing.OneStep)
                    {
                        start.Y = Convert.ToInt16(start.Y + v);
                        //returns the last point to sight it from 
                        start.X = fromX;
                    }
                    else
                    {
                        // The result steps back one square only when the walk has left the first
                        // square and v is nonzero. Otherwise the shifted start is returned
                        // unchanged.
                        if (fromX != start.X && v != 0)
                        {
                            start.Y = Convert.ToInt16(start.Y + v - pTwo);
                            start.X = Convert.ToInt16(fromX - pOne);
                        }
                    }
                    return start;
                }
                v = v + pTwo;
                fromX = (short)(Convert.ToInt16(pOne) + fromX);
            }
        }
        else if (xDist < yDist)
        {
            //Y is the larger spread so loop Y
            if (B.Y > start.Y)
            {
                pOne = 1;
            }
            else
            {
                pOne = -1;
            }
            // Same walk with the axes swapped, Y having the longer spread.
            pTwo = (float)((B.X - start.X) / (double)yDist);
            short fromY = start.Y;
            while (fromY != B.Y)
            {
                short sightX = Convert.ToInt16(start.X + v);
                if (!SightAt(ref sightX, ref fromY, ref lMySightObstacles, ref tMap, ref lMyUnit, includeUnits, resetCache))
                {
                    if (LOSFailMode == Profile.eLOSFailing.OneStep)
                    {
                        start.X = Convert.ToInt16(start.X + v);
                        start.Y = fromY;
                    }
                    else
                    {
                        if (fromY != start.Y && v != 0)
                        {
                            start.X = Convert.ToInt16(start.X + v - pTwo);
                            start.Y = Convert.ToInt16(fromY - pOne);
                        }
                    }
                    return start;
                }
                v = v + pTwo;
                fromY = (short)(Convert.ToInt16(pOne) + fromY);
            }
        }
        else if (xDist == yDist)
        {
            // Equal spreads: both axes move by one each step, with pTwo as the Y step and v
            // tracking the Y offset.
            if (B.X > start.X)
            {
                pOne = 1;
            }
            else
            {
                pOne = -1;
            }
            if (B.Y > start.Y)
            {
                pTwo = 1;
            }
            else
            {
                pTwo = -1;
            }
            short fromX = start.X;
            while (fromX != B.X)
            {
                short sightY = Convert.ToInt16(start.Y + v);
                if (!SightAt(ref fromX, ref sightY, ref lMySightObstacles, ref tMap, ref lMyUnit, includeUnits, resetCache))
                {
                    if (LOSFailMode == Profile.eLOSFailing.OneStep)
                    {
                        start.Y = Convert.ToInt16(start.Y + v);
                        //returns the last point to sight it from 
                        start.X = fromX;
                    }
                    else
                    {
                        if (fromX != start.X && v != 0)
                        {
                            start.Y = Convert.ToInt16(start.Y + v - pTwo);
                            start.X = Convert.ToInt16(fromX - pOne);
                        }
                    }
                    return start;
                }
                v = v + pTwo;
                fromX = (short)(Convert.ToInt16(pOne) + fromX);
            }
        }
        // The line reached B without a block.
        return B;
    }

    /// <summary>
    /// Cost between transitions A and B, memoised on A: IsCached and Cache are parallel lists, and
    /// B's position in IsCached indexes its distance in Cache. Without lGuaranteed the cost is a
    /// straight-line estimate. With it, a real FindPath runs from A to B under the profile key in
    /// guaranteedProfile, and an unreachable target costs ushort.MaxValue. BestTransitionWays
    /// clears these caches when it finishes.
    /// </summary>
    private static ushort TransitionDistance(ref Transition A, ref Transition B, ref bool lDiagonalTraveller, ref bool lWrap, ref Size mapSize, bool lGuaranteed, ref ushort guaranteedProfile, ref cUnit lUnit)
    {
        // IndexOf returns -1 when B has not been cached yet.
        var tId = Convert.ToInt16(A.IsCached.IndexOf(B));
        if (tId != -1)
        {
            return A.Cache[tId];
        }

        // tNoKeys stays null, so CleanMap below records no map key.
        List<ushort> tNoKeys = null;
        if (lGuaranteed == false)
        {
            ushort tDistance;
            if (lWrap == false)
            {
                // Diagonal travellers pay the larger axis gap and others pay the sum: from (2,3)
                // to (7,5) that is max(5, 2) = 5 against 5 + 2 = 7.
                if (lDiagonalTraveller == true)
                {
                    tDistance = Convert.ToUInt16(Math.Max(Math.Abs(A.Location.X - B.Location.X), Math.Abs(A.Location.Y - B.Location.Y)));
                }
                else
                {
                    tDistance = Convert.ToUInt16(Math.Abs(A.Location.X - B.Location.X) + Math.Abs(A.Location.Y - B.Location.Y));
                }
            }
            else
            {
                Point destination = B.Location.CPoint;
                // On a wrapping map the gap is measured to the nearest wrapped copy of B.
                Point goalP = BestWrapDestination(A.Location.CPoint, destination, mapSize);
                if (lDiagonalTraveller == true)
                {
                    tDistance = Convert.ToUInt16(Math.Max(Math.Abs(A.Location.X - goalP.X), Math.Abs(A.Location.Y - goalP.Y)));
                }
                else
                {
                    tDistance = Convert.ToUInt16(Math.Abs(A.Location.Y - goalP.Y) + Math.Abs(A.Location.X - goalP.X));
                }
            }
            A.IsCached.Add(B);
            A.Cache.Add(tDistance);
            return tDistance;
        }
        else
        {
            Rectangle lZone = new Rectangle();
            // The nested search ignores transitions and zones. It sets mPFO to the same object and
            // refills pathsTried and node state, which is why each branch below cleans the end map
            // and clears pathsTried.
            AStarPath lPath = FindPath(ref mPFO, A.Location, B.Location, Convert.ToInt16(guaranteedProfile), ref lUnit, false, lZone, true, null);
            Node B2;
            // B2 is the node where the nested path ended, read from that path's own map.
            B2 = ((Map)mPFO.Maps[lPath.Item(Convert.ToInt16(lPath.Count - 1)).MapKey]).NodeAt(lPath.Item(Convert.ToInt16(lPath.Count - 1)));
            if (B2.LocationSquare == B.Location)
            {
                // B was reached, so the cost is B2's G for its last transit, capped at
                // ushort.MaxValue.
                pathG = B2.GetG(B2.LastUncleanTransit());
                Map tPathEndMap = (Map)mPFO.Maps[lPath.Item(Convert.ToInt16(lPath.Count - 1)).MapKey];
                CleanMap(ref tPathEndMap, ref tNoKeys);
                pathsTried.Clear();
                A.IsCached.Add(B);
                A.Cache.Add((ushort)Math.Min(ushort.MaxValue, pathG));
                return (ushort)Math.Min(ushort.MaxValue, pathG);
            }
            else if (A.FakeWaypoint == true)
            {
                Map tPathEndMap = (Map)mPFO.Maps[lPath.Item(Convert.ToInt16(lPath.Count - 1)).MapKey];
                CleanMap(ref tPathEndMap, ref tNoKeys);
                pathsTried.Clear();
                A.IsCached.Add(B);
                A.Cache.Add(ushort.MaxValue);
                return ushort.MaxValue;
            }
            else if (lPath.Count > 1 && B.FakeWaypoint == true)
            {
                // A fake B that was not reached, with a path longer than one point, costs the G
                // plus remaining H of the end node, so it still gets a finite cost.
                pathG = B2.GetG(B2.LastUncleanTransit()) + B2.GetH(B2.LastUncleanTransit());
                Map tPathEndMap = (Map)mPFO.Maps[lPath.Item(Convert.ToInt16(lPath.Count - 1)).MapKey];
                CleanMap(ref tPathEndMap, ref tNoKeys);
                pathsTried.Clear();
                A.IsCached.Add(B);
                A.Cache.Add((ushort)Math.Min(ushort.MaxValue, pathG));
                return (ushort)Math.Min(ushort.MaxValue, pathG);
            }
            else
            {
                //This means that it could not path to the primary waypoint from the second fake waypoint.
                Map tPathEndMap = (Map)mPFO.Maps[lPath.Item(Convert.ToInt16(lPath.Count - 1)).MapKey];
                CleanMap(ref tPathEndMap, ref tNoKeys);
                pathsTried.Clear();
                A.IsCached.Add(B);
                A.Cache.Add(ushort.MaxValue);
                return ushort.MaxValue;
            }
        }
    }

    /// <summary>
    /// Steps a transition takes. In guaranteed mode the count is multiplied by LastLoneDirtyG, the
    /// single-step cost FindPath last recorded for the transition's square, capped at
    /// short.MaxValue. Three steps with a dirty G of 20 give 60.
    /// </summary>
    private static short TransitionSteps(ref Transition lTransition, ref bool lGuaranteed)
    {
        if (lGuaranteed == false)
        {
            return lTransition.Steps;
        }
        else
        {
            int tDirtyG = ((Map)mPFO.Maps[lTransition.Location.MapKey]).NodeAt(lTransition.Location).LastLoneDirtyG;
            return (short)Math.Min(short.MaxValue, lTransition.Steps * tDirtyG);
        }
    }

    /// <summary>
    /// Chooses, for each consecutive pair of waypoints, the cheapest chain of transition pairs
    /// linking them, and returns the chains joined into one list, or null when nothing was chosen.
    /// The list is read in pairs of entry and exit. Each intermediate waypoint adds the same fake
    /// transition twice so that the pairing holds. A chain is kept only if it beats the cost of
    /// going straight between the two waypoints.
    /// </summary>
    private static List<Transition> BestTransitionWays(ref List<PointMap> lWayPoints, ref short unitSize, ref bool lDiagonalTraveller, ref bool lWrap, ref bool lGuaranteed, ref Profile guaranteedProfile, ref cUnit lUnit, ref byte[] affinityWeights, ref float[] strengthMods, ref Profile.AllowedDirs[] allowedDirections)
    {
        //cycle through all combinations, remove ones with obstacles, dead land types and ones with no backward or forward connections... return the best solution

        Transition tA = null;
        Transition tB = null;
        List<Transition> best = new List<Transition>();
        short fakeIterator = 0;
        // fakeIterator walks the legs, pairing waypoint i with waypoint i + 1 for i up to Count -
        // 2.
        while (fakeIterator <= Convert.ToInt16(lWayPoints.Count - 2))
        {
            // The baseline stays int.MaxValue when the two waypoints lie on different maps, so any
            // chain that reaches the second waypoint beats it.
            int tFakeBestG = int.MaxValue;
            Transition tF1 = new Transition(ref mPFO, 0, "");
            tF1.Location = lWayPoints[fakeIterator];
            tF1.FakeWaypoint = true;
            Transition tF2 = new Transition(ref mPFO, 0, "");
            tF2.Location = lWayPoints[fakeIterator + 1];
            tF2.FakeWaypoint = true;

            cMap tMapDetermine = mPFO.Maps[tF1.Location.MapKey];
            Map tMapA = CChild(ref tMapDetermine);

            if (tF1.Location.MapKey == tF2.Location.MapKey)
            {
                ushort tFakeProfileKey = guaranteedProfile.Key;
                Size tSize = tMapA.GetSize();
                // A guaranteed distance, which runs a nested search, is used only when more than
                // one transition exists; otherwise the straight-line estimate sets the baseline.
                if (mPFO.Transitions.Count > 1)
                {
                    tFakeBestG = TransitionDistance(ref tF1, ref tF2, ref lDiagonalTraveller, ref lWrap, ref tSize, lGuaranteed, ref tFakeProfileKey, ref lUnit);
                }
                else
                {
                    tFakeBestG = TransitionDistance(ref tF1, ref tF2, ref lDiagonalTraveller, ref lWrap, ref tSize, false, ref tFakeProfileKey, ref lUnit);
                }
            }
            // tSolutionsForwards holds every usable (entry, exit) pair. tSolutionsReturn holds
            // chains that start on the first waypoint's map, and tSolutionDistances at the same
            // indexes gives their cost so far.
            var tSolutionsForwards = new List<List<Transition>>();
            var tSolutionsReturn = new List<List<Transition>>();
            List<int> tSolutionDistances = new List<int>();
            int tBestDistance = tFakeBestG;
            // Index into tSolutionsReturn of the best complete chain, or -1 while none beats the
            // baseline.
            int tFakeBestKey = -1;
            foreach (Transition localTransA in mPFO.Transitions.Values)
            {
                tA = localTransA;
                foreach (Transition localTransB in mPFO.Transitions.Values)
                {
                    // A pair qualifies when: the two transitions differ; the first is not Leave
                    // mode and the second is not Enter mode; they transit on the same value or
                    // either uses -1; both allow a unit of this width; both are on their maps; and
                    // both footprints are free with units included and caches reset.
                    tB = localTransB;
                    //exit only return or enter only forwards
                    if (tA != tB && tA.Mode != Transition.eMode.Leave && tB.Mode != Transition.eMode.Enter && (tA.TransitsOn == tB.TransitsOn || tA.TransitsOn == -1 || tB.TransitsOn == -1) && tA.AllowedSize >= unitSize && tB.AllowedSize >= unitSize)
                    {
                        cMap tOnMapA = mPFO.Maps[tA.Location.MapKey];
                        if (tA.OnAMap(ref tOnMapA) == true)
                        {
                            cMap tOnMapB = mPFO.Maps[tB.Location.MapKey];
                            if (tB.OnAMap(ref tOnMapB) == true)
                            {
                                cMap tObstacleMapA = mPFO.Maps[tA.Location.MapKey];
                                Map tFreeMapA = CChild(ref tObstacleMapA);
                                Profile tProfileA = guaranteedProfile;
                                bool tWrapA = tProfileA.Wrap;
                                bool tDiagonalA = tProfileA.DiagonalTraveller;
                                Rectangle tOffsetA = tProfileA.SizeNOffset;
                                PointMap aPoint = tA.Location;
                                if (FreeOfObstacles(0, 0, ref aPoint, ref tOffsetA, ref tDiagonalA, ref tWrapA, ref affinityWeights, ref strengthMods, ref allowedDirections, ref tFreeMapA, ref lUnit, true, true) == true)
                                {
                                    cMap tObstacleMapB = mPFO.Maps[tB.Location.MapKey];
                                    Map tFreeMapB = CChild(ref tObstacleMapB);
                                    Profile tProfileB = guaranteedProfile;
                                    bool tWrapB = tProfileB.Wrap;
                                    bool tDiagonalB = tProfileB.DiagonalTraveller;
                                    Rectangle tOffsetB = tProfileB.SizeNOffset;
                                    PointMap bPoint = tB.Location;
                                    if (FreeOfObstacles(0, 0, ref bPoint, ref tOffsetB, ref tDiagonalB, ref tWrapB, ref affinityWeights, ref strengthMods, ref allowedDirections, ref tFreeMapB, ref lUnit, true, true) == true)
                                    {
                                        tSolutionsForwards.Add(new List<Transition>());
                                        tSolutionsForwards[tSolutionsForwards.Count - 1].Add(tA);
                                        tSolutionsForwards[tSolutionsForwards.Count - 1].Add(tB);
                                        // A pair whose entry lies on the first waypoint's map can
                                        // start a chain: waypoint to entry, plus the steps of both
                                        // transitions.
                                        if (tA.Location.MapKey == tF1.Location.MapKey)
                                        {
                                            cMap tMapDetermineA = mPFO.Maps[tF1.Location.MapKey];
                                            tMapA = CChild(ref tMapDetermineA);
                                            ushort tKeyA = guaranteedProfile.Key;
                                            Size tSizeA = tMapA.GetSize();
                                            // tStartPart already includes tB's steps, so adding
                                            // tA's steps below gives the full cost of reaching and
                                            // crossing the pair.
                                            int tStartPart = TransitionDistance(ref tF1, ref tA, ref lDiagonalTraveller, ref lWrap, ref tSizeA, lGuaranteed, ref tKeyA, ref lUnit) + TransitionSteps(ref tB, ref lGuaranteed);
                                            tDist = TransitionSteps(ref tA, ref lGuaranteed) + tStartPart;
                                            // Only chains cheaper than the best complete route so
                                            // far are kept, which prunes both this list and the
                                            // join phase.
                                            if (tDist < tBestDistance)
                                            {
                                                tSolutionsReturn.Add(new List<Transition>());
                                                tSolutionsReturn[tSolutionsReturn.Count - 1].Add(tA);
                                                tSolutionsReturn[tSolutionsReturn.Count - 1].Add(tB);
                                                tSolutionDistances.Add(tDist);
                                                // If the exit is already on the second waypoint's
                                                // map, the chain can finish by adding the distance
                                                // from the exit to that waypoint.
                                                if (tB.Location.MapKey == tF2.Location.MapKey)
                                                {
                                                    cMap tMapDetermineB = mPFO.Maps[tF2.Location.MapKey];
                                                    tMapA = CChild(ref tMapDetermineB);
                                                    ushort tKeyB = guaranteedProfile.Key;
                                                    Size tSizeB = tMapA.GetSize();
                                                    tPTwo = TransitionDistance(ref tB, ref tF2, ref lDiagonalTraveller, ref lWrap, ref tSizeB, lGuaranteed, ref tKeyB, ref lUnit) + tDist;
                                                    if (tPTwo < tBestDistance)
                                                    {
                                                        tBestDistance = tPTwo;
                                                        tFakeBestKey = tSolutionDistances.Count - 1;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Extends chains by appending forward pairs. tSolutionsReturn grows inside the loop,
            // and the do-while re-reads its Count, so new chains get extended too. Growth stops
            // because each new chain must beat the current best and may not reuse a transition it
            // already holds.
            var y = 0;
            if (0 < tSolutionsReturn.Count)
            {
                do
                {
                    var x = 0;
                    if (0 < tSolutionsForwards.Count)
                    {
                        do
                        {
                            // A join needs the chain's last exit and the pair's entry on the same
                            // map.
                            if (tSolutionsReturn[y][tSolutionsReturn[y].Count - 1].Location.MapKey == tSolutionsForwards[x][0].Location.MapKey && !tSolutionsReturn[y].Contains(tSolutionsForwards[x][0]) && !tSolutionsReturn[y].Contains(tSolutionsForwards[x][1]))
                            {
                                cMap tMapDetermineG = mPFO.Maps[tSolutionsForwards[x][0].Location.MapKey];
                                tMapA = CChild(ref tMapDetermineG);
                                joinedDistance = tSolutionDistances[y];
                                ushort tKeyG = guaranteedProfile.Key;
                                Size tSizeG = tMapA.GetSize();
                                Transition tForwardStart = tSolutionsForwards[x][0];
                                Transition tReturnEnd = tSolutionsReturn[y][tSolutionsReturn[y].Count - 1];
                                Transition tForwardEnd = tSolutionsForwards[x][1];
                                // The joined cost is the previous chain cost, plus the gap from
                                // its last exit to the pair's entry, plus the steps of both new
                                // transitions.
                                int tJoinPart = TransitionDistance(ref tReturnEnd, ref tForwardStart, ref lDiagonalTraveller, ref lWrap, ref tSizeG, lGuaranteed, ref tKeyG, ref lUnit) + TransitionSteps(ref tForwardEnd, ref lGuaranteed);
                                joinedDistance = TransitionSteps(ref tForwardStart, ref lGuaranteed) + tJoinPart + joinedDistance;
                                if (joinedDistance < tBestDistance)
                                {
                                    tSolutionsReturn.Add(new List<Transition>());
                                    tSolutionsReturn[tSolutionsReturn.Count - 1].AddRange(tSolutionsReturn[y]);
                                    tSolutionsReturn[tSolutionsReturn.Count - 1].AddRange(tSolutionsForwards[x]);
                                    tSolutionDistances.Add(joinedDistance);
                                    var r = tSolutionsReturn[tSolutionsReturn.Count - 1];
                                    // The extended chain ends on the second waypoint's map, so it
                                    // can be finished and compared with the best.
                                    if (r[r.Count - 1].Location.MapKey == tF2.Location.MapKey)
                                    {
                                        cMap tMapDetermineO = mPFO.Maps[tF2.Location.MapKey];
                                        tMapA = CChild(ref tMapDetermineO);
                                        ushort tKeyO = guaranteedProfile.Key;
                                        Size tSizeO = tMapA.GetSize();
                                        var trans = r[r.Count - 1];
                                        joinedToEndDistance = tSolutionDistances[tSolutionDistances.Count - 1] + TransitionDistance(ref trans, ref tF2, ref lDiagonalTraveller, ref lWrap, ref tSizeO, lGuaranteed, ref tKeyO, ref lUnit);
                                        if (joinedToEndDistance < tBestDistance)
                                        {
                                            tBestDistance = joinedToEndDistance;
                                            tFakeBestKey = tSolutionDistances.Count - 1;
                                        }
                                    }
                                }
                            }
                            x = x + 1;
                        } while (x < tSolutionsForwards.Count);
                    }
                    y = y + 1;
                } while (y < tSolutionsReturn.Count);
            }

            // From the second leg on, the waypoint between legs is added twice as a fake
            // transition, keeping the pair structure FindPath reads two at a time.
            if (fakeIterator > 0)
            {
                Transition tFake = new Transition(ref mPFO, 0, "");
                tFake.FakeWaypoint = true;
                tFake.Location = lWayPoints[fakeIterator];
                best.Add(tFake);
                best.Add(tFake);
            }
            // A leg with no chosen chain adds nothing, so that leg is searched straight to its
            // next waypoint.
            if (tFakeBestKey != -1)
            {
                best.AddRange(tSolutionsReturn[tFakeBestKey]);
            }
            fakeIterator = (short)(fakeIterator + 1);
        }
        //Removal of the cache for both the transitions
        foreach (Transition localTransA in mPFO.Transitions.Values)
        {
            // The cached distances depend on this call's settings, so they are emptied and a later
            // call starts fresh.
            tA = localTransA;
            tA.IsCached.Clear();
            tA.Cache.Clear();
        }

        // null tells FindPath to search without transitions.
        if (best.Count == 0)
        {
            return null;
        }
        else
        {
            return best;
        }
    }

    /// <summary>
    /// Tests whether lPointMap, shifted by the profile's footprint offset, lies on lMap; with no
    /// profile a 1x1 footprint at offset 0 is used. A wrapping map needs only the footprint origin
    /// on the map, while a non-wrapping map needs the whole footprint on it. With width 10, X 8,
    /// offset 0 and footprint width 3, 8 - 1 + 0 + 3 = 10 is not below 10, so the X test fails
    /// without wrap and passes with it.
    /// </summary>
    private static bool WithinMap(ref Map lMap, ref PointMap lPointMap, ref Profile lProfile, bool lWrap)
    {
        Profile tProfile = lProfile;
        Rectangle tRect = new Rectangle();
        if (tProfile != null)
        {
            tRect = tProfile.SizeNOffset;
        }
        else
        {
            tRect.X = 0;
            tRect.Y = 0;
            tRect.Width = 1;
            tRect.Height = 1;
        }
        if (lWrap == true)
        {
            Size tSourceSize;
            int tDestWrappedX = lPointMap.X;
            if (tRect.X + tDestWrappedX >= 0)
            {
                tSourceSize = lMap.GetSize();
                if (lPointMap.X + tRect.X < tSourceSize.Width)
                {
                    int tDestWrappedY = lPointMap.Y;
                    if (tRect.Y + tDestWrappedY >= 0)
                    {
                        tSourceSize = lMap.GetSize();
                        if (lPointMap.Y + tRect.Y < tSourceSize.Height)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        else
        {
            int tDestWrappedX = lPointMap.X;
            if (tRect.X + tDestWrappedX >= 0)
            {
                Size tSourceSize = lMap.GetSize();
                if (lPointMap.X - 1 + tRect.X + tRect.Width < tSourceSize.Width)
                {
                    int tDestWrappedY = lPointMap.Y;
                    if (tRect.Y + tDestWrappedY >= 0)
                    {
                        tSourceSize = lMap.GetSize();
                        if (lPointMap.Y - 1 + tRect.Y + tRect.Height < tSourceSize.Height)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Visits every node of lMap and calls Clean on those flagged CleanMe by WeightAt, SightAt or
    /// the search. It then records the map's key in lMapKeysUsedList when one is given, which
    /// FindPath uses to clean each map only once per search.
    /// </summary>
    private static void CleanMap(ref Map lMap, ref List<ushort> lMapKeysUsedList)
    {
        short x;
        short y = 0;
        Size tSize;
        tSize = lMap.GetSize();
        while (y <= Convert.ToInt16(tSize.Height - 1))
        {
            x = 0;
            tSize = lMap.GetSize();
            while (x <= Convert.ToInt16(tSize.Width - 1))
            {
                if (lMap.NodeAt(x, y).CleanMe == true)
                {
                    lMap.NodeAt(x, y).Clean();
                }
                x = (short)(x + 1);
                tSize = lMap.GetSize();
            }
            y = (short)(y + 1);
            tSize = lMap.GetSize();
        }
        if (lMapKeysUsedList != null)
        {
            lMapKeysUsedList.Add(lMap.Key);
        }
    }
    /// <summary>
    /// Casts the stored base type to Profile; casting an object that is not a Profile throws
    /// InvalidCastException.
    /// </summary>
    private static Profile CChild(ref cProfile value)
    {
        return (Profile)value;
    }
    /// <summary>
    /// Same cast, from cMap to Map.
    /// </summary>
    private static Map CChild(ref cMap value)
    {
        return (Map)value;
    }

    /// <summary>
    /// Finds a path for lUnit from lStart to lDestination under profile lProfileKey, optionally
    /// confined to withinZone and routed through lWayPoints and transitions. Input problems are
    /// recorded in Result.FailedReason and returned from inside the main loop, which runs at least
    /// once because the start is queued before it. Each pass of the outer loop searches one leg,
    /// with node G, H, state and parent stored per transit index. The result is built afterwards by
    /// walking parents back from the reached or chosen end point.
    /// </summary>
    public static AStarPath FindPath(
        ref cPFO lParentReference,
        PointMap lStart,
        PointMap lDestination,
        short lProfileKey,
        ref cUnit lUnit,
        bool useZones,
        Rectangle withinZone,
        bool ignoreTransitions,
        List<PointMap> lWayPoints)
    {
        // tFakeG is the direct-distance estimate behind the FailAfterPercentage limit, and
        // tSearchArea is the node count of the maps searched, used by FailAfterSearchPercentage.
        Profile tProfile = null;
        List<Transition> tTransitions = null;
        int tFakeG = 0;
        long tSearchArea = 0;
        Map tStartMap = null;
        PointMap tOrigin = null;
        PointMap tFinalDestination = null;
        Node Current = null;
        // tTransit indexes the leg being searched and the per-leg data on nodes; tReSet indexes
        // the next entry in tTransitions.
        short tTransit = 0;
        short tReSet = 0;
        short tLoop;
        // Timing covers the whole call and is stored in Result.TimeTaken on every return.
        Stopwatch time = new Stopwatch();
        AStarPath Result;
        // One open list per leg; only the last one is searched, and earlier ones are kept.
        LinkedList<PointMap>[] tOpen;
        List<ushort> tMapKeysUsed;

        // Set before any helper that reads maps or transitions.
        mPFO = lParentReference;
        time.Reset();
        time.Start();

        pathsTried.Clear();
        Result = new AStarPath();

        // Missing inputs are only flagged here; the matching returns happen once the main loop
        // runs.
        if (lStart == null)
        {
            Result.FailedReason.NoStart = true;
        }
        if (lDestination == null)
        {
            Result.FailedReason.NoDestination = true;
        }
        //Verify there isn't a problem with the profile.
        if (lProfileKey == -1 || !mPFO.Profiles.ContainsKey(Convert.ToUInt16(lProfileKey)))
        {
            Result.FailedReason.NoProfileLoaded = true;
        }

        if (Result.FailedReason.NoProfileLoaded == false)
        {
            cProfile nProfile = mPFO.Profiles[Convert.ToUInt16(lProfileKey)];
            tProfile = CChild(ref nProfile);
        }
        if (Result.FailedReason.NoStart == false)
        {
            cMap tStartMapBase = mPFO.Maps[lStart.MapKey];
            tStartMap = CChild(ref tStartMapBase);
        }
        //Initialise Open
        tOpen = new LinkedList<PointMap>[1];
        tOpen[0] = new LinkedList<PointMap>();

        // selected holds the open-list entry with the lowest G + H found in each pass.
        LinkedListNode<PointMap> selected = new LinkedListNode<PointMap>(null);

        //This stores the cleaned maps
        tMapKeysUsed = new List<ushort>();

        // The start is checked against the footprint; with no profile, a 1x1 footprint without
        // wrap is used.
        if (Result.FailedReason.NoStart == false && Result.FailedReason.NoProfileLoaded == false)
        {
            if (WithinMap(ref tStartMap, ref lStart, ref tProfile, tProfile.Wrap) == false)
            {
                Result.FailedReason.StartingOutOfRange = true;
            }
        }
        else if (Result.FailedReason.NoStart == false && Result.FailedReason.NoProfileLoaded == true && WithinMap(ref tStartMap, ref lStart, ref tProfile, false) == false)
        {
            Result.FailedReason.StartingOutOfRange = true;
        }

        //Examine LandTypes available to this profile.
        byte[] tLandAffinitys = new byte[mPFO.LandTypes.Count];
        // These arrays are filled for indexes 0 to Count - 1 and later indexed by a square's or
        // obstacle's LandType, so land type values serve directly as these indexes.
        bool[] tLandSightsCollection = new bool[mPFO.LandTypes.Count];
        float[] tLandStrengthModifiers = new float[mPFO.LandTypes.Count];
        Profile.AllowedDirs[] tLandAllowedDirections = new Profile.AllowedDirs[mPFO.LandTypes.Count];
        if (Result.FailedReason.NoProfileLoaded == false && Result.FailedReason.StartingOutOfRange == false && Result.FailedReason.NoStart == false)
        {
            short tLandIndex = 0;
            // With no land types, Count - 1 is -1 and the loop is skipped.
            if (0 <= Convert.ToInt16(mPFO.LandTypes.Count - 1))
            {
                do
                {
                    tLandAffinitys[tLandIndex] = tProfile.GetLandWeight(mPFO.LandTypes[tLandIndex]);
                    tLandSightsCollection[tLandIndex] = tProfile.GetLandSightObstacle(mPFO.LandTypes[tLandIndex]);
                    //build a store for land strength modifiers this way I wont need to reference a cProfile
                    tLandStrengthModifiers[tLandIndex] = tProfile.GetStrengthModifier(mPFO.LandTypes[tLandIndex]);
                    tLandAllowedDirections[tLandIndex] = tProfile.GetAllowedDirections(mPFO.LandTypes[tLandIndex]);
                    tLandIndex = (short)(tLandIndex + 1);
                } while (!(tLandIndex > Convert.ToInt16(mPFO.LandTypes.Count - 1)));
            }

            // With ExcludeUnitsAndPathsForInitialWeight set, the start square is judged by its
            // land alone.
            bool includeUnitsInitialWeight;
            if (tProfile.ExcludeUnitsAndPathsForInitialWeight == false)
            {
                includeUnitsInitialWeight = true;
            }
            else
            {
                includeUnitsInitialWeight = false;
            }
            short tVectorY = lStart.Y;
            short tVectorX = lStart.X;
            // A weight of 0 means the start square is impassable for this profile.
            float tPreLandWeight = AStar.WeightAt(ref tVectorX, ref tVectorY, ref tLandAffinitys, ref tLandStrengthModifiers, ref tStartMap, ref lUnit, includeUnitsInitialWeight, true);
            //if we didnt start on a valid land type we fail
            if (tPreLandWeight == 0)
            {
                Result.FailedReason.UnknownStartingLandType = true;
            }
        }
        else
        {
            Result.FailedReason.UnknownStartingLandType = true;
        }

        //Assess the direct distance used for the failing percentages.
        if (Result.FailedReason.NoProfileLoaded == false && Result.FailedReason.NoDestination == false && Result.FailedReason.NoStart == false)
        {
            // Direct distance plus one, so the percentage check never divides by zero. From (0,0)
            // to (3,4) it is max(3, 4) + 1 = 5 for a diagonal traveller and 3 + 4 + 1 = 8
            // otherwise.
            if (tProfile.DiagonalTraveller == true)
            {
                tFakeG = Math.Max(Math.Abs(lDestination.X - lStart.X), Math.Abs(lDestination.Y - lStart.Y)) + 1;
            }
            else
            {
                tFakeG = Math.Abs(lDestination.Y - lStart.Y) + Math.Abs(lDestination.X - lStart.X) + 1;
            }
        }

        //Assess the H value for the first node making the destination decidable.
        if (Result.FailedReason.NoStart == false && Result.FailedReason.NoDestination == false && Result.FailedReason.NoProfileLoaded == false)
        {
            // Clears nodes flagged by earlier calls before any G or H is written, and records the
            // start map as cleaned.
            CleanMap(ref tStartMap, ref tMapKeysUsed);
            Size tMapSize = tStartMap.GetSize();
            bool tWraps = tProfile.Wrap;
            float tRatio = tProfile.BestPathRatio;
            Point tDestination = lDestination.CPoint;
            Point tMyPoint = lStart.CPoint;
            tStartMap.NodeAt(lStart).SetH(0, Heuristic(ref tMyPoint, ref tDestination, ref tRatio, ref tWraps, ref tMapSize, tStartMap.NodeAt(lStart).GetG(0)));
        }
        // Queued even when lStart is null, since LinkedList accepts null values; the NoStart
        // return then fires inside the loop.
        tOpen[0].AddLast(lStart);
        if (Result.FailedReason.NoStart == false)
        {
            tStartMap.NodeAt(lStart).SetState(0, Node.eState.Open);
        }

        if (Result.FailedReason.NoProfileLoaded == false && Result.FailedReason.NoStart == false)
        {
            bool tIncludeUnitsInitialWeight;
            if (tProfile.ExcludeUnitsAndPathsForInitialWeight == true)
            {
                tIncludeUnitsInitialWeight = false;
            }
            else
            {
                tIncludeUnitsInitialWeight = true;
            }
            bool lWrap = tProfile.Wrap;
            bool lMultiDirection = tProfile.DiagonalSpace;
            Rectangle lSizeNOffset = tProfile.SizeNOffset;

            // A blocked start footprint is flagged, and the search then returns the origin alone.
            if (FreeOfObstacles(0, 0, ref lStart, ref lSizeNOffset, ref lMultiDirection, ref lWrap, ref tLandAffinitys, ref tLandStrengthModifiers, ref tLandAllowedDirections, ref tStartMap, ref lUnit, tIncludeUnitsInitialWeight, true) == false)
            {
                Result.FailedReason.StartingObstacle = true;
            }
        }
        // In NoPath mode a blocked destination footprint is caught before searching.
        if (Result.FailedReason.NoProfileLoaded == false && Result.FailedReason.NoDestination == false && Result.FailedReason.NoStart == false && tProfile.OnFailDoWhat == Profile.eOnFailDo.NoPath)
        {
            cMap tEndMapBase = mPFO.Maps[lDestination.MapKey];
            Map endMap = CChild(ref tEndMapBase);
            bool wrap = tProfile.Wrap;
            bool multiDirection = tProfile.DiagonalSpace;
            Rectangle rSizeNOffset = tProfile.SizeNOffset;
            if (!FreeOfObstacles(0, 0, ref lDestination, ref rSizeNOffset, ref multiDirection, ref wrap, ref tLandAffinitys, ref tLandStrengthModifiers, ref tLandAllowedDirections, ref endMap, ref lUnit, true, false))
            {
                Result.FailedReason.PathNotFound = true;
            }
        }

        if (Result.FailedReason.NoProfileLoaded == false && Result.FailedReason.NoStart == false && Result.FailedReason.NoDestination == false)
        {
            Rectangle tOffset = tProfile.SizeNOffset;
            // Start and destination coincide on one map, so the direct distance is set to 1.
            if (lStart.X + tOffset.X == tOffset.X + lDestination.X)
            {
                if (lStart.Y + tOffset.Y == tOffset.Y + lDestination.Y && lStart.MapKey == lDestination.MapKey)
                {
                    tFakeG = 1;
                }
            }
        }

        // Starts with the origin, and the exit of each real transition is appended later; the
        // parent walk counts down through it to set tCurrentWaypoint for each point it adds.
        List<PointMap> tWayPoints = new List<PointMap>();

        if (Result.FailedReason.NoStart == false)
        {
            tOrigin = (PointMap)lStart.Clone();
            tWayPoints.Add((PointMap)lStart.Clone());
        }
        if (Result.FailedReason.NoDestination == false)
        {
            tFinalDestination = (PointMap)lDestination.Clone();
        }

        if (Result.FailedReason.NoProfileLoaded == false && Result.FailedReason.NoDestination == false && Result.FailedReason.NoStart == false)
        {
            List<PointMap> tOrderedWaypoints = new List<PointMap>();
            // Nested searches from TransitionDistance pass ignoreTransitions true, so they never
            // look for transitions themselves.
            if (ignoreTransitions == false)
            {
                tOrderedWaypoints.Add(tOrigin);

                if (lWayPoints != null)
                {
                    tOrderedWaypoints.AddRange(lWayPoints);
                }

                tOrderedWaypoints.Add(tFinalDestination);

                // The ordered waypoints run: origin, the given waypoints, then the final
                // destination.
                bool tGuaranteed = tProfile.GuaranteedTransitions;
                bool tTransitWrap = tProfile.Wrap;
                bool tTransitDiagonal = tProfile.DiagonalTraveller;
                // Only the footprint width is compared with a transition's AllowedSize.
                short tUnitSize = Convert.ToInt16(tProfile.SizeNOffset.Width);
                tTransitions = BestTransitionWays(ref tOrderedWaypoints, ref tUnitSize, ref tTransitDiagonal, ref tTransitWrap, ref tGuaranteed, ref tProfile, ref lUnit, ref tLandAffinitys, ref tLandStrengthModifiers, ref tLandAllowedDirections);
            }

            if (tTransitions != null)
            {
                // Fake waypoint entries are left out of AttemptedUsedTransitions.
                for (tLoop = 0; tLoop <= Convert.ToInt16(tTransitions.Count - 1); tLoop++)
                {
                    if (tTransitions[tLoop].FakeWaypoint == false)
                    {
                        Result.AttemptedUsedTransitions.Add(tTransitions[tLoop].Key);
                    }
                }
            }

            Size tNodes = tStartMap.GetSize();
            tSearchArea = tNodes.Height * tNodes.Width;

            // Without a transition chain, a destination on another map cannot be reached; this
            // flag leads to a return of lStart inside the loop.
            if (tTransitions == null && lStart.MapKey != lDestination.MapKey)
            {
                Result.FailedReason.PathNotFound = true;
            }
        }
        // Each pass searches one leg and then moves to the far side of the next transition pair,
        // until no transitions remain or a leg fails.
        while (true)
        {
            // On the first pass only, tFakeG is rebuilt as the direct length of the whole route
            // through every transition, and the first leg's target becomes the first entry
            // transition.
            if (tTransitions != null && tReSet == 0)
            {
                //Slightly passified version of standard A* pathfinding cost
                if (tProfile.DiagonalTraveller == true)
                {
                    tFakeG = Math.Max(Math.Abs(tTransitions[0].Location.X - tOrigin.X), Math.Abs(tTransitions[0].Location.Y - tOrigin.Y)) + 1;
                }
                else
                {
                    tFakeG = Math.Abs(tTransitions[0].Location.Y - tOrigin.Y) + Math.Abs(tTransitions[0].Location.X - tOrigin.X) + 1;
                }

                // Adds the steps of each entry and exit, then the gap from that exit to the next
                // entry, or to the final destination after the last pair; each real transition
                // adds one more. With origin to first entry 4 + 1, steps 2 and 3, then 1 plus a
                // gap of 6 to the destination, tFakeG is 17.
                for (tLoop = 0; tLoop <= Convert.ToInt16(tTransitions.Count - 1); tLoop += 2)
                {
                    tFakeG = tTransitions[tLoop].Steps + tFakeG;
                    int tLoop1 = tLoop + 1;

                    tFakeG = tTransitions[tLoop1].Steps + tFakeG;

                    if (tLoop != tTransitions.Count - 2)
                    {
                        PointMap tNextLocation = tTransitions[tLoop + 2].Location;
                        if (tProfile.DiagonalTraveller == true)
                        {
                            tFakeG = Math.Max(Math.Abs(tTransitions[tLoop1].Location.X - tNextLocation.X), Math.Abs(tTransitions[tLoop1].Location.Y - tNextLocation.Y)) + tFakeG;
                        }
                        else
                        {
                            tFakeG = Math.Abs(tTransitions[tLoop1].Location.Y - tNextLocation.Y) + (Math.Abs(tTransitions[tLoop1].Location.X - tNextLocation.X) + tFakeG);
                        }
                        if (tTransitions[tLoop].FakeWaypoint == false)
                        {
                            tFakeG = tFakeG + 1;
                        }
                    }
                    else
                    {
                        if (tTransitions[tLoop1].FakeWaypoint == false)
                        {
                            tFakeG = tFakeG + 1;
                        }
                        if (tProfile.DiagonalTraveller == true)
                        {
                            tFakeG = Math.Max(Math.Abs(tTransitions[tLoop1].Location.X - tFinalDestination.X), Math.Abs(tTransitions[tLoop1].Location.Y - tFinalDestination.Y)) + tFakeG;
                        }
                        else
                        {
                            tFakeG = Math.Abs(tTransitions[tLoop1].Location.Y - tFinalDestination.Y) + (Math.Abs(tTransitions[tLoop1].Location.X - tFinalDestination.X) + tFakeG);
                        }
                    }
                }
                // Guards the percentage division.
                if (tFakeG == 0)
                {
                    tFakeG = 1;
                }
                lDestination = tTransitions[0].Location;
            }

            // Every leg's start is queued before this test, so each leg's loop runs at least once.
            if (tOpen[tOpen.Length - 1].Count > 0)
            {
                do
                {
                    if (Result.FailedReason.NoStart == false)
                    {
                        //pop the lowest F node
                        int totalStep = int.MaxValue;
                        // Linear scan for the lowest G + H in this leg; strict less-than keeps the
                        // earliest entry on ties.
                        var tempNode = tOpen[tOpen.Length - 1].First;

                        for (int tOpenCount = 0; tOpenCount < tOpen[tOpen.Length - 1].Count; tOpenCount++)
                        {
                            var tOpenNode = tStartMap.NodeAt(tempNode.Value);
                            int tNewDist = tOpenNode.GetG(tTransit) + tOpenNode.GetH(tTransit);
                            if (tNewDist < totalStep)
                            {
                                totalStep = tNewDist;
                                selected = tempNode;
                            }

                            tempNode = tempNode.Next;
                        }
                        //if there were no connections
                        if (totalStep == int.MaxValue)
                        {
                            // totalStep stays at int.MaxValue only when no open node has a smaller
                            // G + H.
                            Result.FailedReason.Unknown = true;
                            break;
                        }

                        Current = tStartMap.NodeAt(selected.Value);
                        // The target is recognised when it was the node closed on the previous
                        // pass, so the search stops at the next selection.
                        if (Result.FailedReason.NoDestination == false && pathsTried.Count > 0 && pathsTried[pathsTried.Count - 1] == lDestination)
                        {
                            break;
                        }

                        // A tripped limit leaves the node open and unrecorded, and the pass ends
                        // at the break below.
                        if (Result.FailedReason.NoProfileLoaded == false && tProfile.FailAfter > 0 && Current.GetStepNumber(tTransit) + 1 > tProfile.FailAfter)
                        {
                            Result.FailedReason.ForcedMaxStepsExceeded = true;
                        }
                        if (Result.FailedReason.NoProfileLoaded == false && Result.FailedReason.NoDestination == false)
                        {
                            // Steps so far as a percentage of tFakeG: with tFakeG 10 and 25 steps
                            // the figure is 250, which trips a limit of 200.
                            if (tProfile.FailAfterPercentage > 0 && tProfile.FailAfterPercentage < Convert.ToInt32((float)(Current.GetStepNumber(tTransit) / (double)tFakeG * 100d)))
                            {
                                Result.FailedReason.ForcedPercentOfDirectDistanceExceeded = true;
                            }
                            // The closed count plus one is compared with the given percentage of
                            // tSearchArea; with 10000 nodes and 5 percent, the limit trips once
                            // 500 nodes are closed.
                            if (tProfile.FailAfterSearchPercentage > 0 && pathsTried.Count > 0 && Convert.ToSingle(pathsTried.Count + 1) > tProfile.FailAfterSearchPercentage * (double)tSearchArea / 100d)
                            {
                                if (pathsTried.Count > 0)
                                {
                                    // Dropping a target closed last keeps the run from counting as
                                    // reached.
                                    if (pathsTried[pathsTried.Count - 1] == lDestination)
                                    {
                                        pathsTried.RemoveAt(pathsTried.Count - 1);
                                    }
                                }
                                Result.FailedReason.ForcedPercentOfMapAreaSearchedExceeded = true;
                            }
                        }

                        // Closing: record the point, mark the node Pathed for this transit and
                        // take it off the open list.
                        if (Result.FailedReason.ForcedMaxStepsExceeded == false && Result.FailedReason.ForcedPercentOfDirectDistanceExceeded == false && Result.FailedReason.ForcedPercentOfMapAreaSearchedExceeded == false)
                        {
                            pathsTried.Add(selected.Value);
                            Current.SetState(tTransit, Node.eState.Pathed);
                            tOpen[tOpen.Length - 1].Remove(selected);
                        }
                    }

                    // Failure checks run on every pass, and every case except the forced limits
                    // returns here.
                    if (Result.SuccessfulPath == false)
                    {
                        if (Result.FailedReason.NoStart == true || Result.FailedReason.NoProfileLoaded == true)
                        {
                            Result.Clear();
                            Result.TimeTaken = time.ElapsedMilliseconds;
                            time.Stop();
                            return Result;
                        }
                        if (Result.FailedReason.NoDestination == true || Result.FailedReason.StartingOutOfRange == true)
                        {
                            Result.Clear();
                            // The origin is returned alone only if it lies on the start map.
                            if (tOrigin.X >= 0 && tOrigin.X <= tStartMap.GetSize().Width - 1 && tOrigin.Y >= 0 && tOrigin.Y <= tStartMap.GetSize().Height - 1)
                            {
                                Result.Add(tOrigin, -1, -1, tOrigin);
                            }
                            Result.TimeTaken = time.ElapsedMilliseconds;
                            time.Stop();
                            return Result;
                        }
                        if (Result.FailedReason.UnknownStartingLandType == true || Result.FailedReason.StartingObstacle == true)
                        {
                            Result.Clear();
                            Result.Add(tOrigin, -1, -1, tOrigin);
                            Result.TimeTaken = time.ElapsedMilliseconds;
                            time.Stop();
                            return Result;
                        }
                        if (Result.FailedReason.PathNotFound == true)
                        {
                            // Re-checks the footprint at the current leg target before giving up
                            // with the origin.
                            if (tProfile.OnFailDoWhat == Profile.eOnFailDo.NoPath)
                            {
                                cMap tEndMapBase = mPFO.Maps[lDestination.MapKey];
                                Map tEndMap = CChild(ref tEndMapBase);
                                bool tEndWrap = tProfile.Wrap;
                                bool tEndDiagonalSpace = tProfile.DiagonalSpace;
                                Rectangle tEndOffset = tProfile.SizeNOffset;
                                if (!FreeOfObstacles(0, 0, ref lDestination, ref tEndOffset, ref tEndDiagonalSpace, ref tEndWrap, ref tLandAffinitys, ref tLandStrengthModifiers, ref tLandAllowedDirections, ref tEndMap, ref lUnit, true, false))
                                {
                                    Result.Clear();
                                    Result.Add(tOrigin, -1, -1, tOrigin);
                                    Result.TimeTaken = time.ElapsedMilliseconds;
                                    time.Stop();
                                    return Result;
                                }
                            }

                            // Returns lStart alone for a cross-map destination with no
                            // transitions.
                            if (tTransitions == null && lStart.MapKey != lDestination.MapKey)
                            {
                                Result.Clear();
                                Result.Add(lStart, -1, -1, lStart);
                                Result.TimeTaken = time.ElapsedMilliseconds;
                                time.Stop();
                                return Result;
                            }
                        }
                        // A forced limit ends the search with what has been closed so far, leaving
                        // the end point to the code after the loop.
                        if (Result.FailedReason.ForcedMaxStepsExceeded == true || Result.FailedReason.ForcedPercentOfDirectDistanceExceeded == true || Result.FailedReason.ForcedPercentOfMapAreaSearchedExceeded == true)
                        {
                            break;
                        }
                    }

                    // Expands the eight neighbours of Current.
                    for (short loopY1 = -1; loopY1 <= 1; loopY1++)
                    {
                        for (short loopX1 = -1; loopX1 <= 1; loopX1++)
                        {
                            if (loopX1 == 0 && loopY1 == 0)
                            {
                                continue;
                            }
                            //a map that does not wrap has no squares beyond its edges
                            if (tProfile.Wrap == false)
                            {
                                // Neighbours beyond the edge are skipped on a map that does not
                                // wrap.
                                if (Current.LocationSquare.X + loopX1 < 0 || Current.LocationSquare.X + loopX1 > tStartMap.GetSize().Width - 1 || Current.LocationSquare.Y + loopY1 < 0 || Current.LocationSquare.Y + loopY1 > tStartMap.GetSize().Height - 1)
                                {
                                    continue;
                                }
                            }
                            // tStepKind is 1 for an orthogonal step and 2 for a diagonal one; the
                            // factors 2 and 2.82 make diagonal steps about root two times dearer.
                            byte tStepKind = Convert.ToByte(Math.Abs(loopY1) + Math.Abs(loopX1));
                            float tStepFactor = 2f;
                            if (tStepKind == 2)
                            {
                                tStepFactor = 2.82f;
                            }
                            // Reduces to skipping diagonal steps for a profile that is not a
                            // diagonal traveller.
                            if (!((tStepKind == 1 && tProfile.DiagonalTraveller == false) || tProfile.DiagonalTraveller == true))
                            {
                                continue;
                            }

                            Node thisNode;
                            if (tProfile.Wrap == true)
                            {
                                Point tNextPoint = new Point();
                                tNextPoint.X = Current.LocationSquare.X + loopX1;
                                tNextPoint.Y = Current.LocationSquare.Y + loopY1;
                                thisNode = tStartMap.NodeAt(ConvertWrapCoordinates(tNextPoint, tStartMap.GetSize()));
                            }
                            else
                            {
                                thisNode = tStartMap.NodeAt(Convert.ToInt16(Current.LocationSquare.X + loopX1), Convert.ToInt16(Current.LocationSquare.Y + loopY1));
                            }

                            Rectangle tNodeOffset = tProfile.SizeNOffset;
                            bool tNodeDiagonalSpace = tProfile.DiagonalSpace;
                            bool tNodeWrap = tProfile.Wrap;
                            // Tests the move itself, with units included and the cache kept.
                            if (FreeOfObstacles(loopX1, loopY1, ref Current.LocationSquare, ref tNodeOffset, ref tNodeDiagonalSpace, ref tNodeWrap, ref tLandAffinitys, ref tLandStrengthModifiers, ref tLandAllowedDirections, ref tStartMap, ref lUnit, true, false) == false)
                            {
                                continue;
                            }
                            // tRandomNode is the square at the neighbour's footprint origin; with
                            // offset 0 it is the neighbour itself. Zone, sight and step weight are
                            // all judged on it.
                            Node tRandomNode;
                            if (tProfile.Wrap == true)
                            {
                                tRandomNode = tStartMap.NodeAt(ConvertWrapCoordinates((short)(tProfile.SizeNOffset.X + thisNode.LocationSquare.X), (short)(tProfile.SizeNOffset.Y + thisNode.LocationSquare.Y), tStartMap.GetSize()));
                            }
                            else
                            {
                                tRandomNode = tStartMap.NodeAt(Convert.ToInt16(loopX1 + (Current.LocationSquare.X + tProfile.SizeNOffset.X)), Convert.ToInt16(loopY1 + (Current.LocationSquare.Y + tProfile.SizeNOffset.Y)));
                            }

                            // Zone bounds are half-open: X runs from withinZone.X up to but not
                            // including X + Width.
                            if (useZones == true)
                            {
                                //outside the zone
                                if (tRandomNode.LocationSquare.X < withinZone.X || tRandomNode.LocationSquare.X >= withinZone.X + withinZone.Width || tRandomNode.LocationSquare.Y < withinZone.Y || tRandomNode.LocationSquare.Y >= withinZone.Y + withinZone.Height)
                                {
                                    continue;
                                }
                            }

                            if (tProfile.FailLineOfSightMode != Profile.eLOSFailing.Off)
                            {
                                Profile.eLOSFailing tLOSMode = tProfile.FailLineOfSightMode;
                                Rectangle tSightOffset = tProfile.SizeNOffset;
                                // The line from the leg start must reach the footprint origin
                                // unblocked; any other returned point rejects the neighbour.
                                if (!(SightFailsAt(ref lStart, ref tRandomNode.LocationSquare, ref tLandSightsCollection, ref tSightOffset, ref lUnit, ref tLOSMode, true, false) == tRandomNode.LocationSquare))
                                {
                                    continue;
                                }
                            }
                            // Path squares are avoided only for profiles with DontWalkOntoPaths
                            // set.
                            if (tProfile.DontWalkOntoPaths == false || FreeOfPathObstacles(ref loopX1, ref loopY1, ref Current.LocationSquare, ref tProfile, ref tStartMap) == true)
                            {
                                short tRandomX = tRandomNode.LocationSquare.X;
                                short tRandomY = tRandomNode.LocationSquare.Y;
                                // stepCost is the square's weight times the step factor, so weight
                                // 10 on a diagonal costs 28.2.
                                float stepCost = (float)(WeightAt(ref tRandomX, ref tRandomY, ref tLandAffinitys, ref tLandStrengthModifiers, ref tStartMap, ref lUnit, true, false) * (double)tStepFactor);
                                // A Clean node has not been reached in this leg, so it is given G,
                                // a step count, H, a parent and Open state, then queued.
                                // LastLoneDirtyG keeps this single step's cost, which
                                // TransitionSteps reads later.
                                if (thisNode.GetState(tTransit) == Node.eState.Clean)
                                {
                                    thisNode.SetG(tTransit, Convert.ToInt32(Convert.ToSingle(Current.GetG(tTransit)) + stepCost));
                                    thisNode.LastLoneDirtyG = (short)((int)stepCost);
                                    thisNode.SetStepNumber(tTransit, Current.GetStepNumber(tTransit) + 1);
                                    Size tNodeMapSize = tStartMap.GetSize();
                                    bool tNodeWraps = tProfile.Wrap;
                                    float tNodeRatio = tProfile.BestPathRatio;
                                    Point tNodeDestination = lDestination.CPoint;
                                    Point tNodePoint = thisNode.LocationSquare.CPoint;
                                    // Dividing back by the factor gives the square's weight, used
                                    // as lastG in the heuristic and as extraCost for turning.
                                    float tSquareWeight = stepCost / tStepFactor;
                                    thisNode.SetH(tTransit, Heuristic(ref tNodePoint, ref tNodeDestination, ref tNodeRatio, ref tNodeWraps, ref tNodeMapSize, tSquareWeight));
                                    // Parents are stored per transit, so one node can hold a
                                    // different parent in each leg.
                                    thisNode.GetParentSquare(tTransit).LoadPointMap(ref Current.LocationSquare, ref tTransit);
                                    thisNode.SetState(tTransit, Node.eState.Open);
                                    tOpen[tOpen.Length - 1].AddLast(thisNode.LocationSquare);
                                    // Turning cost is added after queuing; G is read fresh at
                                    // every selection, so the added cost still counts.
                                    if (tProfile.TurningCost != 0)
                                    {
                                        float tTurnRatio = tProfile.BestPathRatio;
                                        sbyte tTurningCost = tProfile.TurningCost;
                                        byte tInitialDir = tProfile.InitialDir;
                                        int turnCost = DifferentDirectionCost(ref lStart, ref tInitialDir, ref Current, ref thisNode.LocationSquare, ref tTurningCost, ref tTurnRatio, ref tTransit, tSquareWeight);
                                        thisNode.SetG(tTransit, thisNode.GetG(tTransit) + turnCost);
                                        thisNode.LastLoneDirtyG = (short)(thisNode.LastLoneDirtyG + (short)turnCost);
                                    }
                                }
                                else if (thisNode.GetState(tTransit) == Node.eState.Open)
                                {
                                    // An Open node is updated only if this route, turning cost
                                    // included, is cheaper. Pathed nodes are never reopened.
                                    float good = Convert.ToSingle(Current.GetG(tTransit)) + stepCost;
                                    int turnCost = 0;

                                    if (tProfile.TurningCost != 0)
                                    {
                                        float tTurnRatio = tProfile.BestPathRatio;
                                        sbyte tTurningCost = tProfile.TurningCost;
                                        byte tInitialDir = tProfile.InitialDir;
                                        turnCost = DifferentDirectionCost(ref lStart, ref tInitialDir, ref Current, ref thisNode.LocationSquare, ref tTurningCost, ref tTurnRatio, ref tTransit, stepCost / tStepFactor);
                                        good = turnCost + good;
                                    }
                                    if (good < thisNode.GetG(tTransit))
                                    {
                                        thisNode.SetG(tTransit, (int)good);
                                        // LastLoneDirtyG is reset to the step and turn cost of the
                                        // new route.
                                        thisNode.LastLoneDirtyG = (short)(int)(turnCost + stepCost);
                                        thisNode.SetStepNumber(tTransit, Current.GetStepNumber(tTransit) + 1);
                                        thisNode.GetParentSquare(tTransit).LoadPointMap(ref Current.LocationSquare, ref tTransit);
                                    }
                                }
                            }
                        }
                    }
                } while (tOpen[tOpen.Length - 1].Count > 0);
            }

            // In NoPath mode, a leg that did not end on its target returns the origin alone with
            // PathNotFound.
            if (tProfile.OnFailDoWhat == Profile.eOnFailDo.NoPath)
            {
                if (pathsTried[pathsTried.Count - 1] != lDestination)
                {
                    Result.Add(tOrigin, -1, -1, tOrigin);
                    Result.FailedReason.PathNotFound = true;
                    Result.TimeTaken = time.ElapsedMilliseconds;
                    time.Stop();
                    return Result;
                }
            }
            // The outer loop ends when there are no transitions, when a leg missed its target, or
            // when every transition entry has been used.
            if (tTransitions == null || pathsTried[pathsTried.Count - 1] != lDestination || tReSet == tTransitions.Count)
            {
                break;
            }

            //Carry on from the far side of the transition.
            tStartMap.NodeAt(tTransitions[tReSet].Location).SetItsOwnParentXTimes(tTransit, tTransitions[tReSet].Steps);
            // The entry node was just told to repeat itself Steps times, and the parent walk adds
            // it that many extra times, so crossing time shows in the path. totalSteps starts the
            // count of entry plus exit steps.
            short totalSteps = tTransitions[tReSet].Steps;
            // tReSet moves from the entry to the exit of the pair.
            tReSet = (short)(tReSet + 1);

            // Crossing to another map switches tStartMap; a map not yet used in this call is
            // cleaned and its area added to tSearchArea.
            if (tTransitions[tReSet].Location.MapKey != tTransitions[tReSet - 1].Location.MapKey)
            {
                cMap tNextMap = mPFO.Maps[tTransitions[tReSet].Location.MapKey];
                tStartMap = CChild(ref tNextMap);
                if (!tMapKeysUsed.Contains(tStartMap.Key))
                {
                    CleanMap(ref tStartMap, ref tMapKeysUsed);
                    Size tNextSize = tStartMap.GetSize();
                    tSearchArea = tSearchArea + tNextSize.Height * tNextSize.Width;
                }
            }

            // A new transit index gets its own open list. Nodes keep separate G, H and state per
            // transit, so squares closed in an earlier leg can be visited again.
            tTransit = (short)(tTransit + 1);
            Array.Resize(ref tOpen, tTransit + 1);
            tOpen[tOpen.Length - 1] = new LinkedList<PointMap>();
            // The exit becomes the new leg's start.
            lStart = (PointMap)tTransitions[tReSet].Location.Clone();
            tStartMap.NodeAt(lStart).SetItsOwnParentXTimes(tTransit, tTransitions[tReSet].Steps);
            totalSteps = (short)(tTransitions[tReSet].Steps + totalSteps);
            short backTo = (short)(tTransit - 1);
            short tRecall = backTo;
            // The exit node's parent in the new transit is the previous leg's target, stored with
            // the previous transit index; this is the link the parent walk follows across a
            // transition.
            tStartMap.NodeAt(lStart).GetParentSquare(tTransit).LoadPointMap(ref lDestination, ref tRecall);
            cMap tOtherMap = mPFO.Maps[lDestination.MapKey];
            // G continues from the entry's G plus 100 per step of both transitions, so an entry G
            // of 500 with 2 and 3 steps gives 1000.
            tStartMap.NodeAt(lStart).SetG(tTransit, CChild(ref tOtherMap).NodeAt(lDestination).GetG(backTo) + totalSteps * 100);
            tStartMap.NodeAt(lStart).SetStepNumber(tTransit, CChild(ref tOtherMap).NodeAt(lDestination).GetStepNumber(backTo));
            // A real transition adds one step and records its exit as a waypoint. A fake one,
            // standing for a user waypoint, is instead marked on the node so the parent walk can
            // label it.
            if (tTransitions[tReSet].FakeWaypoint == false)
            {
                tStartMap.NodeAt(lStart).SetStepNumber(tTransit, tStartMap.NodeAt(lStart).GetStepNumber(tTransit) + 1);
                tWayPoints.Add(lStart);
            }
            // The new leg aims at the final destination after the last pair, and otherwise at the
            // next entry.
            if (tReSet == tTransitions.Count - 1)
            {
                lDestination = (PointMap)tFinalDestination.Clone();
            }
            else
            {
                lDestination = (PointMap)tTransitions[tReSet + 1].Location.Clone();
            }
            // tRecall is reused as the straight distance to that target, and H is set to 101 per
            // square of it.
            if (tProfile.DiagonalTraveller == true)
            {
                tRecall = (short)Math.Max(Math.Abs(lDestination.X - lStart.X), Math.Abs(lDestination.Y - lStart.Y));
            }
            else
            {
                tRecall = (short)(Math.Abs(lDestination.X - lStart.X) + Math.Abs(lDestination.Y - lStart.Y));
            }
            tOpen[tTransit].AddLast(lStart);
            if (tTransitions[tReSet].FakeWaypoint == true)
            {
                tStartMap.NodeAt(lStart).SetWaypointHere(tTransit, true);
            }
            tStartMap.NodeAt(lStart).SetState(tTransit, Node.eState.Open);
            tStartMap.NodeAt(lStart).SetH(tTransit, tRecall * 101);
            // tReSet skips ahead to the next pair's entry.
            tReSet = (short)(tReSet + 1);
        }

        //Choose where the returned path ends when the destination was not reached.
        int tBestIndex = -1;
        // tBestIndex and tBestTransit name the closed point and transit where the path ends when
        // the final destination was not reached; -1 means none was picked.
        short tBestTransit = -1;
        // Only Closest and Furthest pick an end point. Any other mode leaves tBestIndex at -1, and
        // the still-empty Result is returned at the end.
        if (pathsTried.Count > 0 && pathsTried[pathsTried.Count - 1] != tFinalDestination)
        {
            // Closest: among points closed in the current leg, the one with the lowest heuristic
            // to the leg target. lastG is taken as 100, so only distance and ratio matter, and
            // ties keep the earliest point.
            if (tProfile.OnFailDoWhat == Profile.eOnFailDo.Closest)
            {
                int tBestValue = int.MaxValue;
                for (int tTried = 0; tTried < pathsTried.Count; tTried++)
                {
                    cMap tTriedMap = mPFO.Maps[pathsTried[tTried].MapKey];
                    Node tTriedNode = CChild(ref tTriedMap).NodeAt(pathsTried[tTried]);
                    Size tTriedSize = tStartMap.GetSize();
                    bool tTriedWrap = tProfile.Wrap;
                    float tTriedRatio = tProfile.BestPathRatio;
                    Point tTriedDestination = lDestination.CPoint;
                    Point tTriedPoint = tTriedNode.LocationSquare.CPoint;
                    int tTriedH = Heuristic(ref tTriedPoint, ref tTriedDestination, ref tTriedRatio, ref tTriedWrap, ref tTriedSize, 100f);
                    short tTriedTransit = tTriedNode.LastUncleanTransit();
                    if (tTriedTransit == tTransit && tTriedH < tBestValue)
                    {
                        tBestValue = tTriedH;
                        tBestIndex = tTried;
                        tBestTransit = tTriedTransit;
                    }
                }
                Result.FailedReason.PathNotFound = true;
            }
            else if (tProfile.OnFailDoWhat == Profile.eOnFailDo.Furthest)
            {
                // Furthest: the closed point with the most steps in its own last transit; ties
                // keep the earliest point.
                int tBestValue = 0;
                for (int tTried = 0; tTried < pathsTried.Count; tTried++)
                {
                    cMap tTriedMap = mPFO.Maps[pathsTried[tTried].MapKey];
                    Node tTriedNode = CChild(ref tTriedMap).NodeAt(pathsTried[tTried]);
                    if (tTriedNode.GetStepNumber(tTriedNode.LastUncleanTransit()) > tBestValue)
                    {
                        tBestValue = tTriedNode.GetStepNumber(tTriedNode.LastUncleanTransit());
                        tBestIndex = tTried;
                        tBestTransit = tTriedNode.LastUncleanTransit();
                    }
                }
                Result.FailedReason.PathNotFound = true;
            }
        }

        // True when the last closed point equals the final destination.
        bool tReached = pathsTried.Count > 0 && pathsTried[pathsTried.Count - 1] == tFinalDestination;
        if (tBestIndex != -1 || tReached)
        {
            //Walk back through the parents to build the path.
            Node.TransitedPointMap tSaveParent = new Node.TransitedPointMap();
            // The walk starts from the chosen end point in its own transit, or otherwise from the
            // last closed point in the current transit.
            PointMap tLastPoint;
            if (tBestIndex != -1)
            {
                tLastPoint = pathsTried[tBestIndex];
                tSaveParent.LoadPointMap(ref tLastPoint, ref tBestTransit);
            }
            else
            {
                tLastPoint = pathsTried[pathsTried.Count - 1];
                tSaveParent.LoadPointMap(ref tLastPoint, ref tTransit);
            }
            // tTransitionKey holds an entry key still to be written after an exit was added,
            // tLastTransitionKey is the key that repeated points carry, and tRepeats counts those
            // repeats for the loop guard.
            short tTransitionKey = -1;
            short tLastTransitionKey = 0;
            short tRepeats = 0;
            // tWaypointCount counts down from the number of given waypoints each time a waypoint
            // marker is passed. That value labels the next point added, through tWaypointHere.
            short tWaypointCount = -1;
            short tWaypointIndex = Convert.ToInt16(tWayPoints.Count - 1);
            PointMap tCurrentWaypoint = tWayPoints[tWaypointIndex];
            if (lWayPoints != null)
            {
                tWaypointCount = Convert.ToInt16(lWayPoints.Count);
            }
            short tWaypointHere = -1;
            do
            {
                // The walk finishes once the last point added is tOrigin and the current transit
                // is 0 or below. Points were added end first, so Result is reversed.
                if (Result.Count != 0 && !(Result.Item((short)(Result.Count - 1)) != tOrigin || tSaveParent.Transit > 0))
                {
                    Result.Reverse();
                    Result.TimeTaken = time.ElapsedMilliseconds;
                    time.Stop();
                    return Result;
                }
                cMap tParentMap = mPFO.Maps[tSaveParent.MapKey];
                Node tParentNode = CChild(ref tParentMap).NodeAt(tSaveParent.CPointMap);
                // A node marked with SetWaypointHere in this transit is not added; it only sets
                // the label for the next point.
                if (tParentNode.GetWaypointHere(tSaveParent.Transit) == false)
                {
                    if (tTransitionKey == -1)
                    {
                        // A parent stored in another transit means this node is a transition exit.
                        // It is added with the exit key at index 2t - 1, and the entry key at 2t -
                        // 2 is held for the next point. Both keys go to the front of
                        // UsedTransitions, entry first.
                        if (tParentNode.GetParentSquare(tSaveParent.Transit).Transit != tSaveParent.Transit)
                        {
                            //the parent lies on the other side of a transition
                            Result.Add(tSaveParent.CPointMap, Convert.ToInt16(tTransitions[tSaveParent.Transit * 2 - 1].Key), tWaypointHere, tCurrentWaypoint);
                            tLastTransitionKey = Convert.ToInt16(tTransitions[tSaveParent.Transit * 2 - 1].Key);
                            tTransitionKey = Convert.ToInt16(tTransitions[tSaveParent.Transit * 2 - 2].Key);
                            tWaypointHere = -1;
                            Result.UsedTransitions.Insert(0, tTransitions[tSaveParent.Transit * 2 - 1].Key);
                            Result.UsedTransitions.Insert(0, tTransitions[tSaveParent.Transit * 2 - 2].Key);
                        }
                        else
                        {
                            Result.Add(tSaveParent.CPointMap, -1, tWaypointHere, tCurrentWaypoint);
                            tWaypointHere = -1;
                        }
                    }
                    else
                    {
                        // The point after an exit is the entry; it carries the held key and moves
                        // tCurrentWaypoint back one waypoint.
                        tWaypointIndex = (short)(tWaypointIndex - 1);
                        tCurrentWaypoint = tWayPoints[tWaypointIndex];
                        Result.Add(tSaveParent.CPointMap, tTransitionKey, tWaypointHere, tCurrentWaypoint);
                        tLastTransitionKey = tTransitionKey;
                        tTransitionKey = -1;
                        tWaypointHere = -1;
                    }
                }
                else
                {
                    tWaypointCount = (short)(tWaypointCount - 1);
                    tWaypointHere = tWaypointCount;
                }
                // Adds the point again once per transition step recorded by SetItsOwnParentXTimes.
                if (tParentNode.GetItsOwnParentXTimes(tSaveParent.Transit) > 0)
                {
                    for (short tRepeat = 1; tRepeat <= tParentNode.GetItsOwnParentXTimes(tSaveParent.Transit); tRepeat++)
                    {
                        Result.Add(tSaveParent.CPointMap, tLastTransitionKey, tWaypointHere, tCurrentWaypoint);
                        tRepeats = (short)(tRepeats + 1);
                    }
                }
                // Steps to the parent, which may lie in an earlier transit and on another map.
                tSaveParent = tParentNode.GetParentSquare(tSaveParent.Transit);
            } while (Result.Count <= tRepeats + pathsTried.Count);
            // More points than closed nodes plus repeats means the parent chain loops, so the walk
            // gives up. It returns lStart alone, by now the start of the last leg searched, with
            // Unknown set.
            Result.Clear();
            Result.Add(lStart, -1, -1, lStart);
            Result.FailedReason.Unknown = true;
            Result.TimeTaken = time.ElapsedMilliseconds;
            time.Stop();
            return Result;
        }

        // Reached only when no end point was chosen and the destination was not reached, with
        // Result still empty.
        Result.Reverse();
        Result.TimeTaken = time.ElapsedMilliseconds;
        time.Stop();
        return Result;
    }
}
