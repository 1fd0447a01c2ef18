/*
 * Eight directions numbered 1 to 8, each 45 degrees from the last, between EPD_INVALID (0) and
 * EPD_END (9).
 */
namespace OBBENOR
{
	public enum EPathDirection
	{
		EPD_INVALID,
		EPD_LEFT,		// 左	
		EPD_LEFT_DOWN,  // 左下
		EPD_DOWN,		// 下
		EPD_RIGHT_DOWN, // 右下
		EPD_RIGHT,		// 右
		EPD_RIGHT_UP,	// 右上
		EPD_UP,			// 上
		EPD_LEFT_UP,	// 左上
		EPD_END,
	};
}
