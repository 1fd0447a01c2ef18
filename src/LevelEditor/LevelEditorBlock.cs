/*
 * The level editor's block file (<map>.bin beside the block BMP): named dynamic blocks, each a set
 * of grid cells with a standing height and a ground type. UnMarshal reads, in this order: a compact
 * count of blocks, then per block its sbyte key, name, compact cell count, the cells as int x and
 * int y, the height (float) and the ground type ID (ushort).
 */
using System.Collections.Generic;
using OBBENOR;

namespace LevelEditor
{
    public class LevelEditorBlock
    {
        public enum GroundType
        {
            Normal = 0,
        }

        public class LevelEditorDynamicBlockInfo
        {
            public string strBlockName;
            public List<KeyValuePair<int, int>> oVecRect = new List<KeyValuePair<int, int>>();
            public float fHeight;
            public ushort wGroundTypeID;
        }

        public static void UnMarshal(ref COctetsStream roOctetsStream, out SortedDictionary<sbyte, LevelEditorDynamicBlockInfo> roMapBlockInfo)
        {
            roMapBlockInfo = new SortedDictionary<sbyte, LevelEditorDynamicBlockInfo>();
            uint dwBlockCount = roOctetsStream.PopFrontCompactUint32();
            for (uint i = 0; i < dwBlockCount; i++)
            {
                sbyte chKey = 0;
                LevelEditorDynamicBlockInfo oInfo = new LevelEditorDynamicBlockInfo();
                roOctetsStream.UnMarshal(ref chKey);
                roOctetsStream.UnMarshal(ref oInfo.strBlockName);
                uint dwRectCount = roOctetsStream.PopFrontCompactUint32();
                for (uint j = 0; j < dwRectCount; j++)
                {
                    int nX = 0;
                    int nY = 0;
                    roOctetsStream.UnMarshal(ref nX).UnMarshal(ref nY);
                    oInfo.oVecRect.Add(new KeyValuePair<int, int>(nX, nY));
                }
                roOctetsStream.UnMarshal(ref oInfo.fHeight).UnMarshal(ref oInfo.wGroundTypeID);
                roMapBlockInfo[chKey] = oInfo;
            }
        }
    }
}
