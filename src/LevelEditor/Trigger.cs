/*
 * Stores the editor's triggers, each with an ETriggerType, a list of string parameters, an
 * optional WorkStart and WorkEnd time window, a Weather value and tags.
 */
using System.Collections.Generic;
using OBBENOR;

namespace LevelEditor
{
	public class TriggerData
	{
		public List<TriggerInfo> oVecTriggers;
	}

	// 触发器数据结构
	public class TriggerInfo
	{
		public int ID;
		public string TriggerName;		// 触发器名，程序中用于读取特定名字的触发器
		public string Notes;			// 备注
		public bool IsShow;				// 可否显示的标记
		public bool TriggerInitState;	// 触发器是否初始有效
		public ETriggerType TriggerType;

		public List<string> TriggerParams;
		/// <summary>
		/// Stays null unless the data sets it, so code that reads the window must check for null
		/// first.
		/// </summary>
		public GameCore.GameTimeInfo WorkStart = null;
		public GameCore.GameTimeInfo WorkEnd = null;
		public int Weather;

		public List<string> oVecTags; // 由战区组成的标签
	}
}
