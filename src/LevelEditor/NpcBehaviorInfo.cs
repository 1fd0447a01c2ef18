/*
 * One NPC behavior a spawner can use, with its own limit, spawn chance, time window and weather.
 */
using GameCore;

namespace LevelEditor
{
	public class NpcBehaviorInfo
	{
		public int NpcBehaviorID;
		public int QuantityLimit;		// 刷怪数量限制
		public int BornProb;				// 刷怪概率
		public GameTimeInfo WorkStart;
		public GameTimeInfo WorkEnd;
		public int Weather;
	}
}
