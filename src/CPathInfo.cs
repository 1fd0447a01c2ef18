/*
 * Pairs a rect index with a uint move distance for one step of a path.
 */
namespace OBBENOR
{
	public struct CPathInfo
	{
		public URectIndex m_oRectIndex;
		public uint m_dwMoveDistance;
	}
}
