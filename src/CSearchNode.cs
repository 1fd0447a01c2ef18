/*
 * Holds per-cell search state and resets it to unvisited, unwalkable and zero-distance, with no
 * father.
 */
namespace OBBENOR
{
	internal class CSearchNode
	{
		public URectIndex m_oBlockIndex;

		public CSearchNode m_pFather;

		public ENodeState m_eNodeState;

		public bool m_bCanMove;

		public uint m_dwMoveDistance;

		public uint m_dwTotalDistance;

		public COpenTalePostion m_oOpenTalePostion;

		public void Init()
		{
			this.m_pFather = null;
			this.m_eNodeState = ENodeState.NODE_STATE_NO_VISIT;
			this.m_dwMoveDistance = 0U;
			this.m_dwTotalDistance = 0U;
			this.m_bCanMove = false;
			this.m_oBlockIndex.m_dwRectIndex = 0U;
			this.m_oOpenTalePostion.m_dwNodeIndex = 0U;
			this.m_oOpenTalePostion.m_dwTableIndex = 0;
		}

		public CSearchNode()
		{
			// The constructor calls Init so new and reused nodes start from identical values.
			this.Init();
		}
	}
}
