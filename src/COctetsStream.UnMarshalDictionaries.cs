/*
 * Decodes counted maps from the stream into dictionaries the caller supplies, with one overload
 * for each pairing of key type and value type. Each overload empties the target, reads an entry
 * count with PopFrontCompactUint32, then for each entry reads the key and then the value with the
 * matching single-value reader and adds the pair. Values that implement IMarshallable are built
 * with new T() and then fill themselves from this same stream, so a nested record uses up its own
 * bytes before the next key is read. Every overload returns this, so a record can read several
 * fields in one chained expression.
 */
using System.Collections.Generic;

namespace OBBENOR
{
    #region 各类型Read Write
    public partial class COctetsStream
    {
        /// <summary>
        /// Byte keys with byte values. The target is filled in place and the same stream comes
        /// back, so a caller can write s.UnMarshal(a).UnMarshal(b) to read two maps one after the
        /// other.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, byte> val)
        {
            // Clearing first means the map holds only what this message carries: entries a reused
            // dictionary kept from an earlier decode are dropped even if a read below fails. A
            // null map throws here before anything is read.
            val.Clear();
            uint count = 0;
            // The count has to come first because it alone says how many key/value pairs follow.
            // With a count of 0 the loop never runs, and the map is returned empty.
            PopFrontCompactUint32(ref count);
            // Example: a count of 3 runs with i = 0, 1, 2, so six reads happen in all, a key and
            // then a value for each of three entries. The index is uint like the count, so every
            // count value gives exactly that many passes.
            for (uint i = 0; i < count; i++)
            {
                // The key is read before the value in every entry. Swapping these two reads would
                // pair each value with bytes meant for a key and misread the rest of the stream.
                byte key = UnMarshalByte();
                byte v = UnMarshalByte();
                // Add is used rather than the indexer, so a key repeated in the stream throws
                // ArgumentException instead of quietly keeping the last value. Entries added
                // before the throw stay in the map.
                val.Add(key, v);
            }
            // Returning the stream rather than the map is what lets reads be chained.
            return this;
        }
        /// <summary>
        /// Byte keys with short values. Each entry is one UnMarshalByte read followed by one
        /// UnMarshalInt16 read, in that order.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, short> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                short v = UnMarshalInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys with int values; the same clear, count and loop sequence as the byte-to-byte
        /// overload, with the value read by UnMarshalInt32.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, int> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                int v = UnMarshalInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys with long values, read by UnMarshalInt64.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, long> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                long v = UnMarshalInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys with ushort values. The unsigned reader is needed to keep the value's type;
        /// reading it with UnMarshalInt16 would not compile against Dictionary&lt;byte, ushort&gt;
        /// without a cast.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, ushort> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                ushort v = UnMarshalUInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys with uint values, read by UnMarshalUInt32.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, uint> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                uint v = UnMarshalUInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys with ulong values, read by UnMarshalUInt64.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, ulong> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                ulong v = UnMarshalUInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys with float values, read by UnMarshalSingle.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, float> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                float v = UnMarshalSingle();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys with double values, read by UnMarshalDouble.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, double> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                double v = UnMarshalDouble();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys whose values are records that decode themselves. The IMarshallable constraint
        /// allows the v.UnMarshal call, and new() allows the parameterless construction. The
        /// compiler drops this generic overload for int, string and the other built-in types
        /// because they fail the constraint, so those calls resolve to the non-generic overloads.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<byte, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                // A fresh instance is made for each entry. For a reference type T, reusing one
                // instance would leave every key pointing at the same object, holding the last
                // entry's fields.
                T v = new T();
                // The record reads from this same stream and must use up exactly its own bytes,
                // because the next pass reads the following key from wherever the record stopped.
                // Example: count 2 gives key, record fields, key, record fields.
                v.UnMarshal(this);
                // The record is added only after it has finished decoding, so a record that throws
                // part way is never stored under its key.
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Byte keys with text values. Strings need their own overload because string has no public
        /// parameterless constructor and so cannot be used as T in the generic form.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<byte, string> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                byte key = UnMarshalByte();
                string v = UnMarshalString();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// The short-key group begins here. Each entry starts with an UnMarshalInt16 key read, and
        /// this group also offers bool and sbyte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, bool> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                // Flag values come from UnMarshalBoolean, one read per entry, between this key and
                // the next.
                bool v = UnMarshalBoolean();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with sbyte values, read by UnMarshalSByte.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, sbyte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                sbyte v = UnMarshalSByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with byte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, byte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                byte v = UnMarshalByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with short values. The key and the value use the same reader, so only the
        /// read order tells them apart: the first read of each pair is the key.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, short> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                short v = UnMarshalInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with int values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, int> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                int v = UnMarshalInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with long values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, long> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                long v = UnMarshalInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with ushort values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, ushort> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                ushort v = UnMarshalUInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with uint values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, uint> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                uint v = UnMarshalUInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with ulong values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, ulong> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                ulong v = UnMarshalUInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with float values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, float> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                float v = UnMarshalSingle();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with double values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, double> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                double v = UnMarshalDouble();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with self-decoding record values. It works like the byte-key generic form,
        /// except that the key before each record is read with UnMarshalInt16.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<short, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                // A new record for each entry, so no two keys share one instance.
                T v = new T();
                // The nested decode moves the shared stream past the record's bytes, which leaves
                // the stream at the next short key.
                v.UnMarshal(this);
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Short keys with text values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<short, string> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                short key = UnMarshalInt16();
                string v = UnMarshalString();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// The int-key group begins here. Each entry starts with an UnMarshalInt32 key read.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, bool> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                // The key is read with the signed 32-bit reader, so its type matches the
                // Dictionary<int, bool> target.
                int key = UnMarshalInt32();
                bool v = UnMarshalBoolean();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with sbyte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, sbyte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                sbyte v = UnMarshalSByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with byte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, byte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                byte v = UnMarshalByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with short values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, short> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                short v = UnMarshalInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with int values. The key and the value are both read with UnMarshalInt32, so
        /// key-first order is the only thing that separates them.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, int> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                int v = UnMarshalInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with long values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, long> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                long v = UnMarshalInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with ushort values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, ushort> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                ushort v = UnMarshalUInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with uint values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, uint> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                uint v = UnMarshalUInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with ulong values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, ulong> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                ulong v = UnMarshalUInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with float values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, float> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                float v = UnMarshalSingle();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with double values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, double> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                double v = UnMarshalDouble();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with self-decoding record values. Each pass reads an int key and then hands the
        /// stream to a new T to read its own fields.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<int, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                T v = new T();
                // If the record's decode throws, the loop stops. The map keeps the entries added
                // so far and never gets this key.
                v.UnMarshal(this);
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Int keys with text values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<int, string> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                int key = UnMarshalInt32();
                string v = UnMarshalString();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// The long-key group begins here. Each entry starts with an UnMarshalInt64 key read.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, bool> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                bool v = UnMarshalBoolean();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with sbyte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, sbyte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                sbyte v = UnMarshalSByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with byte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, byte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                byte v = UnMarshalByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with short values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, short> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                short v = UnMarshalInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with int values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, int> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                int v = UnMarshalInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with long values, both read by UnMarshalInt64, key first.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, long> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                long v = UnMarshalInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with ushort values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, ushort> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                ushort v = UnMarshalUInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with uint values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, uint> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                uint v = UnMarshalUInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with ulong values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, ulong> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                ulong v = UnMarshalUInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with float values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, float> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                float v = UnMarshalSingle();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with double values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, double> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                double v = UnMarshalDouble();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with self-decoding record values.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<long, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                // A new record for each entry, constructed before it reads itself from the stream.
                T v = new T();
                v.UnMarshal(this);
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Long keys with text values. Example: a count of 2 gives the reads long, string, long,
        /// string, and then the map holds two entries.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<long, string> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                long key = UnMarshalInt64();
                string v = UnMarshalString();
                // A repeated long key in the stream makes Add throw, leaving only the entries read
                // before it.
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// The ushort-key group begins here. Each entry starts with an UnMarshalUInt16 key read.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, bool> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                // The unsigned 16-bit reader gives the key its ushort type; it is followed by one
                // UnMarshalBoolean read.
                ushort key = UnMarshalUInt16();
                bool v = UnMarshalBoolean();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with sbyte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, sbyte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                sbyte v = UnMarshalSByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with byte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, byte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                byte v = UnMarshalByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with short values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, short> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                short v = UnMarshalInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with int values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, int> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                int v = UnMarshalInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with long values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, long> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                long v = UnMarshalInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with ushort values, both read by UnMarshalUInt16, key first.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, ushort> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                ushort v = UnMarshalUInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with uint values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, uint> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                uint v = UnMarshalUInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with ulong values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, ulong> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                ulong v = UnMarshalUInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with float values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, float> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                float v = UnMarshalSingle();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with double values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, double> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                double v = UnMarshalDouble();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with self-decoding record values.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<ushort, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                T v = new T();
                // Each record advances the shared stream itself before the next ushort key is
                // read.
                v.UnMarshal(this);
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ushort keys with text values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ushort, string> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ushort key = UnMarshalUInt16();
                string v = UnMarshalString();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// The uint-key group begins here. Each entry starts with an UnMarshalUInt32 key read, the
        /// same type as the entry count.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, bool> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                // The key is read by the same type of reader as the count, but it is a separate
                // read: the count is taken once by PopFrontCompactUint32, while this read repeats
                // for every entry.
                uint key = UnMarshalUInt32();
                bool v = UnMarshalBoolean();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with sbyte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, sbyte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                sbyte v = UnMarshalSByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with byte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, byte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                byte v = UnMarshalByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with short values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, short> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                short v = UnMarshalInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with int values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, int> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                int v = UnMarshalInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with long values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, long> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                long v = UnMarshalInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with ushort values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, ushort> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                ushort v = UnMarshalUInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with uint values, both read by UnMarshalUInt32, key first.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, uint> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                uint v = UnMarshalUInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with ulong values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, ulong> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                ulong v = UnMarshalUInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with float values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, float> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                float v = UnMarshalSingle();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with double values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, double> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                double v = UnMarshalDouble();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with self-decoding record values.
        /// </summary>
        public COctetsStream UnMarshal<T>(Dictionary<uint, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                T v = new T();
                // The record takes its fields from the stream right after its uint key, and the
                // next key follows its last field.
                v.UnMarshal(this);
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Uint keys with text values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<uint, string> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                uint key = UnMarshalUInt32();
                string v = UnMarshalString();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// The ulong-key group begins here. Each entry starts with an UnMarshalUInt64 key read.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, bool> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                bool v = UnMarshalBoolean();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with sbyte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, sbyte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                sbyte v = UnMarshalSByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with byte values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, byte> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                byte v = UnMarshalByte();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with short values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, short> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                short v = UnMarshalInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with int values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, int> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                int v = UnMarshalInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with long values. The key is unsigned and the value is signed, so each uses
        /// its own 64-bit reader.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, long> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                long v = UnMarshalInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with ushort values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, ushort> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                ushort v = UnMarshalUInt16();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with uint values.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, uint> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                uint v = UnMarshalUInt32();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with ulong values, both read by UnMarshalUInt64, key first.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, ulong> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                ulong v = UnMarshalUInt64();
                val.Add(key, v);
            }
            return this;
        }
        /// <summary>
        /// Ulong keys with float values, using the same clear, count, read-pairs and return
        /// sequence as every other overload here.
        /// </summary>
        public COctetsStream UnMarshal(Dictionary<ulong, float> val)
        {
            val.Clear();
            uint count = 0;
            PopFrontCompactUint32(ref count);
            for (uint i = 0; i < count; i++)
            {
                ulong key = UnMarshalUInt64();
                float v = UnMarshalSingle();
                val.Add(key, v);
            }
            // Returns the stream so a caller can chain the next read.
            return this;
        }
    }
    #endregion
}
