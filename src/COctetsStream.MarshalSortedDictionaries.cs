/*
 * Serializes SortedDictionary maps into the stream. Each method writes the entry count through
 * PushBackCompactUint32 and then walks the map in ascending key order, writing each key and then
 * its value through the Marshal overload chosen by their static types. Every method has the same
 * shape and differs only in the key and value types. Those types decide which element writers run,
 * and so which bytes appear, so a reader must expect the same pair of types. Each method returns
 * this, which lets calls be chained in the order the fields must appear in a message.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    public partial class COctetsStream
    {
        /// <summary>
        /// Writes short keys with double values. Nothing here checks val, so a null map throws
        /// NullReferenceException at the Count read, before anything is added to the stream.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<short, double> val)
        {
            // Count is written first so a reader knows how many pairs follow.
            // SortedDictionary.Count is never negative, so the cast keeps its value: a map of 3
            // entries is written as 3u. An empty map yields only this count and no pairs.
            PushBackCompactUint32((uint)val.Count);
            // SortedDictionary enumerates in ascending key order, so the output does not depend on
            // insertion order. Keys added as 7, -2, 4 are written -2, 4, 7, and two maps with
            // equal contents produce identical bytes.
            foreach (KeyValuePair<short, double> kv in val)
            {
                // Each key precedes its value, and every reader depends on that order. Swapping
                // these two calls would change the layout.
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            // Returns the same stream so more Marshal calls can be chained onto this one.
            return this;
        }

        /// <summary>
        /// Handles any value type that can write itself. The constraint T : IMarshallable
        /// guarantees that every value converts to IMarshallable, so one method covers all such
        /// types keyed by short.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<short, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<short, T> kv in val)
            {
                Marshal(kv.Key);
                // The explicit cast makes overload resolution pick the method taking IMarshallable
                // for every T. When T is a struct the cast boxes the value, which costs one
                // allocation per entry. A reference-type value passes through as is.
                Marshal((IMarshallable)kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<short, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            // The loop only forwards each string value. Whatever the string overload does with a
            // null or empty value therefore applies to every entry of the map.
            foreach (KeyValuePair<short, string> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Worked example: a map filled as {5: false, 1: true} writes the count 2, then 1, true, 5,
        /// false, because enumeration visits key 1 before key 5.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, bool> val)
        {
            // Count is read once, before enumeration starts. If the map is changed while the loop
            // below runs, the enumerator throws InvalidOperationException. The stream then holds
            // the count but fewer pairs than it announces.
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, bool> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// sbyte values go to the sbyte overload, which is separate from the byte overload used by
        /// the next method. -1 as sbyte and 255 as byte share a bit pattern but pass through
        /// different writers, so the reader must use the same signedness.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, sbyte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, sbyte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// byte values use the unsigned 8-bit overload, so a value of 200 reaches its writer as 200
        /// and not as a negative number.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, byte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, byte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// The short value goes through the short overload and is not widened to the int width of
        /// the key. Key and value widths are independent of each other.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, short> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, short> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Key and value both go through the int overload, so on the wire only their position tells
        /// them apart: the first number of each pair is the key.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, int> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, int> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// For each pair the reader has to read an int and then a long, in that order, as many
        /// times as the count says.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, long> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, long> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// ushort values use the unsigned 16-bit overload. A value of 65535 is never turned into a
        /// signed number here.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, ushort> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, ushort> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// A uint value above int.MaxValue, such as 3000000000, passes through unchanged because it
        /// is sent to the uint overload, not the int one.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, uint> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, uint> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// ulong values keep their full 64-bit range, since nothing between the map and the ulong
        /// overload narrows them.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, ulong> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, ulong> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// float values are passed on as float, not widened to double, so the value writer receives
        /// exactly the stored single-precision number.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, float> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, float> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Nothing here filters values, so NaN and infinities in the map reach the double overload
        /// like any other number.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, double> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, double> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Same shape as the short-keyed IMarshallable form, except that each key is written
        /// through the int overload.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<int, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, T> kv in val)
            {
                Marshal(kv.Key);
                Marshal((IMarshallable)kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Negative int keys come first. Keys 3, -8 and 0 are written -8, 0, 3, each followed by
        /// its string.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<int, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<int, string> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Starts the long-keyed methods. Every key takes the long overload, even a key such as 5
        /// that would fit in a smaller type.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<long, bool> val)
        {
            // The count always covers the whole map. This method cannot write only part of it.
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, bool> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, sbyte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, sbyte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, byte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, byte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, short> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, short> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, int> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, int> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, long> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, long> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, ushort> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, ushort> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, uint> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, uint> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Signed keys with unsigned values: a key of -1 and a value of ulong.MaxValue have the
        /// same 64-bit pattern but travel through different overloads.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<long, ulong> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, ulong> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Keys are 64-bit integers and values are 32-bit floats. The overloads keep each at its
        /// own width.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<long, float> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, float> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, double> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, double> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Long-keyed form for self-writing values. Struct values are boxed once per entry by the
        /// cast below.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<long, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, T> kv in val)
            {
                Marshal(kv.Key);
                Marshal((IMarshallable)kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<long, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<long, string> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// ushort keys sort numerically from 0 to 65535, so a map holding keys 300 and 2 writes 2
        /// first.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<ushort, bool> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, bool> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, sbyte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, sbyte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, byte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, byte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, short> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, short> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, int> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, int> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// A narrow key with a wide value: the key goes to the ushort overload and the value to the
        /// long overload.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<ushort, long> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, long> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, ushort> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, ushort> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, uint> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, uint> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, ulong> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, ulong> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, float> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, float> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ushort, double> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, double> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Self-writing values keyed by ushort. The enumeration order and the count rule are the
        /// same as in every other method.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<ushort, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, T> kv in val)
            {
                Marshal(kv.Key);
                Marshal((IMarshallable)kv.Value);
            }
            return this;
        }

        /// <summary>
        /// SortedDictionary holds each key once, so a reader sees each key at most once per map.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<ushort, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ushort, string> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// uint keys sort as unsigned, so 4000000000 is written after 1. In the int-keyed methods,
        /// by contrast, negative keys come first.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<uint, bool> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, bool> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, sbyte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, sbyte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, byte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, byte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, short> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, short> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, int> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, int> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, long> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, long> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, ushort> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, ushort> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, uint> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, uint> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, ulong> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, ulong> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, float> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, float> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, double> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, double> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Self-writing values keyed by uint. Each key is written through the uint overload before
        /// its value.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<uint, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, T> kv in val)
            {
                Marshal(kv.Key);
                Marshal((IMarshallable)kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<uint, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<uint, string> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// ulong keys sort across the whole unsigned 64-bit range, so a key of ulong.MaxValue, when
        /// present, is the last pair written.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<ulong, bool> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, bool> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, sbyte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, sbyte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, byte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, byte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, short> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, short> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, int> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, int> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, long> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, long> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, ushort> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, ushort> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, uint> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, uint> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, ulong> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, ulong> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, float> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, float> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, double> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, double> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Self-writing values keyed by ulong. A reader must read a ulong key before each value.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<ulong, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, T> kv in val)
            {
                Marshal(kv.Key);
                Marshal((IMarshallable)kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<ulong, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<ulong, string> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// float keys are ordered by float.CompareTo, which places NaN before every other value, so
        /// a NaN key, when present, is written first. 0.0f and -0.0f compare equal, so a map holds
        /// only one of them.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<float, bool> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, bool> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<float, sbyte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, sbyte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<float, byte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, byte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<float, short> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, short> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<float, int> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, int> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<float, long> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, long> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<float, ushort> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, ushort> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<float, uint> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, uint> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<float, ulong> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, ulong> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Key and value share the float overload, and the single-precision value is not promoted.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<float, float> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, float> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// The key stays single precision while the value is double, so the reader needs a float
        /// and then a double for each pair.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<float, double> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, double> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Self-writing values keyed by float. Entries follow the float key order described above.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<float, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, T> kv in val)
            {
                Marshal(kv.Key);
                Marshal((IMarshallable)kv.Value);
            }
            return this;
        }

        /// <summary>
        /// float keys that differ only slightly remain separate entries, because the comparer
        /// orders exact values and nothing here rounds them.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<float, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<float, string> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// double keys follow double.CompareTo: NaN sorts first and positive infinity last. Keys
        /// NaN, 2.5 and -1 are therefore written NaN, -1, 2.5.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<double, bool> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, bool> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, sbyte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, sbyte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, byte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, byte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, short> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, short> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, int> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, int> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, long> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, long> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, ushort> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, ushort> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, uint> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, uint> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, ulong> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, ulong> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, float> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, float> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Both halves of each pair take the double overload, so key and value are told apart only
        /// by position.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<double, double> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, double> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Self-writing values keyed by double. Each value is boxed by the cast when T is a struct.
        /// </summary>
        public COctetsStream Marshal<T>(SortedDictionary<double, T> val) where T : IMarshallable
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, T> kv in val)
            {
                Marshal(kv.Key);
                Marshal((IMarshallable)kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<double, string> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<double, string> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// string keys are ordered by the map's comparer, which by default is culture-sensitive.
        /// The order of pairs can therefore change with the calling thread's current culture unless
        /// the map was built with an ordinal comparer.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, bool> val)
        {
            // SortedDictionary rejects null keys, so every key passed to the string overload below
            // is non-null.
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, bool> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<string, sbyte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, sbyte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<string, byte> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, byte> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        public COctetsStream Marshal(SortedDictionary<string, short> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, short> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// Worked example under the default comparer: keys "b" and "a" mapped to 2 and 1 are
        /// written as count 2, then "a", 1, "b", 2.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, int> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, int> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }

        /// <summary>
        /// The last string-keyed method. Like the rest, it writes one key and one value per entry
        /// and returns this.
        /// </summary>
        public COctetsStream Marshal(SortedDictionary<string, long> val)
        {
            PushBackCompactUint32((uint)val.Count);
            foreach (KeyValuePair<string, long> kv in val)
            {
                Marshal(kv.Key);
                Marshal(kv.Value);
            }
            return this;
        }
    }
}
