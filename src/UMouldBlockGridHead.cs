/*
 * A cell of a rasterised block shape, as signed cell offsets from the cell of its centre.
 */
namespace OBBENOR
{
    public struct UMouldBlockGridHead
    {
        public short X;
        public short Y;
    }
}
