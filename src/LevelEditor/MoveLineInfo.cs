/*
 * A spawner's move lines, each a pair of an int list and an int-to-list map, chosen according to
 * DistributeType.
 */
using System.Collections.Generic;
using OBBENOR;

namespace LevelEditor
{
	// 战区中的移动线的数据结构（服务器客户端共用的数据结构）
	public class MoveLineInfo
	{
		public EDistributeType DistributeType;
		public List<KeyValuePair<List<int>, Dictionary<int, List<int>>>> Lines;
	}
}
