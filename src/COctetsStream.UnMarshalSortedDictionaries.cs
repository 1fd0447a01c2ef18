/*
 * Rebuilds sorted dictionaries from the stream, with one overload for each pair of key and value
 * types, and every overload has the same shape. Each call empties the caller's dictionary, reads
 * an element count with PopFrontCompactUint32, then reads that many pairs with the matching typed
 * readers, key first and value second, adding each pair as it goes. Nested message values are
 * created with new T() and then read themselves from the same stream through their own UnMarshal.
 * The stream position is the only state these calls share, so tables must be read in the order
 * they were written. Each method returns the stream so that calls can be chained.
 */
namespace OBBENOR
{
    using System.Runtime.CompilerServices;
    using System.Collections.Generic;

    public partial class COctetsStream
    {
        /// <summary>
        /// Fills val in place rather than building a new dictionary, so the caller keeps its own
        /// instance and any comparer it was constructed with.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<byte, byte> val)
        {
            // Clearing happens before the count is read, so the old entries are gone even when the
            // count or a later pair fails to read.
            val.Clear();
            // Starts at zero only because a ref argument must be definitely assigned;
            // PopFrontCompactUint32 overwrites it.
            uint capacity = 0U;
            // The count comes first and bounds the loop; a count of 0 leaves val empty and
            // consumes nothing after the count itself.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // The key is read before the value in every pair; swapping these two reads would
                // pair each key with the wrong field of the stream.
                byte key = this.UnMarshalByte();
                byte val2 = this.UnMarshalByte();
                // Add throws ArgumentException on a key already present, so a table that repeats a
                // key stops here with only the earlier pairs stored.
                val.Add(key, val2);
            }
            // Returning the stream lets calls chain, as in s.UnMarshal(a).UnMarshal(b), with each
            // call reading where the previous one stopped.
            return this;
        }

