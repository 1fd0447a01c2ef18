/*
 * Writes dictionaries and sorted dictionaries into the octet stream as a count followed by
 * alternating keys and values. Each overload first writes the entry count through
 * PushBackCompactUint32, then walks the collection once. It hands each key, then its value, to the
 * Marshal overload that matches that element's static type, and returns the same stream so calls
 * can be chained. The overloads differ only in their key and value types: fixed primitives,
 * string, and generic parameters constrained to IMarshallable. Plain dictionaries emit pairs in
 * their own enumeration order, while sorted dictionaries emit them in ascending key order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OBBENOR
{
	public partial class COctetsStream
	{

		/// <summary>
		/// Layout for a Dictionary&lt;float, byte&gt; with two entries: a compact count of 2, then
		/// key one, value one, key two, value two. The width of each element is left to the scalar
		/// Marshal overloads. No end marker is written, so a reader has to take the count first to
		/// know how many pairs follow.
		/// </summary>
		public COctetsStream Marshal(Dictionary<System.Single,System.Byte> val)
		{
			// Reading Count on a null dictionary throws NullReferenceException here, before any
			// byte is appended, so a null argument leaves the stream unchanged. Count is never
			// negative, so the cast to uint keeps its value. An empty dictionary writes only the
			// count 0 and no pairs.
			PushBackCompactUint32((uint)val.Count);
			// Dictionary<TKey,TValue> does not define its enumeration order, so equal dictionaries
			// built in different ways may marshal to differently ordered pairs. If the dictionary
			// is changed while this loop runs, the enumerator throws InvalidOperationException,
			// and the count and any pairs already written stay in the stream.
			foreach(KeyValuePair<System.Single,System.Byte> b in val)
			{
				// Key before value is the order a reader has to follow; swapping the two calls
				// would misalign every element after it. b.Key has static type float, so the call
				// binds at compile time to the float overload, not back to a dictionary overload.
				Marshal(b.Key);
				Marshal(b.Value);
			}
			// Returning this lets callers chain writes, as in stream.Marshal(a).Marshal(b), with
			// each call appending after the previous one.
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Single,System.Int16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.Int16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Single,System.Int32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.Int32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Single,System.Int64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.Int64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Single,System.UInt16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.UInt16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Single,System.UInt32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.UInt32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Single,System.UInt64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.UInt64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Both elements go through the same float overload, so within a pair the key and the value
		/// can be told apart only by position.
		/// </summary>
		public COctetsStream Marshal(Dictionary<System.Single,System.Single> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.Single> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Single,System.Double> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.Double> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// This generic form applies only when the value type satisfies the IMarshallable
		/// constraint. Primitive values and strings go to the non-generic overloads beside it.
		/// </summary>
		public COctetsStream Marshal<T>(Dictionary<System.Single,T> val) where T : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,T> b in val)
			{
				Marshal(b.Key);
				// Only the count and the raw pairs are written, with no type tag, so a reader must
				// already know the value type T to decode what this call appends.
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// String values are handed one by one to the string overload. Dictionary allows null
		/// values, though not null keys, so how a null value ends up encoded is decided by that
		/// overload.
		/// </summary>
		public COctetsStream Marshal(Dictionary<System.Single,System.String> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Single,System.String> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// From here the key type is double. The pair layout is the same as for float keys; only
		/// the key element written by Marshal(b.Key) changes with its type.
		/// </summary>
		public COctetsStream Marshal(Dictionary<System.Double,System.Boolean> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.Boolean> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.SByte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.SByte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.Byte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.Byte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.Int16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.Int16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.Int32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.Int32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.Int64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.Int64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.UInt16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.UInt16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.UInt32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.UInt32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.UInt64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.UInt64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.Single> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.Single> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.Double> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.Double> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Generic value overload for double keys, with the same IMarshallable constraint and the
		/// same count-then-pairs layout as the float-keyed one above.
		/// </summary>
		public COctetsStream Marshal<T>(Dictionary<System.Double,T> val) where T : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,T> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.Double,System.String> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Double,System.String> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Dictionary rejects null keys, so every key handed to the string overload here is
		/// non-null. Each value of the fixed primitive type follows its key directly.
		/// </summary>
		public COctetsStream Marshal(Dictionary<System.String,System.Boolean> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.Boolean> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.SByte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.SByte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.Byte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.Byte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.Int16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.Int16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.Int32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.Int32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.Int64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.Int64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.UInt16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.UInt16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.UInt32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.UInt32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.UInt64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.UInt64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.Single> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.Single> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(Dictionary<System.String,System.Double> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.Double> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// The value after each string key is an IMarshallable object with no length or tag around
		/// it. A value that writes a different number of elements than its reader expects shifts
		/// every later key.
		/// </summary>
		public COctetsStream Marshal<T>(Dictionary<System.String,T> val) where T : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,T> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Both elements go through the string overload, so each pair is two strings back to back
		/// after the shared count.
		/// </summary>
		public COctetsStream Marshal(Dictionary<System.String,System.String> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.String,System.String> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// From here the key type is a generic K constrained to IMarshallable. Key equality in the
		/// dictionary comes from K's Equals and GetHashCode, or from a comparer given when the
		/// dictionary was built, while what is written for each key comes from its marshalling.
		/// </summary>
		public COctetsStream Marshal<K>(Dictionary<K,System.Boolean> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.Boolean> b in val)
			{
				// The key is marshalled through the IMarshallable path before the boolean value,
				// keeping the same key-then-value order as the primitive-keyed overloads.
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.SByte> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.SByte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.Byte> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.Byte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.Int16> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.Int16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.Int32> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.Int32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.Int64> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.Int64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.UInt16> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.UInt16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.UInt32> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.UInt32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.UInt64> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.UInt64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.Single> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.Single> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal<K>(Dictionary<K,System.Double> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.Double> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Chosen only when both type arguments satisfy IMarshallable. When the value type is a
		/// primitive or string, the constraint on V fails and one of the single-parameter overloads
		/// around it is used instead.
		/// </summary>
		public COctetsStream Marshal<K, V>(Dictionary<K, V> val) where K : IMarshallable where V : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K, V> b in val)
			{
				// Both calls bind through the IMarshallable constraints at compile time, so two
				// entries produce count 2, key A, value A, key B, value B.
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Generic keys with string values: each IMarshallable key is followed by a string written
		/// by the string overload.
		/// </summary>
		public COctetsStream Marshal<K>(Dictionary<K,System.String> val) where K : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<K,System.String> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// SortedDictionary overloads enumerate in ascending key order under the dictionary's
		/// comparer, so the pairs appear in the same order whatever the insertion order. With bool
		/// keys there can be at most two entries, so the count written is 0, 1 or 2.
		/// </summary>
		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.Boolean> val)
		{
			PushBackCompactUint32((uint)val.Count);
			// With the default comparer, false sorts before true, so a map {true: x, false: y} is
			// written as count 2, false, y, true, x.
			foreach(KeyValuePair<System.Boolean,System.Boolean> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.SByte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.SByte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.Byte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.Byte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.Int16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.Int16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.Int32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.Int32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.Int64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.Int64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.UInt16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.UInt16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.UInt32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.UInt32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.UInt64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.UInt64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.Single> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.Single> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.Double> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.Double> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Generic IMarshallable values under bool keys: the key order is fixed by the sort, while
		/// the length of each value comes from its own marshalling.
		/// </summary>
		public COctetsStream Marshal<T>(SortedDictionary<System.Boolean,T> val) where T : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,T> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Boolean,System.String> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Boolean,System.String> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// SByte keys are visited in ascending signed order, so -1 comes before 0 and 127 is last.
		/// There can be at most 256 distinct keys, so the count written never exceeds 256.
		/// </summary>
		public COctetsStream Marshal(SortedDictionary<System.SByte,System.Boolean> val)
		{
			PushBackCompactUint32((uint)val.Count);
			// Example: keys inserted as 5 then -3 are emitted as count 2, then -3 with its value,
			// then 5 with its value.
			foreach(KeyValuePair<System.SByte,System.Boolean> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.SByte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.SByte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.Byte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.Byte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.Int16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.Int16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.Int32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.Int32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.Int64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.Int64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.UInt16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.UInt16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.UInt32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.UInt32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.UInt64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.UInt64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.Single> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.Single> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.Double> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.Double> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// IMarshallable values under sbyte keys follow the same ascending signed key order as the
		/// primitive-valued sbyte overloads.
		/// </summary>
		public COctetsStream Marshal<T>(SortedDictionary<System.SByte,T> val) where T : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,T> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.SByte,System.String> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.SByte,System.String> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Byte keys sort as unsigned, 0 through 255. For example, 200 is written after 100,
		/// whereas the same bits read as sbyte would be -56 and would come first in the sbyte
		/// overloads.
		/// </summary>
		public COctetsStream Marshal(SortedDictionary<System.Byte,System.Boolean> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.Boolean> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.SByte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.SByte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.Byte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.Byte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.Int16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.Int16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.Int32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.Int32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.Int64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.Int64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.UInt16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.UInt16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.UInt32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.UInt32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.UInt64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.UInt64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.Single> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.Single> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.Double> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.Double> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Generic IMarshallable values under byte keys use the same unsigned key order, with each
		/// value written directly after its key.
		/// </summary>
		public COctetsStream Marshal<T>(SortedDictionary<System.Byte,T> val) where T : IMarshallable
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,T> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Byte,System.String> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Byte,System.String> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Int16 keys are visited from -32768 up to 32767. The count is taken before the loop, so
		/// it matches the pairs that follow only as long as the dictionary is not changed in
		/// between.
		/// </summary>
		public COctetsStream Marshal(SortedDictionary<System.Int16,System.Boolean> val)
		{
			PushBackCompactUint32((uint)val.Count);
			// Example: keys {300, -2, 7} go out as count 3, then -2, 7 and 300, each followed by
			// its value.
			foreach(KeyValuePair<System.Int16,System.Boolean> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Int16,System.SByte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.SByte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Int16,System.Byte> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.Byte> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Int16,System.Int16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.Int16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Int16,System.Int32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.Int32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Int16,System.Int64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.Int64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Int16,System.UInt16> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.UInt16> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Int16,System.UInt32> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.UInt32> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		public COctetsStream Marshal(SortedDictionary<System.Int16,System.UInt64> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.UInt64> b in val)
			{
				Marshal(b.Key);
				Marshal(b.Value);
			}
			return this;
		}

		/// <summary>
		/// Int16 keys with float values use the same sorted key-then-value layout as the other
		/// Int16 overloads, with each float written by the Single overload.
		/// </summary>
		public COctetsStream Marshal(SortedDictionary<System.Int16,System.Single> val)
		{
			PushBackCompactUint32((uint)val.Count);
			foreach(KeyValuePair<System.Int16,System.Single> b in val)
			{
				Marshal(b.Key);
				// The value goes out right after its key with no separator, so the boundary
				// between pairs is known only from the element types.
				Marshal(b.Value);
			}
			return this;
		}
	}
}
