/*
 * Per-cell block record: a rect index plus the ID of the dynamic model block and a move counter.
 */
namespace OBBENOR
{
	public struct BlockInfoDetail
	{
		public URectIndex uRectIndex;
		public uint dwDynamicMouldBlockID;	// 动态模型被占的格子所在的动态模型块编号
		public uint dwCount;				// 用来标记动态障碍是否被移动，为了在移动时替换ID
	};
}
