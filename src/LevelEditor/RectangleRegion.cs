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
		public CHMVector3D Position;
		public CHMVector3D Rotation;
		public CHMVector3D Scale;
	}
}
