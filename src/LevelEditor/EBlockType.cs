/*
 * Map block kinds: plain, AI pathfinding and player-walkable; NormalBlock is 0.
 */
namespace LevelEditor
{
	public enum EBlockType
	{
		NormalBlock = 0,  // 普通块
		AiBlock,			// AI寻路块
		PlayerBlock,		// Player可移动的块
	}
}
