/*
 * A table loaded from a tab-separated text file. Line 1 holds the column titles, line 2 describes
 * the columns and is not read, and when the loader is told the table has a default row, line 3
 * holds it and is kept out of the data. Every later line is a data row, numbered from 0. A cell is
 * read by data row and column, converted to the type of the default value handed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace OBBENOR
{
	public class TxtTabFile : ITabFile
	{
		private const int TITLE_LINE_COUNT = 2;

		private Dictionary<string, int> m_oDicHeader = new Dictionary<string, int>();
		private List<string[]> m_oListRow = new List<string[]>();
		private string m_strFilePath = "";
		private bool m_bHasDefaultRow;

		// Column title -> column index; a repeated title keeps its first column.
		public Dictionary<string, int> Header
		{
			get { return m_oDicHeader; }
		}

		public string FilePath
		{
			get { return m_strFilePath; }
		}

		public bool HasDefaultRow
		{
			get { return m_bHasDefaultRow; }
		}

		public int RowCount
		{
			get { return m_oListRow.Count; }
		}

		public bool Load(string strFilePath, bool bHasDefaultRow = false)
		{
			m_strFilePath = strFilePath;
			m_bHasDefaultRow = bHasDefaultRow;
			m_oDicHeader.Clear();
			m_oListRow.Clear();
			if (!File.Exists(strFilePath))
			{
				return false;
			}

			string[] astrLine = File.ReadAllLines(strFilePath);
			int nFirstRowLine = TITLE_LINE_COUNT + (bHasDefaultRow ? 1 : 0);
			if (astrLine.Length < nFirstRowLine)
			{
				return false;
			}
			string[] astrTitle = astrLine[0].Split('\t');
			for (int i = 0; i < astrTitle.Length; ++i)
			{
				m_oDicHeader.TryAdd(astrTitle[i].Trim(), i);
			}
			for (int i = nFirstRowLine; i < astrLine.Length; ++i)
			{
				m_oListRow.Add(astrLine[i].Split('\t'));
			}
			return true;
		}

		// Converts the cell to the run-time type of oDefault (T when it is null). A missing or
		// unreadable cell gives false and leaves oDefault in oValue.
		public bool FastGetValue<T>(int nRow, int nCol, T oDefault, out T oValue)
		{
			oValue = oDefault;
			if (nRow < 0 || nRow >= m_oListRow.Count || nCol < 0 || nCol >= m_oListRow[nRow].Length)
			{
				return false;
			}
			string strCell = m_oListRow[nRow][nCol];
			Type oType = oDefault != null ? oDefault.GetType() : typeof(T);
			try
			{
				oValue = (T)(oType.IsEnum ? Enum.Parse(oType, strCell, true) : Convert.ChangeType(strCell, oType, CultureInfo.InvariantCulture));
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public bool GetFloat(int dwRow, string strTitle, float fDefaultValue, out float fValue)
		{
			int nCol;
			fValue = fDefaultValue;
			return m_oDicHeader.TryGetValue(strTitle, out nCol) && FastGetValue(dwRow, nCol, fDefaultValue, out fValue);
		}
	}
}
