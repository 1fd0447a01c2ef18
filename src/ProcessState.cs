/*
 * Subsystem progress states stored as int, from Ready (0) to Aborted (5); Succeeded, Failed and
 * Aborted are values 3 to 5.
 */
namespace OBBENOR
{
	public enum ProcessState : int
	{
		/// <summary> 还未开始 </summary>
		Ready = 0,	
		/// <summary> 进行中 </summary>
		Running = 1,
		/// <summary> 暂停 </summary>
		Paused = 2,	
		/// <summary> 成功 </summary>
		Succeeded = 3,
		/// <summary> 错误</summary>
		Failed = 4,	
		/// <summary> 中止</summary>
		Aborted = 5,
	};
}
