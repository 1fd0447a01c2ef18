/*
 * Names the events the movement system reports and the move types a unit's motion is classed into.
 * Both enums are numbered by position only. Many EMoveType phases are split into consecutive
 * Start, Loop and End members, and a Count entry closes the list.
 */
namespace OBBENOR
{
	/// <summary>
	/// Invalid is 0, so a default-initialised event type reads as no event.
	/// </summary>
	public enum EMoveEventType
	{
		Invalid,
		MoveStateChange,				// 移动状态改变

		StartMove,						// 开始移动
		StopMove,						// 结束移动

		FollowUnitArrive,				// 跟随目标单位到达

		DashCharge,						// 冲刺阶段
		DashBrake,						// 冲刺刹车
		DashStiff,						// 冲刺僵直
		AIChargeStop,					// AI冲刺停止

		NavigateStop,					// 寻路停止
		AlongUnitMove,					// 沿单位移动
	}

	/// <summary>
	/// Members count up from Stop = 0 with no explicit values, so a new entry belongs just before
	/// Count; inserting one earlier shifts every later number.
	/// </summary>
	public enum EMoveType
	{
		Stop,							// 站
		Run,							// 跑
		Dash,							// 冲刺
		DashEnd,						// 冲刺刹车
		/// <summary>
		/// The stages of one phase are consecutive: HitBackStart is 4, HitBackLoop is 5 and
		/// HitBackEnd is 6.
		/// </summary>
		HitBackStart,					// 击退
		HitBackLoop,
		HitBackEnd,
		HitFlyStart,					// 击飞
		HitFlyLoop,
		HitFlyEnd,
		HitFlyFall,						// 击飞坠落
		HitDown,						// 击倒
		SmallJump,						// 跳起
		SkillMove,						// 技能主动偏移
		KillChargeFollowByConstTime,	// 击杀冲跟随时间恒速冲
		KillChargeFollowByConstSpeed,	// 击杀冲跟随速度恒速冲
		KillChargeToDest,				// 击杀冲目标点恒速冲
		FreeCharge,						// 自由冲，无状态表，由技能文件驱动
		ColideRun,						// 碰撞再移动
		TransferDoor,					// 传送门
		CorrectBySkill,					// 技能修正坐标
		StiffDelay,						// 攻击僵直
		HitLight,						// 轻击中
		HitHeavy,						// 重击中
		HitFeeble,						// 弱击中
		HitBlowStart,					// 挑中上升
		HitBlowLoop,
		HitBlowEnd,
		HitBlowFall,					// 挑中下落
		HitFall,						// 击中落地
		FreeFall,						// 自由落体
		HighBouncing,					// 高弹跳
		LowBouncing,					// 低弹跳
		OnWall,							// 上墙
		OffWall,						// 离墙
		Ground,							// 落地
		Getup,							// 起身
		AICharge,						// AI冲刺
		SkillSteer,						// 技能转向
		EnterScene,						// 角色进入场景
		DashFall,						// 冲刺坠落
		DashFallEnd,
		DeadStart,						// 死亡
		DeadLoop,						

		DeadEnd,						

		ReviveStart,					// 复活
		ReviveLoop,

		ReviveEnd,

		AdaptBody,						// 瞬间接近敌人

		GuardStart,						// 防御
		GuardLoop,

		GuardEnd,

		GuardHit,						// 防御受击

		GuardBreak,						// 防御被破防

		AIFall,							// AI坠落

		AISteer,						// AI转向
		AISteerEnd,

		WindPressingStart,				// 风压
		WindPressingLoop,
		WindPressingEnd,

		SkillCharge,					// 技能冲刺

		RunEnd,							// 跑-刹车

		ParalysisLoop,					// 麻痹
		ParalysisEnd,

		GetupFast,						// 快速起身

		GetStuckStart,					// 卡住
		GetStuckLoop,
		GetStuckEnd,

		BreakStart,						// 跳击破防
		BreakLoop,
		BreakEnd,

		UnbalanceLoop,					// 失去平衡
		UnbalanceEnd,

		CoverEarStart,					// 捂耳朵
		CoverEarLoop,
		CoverEarEnd,

		StunLoop,						// 晕眩

		HitPo,							// 重击破击倒中
		StepRun,						// 点卯冲刺
		HitHeavyAir,					// 空中重击中

		DeadGround,						// 地面死亡：各角色在技能中自持的常量
		DeadAir,						// 空中死亡：各角色在技能中自持的常量
		HitPoAir,						// 空中重击破击倒中
		HitPoGetUp,						// 重击破击倒落地起身中
		BreakStartAir,					// 空中跳击破防
		BreakStartGetUp,				// 跳击破防落地起身中

		HitUltimate,					// 破招终结受击（特殊处理的击倒）

		/// <summary>
		/// Count is 87, one past HitUltimate at 86, so it equals the number of move types and can
		/// size an array indexed by EMoveType.
		/// </summary>
		Count,
	}
}
