/*
 * Lists editor-placed box regions, each with an ID, a name and a position, rotation and scale
 * transform.
 */
using System.Collections.Generic;
using OBBENOR;

namespace LevelEditor
{
	public class RectangleRegionData
	{
		public List<RectangleRegionInfo> oVecRectangleRegions;
	}

	public class RectangleRegionInfo
	{
		public int ID;
		public string RegionName;
		public CFloatVector3 Position;
		public CFloatVector3 Rotation;
		public CFloatVector3 Scale;
	}
}
