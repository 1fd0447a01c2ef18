/*
 * Chooses how a list is walked, either randomly or in order; spawn points and move lines both use
 * it.
 */
namespace LevelEditor
{
	public enum EDistributeType
	{
		Random = 0,		// 随机
		InOrder,		// 按顺序
	}
}
