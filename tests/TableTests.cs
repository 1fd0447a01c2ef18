/*
 * Loads tab-separated fixtures into a TxtTabFile, then reads them through TSVReader into a
 * dictionary of CItemRow keyed by the ID column. The fixtures come from a data folder beside this
 * source file. Each row fills its fields by naming a column and then reading the next cell into a
 * typed field: int, string, enum, a two-float vector and an int list. The tests check the parsed
 * values and that an empty list cell gives an empty list. They also check that a repeated key is
 * written to the default log while the other rows are still read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace OBBENOR.Tests
{
    public class TableTests
    {
        public enum EItemKind
        {
            Weapon,
            Armor,
            Potion
        }

        public class CItemRow : ITSVData
        {
            public int m_nID;
            public string m_strName;
            public EItemKind m_eKind;
            public CFloatVector2 m_oPos;
            public List<int> m_oListCost;

            /// <summary>
            /// Each call returns the reader, so one chained expression walks all five columns in
            /// order.
            /// </summary>
            public TSVReader UnMarshal(TSVReader reader)
            {
                return reader.Read("ID").Read(ref m_nID).Read("Name").Read(ref m_strName).Read("Kind").Read(ref m_eKind)
                    .Read("Pos").Read(ref m_oPos).Read("Costs").Read(ref m_oListCost);
            }
        }

        /// <summary>
        /// CallerFilePath sets strSource to this source file's path at compile time. The data
        /// folder is therefore found next to it rather than under the working directory.
        /// bHasDefaultRow goes straight to Load; only the duplicate-key test passes true.
        /// </summary>
        private static Dictionary<int, CItemRow> _ReadItems(string strFile, bool bHasDefaultRow, [CallerFilePath] string strSource = "")
        {
            TxtTabFile oTable = new TxtTabFile();
            Assert.True(oTable.Load(Path.Combine(Path.GetDirectoryName(strSource), "data", strFile), bHasDefaultRow));
            Dictionary<int, CItemRow> oDicItem = null;
            using (TSVReader oReader = new TSVReader(oTable))
            {
                // Naming the ID column and then reading into a dictionary reference fills oDicItem
                // with rows keyed by that column.
                oReader.Read("ID").Read(ref oDicItem);
            }
            return oDicItem;
        }

        [Fact]
        public void TableReadsIntoADictionaryOfRows()
        {
            Dictionary<int, CItemRow> oDicItem = _ReadItems("items.tsv", false);

            Assert.Equal(new[] { 1, 2, 3, 4 }, oDicItem.Keys);
            CItemRow oShield = oDicItem[2];
            Assert.Equal(2, oShield.m_nID);
            Assert.Equal("Shield", oShield.m_strName);
            Assert.Equal(EItemKind.Armor, oShield.m_eKind);
            Assert.Equal(3f, oShield.m_oPos.m_fX);
            Assert.Equal(4.25f, oShield.m_oPos.m_fY);
            Assert.Equal(new[] { 5 }, oShield.m_oListCost);
            Assert.Equal(new[] { 1, 2, 3 }, oDicItem[3].m_oListCost);
        }

        [Fact]
        public void AnEmptyListCellIsAnEmptyList()
        {
            Assert.Empty(_ReadItems("items.tsv", false)[4].m_oListCost);
        }

        [Fact]
        public void DuplicateKeyIsLoggedAndReadingGoesOn()
        {
            // Only log text written after this length is searched, so lines left by earlier runs
            // cannot satisfy the match.
            FileInfo oLog = new FileInfo(CLogProcessor.DEFAULT_LOG_NAME + ".log");
            long nLogStart = oLog.Exists ? oLog.Length : 0;
            Dictionary<int, CItemRow> oDicItem = _ReadItems("duplicate_keys.tsv", true);

            Assert.Equal(new[] { 1, 2 }, oDicItem.Keys);
            Assert.Equal("Sword", oDicItem[1].m_strName);
            Assert.Equal("Shield", oDicItem[2].m_strName);
            // FileShare.ReadWrite lets the log be opened for reading even while the logger still
            // has it open for writing.
            using (var oReader = new StreamReader(new FileStream(oLog.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                oReader.BaseStream.Seek(nLogStart, SeekOrigin.Begin);
                // The message names the repeated key, the table path, and the row and column of
                // the repeated cell.
                Assert.Matches("Key '1' already exists in table [^\n]*duplicate_keys.tsv, row 5, col A", oReader.ReadToEnd());
            }
        }
    }
}
