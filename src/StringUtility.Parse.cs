/*
 * Parses text values in three forms: parameter lists whose items may hold quoted strings and
 * nested brackets, separated lists of unsigned integers or strings, and comma lists of ID ranges.
 * ParseParam relies on FindNextData to find where each item ends, then trims the item and strips
 * one pair of enclosing quotes. Every parser appends to a list and reports failure by returning
 * false, keeping whatever it had already added.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public class StringUtility
    {
        /// <summary>
        /// Returns the index just past the item that starts at nStart, after leading whitespace is
        /// skipped. That index is the first ';', ',' or whitespace character outside quotes and
        /// brackets, or the end of the trimmed text if the item runs to it. It returns -1 for a
        /// start out of range, blank text from nStart on, an unclosed quote or bracket, a closer
        /// without an opener, or a closing quote followed by anything but a separator or closer.
        /// Example: in "a, (b,c)" it returns 1 from 0 and 8 from 3.
        /// </summary>
        public static int FindNextData(string rstrDataValue, int nStart)
        {
            if ((nStart < 0) || (nStart >= rstrDataValue.Length))
            {
                return -1;
            }

            if (rstrDataValue.Length == 0)
            {
                return -1;
            }

            //find start
            while ((nStart < rstrDataValue.Length) && ((rstrDataValue[nStart] == '\n') ||
                                                       (rstrDataValue[nStart] == '\r') ||
                                                       (rstrDataValue[nStart] == ' ') ||
                                                       (rstrDataValue[nStart] == '\t')
                                                      )
                  )
            {
                nStart++;
            }

            if (nStart == rstrDataValue.Length)
            {
                return -1;
            }
            
            // Trailing whitespace is left out of the scan, so an item that runs to the end stops
            // one past its last non-whitespace character.
            int nEnd = rstrDataValue.Length - 1;
            while ((nEnd >= 0) && ((rstrDataValue[nEnd] == '\n') ||
                                   (rstrDataValue[nEnd] == '\r') ||
                                   (rstrDataValue[nEnd] == ' ') ||
                                   (rstrDataValue[nEnd] == '\t')
                                  )
                  )
            {
                nEnd--;
            }

            if (nEnd < nStart)
            {
                return -1;
            }

            int bracket = 0;
            // nYinHao is 1 inside a quoted string and 0 outside, while bracket counts (, [, { and
            // < opened outside quotes as one kind.
            int nYinHao = 0;
            while (nStart <= nEnd)
            {
                if (nYinHao == 0)
                {
                    //string start
                    if ('"' == rstrDataValue[nStart])
                    {
                        nYinHao++;
                    }
                }
                else
                {
                    //string end
                    if ('"' == rstrDataValue[nStart])
                    {
                        // A quote right after a backslash is escaped and keeps the string open.
                        if ((nStart > 0) && ('\\' != rstrDataValue[nStart - 1]))
                        {
                            nYinHao--;

                            // A closed string must be followed by a separator or a closing
                            // bracket, so "ab"c gives -1.
                            if ((nStart < nEnd) &&
                                (';' != rstrDataValue[nStart + 1]) &&
                                (',' != rstrDataValue[nStart + 1]) &&
                                (' ' != rstrDataValue[nStart + 1]) &&
                                ('\t' != rstrDataValue[nStart + 1]) &&
                                ('\r' != rstrDataValue[nStart + 1]) &&
                                ('\n' != rstrDataValue[nStart + 1]) &&
                                (')' != rstrDataValue[nStart + 1]) &&
                                (']' != rstrDataValue[nStart + 1]) &&
                                ('>' != rstrDataValue[nStart + 1]) &&
                                ('}' != rstrDataValue[nStart + 1])
                               )
                            {
                                return -1;
                            }
                        }
                    }
                }

                if ((nYinHao == 0) && (('{' == rstrDataValue[nStart]) || ('[' == rstrDataValue[nStart]) || ('(' == rstrDataValue[nStart]) ||
                    ('<' == rstrDataValue[nStart])))
                {
                    bracket++;
                }

                if ((nYinHao == 0) && (('}' == rstrDataValue[nStart]) || (']' == rstrDataValue[nStart]) || (')' == rstrDataValue[nStart]) ||
                    ('>' == rstrDataValue[nStart])))
                {
                    bracket--;
                }

                if (bracket < 0)
                {
                    return -1;
                }

                // Separators inside quotes or brackets belong to the item, so f(2,3) stays whole.
                if ((nYinHao == 0) && (bracket == 0))
                {
                    if ((rstrDataValue[nStart] == ';') || (rstrDataValue[nStart] == ',') ||
                        (rstrDataValue[nStart] == ' ') ||
                        (rstrDataValue[nStart] == '\t') || (rstrDataValue[nStart] == '\r') ||
                        (rstrDataValue[nStart] == '\n')
                       )
                    {
                        return nStart;
                    }
                }

                nStart++;
            }

            // The scan reached the end balanced, so the item ends at the text's end; nStart now
            // equals nEnd + 1.
            if (nYinHao == 0 && bracket == 0)
            {
                return nStart;
            }

            return -1;
        }

        /// <summary>
        /// Splits a trimmed parameter list into items separated by runs of ',', ';' or whitespace.
        /// Example: 1, "x y", f(2,3) gives "1", "x y" and "f(2,3)". A malformed item returns false,
        /// with ArgList holding the items read before it. An empty or separator-only string gives
        /// true and an empty array.
        /// </summary>
        public static bool ParseParam(string strFuncParam, out string[] ArgList)
        {
            List<string> oArgList = new List<string>();

            strFuncParam = strFuncParam.Trim();

            int nCount = 0;
            int i = 0;
            while (i < strFuncParam.Length)
            {
                // If only separators remain, the items collected so far are the whole result.
                while ((strFuncParam[i] == '\n') || (strFuncParam[i] == '\r') ||
                       (strFuncParam[i] == ' ') || (strFuncParam[i] == '\t') ||
                       (strFuncParam[i] == ',') || (strFuncParam[i] == ';')
                      )
                {
                    ++i;
                    if (i == strFuncParam.Length)
                    {
                        ArgList = oArgList.ToArray();
                        return true;
                    }
                }

                int nEnd = FindNextData(strFuncParam, i);
                if (-1 == nEnd)
                {
                    ArgList = oArgList.ToArray();
                    return false;
                }
                if (nEnd == 0)
                {
                    ArgList = oArgList.ToArray();
                    return false;
                }

                string strFuncParamCell = strFuncParam.Substring(i, nEnd - i);
                strFuncParamCell = strFuncParamCell.Trim();
                // Only one pair of enclosing quotes is removed, and escaped quotes inside are left
                // exactly as written.
                if ((strFuncParamCell.Length >= 2) && (strFuncParamCell[0] == '\"') &&
                    (strFuncParamCell[strFuncParamCell.Length - 1] == '\"'))
                {
                    strFuncParamCell = strFuncParamCell.Substring(1, strFuncParamCell.Length - 2);
                }

                oArgList.Add(strFuncParamCell);
                nCount++;

                // Resume at the item's end and step over the separators that follow it.
                i = nEnd;
                while (i < strFuncParam.Length)
                {
                    if ((strFuncParam[i] == '\n') || (strFuncParam[i] == '\r') || (strFuncParam[i] == ' ') ||
                        (strFuncParam[i] == '\t') || (strFuncParam[i] == ',') || (strFuncParam[i] == ';')
                       )
                    {
                        ++i;
                        continue;
                    }
                    break;
                }
            }

            ArgList = oArgList.ToArray();
            return true;
        }
        //--------------------------------------------
        //ParseArray
        //--------------------------------------------
        public static bool ToArray(string strLine, char cSeperator, List<uint> oResult)
        {
            // Appends the parsed unsigned integers to oResult without clearing it, and blank input
            // adds nothing and succeeds. An empty or non-numeric part, like the middle one in
            // "1,,2", returns false after the numbers before it were added.
            strLine = strLine.Trim();
            if (strLine.Length == 0)
            {
                //没有元素
                return true;
            }

            string[] astrCoords = strLine.Split(cSeperator);
            for (int i = 0; i < astrCoords.Length; i++)
            {
                astrCoords[i] = astrCoords[i].Trim();
                try
                {
                    uint dwCoordX = uint.Parse(astrCoords[i]);
                    oResult.Add(dwCoordX);
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each part is trimmed and kept, empty ones included, so "a,,b" split on ',' adds "a", ""
        /// and "b".
        /// </summary>
        public static bool ToArray(string strLine, char cSeperator, List<string> oResult)
        {
            strLine = strLine.Trim();
            if (strLine.Length == 0)
            {
                //没有元素
                return true;
            }

            string[] astrCoords = strLine.Split(cSeperator);
            for (int i = 0; i < astrCoords.Length; i++)
            {
                oResult.Add(astrCoords[i].Trim());
            }
            return true;
        }

        //--------------------------------------------
        //ParseRangeID
        //--------------------------------------------
        public static bool ParseRangeID(string strRangeID, out List<uint> roVecID)
        {
            // Expands single IDs and inclusive ranges, so "1,3-5" gives 1, 3, 4, 5. Duplicates are
            // kept, and a range whose start exceeds its end adds nothing. A part with more than
            // one '-' or a non-number fails. Blank input fails too, because its one empty part
            // does not parse; on failure roVecID keeps the IDs added before it.
            roVecID = new List<uint>();

            string[] RangeArray = strRangeID.Trim().Split(',');
            for (int i = 0; i < RangeArray.Length; ++i)
            {
                string[] astrCoords = RangeArray[i].Trim().Split('-');
                if (astrCoords.Length == 0)
                {
                    continue;
                }

                if (astrCoords.Length == 1)
                {
                    try
                    {
                        uint dwCoordX = uint.Parse(astrCoords[0]);
                        roVecID.Add(dwCoordX);
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }
                }
                else if (astrCoords.Length == 2)
                {
                    uint dwStartID = 0;
                    uint dwEndID = 0;
                    try
                    {
                        dwStartID = uint.Parse(astrCoords[0]);
                        dwEndID = uint.Parse(astrCoords[1]);
                    }
                    catch (System.Exception)
                    {
                        return false;
                    }

                    for (uint j = dwStartID; j <= dwEndID; ++j)
                    {
                        roVecID.Add(j);
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }
    }

}
