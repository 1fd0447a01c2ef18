/*
 * A box given as length, width and height around a centre point.
 */
namespace OBBENOR
{
	public struct Cube
	{
		public float fLength;
		public float fWidth;
		public float fHeight;
		public CFloatVector3 oCenter;
	}
}
