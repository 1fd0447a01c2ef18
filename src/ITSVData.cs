/*
 * Types that fill themselves from a TSVReader and return the reader for the next read.
 */
namespace OBBENOR
{
	public interface ITSVData
	{
		TSVReader UnMarshal(TSVReader reader);
	}
}
