/*
 * Links a portal position in a source block to a destination position in a target block, with both
 * block IDs stored as ushort.
 */
namespace OBBENOR
{
	public struct CCrossBlockNavInfo
	{
		public CFloatVector2 m_oSrcPos;			// 传送门的位置（源）
		public CFloatVector2 m_oDestPos;		// 传送点
		public ushort m_dwSrcBlockID;			// 传送门所在的块ID（源）
		public ushort m_dwDestBlockID;			// 传送目标传送门所在的块ID
	}
}
