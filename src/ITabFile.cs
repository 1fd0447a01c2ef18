/*
 * GetFloat reads one cell by row and column title, takes a default value and returns the result
 * through an out parameter.
 */
namespace OBBENOR
{
	public interface ITabFile
	{
		bool GetFloat(int dwRow, string strTitle, float fDefaultValue, out float fValue);
	}
}
