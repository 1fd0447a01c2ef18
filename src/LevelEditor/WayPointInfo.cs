/*
 * Waypoints with a position, radius and type, each linking to further waypoints by ID, with
 * distances and two radius lists kept alongside the ID list.
 */
using System.Collections.Generic;
using OBBENOR;

namespace LevelEditor
{
	public enum EWayPointType
	{
		WayPoint = 0,
		NavigationWayPoint,
	}

	public class WayPointInfo
	{
		public int ID;
		public string WayPointName;
		public float Radius;
		public CFloatVector3 Point;
		public EWayPointType WayPointType;
		public List<int> oVecNextPointIds;
		public List<float> oVecNextPointDistances;
		public List<float> oVecNextPointRadius;
		public List<float> oVecNextPointRadius2;
	}
}
