/*
 * Serializes dictionaries into the stream, one overload per pairing of key type and value type.
 * Each overload first writes the entry count in the compact unsigned form. It then walks the
 * dictionary and writes each key followed at once by its value, passing every element to the
 * Marshal overload that matches its static type. Nothing separates the pairs, so a reader must
 * know both types in advance and read the count, then key, value, key, value in that order. Every
 * overload returns the same stream, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
namespace OBBENOR
{
public partial class COctetsStream
{
	/// <summary>
	/// Pairs are written as sbyte then long. For example, {{-3, 7}, {4, 9}} writes count 2, then
	/// -3, 7, 4, 9, and a reader must use exactly these two types to stay aligned.
	/// </summary>
	public COctetsStream Marshal(Dictionary<sbyte, long> val)
	{
		// Count is never negative, so the cast to uint keeps its value exactly. A null dictionary
		// throws on Count here, before anything is written.
		PushBackCompactUint32((uint)val.Count);
		// Pairs come out in Dictionary enumeration order, which the framework does not promise to
		// be insertion order. A reader should rebuild a dictionary rather than rely on the
		// position of a pair.
		foreach (var p in val)
		{
			// The key overload is chosen at compile time from the static type sbyte. Changing the
			// dictionary's key type silently changes which encoder runs and therefore the wire
			// layout.
			Marshal(p.Key);
			// The value must directly follow its key. Swapping these two lines would make every
			// reader decode a long where it expects an sbyte.
			Marshal(p.Value);
		}
		// Returning the same instance lets a caller write, say, a header and then this dictionary
		// in one chained expression.
		return this;
	}

	/// <summary>
	/// Same layout with ushort values. For example, {{1, 500}} produces count 1, then key 1, then
	/// 500 through the ushort overload.
	/// </summary>
	public COctetsStream Marshal(Dictionary<sbyte, ushort> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<sbyte, uint> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// With ulong values, each value is encoded by the ulong overload, so the full 64-bit range,
	/// including values above long.MaxValue, stays unsigned on the wire.
	/// </summary>
	public COctetsStream Marshal(Dictionary<sbyte, ulong> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<sbyte, float> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<sbyte, double> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// The constraint means every value can be written by the stream's IMarshallable handling. The
	/// values then define their own encodings, while the keys stay plain sbyte.
	/// </summary>
	public COctetsStream Marshal<T>(Dictionary<sbyte, T> val) where T : IMarshallable
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			// This call is bound once at compile time, using only what the constraint tells about
			// T. The runtime type of a value therefore never selects a different Marshal overload.
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Text values go through the string overload. How it treats a null value is decided there, not
	/// here.
	/// </summary>
	public COctetsStream Marshal(Dictionary<sbyte, string> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}


	/// <summary>
	/// Byte keys paired with flag values. For example, {{2, true}, {9, false}} writes count 2, then
	/// 2, true, 9, false.
	/// </summary>
	public COctetsStream Marshal(Dictionary<byte, bool> val)
	{
		// An empty dictionary writes only the compact count 0 and no pairs, so a reader sees zero
		// and reads nothing more for this collection.
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			// Dictionary keys are unique, so the stream never carries the same key twice within
			// one collection.
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, sbyte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Byte to byte produces alternating single-byte elements. For {{0, 255}}, the output is count
	/// 1, then 0, then 255, each through the byte overload.
	/// </summary>
	public COctetsStream Marshal(Dictionary<byte, byte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, short> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Int values after byte keys. For {{7, -1}}, the value -1 is handed to the int overload
	/// unchanged; no widening or narrowing happens in this method.
	/// </summary>
	public COctetsStream Marshal(Dictionary<byte, int> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, long> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, ushort> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, uint> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, ulong> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, float> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, double> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Generic counterpart for byte keys. The key still uses the byte overload, and each value is
	/// written by its own IMarshallable encoding.
	/// </summary>
	public COctetsStream Marshal<T>(Dictionary<byte, T> val) where T : IMarshallable
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<byte, string> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}


	/// <summary>
	/// Short keys start here. Each pair's key goes through the short overload before its value, the
	/// same as for the narrower key types above.
	/// </summary>
	public COctetsStream Marshal(Dictionary<short, bool> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, sbyte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, byte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, short> val)
	{
		PushBackCompactUint32((uint)val.Count);
		// If other code changes the dictionary during this loop, enumeration throws
		// InvalidOperationException. By then, the count and the pairs written so far are already
		// in the stream.
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Short to int. For example, {{-2, 100000}} writes count 1, then -2 through the short overload
	/// and 100000 through the int overload.
	/// </summary>
	public COctetsStream Marshal(Dictionary<short, int> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, long> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, ushort> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, uint> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, ulong> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, float> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, double> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Generic short-key overload. As with the other key widths, the compile-time constraint is
	/// what routes each value to the IMarshallable path.
	/// </summary>
	public COctetsStream Marshal<T>(Dictionary<short, T> val) where T : IMarshallable
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<short, string> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}


	/// <summary>
	/// Int keys start here. For example, {{42, true}} writes count 1, then 42 via the int overload
	/// and true via the bool overload.
	/// </summary>
	public COctetsStream Marshal(Dictionary<int, bool> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, sbyte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, byte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, short> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Int to int. For {{1, 2}, {3, 4}}, the output is count 2 followed by 1, 2, 3, 4, in whatever
	/// order the dictionary enumerates its two pairs.
	/// </summary>
	public COctetsStream Marshal(Dictionary<int, int> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, long> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, ushort> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, uint> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, ulong> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, float> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<int, double> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Int keys with custom values. The reader must know the concrete value type in order to decode
	/// each entry after its int key.
	/// </summary>
	public COctetsStream Marshal<T>(Dictionary<int, T> val) where T : IMarshallable
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Int keys with text values. For {{5, "a"}}, the output is count 1, then 5, then "a" through
	/// the string overload.
	/// </summary>
	public COctetsStream Marshal(Dictionary<int, string> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}


	/// <summary>
	/// Long keys start here. Each key uses the long overload, so keys outside the int range are
	/// written as given.
	/// </summary>
	public COctetsStream Marshal(Dictionary<long, bool> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, sbyte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, byte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, short> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, int> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Long to long. For example, {{-1, long.MaxValue}} writes count 1, then both values through
	/// the long overload.
	/// </summary>
	public COctetsStream Marshal(Dictionary<long, long> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, ushort> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, uint> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, ulong> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, float> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, double> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Generic long-key overload. It has the same count-then-pairs shape, with values written by
	/// their own IMarshallable encoding.
	/// </summary>
	public COctetsStream Marshal<T>(Dictionary<long, T> val) where T : IMarshallable
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<long, string> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}


	/// <summary>
	/// Ushort keys start here. A key such as 65535 is written by the ushort overload and is never
	/// reinterpreted as a signed short.
	/// </summary>
	public COctetsStream Marshal(Dictionary<ushort, bool> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, sbyte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, byte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, short> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, int> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, long> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, ushort> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, uint> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, ulong> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, float> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, double> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Generic ushort-key overload. The key encoder is chosen by ushort, and the value encoder by
	/// the constraint on T.
	/// </summary>
	public COctetsStream Marshal<T>(Dictionary<ushort, T> val) where T : IMarshallable
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ushort, string> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}


	/// <summary>
	/// Uint keys start here. For example, {{4000000000, false}} writes count 1, then the key
	/// through the uint overload, then false.
	/// </summary>
	public COctetsStream Marshal(Dictionary<uint, bool> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, sbyte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, byte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, short> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, int> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, long> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, ushort> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, uint> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, ulong> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, float> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, double> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Generic uint-key overload. The count prefix lets the reader allocate for and loop over
	/// exactly that many key and custom-value pairs.
	/// </summary>
	public COctetsStream Marshal<T>(Dictionary<uint, T> val) where T : IMarshallable
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<uint, string> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}


	/// <summary>
	/// Ulong keys start here. For {{ulong.MaxValue, true}}, the key goes through the ulong
	/// overload, so the full unsigned range is preserved.
	/// </summary>
	public COctetsStream Marshal(Dictionary<ulong, bool> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, sbyte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, byte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, short> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, int> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, long> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, ushort> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, uint> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, ulong> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, float> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	public COctetsStream Marshal(Dictionary<ulong, double> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Generic ulong-key overload. It mirrors the other generic writers: compact count, then a
	/// ulong key and an IMarshallable value per entry.
	/// </summary>
	public COctetsStream Marshal<T>(Dictionary<ulong, T> val) where T : IMarshallable
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Ulong keys with text values. Each string follows its key directly, with no separator other
	/// than what the string overload itself writes.
	/// </summary>
	public COctetsStream Marshal(Dictionary<ulong, string> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}


	/// <summary>
	/// Float keys start here. Each key goes through the float overload, and a reader rebuilding the
	/// map must again use float as the key type.
	/// </summary>
	public COctetsStream Marshal(Dictionary<float, bool> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			Marshal(p.Value);
		}
		return this;
	}

	/// <summary>
	/// Float keys with sbyte values. For {{1.5f, -8}}, the output is count 1, then 1.5 through the
	/// float overload and -8 through the sbyte overload.
	/// </summary>
	public COctetsStream Marshal(Dictionary<float, sbyte> val)
	{
		PushBackCompactUint32((uint)val.Count);
		foreach (var p in val)
		{
			Marshal(p.Key);
			// The value is written last for each pair, so after the loop the stream ends right
			// after the final value, ready for whatever the caller chains next.
			Marshal(p.Value);
		}
		return this;
	}

}

}
