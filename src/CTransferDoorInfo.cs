/*
 * CTransferDoorInfo gives a door's sensing and landing rect indices, its boundary points and its
 * landing coordinates. CTransferDoorLinkInfo keeps the link form: the door ID, the destination
 * block and the source and destination positions.
 */
namespace OBBENOR
{
	// 此结构体只编辑器有用
	public struct CTransferDoorInfo
	{
		public uint DoorID;
		public URectIndex FromRectIndex;	// 传感区域的index
		public URectIndex ToRectIndex;		// 传送点区域的index
		public point[] Points;				// 传送点的边界
		public float ToX;					// 传送点的坐标,进入该点的掉落坐标
		public float ToY;
		public uint Time;
		public bool m_bStatic;
	};

	public struct CTransferDoorLinkInfo
	{
		public uint DoorID;
		public ushort m_dwDestBlockID;
		public CFloatVector2 m_oSrcPos;
		public CFloatVector2 m_oDestPos;
	}
}
