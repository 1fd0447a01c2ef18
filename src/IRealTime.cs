/*
 * Supplies the current real time as a uint and is told when the time speed factor changes.
 */
namespace OBBENOR
{
	public interface IRealTime
	{
		uint GetRealTime();

		void OnTimeSpeedChange(double dSpeed);
	};
}
