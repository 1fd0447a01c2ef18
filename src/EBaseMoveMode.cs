/*
 * Base movement modes for a unit, numbered in order from Stop = 0 with no explicit values.
 * Inserting a member renumbers every mode after it, which matters wherever a mode is stored as a
 * number or sent as a number.
 */
namespace OBBENOR
{
	public enum EBaseMoveMode
	{
		Stop,							// 原地不动		
		StartMoveByDirection,			// 根据方向移动
		MoveToDestByConstSpeed,			// 恒速向目的地移动
		StartMoveByPath,					// 沿路径移动
		MoveFollowUnit,					// 跟随单位移动
		StartNavigateMoveToDest,			// 发起导航移动到目的地C->S
		StartNavigateMoveFollowUnit,		// 发起导航跟随移动C->S
		MoveByTrack,						// 用于角色的状态表实现移动
		FreeFall,						// 用于上下坡和跳崖的移动，由掉落开始
		MultiBaseMove,					// 这一类独立实现的带优先级的移动，被其他移动打断时需通知, 由技能发起
		AgentMove,						// 使用NVAgent进行的移动（寻路时）
		VertexMove,						// 向量匀速运动微分方程（计算轨迹）（目前用于技能撞墙）
		SpiralMove,						// 螺旋递增速度（主要用于铲技能）
	}
}
