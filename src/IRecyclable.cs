/*
 * Marks an object that is handed back to a cache and reused instead of being dropped.
 */
namespace OBBENOR
{
    public interface IRecyclable
    {
    }
}
