/*
 * Explore unit kinds; EEUT_INVALID is 0, so a value that is never set reads as invalid.
 */
namespace OBBENOR
{
	public enum EExploreUnitType
	{
		EEUT_INVALID = 0,
		EEUT_HERO,
		EEUT_MONSTER,
		EEUT_NPC,
		EEUT_ITEM,
		EEUT_LOCATION,
		EEUT_DIRECT,
	}
}
