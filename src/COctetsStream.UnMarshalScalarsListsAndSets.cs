/*
 * Reads values back out of the stream's buffer and, in the first group of methods, writes sorted
 * dictionaries into it. Every container here travels as a compact unsigned 32-bit count followed
 * by its elements, with map entries written and read as key then value. A reader must therefore
 * call the same sequence of overloads the writer used; one mismatched type shifts every later
 * read. Collection readers empty their target, read the count, then append one element per loop
 * pass, and IMarshallable elements are built with new T() and fill themselves by calling back into
 * this same stream. Each stream-returning method returns this, so calls chain in wire order.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace OBBENOR
{
    /**
     * 对整理的数据结构提供序列化的方案
     * 序列化反序列化将支持如下数据类型:
     * 1.基础数据类型: bool sbyte byte short int long ushort uint ulong float double
     */
    public partial class COctetsStream
    {
        /// <summary>
        /// Writes the entry count, then each string key followed by its ushort value.
        /// SortedDictionary enumerates in ascending key order, so two dictionaries with equal
        /// contents and the same comparer produce the same bytes. An empty dictionary writes only a
        /// count of 0.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, ushort> val)
        {
            // Count is an int that is never negative, so the cast to uint keeps its value; for
            // example, three entries give a prefix of 3.
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, ushort> i in val)
            {
                // The key goes first. A reader must take the string before the number for each of
                // the Count entries, or the two will be swapped.
                Marshal(i.Key);
                Marshal(i.Value);
            }
            // Returning this lets a caller chain writes, e.g. s.Marshal(a).Marshal(b), which puts
            // all of a's bytes before b's.
            return this;
        }

        /// <summary>
        /// Same layout as the ushort overload: count, then key/value pairs, here with uint values.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, uint> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, uint> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Same count-then-pairs layout with ulong values; only the value overload chosen for
        /// i.Value differs.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, ulong> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, ulong> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Float values; entries come out in key order, not in value order.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, float> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, float> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Double values, again written after their string key in ascending key order.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, double> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, double> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// For values that implement IMarshallable, overload resolution picks the IMarshallable
        /// Marshal for i.Value, so each value writes its own fields between two string keys. The
        /// matching reader has to build each value and let it read those fields in the same order.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<string, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, T> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Both key and value are strings, so each entry is two length-prefixed strings and a
        /// reader calls UnMarshalString twice per entry.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, string> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// From here on the keys are IMarshallable types that serialize themselves through
        /// Marshal(i.Key), followed by a fixed scalar value. Entry order follows the dictionary's
        /// comparer for K.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, bool> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, bool> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Sbyte values after each self-serialized key; count first, as in every overload here.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, sbyte> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, sbyte> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Byte values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, byte> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, byte> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Short values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, short> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, short> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Int values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, int> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, int> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Long values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, long> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, long> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Ushort values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, ushort> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, ushort> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Uint values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, uint> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, uint> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Ulong values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, ulong> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, ulong> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Float values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, float> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, float> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Double values after each key.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, double> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, double> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// Key and value are both IMarshallable, so each entry is two self-written objects, back to
        /// back, with no separator between them.
        /// </summary>
        public COctetsStream Marshal<K, V>(SortedDictionary<K, V> val) where K : IMarshallable where V : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, V> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// String values follow each IMarshallable key, each with its own length prefix.
        /// </summary>
        public COctetsStream Marshal<K>(SortedDictionary<K, string> val) where K : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<K, string> i in val)
            {
                Marshal(i.Key);
                Marshal(i.Value);
            }
            return this;
        }

        /// <summary>
        /// The ref readers hand the caller's variable to _PopFront and pass its returned stream
        /// back, so reads can be chained in the order the writes were made.
        /// </summary>
        public COctetsStream UnMarshal(ref bool val)
        {
            return _PopFront(ref val);
        }

        /// <summary>
        /// Sbyte counterpart of the ref reader above.
        /// </summary>
        public COctetsStream UnMarshal(ref sbyte val)
        {
            return _PopFront(ref val);
        }

        public COctetsStream UnMarshal(ref byte val)
        {
            return _PopFront(ref val);
        }

        public COctetsStream UnMarshal(ref short val)
        {
            return _PopFront(ref val);
        }

        /// <summary>
        /// Int counterpart; the type of val alone selects which _PopFront overload runs.
        /// </summary>
        public COctetsStream UnMarshal(ref int val)
        {
            return _PopFront(ref val);
        }

        public COctetsStream UnMarshal(ref long val)
        {
            return _PopFront(ref val);
        }

        public COctetsStream UnMarshal(ref ushort val)
        {
            return _PopFront(ref val);
        }

        public COctetsStream UnMarshal(ref uint val)
        {
            return _PopFront(ref val);
        }

        public COctetsStream UnMarshal(ref ulong val)
        {
            return _PopFront(ref val);
        }

        /// <summary>
        /// Float counterpart.
        /// </summary>
        public COctetsStream UnMarshal(ref float val)
        {
            return _PopFront(ref val);
        }

        public COctetsStream UnMarshal(ref double val)
        {
            return _PopFront(ref val);
        }

        /// <summary>
        /// Creates no object. val must already exist and is filled by its own UnMarshal, whose
        /// returned stream comes back to the caller. When T is a struct, val is a copy, so the
        /// caller's variable is not changed.
        /// </summary>
        public COctetsStream UnMarshal<T>(T val) where T : IMarshallable
        {
            return val.UnMarshal(this);
        }

        /// <summary>
        /// Reads a length-prefixed UTF-8 string. The prefix counts bytes, not characters.
        /// </summary>
        public COctetsStream UnMarshal(ref string str)
        {
            uint tmp1 = 0;
            // The length prefix is read before any checks, so the bytes that follow are the string
            // body.
            PopFrontCompactUint32(ref tmp1);
            // A zero length yields an empty string without touching the buffer, even when no bytes
            // remain after the prefix.
            if (tmp1 == 0)
            {
                str = "";
                return this;
            }
            else if (tmp1 > m_oOctets.Size() - m_dwCurReadPos)
            {
                // Thrown when the prefix promises more bytes than remain after the read position.
                // For example, a prefix of 10 with 4 bytes left throws, and str keeps the value it
                // had on entry.
                throw new Exception("OctetsStream::UnMarshal, can't pop any more string data\n");
            }
            else
            {
                // Decodes exactly tmp1 bytes starting at the read position. Because the count is
                // in bytes, a prefix of 6 can give a two-character string of three-byte
                // characters. Encoding.UTF8 replaces invalid byte sequences instead of throwing.
                str = Encoding.UTF8.GetString(m_oOctets.Data(), (int)m_dwCurReadPos, (int)tmp1);
                // Moves the cursor past the string body so the next read starts right after it;
                // without this the same bytes would be read again as the next value.
                m_dwCurReadPos += tmp1;
                return this;
            }
        }

        /// <summary>
        /// The value-returning readers start from a default, call _PopFront and discard the stream
        /// it returns, so they cannot be chained. The collection readers below use them.
        /// </summary>
        public bool UnMarshalBoolean()
        {
            bool val = false;
            _PopFront(ref val);
            return val;
        }

        /// <summary>
        /// Same pattern for sbyte.
        /// </summary>
        public sbyte UnMarshalSByte()
        {
            sbyte val = 0;
            _PopFront(ref val);
            return val;
        }

        public byte UnMarshalByte()
        {
            byte val = 0;
            _PopFront(ref val);
            return val;
        }

        public short UnMarshalInt16()
        {
            short val = 0;
            _PopFront(ref val);
            return val;
        }

        /// <summary>
        /// Same pattern for int.
        /// </summary>
        public int UnMarshalInt32()
        {
            int val = 0;
            _PopFront(ref val);
            return val;
        }

        public long UnMarshalInt64()
        {
            long val = 0;
            _PopFront(ref val);
            return val;
        }

        public ushort UnMarshalUInt16()
        {
            ushort val = 0;
            _PopFront(ref val);
            return val;
        }

        public uint UnMarshalUInt32()
        {
            uint val = 0;
            _PopFront(ref val);
            return val;
        }

        public ulong UnMarshalUInt64()
        {
            ulong val = 0;
            _PopFront(ref val);
            return val;
        }

        /// <summary>
        /// Same pattern for float, starting from 0f.
        /// </summary>
        public float UnMarshalSingle()
        {
            float val = 0f;
            _PopFront(ref val);
            return val;
        }

        public double UnMarshalDouble()
        {
            double val = 0;
            _PopFront(ref val);
            return val;
        }

        /// <summary>
        /// Same behaviour as UnMarshal&lt;T&gt;(T) under a name that cannot collide with the other
        /// UnMarshal overloads.
        /// </summary>
        public COctetsStream UnMarshalIMarshallable<T>(T val) where T : IMarshallable
        {
            return val.UnMarshal(this);
        }

        /// <summary>
        /// Starts from "" and returns what UnMarshal(ref string) leaves there: "" for a zero
        /// prefix, the decoded text otherwise. A prefix longer than the remaining data throws.
        /// </summary>
        public string UnMarshalString()
        {
            string str = "";
            UnMarshal(ref str);
            return str;
        }

        /// <summary>
        /// The list readers clear the target first so no old item survives. They then append count
        /// elements in stream order, which keeps list order equal to the writer's order. A count of
        /// 0 leaves an empty list.
        /// </summary>
        public COctetsStream UnMarshal(List<bool> val)
        {
            val.Clear();
            uint tmp1 = 0;
            // The count comes straight from the stream; the loop reads exactly that many elements,
            // or stops at the first element read that throws.
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalBoolean());
            }
            return this;
        }

        /// <summary>
        /// Sbyte list; elements are appended in the order they were written.
        /// </summary>
        public COctetsStream UnMarshal(List<sbyte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalSByte());
            }
            return this;
        }

        /// <summary>
        /// Byte list, read one element at a time with UnMarshalByte.
        /// </summary>
        public COctetsStream UnMarshal(List<byte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalByte());
            }
            return this;
        }

        /// <summary>
        /// Short list.
        /// </summary>
        public COctetsStream UnMarshal(List<short> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt16());
            }
            return this;
        }

        /// <summary>
        /// Int list.
        /// </summary>
        public COctetsStream UnMarshal(List<int> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt32());
            }
            return this;
        }

        /// <summary>
        /// Long list.
        /// </summary>
        public COctetsStream UnMarshal(List<long> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt64());
            }
            return this;
        }

        /// <summary>
        /// Ushort list.
        /// </summary>
        public COctetsStream UnMarshal(List<ushort> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt16());
            }
            return this;
        }

        /// <summary>
        /// Uint list.
        /// </summary>
        public COctetsStream UnMarshal(List<uint> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt32());
            }
            return this;
        }

        /// <summary>
        /// Ulong list.
        /// </summary>
        public COctetsStream UnMarshal(List<ulong> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt64());
            }
            return this;
        }

        /// <summary>
        /// Float list.
        /// </summary>
        public COctetsStream UnMarshal(List<float> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalSingle());
            }
            return this;
        }

        /// <summary>
        /// Double list.
        /// </summary>
        public COctetsStream UnMarshal(List<double> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalDouble());
            }
            return this;
        }

        /// <summary>
        /// Each element is a fresh object from new T(), so elements never share state. The element
        /// fills itself from this stream, and the stream it returns is ignored.
        /// </summary>
        public COctetsStream UnMarshal<T>(List<T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                T tmp2 = new T();
                tmp2.UnMarshal(this);
                val.Add(tmp2);
            }
            return this;
        }

        /// <summary>
        /// String list; each element carries its own byte-length prefix.
        /// </summary>
        public COctetsStream UnMarshal(List<string> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalString());
            }
            return this;
        }

        /// <summary>
        /// HashSet.Add ignores a value that is already present, yet each value is still consumed
        /// from the stream. With bool elements a count of 5 leaves at most two members, and the
        /// read position still ends after all five.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<bool> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalBoolean());
            }
            return this;
        }

        /// <summary>
        /// Sbyte set; duplicate values are read and then dropped.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<sbyte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalSByte());
            }
            return this;
        }

        /// <summary>
        /// Byte set; the set can never hold more than 256 members, whatever the count says.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<byte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalByte());
            }
            return this;
        }

        /// <summary>
        /// Short set.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<short> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt16());
            }
            return this;
        }

        /// <summary>
        /// Int set; the final size can be smaller than the count whenever values repeat.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<int> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt32());
            }
            return this;
        }

        /// <summary>
        /// Long set.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<long> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt64());
            }
            return this;
        }

        /// <summary>
        /// Ushort set.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<ushort> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt16());
            }
            return this;
        }

        /// <summary>
        /// Uint set.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<uint> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt32());
            }
            return this;
        }

        /// <summary>
        /// Ulong set.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<ulong> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt64());
            }
            return this;
        }

        /// <summary>
        /// Float set.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<float> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalSingle());
            }
            return this;
        }

        /// <summary>
        /// Double set.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<double> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalDouble());
            }
            return this;
        }

        /// <summary>
        /// Duplicates are judged by T's equality, so two freshly built objects with equal fields
        /// may collapse into one member. Every element is still read in full.
        /// </summary>
        public COctetsStream UnMarshal<T>(HashSet<T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                T tmp2 = new T();
                tmp2.UnMarshal(this);
                val.Add(tmp2);
            }
            return this;
        }

        /// <summary>
        /// String set; a repeated string is decoded and then dropped.
        /// </summary>
        public COctetsStream UnMarshal(HashSet<string> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalString());
            }
            return this;
        }

        /// <summary>
        /// SortedSet keeps its members in comparer order, not stream order, and drops duplicates
        /// silently after reading them. For bool, reading true then false gives iteration order
        /// false, true.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<bool> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalBoolean());
            }
            return this;
        }

        /// <summary>
        /// Sbyte sorted set; iteration runs from -128 upward.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<sbyte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalSByte());
            }
            return this;
        }

        /// <summary>
        /// Byte sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<byte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalByte());
            }
            return this;
        }

        /// <summary>
        /// Short sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<short> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt16());
            }
            return this;
        }

        /// <summary>
        /// Int sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<int> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt32());
            }
            return this;
        }

        /// <summary>
        /// Long sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<long> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalInt64());
            }
            return this;
        }

        /// <summary>
        /// Ushort sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<ushort> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt16());
            }
            return this;
        }

        /// <summary>
        /// Uint sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<uint> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt32());
            }
            return this;
        }

        /// <summary>
        /// Ulong sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<ulong> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalUInt64());
            }
            return this;
        }

        /// <summary>
        /// Float sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<float> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalSingle());
            }
            return this;
        }

        /// <summary>
        /// Double sorted set.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<double> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalDouble());
            }
            return this;
        }

        /// <summary>
        /// Ordering uses the default comparer for T, so T must be comparable or Add throws once a
        /// second element arrives.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedSet<T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                T tmp2 = new T();
                tmp2.UnMarshal(this);
                val.Add(tmp2);
            }
            return this;
        }

        /// <summary>
        /// String sorted set, ordered by the default string comparer.
        /// </summary>
        public COctetsStream UnMarshal(SortedSet<string> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                val.Add(UnMarshalString());
            }
            return this;
        }

        /// <summary>
        /// Reads the count, then for each entry the key and then the value, matching the
        /// key-then-value layout the Marshal overloads produce. Dictionary.Add throws
        /// ArgumentException on a repeated key, so with bool keys any count above 2 always throws.
        /// Entries added before the throw stay in val.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, bool> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                // The key is read into a local before the value, because the stream holds the key
                // first.
                bool tkey = UnMarshalBoolean();
                bool tval = UnMarshalBoolean();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with sbyte values; same two-key limit.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, sbyte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                sbyte tval = UnMarshalSByte();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with byte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, byte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                byte tval = UnMarshalByte();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with short values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, short> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                short tval = UnMarshalInt16();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with int values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, int> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                int tval = UnMarshalInt32();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with long values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, long> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                long tval = UnMarshalInt64();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with ushort values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, ushort> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                ushort tval = UnMarshalUInt16();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with uint values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, uint> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                uint tval = UnMarshalUInt32();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with ulong values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, ulong> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                ulong tval = UnMarshalUInt64();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with float values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, float> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                float tval = UnMarshalSingle();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool keys with double values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, double> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                double tval = UnMarshalDouble();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool key, then a freshly built T that reads its own fields. The stream returned by
        /// tval.UnMarshal is ignored.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<bool, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                T tval = new T();
                tval.UnMarshal(this);
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Bool key, then a length-prefixed string value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<bool, string> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                bool tkey = UnMarshalBoolean();
                string tval = UnMarshalString();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys run from -128 to 127, so a valid map holds at most 256 entries. A repeated
        /// key makes Add throw.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, bool> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                // The key is read before the value, in wire order.
                sbyte tkey = UnMarshalSByte();
                bool tval = UnMarshalBoolean();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with sbyte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, sbyte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                sbyte tval = UnMarshalSByte();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with byte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, byte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                byte tval = UnMarshalByte();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with short values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, short> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                short tval = UnMarshalInt16();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with int values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, int> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                int tval = UnMarshalInt32();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with long values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, long> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                long tval = UnMarshalInt64();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with ushort values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, ushort> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                ushort tval = UnMarshalUInt16();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with uint values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, uint> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                uint tval = UnMarshalUInt32();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with ulong values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, ulong> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                ulong tval = UnMarshalUInt64();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with float values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, float> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                float tval = UnMarshalSingle();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte keys with double values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, double> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                double tval = UnMarshalDouble();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte key, then a fresh T that fills itself from the stream.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<sbyte, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                T tval = new T();
                tval.UnMarshal(this);
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Sbyte key, then a string value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<sbyte, string> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                sbyte tkey = UnMarshalSByte();
                string tval = UnMarshalString();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Byte keys run from 0 to 255. Each entry is a byte key and then a bool value, and a
        /// repeated key makes Add throw after the earlier entries were kept.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, bool> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                byte tkey = UnMarshalByte();
                bool tval = UnMarshalBoolean();
                val.Add(tkey, tval);
            }
            return this;
        }

        /// <summary>
        /// Byte keys with sbyte values, same layout and the same duplicate-key rule.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, sbyte> val)
        {
            val.Clear();
            uint tmp1 = 0;
            PopFrontCompactUint32(ref tmp1);
            for (uint i = 0; i < tmp1; i++)
            {
                byte tkey = UnMarshalByte();
                sbyte tval = UnMarshalSByte();
                val.Add(tkey, tval);
            }
            return this;
        }
    }
}
