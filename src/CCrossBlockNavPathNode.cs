/*
 * One hop of a cross-block route: the target position and the block it lies in.
 */
namespace OBBENOR
{
	public struct CCrossBlockNavPathNode
	{
		public CFloatVector2 m_oDestPos;
		public ushort m_dwBlockID;
	}
}
