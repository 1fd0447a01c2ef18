/*
 * Search node states; NODE_STATE_NO_VISIT is 0, so a zeroed node counts as unvisited.
 */
namespace OBBENOR
{
	internal enum ENodeState
	{
		NODE_STATE_NO_VISIT = 0,
		NODE_STATE_HAS_DATA,
		NODE_STATE_IN_OPEN,
		NODE_STATE_IN_CLOSE,
	}
}
