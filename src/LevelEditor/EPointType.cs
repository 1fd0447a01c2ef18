/*
 * Kinds of editor map point; NormalPoint is 0, so a field that is never set reads as a normal
 * point.
 */
namespace LevelEditor
{
	public enum EPointType
	{
		NormalPoint = 0,
		DisappearPoint,
		BornPoint,
		RegionCenterPoint,
		SuperPoint,
	}
}
