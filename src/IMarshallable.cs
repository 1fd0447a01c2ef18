/*
 * Writes to and reads from a COctetsStream, and returns the stream so calls can chain.
 */
namespace OBBENOR
{
	public interface IMarshallable
	{
		COctetsStream Marshal(COctetsStream os);

		COctetsStream UnMarshal(COctetsStream os);
    }
}
