/*
 * Decodes sorted dictionaries from the stream, with one overload for each pair of key and value
 * types. Every overload first clears the caller's dictionary. It then reads an entry count with
 * PopFrontCompactUint32 and reads that many key-value pairs, each key fully before its value,
 * adding them in stream order. Primitive and string parts use the matching UnMarshalX reader on
 * this stream. IMarshallable parts are created with new() and read themselves from this same
 * stream, so every read advances one shared position. Each overload returns this, so further reads
 * can be chained.
 */
using System;
using System.Collections.Generic;

namespace OBBENOR
{
    public partial class COctetsStream
    {
        /// <summary>
        /// Example: a count of 2 followed by the pairs (7, 0.5) and (3, 1.5) leaves a dictionary
        /// that enumerates key 3 before key 7, because SortedDictionary orders by key, not by the
        /// order entries arrive in the stream.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<UInt64, Single> val)
        {
            // Clearing first keeps old contents from mixing with decoded ones. If a read throws
            // partway, the dictionary keeps only the pairs added before the failure.
            val.Clear();
            // Filled by reference on the next line. A decoded count of 0 skips the loop and
            // returns an empty dictionary.
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            // The counter has the same UInt32 type as the count, so every count value can be
            // reached without the counter overflowing.
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                // The key must be read before its value because the layout interleaves them per
                // entry. Swapping these two reads would misalign this entry and every read after
                // it.
                var key = UnMarshalUInt64();
                var value = UnMarshalSingle();
                // Add, unlike the indexer, throws ArgumentException when the stream repeats a key,
                // so a duplicate aborts decoding instead of overwriting the earlier value.
                val.Add(key, value);
            }
            // Returning the stream lets the caller continue reading from the position just after
            // the last value.
            return this;
        }
        /// <summary>
        /// Same layout as the UInt64-to-Single overload, except that each value takes a Double read
        /// instead of a Single read.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<UInt64, Double> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalUInt64();
                var value = UnMarshalDouble();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Each value is a fresh T whose own UnMarshal reads from this stream, so T decides how
        /// much each value consumes. A new instance per entry keeps entries from sharing state. The
        /// UInt64 key is still read before the value.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<UInt64, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalUInt64();
                var value = new T();
                // This call must finish before the next key is read, because the next key starts
                // wherever this value's reads stop.
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// String values come from UnMarshalString. The UInt64 keys are ordered numerically, so
        /// keys 10 and 9 enumerate as 9 then 10.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<UInt64, String> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalUInt64();
                var value = UnMarshalString();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Single keys use the default float comparer, under which 0.0f and -0.0f compare equal and
        /// two NaN keys compare equal. A stream holding either pair makes Add throw.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, Boolean> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalBoolean();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// SByte values with Single keys. Under the default comparer NaN sorts below every number,
        /// so a NaN key enumerates first.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, SByte> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalSByte();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Byte values with Single keys. Only the value reader differs from the neighbouring
        /// Single-keyed overloads.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, Byte> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalByte();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int16 values with Single keys. Each entry is one Single read followed by one Int16 read.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, Int16> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalInt16();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int32 values with Single keys, read key first.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, Int32> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalInt32();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int64 values with Single keys. Negative and positive keys sort numerically, so -1.5
        /// enumerates before 0.5.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, Int64> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalInt64();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt16 values with Single keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, UInt16> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalUInt16();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt32 values with Single keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, UInt32> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalUInt32();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt64 values with Single keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, UInt64> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalUInt64();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Both key and value use UnMarshalSingle, key first. For example, the entries (2.5, 1.0)
        /// and then (1.0, 4.0) enumerate as 1.0 before 2.5.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, Single> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalSingle();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Double values with Single keys. The key and value widths differ, so each entry is one
        /// Single read followed by one Double read.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, Double> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalDouble();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Single keys with IMarshallable values. The key is read as a Single, then a new T fills
        /// itself from the stream before being added.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<Single, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = new T();
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// String values with Single keys. Duplicate or NaN-equal keys make Add throw, as in the
        /// other Single-keyed overloads.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Single, String> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalString();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Double keys follow the same comparer rules as Single keys: -0.0 duplicates 0.0, and NaN
        /// sorts before every number.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, Boolean> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalBoolean();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// SByte values with Double keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, SByte> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalSByte();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Byte values with Double keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, Byte> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalByte();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int16 values with Double keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, Int16> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalInt16();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int32 values with Double keys, read key first.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, Int32> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalInt32();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int64 values with Double keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, Int64> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalInt64();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt16 values with Double keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, UInt16> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalUInt16();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt32 values with Double keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, UInt32> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalUInt32();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt64 values with Double keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, UInt64> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalUInt64();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Single values with Double keys. This is the mirror of the Single-to-Double overload, so
        /// the order of the two reads differs between the two.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, Single> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalSingle();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Both key and value use UnMarshalDouble, so an entry is two consecutive Double reads with
        /// the key first.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, Double> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalDouble();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Double keys with IMarshallable values. Each entry gets a new T that reads itself right
        /// after its key.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<Double, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = new T();
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// String values with Double keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<Double, String> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalString();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// String keys are ordered by the default string comparer, which is culture-sensitive, so
        /// the enumeration order can differ from ordinal order. If UnMarshalString yields null for
        /// a key, Add throws ArgumentNullException.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, Boolean> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalBoolean();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// SByte values with String keys. A repeated key string makes Add throw.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, SByte> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalSByte();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Byte values with String keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, Byte> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalByte();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int16 values with String keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, Int16> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalInt16();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int32 values with String keys, read key first.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, Int32> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalInt32();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int64 values with String keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, Int64> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalInt64();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt16 values with String keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, UInt16> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalUInt16();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt32 values with String keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, UInt32> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalUInt32();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt64 values with String keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, UInt64> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalUInt64();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Single values with String keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, Single> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalSingle();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Double values with String keys.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, Double> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalDouble();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// String keys with IMarshallable values. A new T reads itself from the stream after each
        /// key string.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<String, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = new T();
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Key and value are both strings read with UnMarshalString, key first, so each entry is
        /// two consecutive string reads.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<String, String> val)
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = UnMarshalString();
                var value = UnMarshalString();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Keys are new K instances decoded through IMarshallable, and SortedDictionary orders them
        /// with the default comparer. Unless K is comparable, Add fails as soon as a second entry
        /// has to be placed.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, Boolean> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                // The key must be fully decoded before Add, because SortedDictionary compares the
                // key's state when placing it.
                key.UnMarshal(this);
                var value = UnMarshalBoolean();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// SByte values with IMarshallable keys. Each key reads itself, then one SByte follows.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, SByte> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalSByte();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Byte values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, Byte> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalByte();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int16 values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, Int16> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalInt16();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int32 values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, Int32> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalInt32();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Int64 values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, Int64> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalInt64();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt16 values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, UInt16> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalUInt16();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt32 values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, UInt32> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalUInt32();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// UInt64 values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, UInt64> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalUInt64();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Single values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, Single> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalSingle();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Double values with IMarshallable keys.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, Double> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalDouble();
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// Both key and value are IMarshallable. Both instances are created before either reads,
        /// but the reads still run key first and value second, matching the per-entry layout.
        /// </summary>
        public COctetsStream UnMarshal<K, V>(SortedDictionary<K, V> val) where K : IMarshallable, new() where V : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                var value = new V();
                // Swapping these two UnMarshal calls would hand the key's data to the value and
                // corrupt every entry after this one.
                key.UnMarshal(this);
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }
        /// <summary>
        /// String values with IMarshallable keys. Each key decodes itself before UnMarshalString
        /// reads its value.
        /// </summary>
        public COctetsStream UnMarshal<K>(SortedDictionary<K, String> val) where K : IMarshallable, new()
        {
            val.Clear();
            UInt32 dwSetCount = 0;
            PopFrontCompactUint32(ref dwSetCount);
            for (UInt32 i = 0; i < dwSetCount; ++i)
            {
                var key = new K();
                key.UnMarshal(this);
                var value = UnMarshalString();
                val.Add(key, value);
            }
            return this;
        }
    }
}
