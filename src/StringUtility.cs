/*
 * Renders values as text into a StringBuilder and offers a dictionary lookup that returns one
 * value's text. IStringBuilder appends primitives with StringBuilder.Append, and Marshal(object)
 * walks lists, dictionaries, enums and CData objects recursively into a bracketed layout.
 * StringExtensions.FilterValue uses one shared static builder. It clears that builder, converts a
 * name string into the dictionary's key type, and renders the matching value, returning an empty
 * string when no builder is set, conversion fails or the key is absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OBBENOR
{
    /// <summary>
    /// Abstract, so only a derived instance can be used, for example as
    /// StringExtensions.s_oStringBuilder.
    /// </summary>
    public abstract class IStringBuilder
    {
        uint m_dwCurReadPos;
        uint m_dwMarshalSetCount;
        StringBuilder m_pData = new StringBuilder();
        bool m_bFilterMode;
        int m_nCurFilterPos;
        List<string> m_oVecVariableFilter = new List<string>();

        public IStringBuilder()
         {
             m_dwMarshalSetCount = UInt32.MaxValue;
             m_dwCurReadPos = 0;
             m_nCurFilterPos = 0;
             m_bFilterMode = false;
         }

        /// <summary>
        /// Setting Length to 0 empties the text but keeps the builder's capacity for reuse. The
        /// read position is rewound as well.
        /// </summary>
        public void Clear()
        {
            m_pData.Length = 0;
            m_dwCurReadPos = 0;
        }

        public IStringBuilder Marshal(Byte val)
        {
            m_pData.Append(val);
            return this;
        }

        public IStringBuilder Marshal(SByte val)
        {
            m_pData.Append(val);
            return this;
        }

        /// <summary>
        /// Delegates to the object's own MarshalString, which receives this builder and decides
        /// both the text appended and the builder returned.
        /// </summary>
        public IStringBuilder Marshal(CData pData)
        {
            return pData.MarshalString(this);
        }

        public IStringBuilder Marshal(Int16 val)
        {
            m_pData.Append(val);
            return this;
        }

        public IStringBuilder Marshal(UInt16 val)
        {
            m_pData.Append(val);
            return this;
        }

        public IStringBuilder Marshal(Int32 val)
        {
            m_pData.Append( val);
            return this;
        }

        public IStringBuilder Marshal(UInt32 val)
        {
            m_pData.Append(val);
            return this;
        }

        public IStringBuilder Marshal(Int64 val)
        {
            m_pData.Append( val);
            return this;
        }

        public IStringBuilder Marshal(UInt64 val)
        {
            m_pData.Append(val);
            return this;
        }

        /// <summary>
        /// StringBuilder.Append(bool) writes True or False with a leading capital.
        /// </summary>
        public IStringBuilder Marshal(Boolean val)
        {
            m_pData.Append(val);
            return this;
        }
        
        /// <summary>
        /// Append formats numbers with the current culture, so 1.5 may appear as 1,5 where the
        /// decimal separator is a comma.
        /// </summary>
        public IStringBuilder Marshal(Single val)
        {
            m_pData.Append(val);
            return this;
        }

        public IStringBuilder Marshal(Double val)
        {
            m_pData.Append( val);
            return this;
        }

        public IStringBuilder Marshal(String val)
        {
            m_pData.Append(val);                                 
            return this;
        }

        public override String ToString()
        {
            return m_pData.ToString();
        }

        /// <summary>
        /// Dispatches on the exact runtime type, so a boxed int reaches Marshal(Int32). Null
        /// renders as the word null, including null elements inside containers.
        /// </summary>
        public IStringBuilder Marshal(object pData)
        {
            if (pData == null)
            {
                return Marshal("null");
            }
            Type t = pData.GetType();

            if (t == typeof(string))
            {                
                Marshal(pData as string);
            }
            else if (t == typeof(bool))
            {
                Marshal((bool)pData);
            }
            else if (t == typeof(byte))
            {
                Marshal((byte)pData);
            }
            else if (t == typeof(sbyte))
            {
                Marshal((sbyte)pData);
            }
            else if (t == typeof(short))
            {
                Marshal((short)pData);
            }
            else if (t == typeof(ushort))
            {
                Marshal((ushort)pData);
            }
            else if (t == typeof(int))
            {
                Marshal((int)pData);
            }
            else if (t == typeof(uint))
            {
                Marshal((uint)pData);
            }
            else if (t == typeof(long))
            {
                Marshal((long)pData);
            }
            else if (t == typeof(ulong))
            {
                Marshal((ulong)pData);
            }
            else if (t == typeof(float))
            {
                Marshal((float)pData);
            }
            else if (t == typeof(double))
            {
                Marshal((double)pData);
            }
            else if (t.IsEnum)
            {
                // Enums are converted to their underlying integer and dispatched again, so they
                // render as numbers. For example, a value whose underlying int is 2 renders as 2,
                // not as its name.
                Marshal(Convert.ChangeType(pData, Enum.GetUnderlyingType(t)));
            }
            else if (t.GetInterface("IList") != null)
            {
                // GetInterface matches the non-generic IList by name, so arrays and List<T> take
                // this branch. A list holding 1 and 2 renders as [2](1,2), and nested elements
                // recurse into the same layout.
                IList oList = pData as IList;
                Marshal("[");
                Marshal(oList.Count);
                Marshal("](");
                int nIndex = 0;
                foreach (object elem in oList)
                {
                    // The separator goes before every element but the first, so an empty list
                    // renders as [0]().
                    if (nIndex != 0)
                    {
                        Marshal(",");
                    }
                    nIndex++;
                    Marshal(elem);
                }
                Marshal(")");
            }
            else if (t.GetInterface("IDictionary") != null)
            {
                // Lists are tested first, so a type that implements both interfaces renders as a
                // list. A dictionary mapping a to 1 renders as [1]({a,1}).
                IDictionary oMap = pData as IDictionary;
                Marshal("[");
                Marshal(oMap.Count);
                Marshal("](");
                int nIndex = 0;
                foreach (DictionaryEntry pair in oMap)
                {
                    if (nIndex != 0)
                    {
                        Marshal(",");
                    }
                    nIndex++;
                    Marshal("{");
                    Marshal(pair.Key);
                    Marshal(",");
                    Marshal(pair.Value);
                    Marshal("}");
                }
                Marshal(")");
            }
            else if (typeof(CData).IsAssignableFrom(t))
            {
                Marshal(pData as CData);
            }                 
            else
            {
                // Nothing is rolled back, so text already appended for enclosing containers stays
                // in the builder when this throws.
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SortedSet<>))
                {
                    throw new Exception("SortedSet is not supported yet!");
                }
                throw new Exception(String.Format("Unsupported type: {0}", t));
            }                      
            return this;
        }

        public String c_str() { return m_pData.ToString(); }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Shared by every FilterValue call. Until it is assigned, FilterValue returns an empty
        /// string.
        /// </summary>
        public static IStringBuilder s_oStringBuilder = null;

        public static String FilterValue<K, V>(this IDictionary<K, V> container, String strValueName)
        {
            IStringBuilder pBuilder = s_oStringBuilder;
            if (pBuilder == null)
                return "";
            // Clearing the shared builder here makes each early return below yield an empty
            // string.
            pBuilder.Clear();

            // The first key's runtime type drives the conversion, which matters when K is object
            // or an interface. An empty dictionary falls back to K itself.
            K key = container.Keys.FirstOrDefault();
            try
            {
                Type keyType = key != null ? key.GetType() : typeof(K);
                // Enum.Parse accepts a member name or a numeric string. Other key types go through
                // Convert.ChangeType, so for int keys "5" becomes 5 and "x" throws into the catch
                // below.
                key = (K)(keyType.IsEnum ? Enum.Parse(keyType, strValueName) : Convert.ChangeType(strValueName, keyType));
            }
            catch (Exception e)
            {
                CLogProcessor.Instance("", "E:\\OPM_demo\\opm_core\\csharpge\\obbenor\\common\\StringUtility.cs", 26, "FilterValue").LOG_CRI("Something wrong in FilterValue: {0}", e.Message);
                return pBuilder.c_str();
            }

            if (!container.ContainsKey(key))
                return pBuilder.c_str();

            // The value is rendered through Marshal(object), so a list value comes back in the
            // [count](...) layout.
            pBuilder.Marshal(container[key]);
            return pBuilder.c_str();                     
        }

    }
}
