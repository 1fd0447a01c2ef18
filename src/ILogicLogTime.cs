/*
 * Returns a string time for use in logic logs.
 */
namespace OBBENOR
{
	public interface ILogicLogTime
    {
        string GetLogicLogTimeTime();
    }
}
