/*
 * Holds a time of day as separate hour and minute integers, used for the WorkStart and WorkEnd
 * window bounds.
 */
namespace GameCore
{
	public class GameTimeInfo
	{
		public int Hour;
		public int Minute;
	}
}
