/*
 * Lets a type fill itself from one tab-file cell, chosen by row and column title.
 */
namespace OBBENOR
{
	public interface ITableElement
	{
		bool GetTableValue(ITabFile tab, int dwRow, string strTitle);
	}
}
