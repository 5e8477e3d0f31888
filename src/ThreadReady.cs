using System.Collections.Generic;
using System.Drawing;

namespace APF
{
	/// <summary>
	/// Holds the arguments for a later parameterless Unit.FindPath call.
	/// </summary>
	public class ThreadReady
	{
		
		/// <summary>
		/// Stays Rectangle.Empty when the first constructor is used.
		/// </summary>
		private Rectangle mWithinZone;
		
		private List<PointMap> mWayPoints;
		
		private Unit mUnit;
		
		private unsafe tagRDATA* mrdPtr;
		
		unsafe public ThreadReady(List<PointMap> lWayPoints, Unit lUnit, tagRDATA* lrdPtr)
		{
			this.mWayPoints = lWayPoints;
			this.mUnit = lUnit;
			this.mrdPtr = lrdPtr;
		}

		unsafe public ThreadReady(Rectangle lWithinZone, List<PointMap> lWayPoints, Unit lUnit, tagRDATA* lrdPtr)
		{
			this.mWithinZone = lWithinZone;
			this.mWayPoints = lWayPoints;
			this.mUnit = lUnit;
			this.mrdPtr = lrdPtr;
		}

		public void FindPath()
		{
			// The zone flag is true only when mWithinZone differs from Rectangle.Empty, so the
			// first constructor, or a zero rectangle, passes false.
			this.mUnit.FindPath(this.mWayPoints, !this.mWithinZone.IsEmpty, this.mWithinZone);
		}
	}
}
