/*
 * Holds the movement controller's tuning values as public static fields: distance thresholds, stop
 * and smoothing delays, along-wall search settings, dash and free-fall timings, and a few physics
 * constants. Because every field is static and not readonly, one assignment at runtime changes
 * behaviour for all controller instances at once. Nothing here checks ranges or keeps related
 * pairs consistent, such as the minimum and maximum collide move times or the two run speed
 * factors. Next to these values sits a read-only accessor for the durative move state.
 */
using System;

namespace OBBENOR
{
    public partial class CBaseMoveController
    {
        /// <summary>
        /// Returns whatever m_oDurativeMoveState currently holds, including null if it has not been
        /// assigned. With only a getter, callers can read and use the state object but cannot
        /// replace it with another.
        /// </summary>
        public CDurativeMoveState DurativeMoveState { get { return m_oDurativeMoveState; } }

        // 设定的path路径超过100米 重新寻路
        public static float sm_fRestartNavigateDistance = 100.0f;
        // 平滑处理临界米
        public static float sm_fSmoothProcessThreshold = 50.0f;
        // 直线移动停止延时
        public static uint sm_dwMoveByDirectionStopMoveTime = 200;
        // 跟随移动停止延迟
        public static uint sm_dwMoveByPathStopMoveTime = 200;
        /// <summary>
        /// Stop delay for navigated movement, which has no comment of its own. It holds the same
        /// 200 as the direction and path stop delays above, but the three stay equal only while no
        /// code assigns one of them separately. Like the other uint fields, it cannot go below
        /// zero.
        /// </summary>
        public static uint sm_dwMoveNavigateStopMoveTime = 200;
        // 最小timeduration
        public static uint sm_dwNavigateMinMoveTime = 800;
        // 最大窗口
        public static uint sm_dwNavigateMaxMoveDistance = 1500;
        // 差值检查，为了避免误判，多跑的话，不算移动误差。只有少跑的话，才算
        public static uint sm_dwNavigateAdientDistance = 10;

        //设置RUN速度系数0.1
        public static float sm_fRunMinRunSpeedXiShu = 0.1f;
        //设置RUN速度系数0.3
        public static float sm_fRunMaxRunSpeedXiShu = 0.3f;
        //设置2个点看跟随方向且要跟随，那么2个点的方向夹角小于该值不跟随
        public static Int16 sm_nFollowIntervalAngle = 35;
        // 人物跟随时，当找不到路线时再次寻路操作时间间隔
        public static Int16 sm_nNavigateFailIntervalTime = 3000;
        // 人物沿墙移动时，调整沿墙第一次方向，与产生沿墙的目的方向， 两向量相差角度的范围（绝对值）
        public static int sm_nMinAlongWallAngleOffset = 10;
        // 人物沿墙移动时，移动相应时间的时间间隔
        public static int sm_nMinAlongWallMoveIntervalTime = 50;
        // 当人物没有溜墙初始方向的时候，寻找溜墙初始方向一共寻找的方向的个数
        public static int sm_nSelectAlongWallInitDirectionCount = 5;
        // 人物在选择沿着方向 循环之间的时间间隔一半是这个值的2倍
        public static uint sm_dwSelectAlongWallIIntervalTime = 300;
        // 碰撞检测时最小移动时间
        public static uint sm_dwMinColideMoveTime = 0;
        // 碰撞检测时最大移动时间
        public static uint sm_dwMaxColideMoveTime = 200;
        // 发送消息，最小的时间间隔已经发送过的消息不发送
        public static uint sm_dwMinColideUnitMoveIntervalTime = 500;
        // 寻路控制权限在角色身上（控制距离距离目标unit太近（人物模型碰撞到一起），防止两者都在寻路，
        // 两者都不点开始寻路），控制角色停止一段时间
        public static uint sm_dwNavigateFollowUnitWaitStopIntervalTime = 300;
        // 寻路控制权限在角色身上（控制距离距离目标unit太近（人物模型碰撞到一起），防止两者都在寻路，
        // 两者都不点开始寻路），控制角色停止一段时间之后开始寻路跟随
        public static uint sm_dwNavigateFollowUnitWaitRestartIntervalTime = 300;
        // 平滑处理时间
        public static uint sm_dwSmoothProcessTime = 500;
        // 接受最前MaxSmoothDelayTime帧平滑移动
        public static uint sm_dwMaxSmoothDelayTime = 0;
        // 两次按小退成功，要有一定的时间间隔
        public static uint sm_dwControlRunIntervalTime = 0;
        // 移动调整平滑的时间
        public static uint sm_dwBenchmarkTimeUpdateInterval = 500;
        // 为了体现平滑效果，平滑移动的时间至少要这么长
        public static uint sm_dwMinSmoothTime = 100;
        // navigatefollowunit navigate维护时间间隔
        public static uint sm_dwNavigateFollowUnitSyncIntervalTime = 500;
        // alongwall navigate维护时间间隔
        public static uint sm_dwAlongWallSyncIntervalTime = 100;
        //如果另外一个unit在跟随时发现自己离得太近，很久都不动，那么强行开始跟随服务器权威坐标
        public static uint sm_dwNavigateFollowUnitWaitServerTime = 500;
        // 冲撞移动时间比例系数
        public static uint sm_dwDashMoveTimeBiLi = 12;
        // 冲撞停止时间比例系数
        public static uint sm_dwDashStopTimeBiLi = 0;
        // 进入冲撞之前的减速时间
        public static uint sm_dwBrakeDuration = 700;

        // 前方冲撞没有在技能管理器中的时间
        public static uint sm_dwForeDashNoSkillTime = 900;
        // 停止后倒退到动作管理器之中的时间
        public static uint sm_dwHindDashSkillTime = 100;
        // 硬直到动作管理器之中的时间
        public static uint sm_dwHindStiffSkillTime = 165;
        // 总的动作的硬直时间
        public static uint sm_dwTotalStiffTime = 2000;
        // 自由落体时落下速度
        public static float sm_fDashFallSpeed = 4.0f;
        // 设置小跳开始可控制的跑步的持续时间
        public static uint sm_dwStartControlRunDurationTime = 100;
        // 设置小跳开始可控制的跑步的网络时间
        public static uint sm_dwStartControlRunNetDelayTime = 500;
        // 同步一个角色时发送过来小跳控制跑步的方向同主角当前的方向的差距最大值
        public static float sm_fSyncStartControlRunAngleDiff = 5;
        // 一个技能最多可以把移动矫正多少距离
        public static float sm_fMaxCorrectBySkill = 100;
        // 一次小跳开始允许开始多次跑动
        public static uint sm_dwSmallJumpRunIntervalTime = 100;
        //WaitStartMoveToServerPos
        public static uint sm_dwWaitStartMoveToServerPos = 1000;
        //最大坡度
        public static float sm_fMaxSlope = 1.5f;
        //重力
        public static float sm_fGravity = 9.8f;
        //初速度
        public static float sm_fDashFallInitSpeed = 20.0f;
        //自由落体硬直的值
        public static uint sm_dwFreeFallStiffTime = 891;
        //自由落体break的值
        public static uint sm_dwFreeFallBreakTime = 396;
        //自由落体高度限制的值//落体0.1米之下不放硬直和自由落体break
        public static float sm_fFreeFallHighLowLimit = 0.1f;
        //下落疲劳值
        public static uint sm_dwDashFallStiffTime = 1320;
    }//CBaseMoveController
}