        /// <summary>
        /// Two pairs read as (9, -4) and then (2, 30) enumerate with key 2 first, because the
        /// sorted dictionary orders by key and not by arrival.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<byte, short> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            // The counter is a uint like the count, so every count the read can produce is reached
            // without a signed comparison overflowing.
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                // Each value read advances the stream past that value, so the next iteration's key
                // starts right after it.
                short val2 = this.UnMarshalInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<byte, int> val)
        {
            val.Clear();
            uint capacity = 0U;
            // Nothing pre-sizes val: the count only decides how many pairs are read, since a
            // sorted dictionary grows by one node per Add.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                // The pair is held in locals until both reads succeed, so a failed value read adds
                // nothing for this key.
                int val2 = this.UnMarshalInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<byte, long> val)
        {
            // A comparer supplied when val was built survives Clear, so both the sort order and
            // the duplicate check in Add use that comparer.
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                long val2 = this.UnMarshalInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<byte, ushort> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                // The value lands in a ushort, so it lies between 0 and 65535 and is never
                // negative.
                ushort val2 = this.UnMarshalUInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<byte, uint> val)
        {
            val.Clear();
            uint capacity = 0U;
            // With a count of 3 the body runs for i = 0, 1 and 2, reading exactly three pairs and
            // nothing more.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                uint val2 = this.UnMarshalUInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<byte, ulong> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                // A ulong value above long.MaxValue stays positive here, unlike in the long
                // overload.
                ulong val2 = this.UnMarshalUInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<byte, float> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                // Float values are stored as read; NaN is allowed because only keys take part in
                // ordering and the duplicate check.
                float val2 = this.UnMarshalSingle();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<byte, double> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                double val2 = this.UnMarshalDouble();
                // Several keys may map to equal doubles; only key uniqueness is enforced, and
                // values are never compared.
                val.Add(key, val2);
            }
            return this;
        }

        /// <summary>
        /// Serves any message type that implements IMarshallable and has a public parameterless
        /// constructor. For primitive values such as int, the non-generic overloads are picked
        /// instead, because an exact non-generic match beats a generic one.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<byte, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                // A new instance for each entry keeps entries from sharing one object, so a later
                // read cannot overwrite an earlier entry.
                T value = new T();
                // The nested message reads its own fields from this same stream, so it must
                // consume exactly its own bytes, or the next key is read from the wrong position.
                value.UnMarshal(this);
                // If the nested read throws, the half-read instance is never added, and val keeps
                // only the pairs completed before it.
                val.Add(key, value);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<byte, string> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                byte key = this.UnMarshalByte();
                // The string read must leave the stream right after this value, since the next key
                // is read immediately after it.
                string val2 = this.UnMarshalString();
                // Add checks only keys, so two keys that hold identical strings are both kept.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, bool> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Keys are signed here, so keys 5, -3 and 0 enumerate as -3, 0, 5.
                short key = this.UnMarshalInt16();
                bool val2 = this.UnMarshalBoolean();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, sbyte> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                // The overload is chosen from the static types of val, so the key and value
                // readers must match what the writer used for this table; any mismatch shifts
                // every later read.
                sbyte val2 = this.UnMarshalSByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, byte> val)
        {
            // val must not be in the middle of an enumeration elsewhere, because Clear and Add
            // modify it and SortedDictionary enumerators throw after a change.
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                byte val2 = this.UnMarshalByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, short> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Key and value share a type here, so only position tells them apart: the first
                // short of each pair is the key.
                short key = this.UnMarshalInt16();
                short val2 = this.UnMarshalInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, int> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // With a count of 2 and keys 7 and 7, the first pair is stored and the second Add
                // throws, leaving val with one entry and the stream past both pairs.
                short key = this.UnMarshalInt16();
                int val2 = this.UnMarshalInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, long> val)
        {
            // Because val is cleared rather than replaced, every reference held elsewhere to this
            // dictionary sees the new contents.
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                long val2 = this.UnMarshalInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, ushort> val)
        {
            val.Clear();
            uint capacity = 0U;
            // Any bytes after the last counted pair stay in the stream for the next reader.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                ushort val2 = this.UnMarshalUInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, uint> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Keys -32768 and 32767 both fit, and they become the first and last entries in
                // enumeration order.
                short key = this.UnMarshalInt16();
                uint val2 = this.UnMarshalUInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, ulong> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                ulong val2 = this.UnMarshalUInt64();
                val.Add(key, val2);
            }
            // The returned reference is this same stream, so its position after the call is where
            // the next reader starts.
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, float> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                // The float is read after its key in the same iteration, so a count of 2 consumes
                // key, value, key, value in that order.
                float val2 = this.UnMarshalSingle();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, double> val)
        {
            val.Clear();
            uint capacity = 0U;
            // A large count allocates nothing up front; entries are added one at a time until the
            // count is met or a read throws.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                double val2 = this.UnMarshalDouble();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal<T>(SortedDictionary<short, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                // T's parameterless constructor runs before any field is read, so whatever it sets
                // is the starting state that value.UnMarshal reads into.
                T value = new T();
                value.UnMarshal(this);
                // A nested message whose key repeats is read in full before Add throws on that
                // key.
                val.Add(key, value);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<short, string> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                short key = this.UnMarshalInt16();
                string val2 = this.UnMarshalString();
                // Each pair costs one int-free string read after a 16-bit key; a short string read
                // would misplace every later key.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, bool> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Int keys sort numerically, so 1000 comes after 99 and -1 before 0, whatever
                // order they arrive in.
                int key = this.UnMarshalInt32();
                bool val2 = this.UnMarshalBoolean();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, sbyte> val)
        {
            val.Clear();
            uint capacity = 0U;
            // The count written through ref, not the initial zero, decides how many times the loop
            // runs.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                int key = this.UnMarshalInt32();
                sbyte val2 = this.UnMarshalSByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, byte> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                int key = this.UnMarshalInt32();
                // A table with count 1 holding key 42 and value 7 leaves val with exactly one
                // entry, 42 mapped to 7.
                byte val2 = this.UnMarshalByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, short> val)
        {
            // Clear runs even when val is already empty, which keeps the rule that val ends up
            // holding only this table's pairs.
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                int key = this.UnMarshalInt32();
                short val2 = this.UnMarshalInt16();
                val.Add(key, val2);
            }
            return this;
        }

        /// <summary>
        /// For a SortedDictionary&lt;int, int&gt; argument this overload wins over
        /// UnMarshal&lt;T&gt;, so int values never go through IMarshallable.
        /// </summary>
        public COctetsStream UnMarshal(SortedDictionary<int, int> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                int key = this.UnMarshalInt32();
                int val2 = this.UnMarshalInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, long> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // The key uses the same reader as int values, UnMarshalInt32, so the writer must
                // encode keys exactly as it encodes values of that type.
                int key = this.UnMarshalInt32();
                long val2 = this.UnMarshalInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, ushort> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                int key = this.UnMarshalInt32();
                ushort val2 = this.UnMarshalUInt16();
                // Both reads finish before Add, so val never holds a key without its value.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, uint> val)
        {
            val.Clear();
            uint capacity = 0U;
            // A count of zero skips straight to return, giving an empty table after consuming only
            // the count.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                int key = this.UnMarshalInt32();
                uint val2 = this.UnMarshalUInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, ulong> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Out-of-order keys are fine: pairs (10, x) and then (-5, y) enumerate as -5
                // first, then 10.
                int key = this.UnMarshalInt32();
                ulong val2 = this.UnMarshalUInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, float> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                int key = this.UnMarshalInt32();
                // Infinities and NaN pass through as values without any check.
                float val2 = this.UnMarshalSingle();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, double> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Each call consumes one count followed by exactly that many pairs; a caller that
                // reads further fields finds them after the final double.
                int key = this.UnMarshalInt32();
                double val2 = this.UnMarshalDouble();
                val.Add(key, val2);
            }
            return this;
        }

        /// <summary>
        /// The new() constraint is what allows new T() inside the loop, so a message type without a
        /// public parameterless constructor cannot use this overload.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<int, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                int key = this.UnMarshalInt32();
                T value = new T();
                // Any exception from the nested read propagates unchanged, leaving val with the
                // entries read before it.
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<int, string> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Each pair is an int key followed by a string; if the string read ends early, the
                // next iteration takes its key from the wrong bytes.
                int key = this.UnMarshalInt32();
                string val2 = this.UnMarshalString();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, bool> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Long keys cover the full signed 64-bit range, and long.MinValue sorts first.
                long key = this.UnMarshalInt64();
                bool val2 = this.UnMarshalBoolean();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, sbyte> val)
        {
            // Clearing instead of merging means that a table sent with fewer entries than before
            // drops the keys it no longer lists.
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                sbyte val2 = this.UnMarshalSByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, byte> val)
        {
            val.Clear();
            // The variable holds the pair count; a sorted dictionary has no capacity setting to
            // pass it to.
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                byte val2 = this.UnMarshalByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, short> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                // A short value sits between two long keys, so its reader must advance by exactly
                // what the writer put there.
                short val2 = this.UnMarshalInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, int> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                int val2 = this.UnMarshalInt32();
                // Each insertion into the sorted dictionary is logarithmic in its size, so n pairs
                // cost about n log n.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, long> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Key first, value second: for a pair written as (1, 2), swapping the reads would
                // store 2 mapped to 1.
                long key = this.UnMarshalInt64();
                long val2 = this.UnMarshalInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, ushort> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                ushort val2 = this.UnMarshalUInt16();
                val.Add(key, val2);
            }
            // A chained call continues from here and reads whatever field follows this table.
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, uint> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            // i is local to each call, so nested table reads keep their own counters; only the
            // stream position is shared.
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                uint val2 = this.UnMarshalUInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, ulong> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                // Signed key, unsigned value: each has its own reader, so a value above
                // long.MaxValue is kept exactly.
                ulong val2 = this.UnMarshalUInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, float> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                float val2 = this.UnMarshalSingle();
                // A repeated long key throws only after both its key and its float have been
                // consumed.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, double> val)
        {
            val.Clear();
            uint capacity = 0U;
            // The count is unsigned and can never be negative; at worst a huge count keeps the
            // loop reading until it is met or a read throws.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                double val2 = this.UnMarshalDouble();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal<T>(SortedDictionary<long, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                T value = new T();
                // If T is a struct, UnMarshal changes the local copy, which Add then copies into
                // val; if T is a class, the same object is stored.
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<long, string> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                long key = this.UnMarshalInt64();
                // The string is read fully before Add, so it is held in memory even if its key
                // then fails as a duplicate.
                string val2 = this.UnMarshalString();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, bool> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Ushort keys run from 0 to 65535 and sort numerically, so a key of 65535 is
                // always last.
                ushort key = this.UnMarshalUInt16();
                bool val2 = this.UnMarshalBoolean();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, sbyte> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ushort key = this.UnMarshalUInt16();
                // Sbyte values range from -128 to 127; any sign comes from the reader, with no
                // conversion here.
                sbyte val2 = this.UnMarshalSByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, byte> val)
        {
            // A null val throws NullReferenceException on this Clear, before the count is read, so
            // the stream position is left unchanged.
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ushort key = this.UnMarshalUInt16();
                byte val2 = this.UnMarshalByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, short> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Ushort key and short value are both 16-bit types in .NET, yet each has its own
                // reader, so a key above 32767 stays positive.
                ushort key = this.UnMarshalUInt16();
                short val2 = this.UnMarshalInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, int> val)
        {
            val.Clear();
            uint capacity = 0U;
            // No end marker is read after the pairs, so the count alone marks where this table
            // ends.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ushort key = this.UnMarshalUInt16();
                int val2 = this.UnMarshalInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, long> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Keys 300, 20 and 300 with a count of 3 store 20 and 300, then throw on the
                // second 300.
                ushort key = this.UnMarshalUInt16();
                long val2 = this.UnMarshalInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, ushort> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Same type for key and value: the first UnMarshalUInt16 of each pair is the key
                // and the second is the value.
                ushort key = this.UnMarshalUInt16();
                ushort val2 = this.UnMarshalUInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, uint> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ushort key = this.UnMarshalUInt16();
                uint val2 = this.UnMarshalUInt32();
                val.Add(key, val2);
            }
            // The method returns the stream, not val, to keep the call chainable; val itself is
            // changed in place.
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, ulong> val)
        {
            // Two successive tables read into the same val leave only the second one.
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ushort key = this.UnMarshalUInt16();
                ulong val2 = this.UnMarshalUInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, float> val)
        {
            val.Clear();
            uint capacity = 0U;
            // The count is read once per table, never per entry, and each pair carries no size of
            // its own here.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ushort key = this.UnMarshalUInt16();
                float val2 = this.UnMarshalSingle();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, double> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // If the double read throws, this pair's key has already left the stream but has
                // not been added to val.
                ushort key = this.UnMarshalUInt16();
                double val2 = this.UnMarshalDouble();
                val.Add(key, val2);
            }
            return this;
        }

        /// <summary>
        /// Reads message values keyed by ushort in the same order as the primitive overloads, with
        /// value.UnMarshal in place of a typed reader.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<ushort, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ushort key = this.UnMarshalUInt16();
                T value = new T();
                // A nested message may itself contain tables that re-enter these overloads on the
                // same stream, and each call keeps its own count and counter.
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ushort, string> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ushort key = this.UnMarshalUInt16();
                // Only the ushort key must be unique within the table; any string may repeat under
                // other keys.
                string val2 = this.UnMarshalString();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, bool> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Uint keys sort as unsigned, so 4000000000 sorts after 1 and never before 0.
                uint key = this.UnMarshalUInt32();
                bool val2 = this.UnMarshalBoolean();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, sbyte> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                // The pair's types are fixed by this overload; the stream itself carries no type
                // tag for the key or the value.
                sbyte val2 = this.UnMarshalSByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, byte> val)
        {
            // Clearing first makes the call idempotent in effect: val reflects exactly one table,
            // whatever it held before.
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                byte val2 = this.UnMarshalByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, short> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // A uint key read before a short value must leave the stream exactly at that
                // value's first byte.
                uint key = this.UnMarshalUInt32();
                short val2 = this.UnMarshalInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, int> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                // With a count of 2 and pairs (5, -1) and (2, 8), val ends as 2 mapped to 8, then
                // 5 mapped to -1.
                int val2 = this.UnMarshalInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, long> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                long val2 = this.UnMarshalInt64();
                // Long values are stored as read; negative values are allowed, since only keys are
                // checked.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, ushort> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                // Add also rejects nothing else: any ushort value, including 0, is accepted for a
                // new key.
                ushort val2 = this.UnMarshalUInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, uint> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Same type for both fields: the first UnMarshalUInt32 of each pair is the key and
                // the second is the value.
                uint key = this.UnMarshalUInt32();
                uint val2 = this.UnMarshalUInt32();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, ulong> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                // The key and the value are both unsigned, so neither can come out negative.
                ulong val2 = this.UnMarshalUInt64();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, float> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                float val2 = this.UnMarshalSingle();
                val.Add(key, val2);
            }
            // The return value is this stream, so a float table can be followed directly by the
            // next UnMarshal call.
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, double> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                // A failure here ends the call by exception, after the pairs already added stay in
                // val.
                double val2 = this.UnMarshalDouble();
                val.Add(key, val2);
            }
            return this;
        }

        /// <summary>
        /// Message values keyed by uint. Overload resolution picks it only for a value type that
        /// satisfies IMarshallable and new(), so primitive value tables never reach it.
        /// </summary>
        public COctetsStream UnMarshal<T>(SortedDictionary<uint, T> val) where T : IMarshallable, new()
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                // Construction happens before the nested read, so a constructor that throws stops
                // the table before this pair's value bytes are touched.
                T value = new T();
                // The nested read must leave the stream right after its last field, or the next
                // uint key is misread.
                value.UnMarshal(this);
                val.Add(key, value);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<uint, string> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                uint key = this.UnMarshalUInt32();
                // Strings are stored under uint keys in ascending numeric key order, not in the
                // order they arrive.
                string val2 = this.UnMarshalString();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, bool> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // Ulong keys sort over the full unsigned range, so 18446744073709551615 is always
                // the last entry.
                ulong key = this.UnMarshalUInt64();
                bool val2 = this.UnMarshalBoolean();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, sbyte> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // The sbyte value is read after its 64-bit key, in the same iteration.
                ulong key = this.UnMarshalUInt64();
                sbyte val2 = this.UnMarshalSByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, byte> val)
        {
            val.Clear();
            uint capacity = 0U;
            // A count of zero consumes only the count and returns an empty val.
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ulong key = this.UnMarshalUInt64();
                byte val2 = this.UnMarshalByte();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, short> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                // With keys 3 and 1, val enumerates 1 first, whatever order they arrive in.
                ulong key = this.UnMarshalUInt64();
                short val2 = this.UnMarshalInt16();
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, int> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ulong key = this.UnMarshalUInt64();
                int val2 = this.UnMarshalInt32();
                // Both reads complete before Add, so a failure on the int value leaves this key
                // out of val.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, long> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ulong key = this.UnMarshalUInt64();
                long val2 = this.UnMarshalInt64();
                // A repeated ulong key throws ArgumentException here, after both its key and its
                // value have been consumed.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, ushort> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ulong key = this.UnMarshalUInt64();
                ushort val2 = this.UnMarshalUInt16();
                val.Add(key, val2);
            }
            // Chaining resumes right after the last ushort value of this table.
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, uint> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ulong key = this.UnMarshalUInt64();
                uint val2 = this.UnMarshalUInt32();
                // The counter and the count are both uint, so the comparison stays unsigned
                // throughout.
                val.Add(key, val2);
            }
            return this;
        }

        public COctetsStream UnMarshal(SortedDictionary<ulong, ulong> val)
        {
            val.Clear();
            uint capacity = 0U;
            this.PopFrontCompactUint32(ref capacity);
            for (uint i = 0U; i < capacity; i++)
            {
                ulong key = this.UnMarshalUInt64();
                ulong val2 = this.UnMarshalUInt64();
                // Same type on both sides: the first UnMarshalUInt64 of each pair is the key and
                // the second is the value.
                val.Add(key, val2);
            }
            return this;
        }

    }
}
