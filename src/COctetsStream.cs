/*
 * Serializes typed values into a growable byte buffer and reads them back through a forward-moving
 * read cursor. Writes append to the wrapped COctets buffer. Reads copy bytes from the cursor
 * position and advance it, but do not remove those bytes, so Clear or SetCurReadPos is needed to
 * move the cursor back. Fixed-size integers are written little-endian byte by byte through a
 * reusable scratch array. Counts and string lengths use a variable-length prefix of one, two, four
 * or five bytes. Lists, sets, dictionaries and strings are written as that prefix followed by
 * their elements, or key then value per entry, in enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OBBENOR
{
    public partial class COctetsStream
    {
        public const UInt32 VersionFlag = 0xDEADC0DE;

        /// <summary>
        /// Offset of the next byte to read. PopFront advances it only when all requested bytes lie
        /// below Size(), Clear resets it to zero, and SetCurReadPos moves it.
        /// </summary>
        private UInt32 m_dwCurReadPos;
        /// <summary>
        /// Computed once in the constructor. When true, the compact-integer encode and decode paths
        /// swap bytes so that two- and four-byte compact values are stored most significant byte
        /// first.
        /// </summary>
        private bool m_bLitterEndianMachine;
        private COctets m_oOctets = new COctets();
        /// <summary>
        /// Scratch buffer that every typed _PopFront fills from index 0 before converting. Ten
        /// bytes covers the largest fixed read of eight.
        /// </summary>
        byte[] sm_PopFrontBuf = new byte[10];

        public COctetsStream()
        {
            m_dwCurReadPos = 0;
            // Must run before any compact read or write, because those paths branch on this flag.
            m_bLitterEndianMachine = _IsLitterEndian();
        }

        public byte[] Data() { return m_oOctets.Data(); }
        public void Reserve(UInt32 dwSize) { m_oOctets.Reserve(dwSize); }
        public void Assign(byte[] pBeg, UInt32 dwLen) { m_oOctets.Assign(pBeg, dwLen); }
        public bool Copy(UInt32 dwPos, byte[] pBeg, UInt32 dwLen) { return m_oOctets.Copy(dwPos, pBeg, dwLen); }
        public UInt32 Size() { return m_oOctets.Size(); }
        public void Resize(UInt32 dwSize) { m_oOctets.Resize(dwSize); }
        public UInt32 Capacity() { return m_oOctets.Capacity(); }
        /// <summary>
        /// Resets the cursor together with the data so that a cleared stream reads as empty (eos()
        /// is true).
        /// </summary>
        public void Clear()
        {
            m_dwCurReadPos = 0;
            m_oOctets.Clear();
        }
        /// <summary>
        /// Erase, Insert, Resize and Assign change only the buffer. The read cursor stays at its
        /// old numeric offset.
        /// </summary>
        public bool Erase(UInt32 dwPos, UInt32 dwLen) { return m_oOctets.Erase(dwPos, dwLen); }

        /// <summary>
        /// Pushes the whole array. The int and UInt32 overloads below push the first dwLen bytes,
        /// starting at index 0.
        /// </summary>
        public bool PushBack(byte[] pBeg) { return PushBack(pBeg, (UInt32)pBeg.Length); }
        public bool PushBack(byte[] pBeg, int dwLen) { return PushBack(pBeg, (UInt32)dwLen); }
        public bool PushBack(byte[] pBeg, UInt32 dwLen) { return PushBack(pBeg, 0, dwLen); }
        public bool PushBack(byte[] pBeg, UInt32 nIndex, UInt32 dwLen) { return m_oOctets.PushBack(pBeg, nIndex, dwLen); }
        public bool Insert(UInt32 dwPos, byte[] pBeg, UInt32 dwLen) { return m_oOctets.Insert(dwPos, pBeg, dwLen); }

        public bool PopFront(byte[] pDest, int dwLen) { return PopFront(pDest, (UInt32)dwLen); }
        /// <summary>
        /// Copies dwLen bytes from the cursor into pDest at index 0 and advances the cursor. If
        /// fewer than dwLen bytes remain, it returns false and moves nothing. For example, with
        /// Size 10 and the cursor at 8, a request for 2 succeeds and one for 3 fails.
        /// </summary>
        public bool PopFront(byte[] pDest, UInt32 dwLen)
        {
            if (m_dwCurReadPos + dwLen > m_oOctets.Size())
            {
                return false;
            }
            Array.Copy(m_oOctets.Data(), (long)m_dwCurReadPos, pDest, 0L, (long)dwLen);
            m_dwCurReadPos += dwLen;
            return true;
        }

        /// <summary>
        /// Accepts only offsets strictly below Size(). With 10 bytes, 0 through 9 are accepted,
        /// while 10 (the end position) and any offset on an empty stream return false and leave the
        /// cursor unchanged.
        /// </summary>
        public bool SetCurReadPos(UInt32 dwPos)
        {
            if (dwPos >= m_oOctets.Size())
            {
                return false;
            }
            m_dwCurReadPos = dwPos;
            return true;
        }
        public UInt32 GetCurReadPos() { return m_dwCurReadPos; }
        /// <summary>
        /// Also true on a fresh or cleared stream, where both values are zero.
        /// </summary>
        public bool eos() { return m_dwCurReadPos == m_oOctets.Size(); }

        public UInt32 UserDefineFlag { get; set; }

        /// <summary>
        /// Each typed append converts the value into the scratch bytes and pushes the type's exact
        /// width (1, 2, 4 or 8 bytes). It returns this so that calls can be chained.
        /// </summary>
        COctetsStream _PushBack(bool Value) { PushBack(BitConverter_GetBytes(Value), 1); return this; }
        COctetsStream _PushBack(sbyte Value) { PushBack(BitConverter_GetBytes(Value), 1); return this; }
        COctetsStream _PushBack(byte Value) { PushBack(BitConverter_GetBytes(Value), 1); return this; }
        COctetsStream _PushBack(Int16 Value) { PushBack(BitConverter_GetBytes(Value), 2); return this; }
        COctetsStream _PushBack(Int32 Value) { PushBack(BitConverter_GetBytes(Value), 4); return this; }
        COctetsStream _PushBack(Int64 Value) { PushBack(BitConverter_GetBytes(Value), 8); return this; }
        COctetsStream _PushBack(UInt16 Value) { PushBack(BitConverter_GetBytes(Value), 2); return this; }
        COctetsStream _PushBack(UInt32 Value) { PushBack(BitConverter_GetBytes(Value), 4); return this; }
        COctetsStream _PushBack(UInt64 Value) { PushBack(BitConverter_GetBytes(Value), 8); return this; }
        COctetsStream _PushBack(float Value) { PushBack(BitConverter_GetBytes(Value), 4); return this; }
        COctetsStream _PushBack(double Value) { PushBack(BitConverter_GetBytes(Value), 8); return this; }



        /// <summary>
        /// Checks, without moving the cursor, whether dwCount compact values can be read in a row.
        /// It walks a local copy of the position and uses the same tag rules as
        /// PopFrontCompactUint32. It returns false as soon as a value would start at the end or its
        /// full width would run past Size(). A count of zero is always satisfiable.
        /// </summary>
        public bool CanPopFrontCompactUint32(UInt32 dwCount = 1)
        {
            if (dwCount == 0)
            {
                return true;
            }

            UInt32 dwPos = m_dwCurReadPos;
            UInt32 i = 0;
            for (i = 0; i < dwCount; ++i)
            {
                if (dwPos == m_oOctets.Size())
                {
                    return false;
                }

                // The top three bits of the first byte select the width. For example, 0x7F gives
                // tag 0x60 (1 byte), 0x92 gives 0x80 (2 bytes), 0xC1 gives 0xC0 (4 bytes), and
                // 0xE0 marks a 5-byte value.
                switch (Data()[dwPos] & 0xE0)
                {
                    // Five bytes: the 0xE0 marker plus a raw four-byte value.
                    case 0xE0:
                        {
                            if (m_oOctets.Size() - dwPos < 5)
                            {
                                return false;
                            }
                            dwPos += 5;
                        }
                        break;
                    case 0xC0:
                        {
                            if (m_oOctets.Size() - dwPos < 4)
                            {
                                return false;
                            }
                            dwPos += 4;
                        }
                        break;
                    case 0x80:
                    // First bytes 0x80 through 0xBF both fall here, because the two-byte form only
                    // forces the top bit and leaves bit 0x20 to the payload.
                    case 0xA0:
                        {
                            if (m_oOctets.Size() - dwPos < 2)
                            {
                                return false;
                            }
                            dwPos += 2;
                        }
                        break;
                    default:
                        {
                            dwPos += 1;
                        }
                        break;
                }
            }

            return true;
        }
        /// <summary>
        /// Convenience form that returns the decoded value. It throws when no byte is left, just
        /// like the ref overload.
        /// </summary>
        public UInt32 PopFrontCompactUint32()
        {
            UInt32 dwVal = 0;
            PopFrontCompactUint32(ref dwVal);
            return dwVal;
        }
        /// <summary>
        /// Decodes one compact value at the cursor and advances past it. An empty remainder throws
        /// at once. A truncated multi-byte value throws from the underlying _PopFront. Calling
        /// CanPopFrontCompactUint32 first avoids both exceptions.
        /// </summary>
        public COctetsStream PopFrontCompactUint32(ref UInt32 val)
        {
            val = 0;
            if (m_dwCurReadPos == m_oOctets.Size())
            {
                throw new Exception("Uncompact_unit32, no more data\n");
            }
            // Peeks at the first byte without consuming it. The multi-byte cases below then
            // re-read it as part of the whole value.
            byte mask = Data()[m_dwCurReadPos];
            byte tmp = 0;
            byte _out = 0;
            int compactTag = mask & 0xE0;
            switch (compactTag)
            {
                // The marker byte is popped into tmp and discarded. If fewer than four bytes
                // follow it, the marker has already been consumed when the second pop throws. The
                // four value bytes are then read directly, with no byte swap, matching how
                // PushBackCompactUint32 writes them.
                case 0xE0:
                    _PopFront(ref tmp);
                    _PopFront(ref val);
                    return this;
                case 0xC0:
                    _PopFront(ref val);
                    // The bytes were stored most significant first, so on a little-endian machine
                    // they are reversed back.
                    if (m_bLitterEndianMachine)
                    {
                        val = _InvertByte(val);
                    }
                    // Clears the two top marker bits. For example, bytes C1 23 45 67 read as
                    // 0x674523C1, invert to 0xC1234567 and mask to 0x01234567. The third tag bit
                    // is already zero for any value the encoder puts in this form.
                    val = val & 0x3FFFFFFF;
                    return this;
                case 0x80:
                case 0xA0:
                    UInt16 wVal = 0;
                    _PopFront(ref wVal);
                    if (m_bLitterEndianMachine)
                    {
                        wVal = _InvertByte(wVal);
                    }
                    // Clears only the top marker bit. For example, bytes 92 34 read as 0x3492,
                    // invert to 0x9234 and mask to 0x1234 (4660).
                    wVal = (UInt16)(wVal & ~0x8000);
                    val = wVal;

                    return this;
                default:
                    // Tags 0x00 through 0x60 mean a first byte below 0x80, which is itself the
                    // value.
                    _out = 0;
                    _PopFront(ref _out);
                    val = _out;

                    return this;
            }

        }
        /// <summary>
        /// Chooses the shortest form by range. Below 0x80 it writes 1 byte as is. Below 0x4000 it
        /// writes 2 bytes with the top bit set. Below 0x20000000 it writes 4 bytes with the top two
        /// bits set. Anything larger gets a 0xE0 marker plus 4 little-endian bytes. The multi-byte
        /// forms are written most significant byte first, so the first byte carries the tag that
        /// the decoder switches on.
        /// </summary>
        public COctetsStream PushBackCompactUint32(UInt32 dwVal)
        {
            if (dwVal < 0x80)
            {
                return _PushBack((byte)dwVal);
            }
            else if (dwVal < 0x4000)
            {
                // For example, 300 (0x012C) becomes 0x812C and is written as 81 2C.
                UInt16 wVal = (UInt16)(dwVal | 0x8000);
                if (m_bLitterEndianMachine)
                {
                    wVal = _InvertByte(wVal);
                }
                return _PushBack(wVal);
            }
            else if (dwVal < 0x20000000)
            {
                // For example, 0x4000 becomes 0xC0004000 and is written as C0 00 40 00.
                UInt32 tmp = dwVal | 0xC0000000;
                if (m_bLitterEndianMachine)
                {
                    tmp = _InvertByte(tmp);
                }
                return _PushBack(tmp);
            }
            else
            {
                // For example, 0x20000000 is written as E0 00 00 00 20. The value bytes keep
                // little-endian order.
                _PushBack((byte)0xE0);
                return _PushBack(dwVal);
            }

        }

        /// <summary>
        /// Each typed pop reads the type's exact width into the scratch buffer or throws. On
        /// failure the cursor is not moved. For bool, BitConverter.ToBoolean treats any nonzero
        /// byte as true.
        /// </summary>
        COctetsStream _PopFront(ref bool val)
        {
            if (!PopFront(sm_PopFrontBuf, 1))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more bool data\n");
            }
            val = BitConverter.ToBoolean(sm_PopFrontBuf, 0);
            return this;
        }
        COctetsStream _PopFront(ref sbyte val)
        {
            if (!PopFront(sm_PopFrontBuf, 1))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more sbyte data\n");
            }
            val = (sbyte)sm_PopFrontBuf[0];
            return this;
        }
        COctetsStream _PopFront(ref byte val)
        {
            if (!PopFront(sm_PopFrontBuf, 1))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more byte data\n");
            }
            val = sm_PopFrontBuf[0];
            return this;
        }
        /// <summary>
        /// Multi-byte pops decode with BitConverter in the machine's byte order, while the matching
        /// writes lay bytes out low byte first.
        /// </summary>
        COctetsStream _PopFront(ref UInt16 val)
        {
            if (!PopFront(sm_PopFrontBuf, 2))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more UInt16 data\n");
            }
            val = BitConverter.ToUInt16(sm_PopFrontBuf, 0);
            return this;
        }
        COctetsStream _PopFront(ref Int16 val)
        {
            if (!PopFront(sm_PopFrontBuf, 2))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more Int16 data\n");
            }
            val = BitConverter.ToInt16(sm_PopFrontBuf, 0);
            return this;
        }
        COctetsStream _PopFront(ref UInt32 val)
        {
            if (!PopFront(sm_PopFrontBuf, 4))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more UInt32 data\n");
            }
            val = BitConverter.ToUInt32(sm_PopFrontBuf, 0);
            return this;
        }
        COctetsStream _PopFront(ref Int32 val)
        {
            if (!PopFront(sm_PopFrontBuf, 4))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more Int32 data\n");
            }
            val = BitConverter.ToInt32(sm_PopFrontBuf, 0);
            return this;
        }
        COctetsStream _PopFront(ref UInt64 val)
        {
            if (!PopFront(sm_PopFrontBuf, 8))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more UInt64 data\n");
            }
            val = BitConverter.ToUInt64(sm_PopFrontBuf, 0);
            return this;
        }
        COctetsStream _PopFront(ref Int64 val)
        {
            if (!PopFront(sm_PopFrontBuf, 8))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more Int64 data\n");
            }
            val = BitConverter.ToInt64(sm_PopFrontBuf, 0);
            return this;
        }
        COctetsStream _PopFront(ref float val)
        {
            if (!PopFront(sm_PopFrontBuf, 4))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more float data\n");
            }
            val = BitConverter.ToSingle(sm_PopFrontBuf, 0);
            return this;
        }
        COctetsStream _PopFront(ref double val)
        {
            if (!PopFront(sm_PopFrontBuf, 8))
            {
                throw new Exception("OctetsStream::_popfront1, can't pop any more double data\n");
            }
            val = BitConverter.ToDouble(sm_PopFrontBuf, 0);
            return this;
        }

        // we assume value in memory is in little-endian (Intel-cpu ...)
        byte[] sm_Buf = new byte[10];
        /// <summary>
        /// Every integral overload writes into the shared sm_Buf and returns that same array, so
        /// the caller must use the bytes before the next conversion overwrites them. For bool, true
        /// becomes 1 and false becomes 0.
        /// </summary>
        byte[] BitConverter_GetBytes(bool var)
        {
            sm_Buf[0] = (byte)(var ? 1 : 0);
            return sm_Buf;
        }
        byte[] BitConverter_GetBytes(sbyte var)
        {
            sm_Buf[0] = (byte)(var);
            return sm_Buf;
        }
        byte[] BitConverter_GetBytes(byte var)
        {
            sm_Buf[0] = (byte)(var);
            return sm_Buf;
        }
        /// <summary>
        /// Low byte first. For example, 0x1234 becomes 34 12 in sm_Buf[0..1].
        /// </summary>
        byte[] BitConverter_GetBytes(UInt16 var)
        {
            sm_Buf[0] = (byte)(var & 0xFF);
            sm_Buf[1] = (byte)((var >> 8) & 0xFF);
            return sm_Buf;
        }
        /// <summary>
        /// The cast keeps the bit pattern, so -1 becomes FF FF. The Int32 and Int64 overloads below
        /// work the same way.
        /// </summary>
        byte[] BitConverter_GetBytes(Int16 var)
        {
            return BitConverter_GetBytes((UInt16)var);
        }
        /// <summary>
        /// Fills four bytes from lowest to highest. For example, 0x01020304 becomes 04 03 02 01.
        /// </summary>
        byte[] BitConverter_GetBytes(UInt32 var)
        {
            sm_Buf[0] = (byte)((var >> 0) & 0xFF);
            sm_Buf[1] = (byte)((var >> 8) & 0xFF);
            sm_Buf[2] = (byte)((var >> 16) & 0xFF);
            sm_Buf[3] = (byte)((var >> 24) & 0xFF);
            return sm_Buf;
        }
        byte[] BitConverter_GetBytes(Int32 var)
        {
            return BitConverter_GetBytes((UInt32)var);
        }
        /// <summary>
        /// Same scheme over eight bytes, with shifts from 0 to 56.
        /// </summary>
        byte[] BitConverter_GetBytes(UInt64 var)
        {
            sm_Buf[0] = (byte)((var >> 0) & 0xFF);
            sm_Buf[1] = (byte)((var >> 8) & 0xFF);
            sm_Buf[2] = (byte)((var >> 16) & 0xFF);
            sm_Buf[3] = (byte)((var >> 24) & 0xFF);
            sm_Buf[4] = (byte)((var >> 32) & 0xFF);
            sm_Buf[5] = (byte)((var >> 40) & 0xFF);
            sm_Buf[6] = (byte)((var >> 48) & 0xFF);
            sm_Buf[7] = (byte)((var >> 56) & 0xFF);
            return sm_Buf;
        }
        byte[] BitConverter_GetBytes(Int64 var)
        {
            return BitConverter_GetBytes((UInt64)var);
        }
        /// <summary>
        /// Floating-point values go through BitConverter.GetBytes, which returns a new array in the
        /// machine's byte order rather than sm_Buf.
        /// </summary>
        byte[] BitConverter_GetBytes(float var)
        {
            return BitConverter.GetBytes(var);
        }
        byte[] BitConverter_GetBytes(double var)
        {
            return BitConverter.GetBytes(var);
        }




        /// <summary>
        /// Appends the first dwLen bytes of pDest and returns this for chaining.
        /// </summary>
        COctetsStream _PushBack(byte[] pDest, UInt32 dwLen)
        {
            PushBack(pDest, dwLen);
            return this;
        }

        /// <summary>
        /// Throwing counterpart of PopFront, for readers that chain calls instead of checking a
        /// bool.
        /// </summary>
        COctetsStream _PopFront(byte[] pDest, UInt32 dwLen)
        {
            if (!PopFront(pDest, dwLen))
            {
                throw new Exception("OctetsStream::_popfront2, can't pop any more data\n");
            }
            return this;
        }
        //是否是小尾(小端)机器
        private bool _IsLitterEndian()
        {
            // 258 is 0x0102. The check is true when the low byte 2 comes out ahead of the high
            // byte 1.
            ushort wVal = 258;
            byte[] data = BitConverter_GetBytes((ushort)wVal);
            if (data[0] == 2 && data[1] == 1)
            {
                // 1  2 ==> 2  1；  是小尾机器
                return true;
            }
            return false;
        }
        /// <summary>
        /// Converts to bytes low byte first, swaps them, and reads them back with BitConverter. For
        /// example, on a little-endian machine 0x9234 becomes bytes 34 92, then 92 34, and reads as
        /// 0x3492. This also rewrites sm_Buf.
        /// </summary>
        ushort _InvertByte(UInt16 wVal)
        {
            byte[] data = BitConverter_GetBytes(wVal);
            byte tmp = data[0];
            data[0] = data[1];
            data[1] = tmp;
            wVal = BitConverter.ToUInt16(data, 0);
            return wVal;
        }
        /// <summary>
        /// Reverses all four bytes in the same way, swapping outer and inner pairs. For example,
        /// 0xC1234567 becomes 0x674523C1 on a little-endian machine.
        /// </summary>
        uint _InvertByte(UInt32 dwVal)
        {
            byte[] data = BitConverter_GetBytes(dwVal);
            byte tmp = data[0];
            data[0] = data[3];
            data[3] = tmp;
            tmp = data[1];
            data[1] = data[2];
            data[2] = tmp;
            dwVal = BitConverter.ToUInt32(data, 0);
            return dwVal;
        }




        /// <summary>
        /// Overwrites bytes at dwPos with the same fixed-width layout used by Marshal, so a
        /// placeholder written earlier can be filled in later. The read cursor is not touched. The
        /// result comes from COctets.Set.
        /// </summary>
        public bool Set(UInt32 dwPos, bool Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 1); }
        public bool Set(UInt32 dwPos, sbyte Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 1); }
        public bool Set(UInt32 dwPos, byte Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 1); }
        public bool Set(UInt32 dwPos, Int16 Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 2); }
        public bool Set(UInt32 dwPos, Int32 Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 4); }
        public bool Set(UInt32 dwPos, Int64 Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 8); }
        public bool Set(UInt32 dwPos, UInt16 Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 2); }
        public bool Set(UInt32 dwPos, UInt32 Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 4); }
        public bool Set(UInt32 dwPos, UInt64 Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 8); }
        public bool Set(UInt32 dwPos, float Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 4); }
        public bool Set(UInt32 dwPos, double Val) { return m_oOctets.Set(dwPos, BitConverter_GetBytes(Val), 8); }




        /// <summary>
        /// Fixed-size writes. Each value occupies exactly its type's width, with no tag or length
        /// prefix.
        /// </summary>
        public COctetsStream Marshal(bool val) { return _PushBack(val); }
        public COctetsStream Marshal(sbyte val) { return _PushBack(val); }
        public COctetsStream Marshal(byte val) { return _PushBack(val); }
        public COctetsStream Marshal(Int16 val) { return _PushBack(val); }
        public COctetsStream Marshal(Int32 val) { return _PushBack(val); }
        public COctetsStream Marshal(Int64 val) { return _PushBack(val); }
        public COctetsStream Marshal(UInt16 val) { return _PushBack(val); }
        public COctetsStream Marshal(UInt32 val) { return _PushBack(val); }
        public COctetsStream Marshal(UInt64 val) { return _PushBack(val); }
        public COctetsStream Marshal(float val) { return _PushBack(val); }
        public COctetsStream Marshal(double val) { return _PushBack(val); }

        /// <summary>
        /// Delegates to the object's own Marshal and returns whatever that implementation returns.
        /// </summary>
        public COctetsStream Marshal(IMarshallable val) { return val.Marshal(this); }

        /// <summary>
        /// Writes the UTF-8 byte count as a compact prefix, then the raw bytes. For example,
        /// "héllo" is 6 bytes, so it is written as 06 followed by those 6 bytes. The prefix counts
        /// bytes, not characters.
        /// </summary>
        public COctetsStream Marshal(string val)
        {
            var r = Encoding.UTF8.GetBytes(val);
            PushBackCompactUint32((uint)r.Length);
            m_oOctets.PushBack(r);
            return this;
        }



        /// <summary>
        /// Named forms of the same writes, for callers that select by method name rather than
        /// overload.
        /// </summary>
        public COctetsStream MarshalBoolean(bool val) { return _PushBack(val); }
        public COctetsStream MarshalSByte(sbyte val) { return _PushBack(val); }
        public COctetsStream MarshalByte(byte val) { return _PushBack(val); }
        public COctetsStream MarshalInt16(Int16 val) { return _PushBack(val); }
        public COctetsStream MarshalInt32(Int32 val) { return _PushBack(val); }
        public COctetsStream MarshalInt64(Int64 val) { return _PushBack(val); }
        public COctetsStream MarshalUInt16(UInt16 val) { return _PushBack(val); }
        public COctetsStream MarshalUInt32(UInt32 val) { return _PushBack(val); }
        public COctetsStream MarshalUInt64(UInt64 val) { return _PushBack(val); }
        public COctetsStream MarshalSingle(float val) { return _PushBack(val); }
        public COctetsStream MarshalDouble(double val) { return _PushBack(val); }
        public COctetsStream MarshalIMarshallable(IMarshallable val) { return val.Marshal(this); }
        public COctetsStream MarshalString(string val) { return Marshal(val); }

        /// <summary>
        /// Each list is written as a compact element count, then every element through the matching
        /// scalar, string or IMarshallable Marshal, in list order. An empty list writes only the
        /// single byte 00.
        /// </summary>
        public COctetsStream Marshal(List<bool> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<sbyte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<byte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<Int16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<Int32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<Int64> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<UInt16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<UInt32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<UInt64> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<float> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<double> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        /// <summary>
        /// The constraint routes each element to Marshal(IMarshallable), so each element writes
        /// itself into this stream.
        /// </summary>
        public COctetsStream Marshal<T>(List<T> val) where T : IMarshallable { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(List<string> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }



        /// <summary>
        /// Same count-then-elements layout as the list forms, with elements in HashSet enumeration
        /// order.
        /// </summary>
        public COctetsStream Marshal(HashSet<bool> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<sbyte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<byte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<Int16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<Int32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<Int64> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<UInt16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<UInt32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<UInt64> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<float> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<double> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal<T>(HashSet<T> val) where T : IMarshallable { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(HashSet<string> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }


        /// <summary>
        /// Same layout, with elements in the set's sorted order.
        /// </summary>
        public COctetsStream Marshal(SortedSet<bool> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<sbyte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<byte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<Int16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<Int32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<Int64> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<UInt16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<UInt32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<UInt64> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<float> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<double> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal<T>(SortedSet<T> val) where T : IMarshallable { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }
        public COctetsStream Marshal(SortedSet<string> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item); } return this; }


        /// <summary>
        /// Each dictionary is written as a compact entry count, then each entry's key followed by
        /// its value, in dictionary enumeration order. Keys and values use the matching
        /// single-value Marshal overload, so a bool key takes one byte.
        /// </summary>
        public COctetsStream Marshal(Dictionary<bool, bool> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, sbyte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, byte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, Int16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, Int32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, Int64> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, UInt16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, UInt32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, UInt64> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, float> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, double> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal<T>(Dictionary<bool, T> val) where T : IMarshallable { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<bool, string> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }


        /// <summary>
        /// Same entry layout for sbyte keys, with each key written as one byte before its value.
        /// </summary>
        public COctetsStream Marshal(Dictionary<sbyte, bool> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<sbyte, sbyte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<sbyte, byte> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<sbyte, Int16> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
        public COctetsStream Marshal(Dictionary<sbyte, Int32> val) { PushBackCompactUint32((uint)val.Count); foreach (var item in val) { Marshal(item.Key); Marshal(item.Value); } return this; }
    }
}
