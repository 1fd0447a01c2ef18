/*
 * Events a trigger reacts to; EnterRegion is 0, so a trigger type that is never set reads as
 * EnterRegion.
 */
namespace LevelEditor
{
	public enum ETriggerType
	{
		EnterRegion,	// 进入区域
		LeaveRegion,	// 离开区域
		StartCutScene,	// 开始播放剧情
		EndCutScene,	// 结束播放剧情
		FinishCampaign, // 任务完成
	}
}
