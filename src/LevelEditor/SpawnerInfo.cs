/*
 * Describes one spawner as the editor stores it: its count limit and cooldown, the NPC behaviors
 * it can use, where units appear and which move line they follow.
 */
using System.Collections.Generic;
using OBBENOR;

namespace LevelEditor
{
	// 编辑器中战区的数据结构
	public class SpawnerInfo
	{
		public int ID;
		public string SpawnerName;		// 名字
		public bool IsShow;
		public string Notes;
		public int QuantityLimit;		//数量限制
		public int BornCD;
		public List<NpcBehaviorInfo> oVecNpcBehaviors;
		public BornPositionInfo oBornPositions;
		public MoveLineInfo oMoveLine;
		public List<string> oVecTags; // 由战区组成的标签
	}
}
