/*
 * An RC4-style stream cipher. SetParameter mixes the key into a 256-byte permutation and resets
 * both indices. Each Update overload checks its range, wraps it in an ArraySlice, and XORs every
 * byte in place with the next keystream byte. The indices carry over between calls, so successive
 * Updates continue one stream. SetParameter must run before Update, and running the same key over
 * the data again restores it.
 */
using System;

namespace OBBENOR
{
    public class ARCFourSecurity : CSecurity
    {
        /// <summary>
        /// Both indices persist across Update calls and wrap modulo 256 through byte arithmetic.
        /// </summary>
        private byte index1, index2;
        private byte[] perm = new byte[256];

        public ARCFourSecurity()
        {

        }
        public override void SetParameter(COctets param)
        {
            // An empty key returns early and keeps the previous permutation and indices; it would
            // otherwise reach i % 0 below.
            if (param.Size() <= 0)
            {
                return;
            }

            const uint N = 256;
            byte[] pKey = param.Begin();
            uint dwKeyLen = (uint)param.Size();

            byte j = 0;
            for (UInt32 i = 0; i < N; ++i)
            {
                perm[i] = (byte)(i);
            }

            for (UInt32 i = 0; i < N; ++i)
            {
                // j wraps modulo 256, and the key repeats cyclically, e.g. with a 5-byte key, i =
                // 8 uses pKey[3].
                j += (byte)(perm[i] + pKey[i % dwKeyLen]);
                byte tmp = perm[i]; perm[i] = perm[j]; perm[j] = tmp;
            }

            // Zeroing the indices restarts the keystream from its first byte for the new key.
            index2 = index1 = 0;
        }

        public override void Update(byte[] pData, uint dwBeginIndex, uint dwLen)
        {
            if (pData == null)
            {
                return;
            }

            // An out-of-range request returns without touching the data.
            if (dwBeginIndex + dwLen > pData.Length)
            {
                return;
            }

            Update(new ArraySlice<byte>(pData, (int)dwBeginIndex, (int)dwLen));
        }

        public override void Update(byte[] pData, uint dwLen)
        {
            Update(pData, 0, dwLen);
        }

        public override void Update(ArraySlice<byte> slice)
        {
            if (slice.Count == 0)
            {
                return;
            }

            int nCurPos = 0;
            byte i;
            byte j;
            for (uint count = 0; count < slice.Count; ++count)
            {
                // index1 is pre-incremented, so the first byte after a reset uses perm[1], and 255
                // wraps to 0.
                i = perm[++index1];
                index2 += i;
                j = perm[index2];

                //交换 
                perm[index2] = i;
                perm[index1] = j;

                // The keystream byte sits at (i + j) mod 256, read after the swap.
                slice[nCurPos++] ^= (perm[(byte)(i + j)]);
            }
        }
    }
}
