/*
 * Rebuilds caller-owned Dictionary and SortedDictionary instances from the read cursor of this
 * stream. Every overload follows the same path. It empties the map, takes a count from
 * PopFrontCompactUint32, and then reads that many pairs, always key before value. Each key and
 * value comes from the matching single-value reader or from a fresh instance's own
 * IMarshallable.UnMarshal. All reads, including those inside custom types, advance one shared
 * cursor, so bytes must arrive in exactly the order these loops consume them. Each overload
 * returns this so reads can be chained in wire order. The compile-time key and value types of the
 * map passed in decide which overload runs.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    // OctetsStream 实现将 byte 与其他数据类型互相转换内存流
    public partial class COctetsStream
    {
        #region 容器类型

        #region 双Key类型
        #region 双Key类型(Value为基础类型)

        #region Key: ulong
        #region Value: double
        /// <summary>
        /// The caller supplies the map and keeps ownership of it, so any other reference to the
        /// same map sees the new contents. A null val throws NullReferenceException at Clear,
        /// before any byte is consumed.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, double> val)
        {
            // Clearing first means old entries never survive. If a later read or Add throws, the
            // caller is left with an empty or partly filled map.
            val.Clear();

            // The zero is there only because C# requires a ref argument to be definitely assigned.
            // The loop uses whatever PopFrontCompactUint32 stores.
            uint size = 0;
            // The count is read once and then fixed. For a count of 3 the loop makes three key
            // reads and three value reads, and the cursor ends just past the third value.
            PopFrontCompactUint32(ref size);

            // The counter is uint to match size, so the comparison holds for any count. A count of
            // 0 skips the loop and returns the map empty.
            for (uint i = 0; i < size; i++)
            {
                // The key is read before the value for every pair. Swapping these two reads would
                // misalign every later pair on the shared cursor.
                var key = UnMarshalUInt64();
                var value = UnMarshalDouble();

                // Add, unlike the indexer, throws ArgumentException on a repeated key. A duplicate
                // therefore stops the read with earlier pairs already stored and the cursor past
                // the duplicate pair, since both halves were read before Add.
                val.Add(key, value);
            }

            // Returning the same stream allows s.UnMarshal(mapA).UnMarshal(mapB), which reads
            // mapA's count and pairs and then mapB's, in that order.
            return this;
        }
        #endregion

        #region Value: 自定义类型
        /// <summary>
        /// T needs a parameterless constructor so a blank value can be made per entry, and it must
        /// implement IMarshallable so it can pull its own fields from this stream.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<ulong, T> val) where T : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalUInt64();

                // A new instance per entry is required. Reusing one object would store the same
                // reference under every key, and each later read would overwrite the earlier
                // values.
                T value = new T();
                // The value reads through this same stream, so the next key read starts right
                // after whatever bytes T consumed. If T reads more or fewer bytes than were
                // written for it, every following pair is misread.
                value.UnMarshal(this);

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: string
        /// <summary>
        /// One key read and one string read per pair; nothing else is read between pairs.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, string> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // Because the key is a ulong, lookups use exact integer equality, so duplicates
                // are easy to produce from a writer that repeats an id, and they throw at Add.
                var key = UnMarshalUInt64();
                var value = UnMarshalString();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
        #endregion

        #region Key: float
        #region Value: bool
        /// <summary>
        /// Float keys are matched by float equality. Callers must query with the exact decoded
        /// value, not a nearby computed one, or the lookup misses.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, bool> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // The pair layout is one float followed by one bool. Reading the bool first would
                // shift every later field.
                var key = UnMarshalSingle();
                var value = UnMarshalBoolean();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: sbyte
        /// <summary>
        /// Same pair layout with a signed byte value. The value reader alone decides how many bytes
        /// each value takes; this method assumes no width.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, sbyte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalSByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: byte
        /// <summary>
        /// Only the map's declared value type selects this overload over the sbyte one. Declaring
        /// the map with the wrong value type silently reads values with the other reader.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, byte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: short
        /// <summary>
        /// The values come from UnMarshalInt16. As in every overload here, this method does no
        /// bounds check of its own and leaves running out of bytes to the readers it calls.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, short> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: int
        /// <summary>
        /// Example: a count of 2 reads key, value, key, value. The map ends with two entries only
        /// if the two float keys differ; otherwise the second Add throws.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, int> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // The key is consumed before the int value, matching the key-first rule shared by
                // every overload.
                var key = UnMarshalSingle();
                var value = UnMarshalInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: long
        /// <summary>
        /// Long values; the flow is the same as the int overload, with UnMarshalInt64 supplying
        /// each value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, long> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ushort
        /// <summary>
        /// Unsigned 16-bit values. The map's value type is the only thing that selects this
        /// overload over the short one.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, ushort> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalUInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: uint
        /// <summary>
        /// Unsigned 32-bit values read after each float key.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, uint> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalUInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ulong
        /// <summary>
        /// Unsigned 64-bit values read after each float key.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, ulong> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalUInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: float
        /// <summary>
        /// Key and value use the same reader, so within each pair the first UnMarshalSingle call is
        /// always the key.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, float> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalSingle();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
         
        #region Value: double
        /// <summary>
        /// The float key is followed by a double value, so the two halves of each pair come from
        /// different readers.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, double> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalDouble();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: 自定义类型
        /// <summary>
        /// A float key with a custom value. Each value is a new T that reads itself from this
        /// stream straight after its key.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<float, T> val) where T : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();

                // Fresh per pair, for the same reason as in the ulong-keyed custom overload: a
                // shared instance would alias every entry.
                T value = new T();
                value.UnMarshal(this);

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: string
        /// <summary>
        /// A float key followed by a string value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<float, string> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSingle();
                var value = UnMarshalString();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
        #endregion

        #region Key: double
        #region Value: bool
        /// <summary>
        /// Double keys use exact double equality for lookup, just as float keys use float equality.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, bool> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // The pair layout is one double followed by one bool.
                var key = UnMarshalDouble();
                var value = UnMarshalBoolean();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: sbyte
        /// <summary>
        /// A double key followed by a signed byte value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, sbyte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalSByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: byte
        /// <summary>
        /// A double key followed by a byte value. This differs from the sbyte overload only in the
        /// value reader.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, byte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: short
        /// <summary>
        /// A double key followed by a short value via UnMarshalInt16.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, short> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: int
        /// <summary>
        /// A double key followed by an int value. Example: a count of 1 reads one double, then one
        /// int, and returns a one-entry map.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, int> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: long
        /// <summary>
        /// A double key followed by a long value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, long> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ushort
        /// <summary>
        /// A double key followed by a ushort value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, ushort> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalUInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: uint
        /// <summary>
        /// A double key followed by a uint value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, uint> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalUInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ulong
        /// <summary>
        /// A double key followed by a ulong value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, ulong> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalUInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: float
        /// <summary>
        /// A double key followed by a float value. The key reader and value reader differ here,
        /// unlike the double/double overload.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, float> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalSingle();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
         
        #region Value: double
        /// <summary>
        /// Both halves use UnMarshalDouble; within each pair the first call is the key.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, double> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalDouble();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: 自定义类型
        /// <summary>
        /// A double key with a custom value built and filled per entry.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<double, T> val) where T : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();

                // Construction happens after the key read, so a T whose constructor throws leaves
                // the cursor just past that key.
                T value = new T();
                value.UnMarshal(this);

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: string
        /// <summary>
        /// A double key followed by a string value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<double, string> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalDouble();
                var value = UnMarshalString();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
        #endregion

        #region Key: string
        #region Value: bool
        /// <summary>
        /// Clear keeps the comparer the caller built the map with. A case-insensitive map therefore
        /// throws on two keys that differ only in case.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, bool> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // The string key is read before its value, as with every other key type.
                var key = UnMarshalString();
                var value = UnMarshalBoolean();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: sbyte
        /// <summary>
        /// A string key followed by a signed byte value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, sbyte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalSByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: byte
        /// <summary>
        /// A string key followed by a byte value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, byte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: short
        /// <summary>
        /// A string key followed by a short value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, short> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: int
        /// <summary>
        /// A string key followed by an int value. Example: a count of 2 with keys "a" and "b"
        /// yields two entries, while "a" twice throws at the second Add.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, int> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: long
        /// <summary>
        /// A string key followed by a long value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, long> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ushort
        /// <summary>
        /// A string key followed by a ushort value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, ushort> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalUInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: uint
        /// <summary>
        /// A string key followed by a uint value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, uint> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalUInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ulong
        /// <summary>
        /// A string key followed by a ulong value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, ulong> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalUInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: float
        /// <summary>
        /// A string key followed by a float value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, float> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalSingle();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
         
        #region Value: double
        /// <summary>
        /// A string key followed by a double value.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, double> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalDouble();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: 自定义类型
        /// <summary>
        /// A string key with a custom value that reads itself right after the key.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<string, T> val) where T : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();

                T value = new T();
                value.UnMarshal(this);

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: string
        /// <summary>
        /// Both halves use UnMarshalString; within each pair the first call is the key.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<string, string> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalString();
                var value = UnMarshalString();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
        #endregion

        #region Key: 自定义类型
        #region Value: bool
        /// <summary>
        /// Custom keys are built blank and then read themselves. The map then matches keys through
        /// its comparer, which by default uses K's Equals and GetHashCode. For a class K that
        /// overrides neither, every fresh instance is a distinct key and repeated keys never throw.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, bool> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // The key must be fully read before the bool value, because the bool's position
                // depends on how many bytes K consumed.
                K key = new K();
                key.UnMarshal(this);
                // This value read starts wherever key.UnMarshal left the cursor.
                var value = UnMarshalBoolean();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: sbyte
        /// <summary>
        /// A custom key followed by a signed byte value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, sbyte> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalSByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: byte
        /// <summary>
        /// A custom key followed by a byte value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, byte> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: short
        /// <summary>
        /// A custom key followed by a short value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, short> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: int
        /// <summary>
        /// A custom key followed by an int value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, int> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: long
        /// <summary>
        /// A custom key followed by a long value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, long> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ushort
        /// <summary>
        /// A custom key followed by a ushort value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, ushort> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalUInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: uint
        /// <summary>
        /// A custom key followed by a uint value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, uint> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalUInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ulong
        /// <summary>
        /// A custom key followed by a ulong value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, ulong> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalUInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: float
        /// <summary>
        /// A custom key followed by a float value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, float> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalSingle();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
         
        #region Value: double
        /// <summary>
        /// A custom key followed by a double value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, double> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalDouble();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: 自定义类型
        /// <summary>
        /// Both key and value are custom. The overload needs two type arguments, each with a
        /// parameterless constructor and IMarshallable.
        /// </summary>
        public COctetsStream UnMarshal<K, V>(Dictionary<K, V> val) where K : IMarshallable, new() where V : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // Both instances are created before either reads. Construction consumes no bytes
                // from this stream, so this order does not matter.
                K key = new K();
                V value = new V();

                // This order does matter: moving value.UnMarshal above key.UnMarshal would swap
                // which bytes each object consumes.
                key.UnMarshal(this);
                value.UnMarshal(this);

                val.Add(key, value);
            }

            return this;
        }
        #endregion 

        #region Value: string
        /// <summary>
        /// A custom key followed by a string value.
        /// </summary>
        public COctetsStream UnMarshal<K>(Dictionary<K, string> val) where K : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                K key = new K();
                key.UnMarshal(this);
                var value = UnMarshalString();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
        #endregion

        #endregion
        #endregion

        #region 有序双Key类型

        #region Key: bool
        #region Value: bool
        /// <summary>
        /// Sorted maps use the same wire order, but SortedDictionary places each entry by key on
        /// Add, so enumeration follows the key comparer and not arrival order. With bool keys at
        /// most two entries fit, false before true, so a count above 2 always fails on the third
        /// Add.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, bool> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalBoolean();

                // SortedDictionary.Add also throws ArgumentException on a repeated key.
                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: sbyte
        /// <summary>
        /// A bool key followed by a signed byte value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, sbyte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalSByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: byte
        /// <summary>
        /// A bool key followed by a byte value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, byte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: short
        /// <summary>
        /// A bool key followed by a short value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, short> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: int
        /// <summary>
        /// A bool key followed by an int value. Example: pairs (true, 7) then (false, 3) enumerate
        /// as false→3, true→7.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, int> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: long
        /// <summary>
        /// A bool key followed by a long value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, long> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ushort
        /// <summary>
        /// A bool key followed by a ushort value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, ushort> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalUInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: uint
        /// <summary>
        /// A bool key followed by a uint value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, uint> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalUInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ulong
        /// <summary>
        /// A bool key followed by a ulong value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, ulong> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalUInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: float
        /// <summary>
        /// A bool key followed by a float value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, float> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalSingle();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: double
        /// <summary>
        /// A bool key followed by a double value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, double> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalDouble();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: 自定义类型
        /// <summary>
        /// A bool key with a custom value. The value's own reads follow directly after the bool.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<bool, T> val) where T : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();

                // Fresh per entry, so the at most two entries never share one instance.
                T value = new T();
                value.UnMarshal(this);

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: string
        /// <summary>
        /// A bool key followed by a string value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<bool, string> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalBoolean();
                var value = UnMarshalString();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
        #endregion

        #region Key: sbyte
        #region Value: bool
        /// <summary>
        /// sbyte keys sort numerically, so -1 comes before 0 and 0 before 5 whatever the stream
        /// order. Only 256 distinct sbyte keys exist, so a count of 257 always ends on a duplicate
        /// at Add.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, bool> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // The key is read first; its sign affects only sorting, not how many pairs are
                // read.
                var key = UnMarshalSByte();
                var value = UnMarshalBoolean();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: sbyte
        /// <summary>
        /// Both halves use UnMarshalSByte; within each pair the first call is the key.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, sbyte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalSByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: byte
        /// <summary>
        /// An sbyte key followed by a byte value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, byte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalByte();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: short
        /// <summary>
        /// An sbyte key followed by a short value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, short> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: int
        /// <summary>
        /// An sbyte key followed by an int value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, int> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: long
        /// <summary>
        /// An sbyte key followed by a long value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, long> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ushort
        /// <summary>
        /// An sbyte key followed by a ushort value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, ushort> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalUInt16();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: uint
        /// <summary>
        /// An sbyte key followed by a uint value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, uint> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalUInt32();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: ulong
        /// <summary>
        /// An sbyte key followed by a ulong value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, ulong> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalUInt64();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: float
        /// <summary>
        /// An sbyte key followed by a float value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, float> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalSingle();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: double
        /// <summary>
        /// An sbyte key followed by a double value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, double> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalDouble();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: 自定义类型
        /// <summary>
        /// An sbyte key with a custom value that reads itself after the key.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<sbyte, T> val) where T : IMarshallable, new()
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();

                T value = new T();
                value.UnMarshal(this);

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: string
        /// <summary>
        /// An sbyte key followed by a string value.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<sbyte, string> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalSByte();
                var value = UnMarshalString();

                val.Add(key, value);
            }

            return this;
        }
        #endregion
        #endregion

        #region Key: byte
        #region Value: bool
        /// <summary>
        /// byte keys sort from 0 up to 255. As with sbyte keys, a count above 256 cannot complete
        /// without a duplicate.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<byte, bool> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                // UnMarshalByte supplies the key here, so the key range is unsigned, unlike the
                // sbyte-keyed overloads.
                var key = UnMarshalByte();
                var value = UnMarshalBoolean();

                val.Add(key, value);
            }

            return this;
        }
        #endregion

        #region Value: sbyte
        /// <summary>
        /// A byte key followed by a signed byte value. The key and value use different readers even
        /// though both take byte-sized types.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<byte, sbyte> val)
        {
            val.Clear();

            uint size = 0;
            PopFrontCompactUint32(ref size);

            for (uint i = 0; i < size; i++)
            {
                var key = UnMarshalByte();
                var value = UnMarshalSByte();

                // Add places the entry by its unsigned key value, so key 200 sorts after key 10.
                val.Add(key, value);
            }

            return this;
        }
        #endregion
        #endregion

        #endregion

        #endregion 
    }
}
