/*
 * Spawn points: each detail holds a centre point, radius, facing and two offset rates, and
 * BornPositionInfo groups the details under an EDistributeType.
 */
using System.Collections.Generic;
using OBBENOR;

namespace LevelEditor
{
	// 编辑器中出生点的数据结构
	public class BornPositionDetailInfo
	{
		public int ID;
		public CFloatVector3 Point;
		public float Radius;
		public float Facing;
		public float LowerOffsetRate;  // 纵向下坡方向的偏移区域
		public float UpperOffsetRate;  // 纵向上坡方向的偏移区域
	}
    
    // 编辑器中出生点的数据结构
	public class BornPositionInfo
	{
		public EDistributeType DistributeType;
		public List<BornPositionDetailInfo> BornPositionDetail;
	}
}
