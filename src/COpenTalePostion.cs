/*
 * Pairs a ushort table index with a uint index of a node inside that table.
 */
namespace OBBENOR
{
	internal struct COpenTalePostion
	{
		public ushort m_dwTableIndex;
		public uint m_dwNodeIndex;
	}
}
