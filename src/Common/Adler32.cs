/*
 * Computes Adler-32 checksums over part of a byte array, and splits a 32-bit value into four bytes
 * in either byte order. The checksum and the byte helpers share no state, so either can be used on
 * its own, for example to write a checksum out in big-endian form.
 */
using System;
using System.Linq;

namespace AccompanyPC.Common
{
    /// <summary>
    /// Adler32 checksum class
    /// </summary>
    public class Adler32
    {
        /// <summary>
        /// The largest prime below 65536, which the Adler-32 standard uses as the modulus for both
        /// running sums.
        /// </summary>
        private const uint ADLER_BASE = 65521;

        // Each call checksums its own bytes: a starts at 1 and b at 0.
        public static uint ComputeHash(byte[] bytesArray, int byteStart, int bytesToRead)
        {
            {
                uint adler_a = 1;
                uint adler_b = 0;

                // With zero bytes to read, the loop is skipped and the result is 1, since b is 0
                // and a is 1.
                while (bytesToRead > 0)
                {
                    // Reducing only once per block of at most 3800 bytes keeps b within uint range
                    // until the modulo is applied.
                    int readCount = (bytesToRead > 3800) ? 3800 : bytesToRead;

                    bytesToRead -= readCount;
                    while (--readCount >= 0)
                    {
                        adler_a += (uint)(bytesArray[byteStart++] & 0xFF);
                        adler_b += adler_a;
                    }
                    adler_a %= ADLER_BASE;
                    adler_b %= ADLER_BASE;
                }
                // Example: the single byte 0x61 gives a = 1 + 97 = 98 and b = 98, so the result is
                // 0x00620062.
                return (adler_b << 16) | adler_a;
            }

        }

        #region "Byte Order - Conversion 4 Bytes to UInt32 and back"
        /// <summary>
        /// Returns an 4 byte array in LSB order (INTEL)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static byte[] GetBytesLSB(uint value)
        {
            byte[] bytes = new byte[4];

            // Example: 0x12345678 yields the bytes 78 56 34 12, while GetBytesMSB below yields 12
            // 34 56 78.
            bytes[0] = (byte)(value);
            bytes[1] = (byte)(value >> 8);
            bytes[2] = (byte)(value >> 16);
            bytes[3] = (byte)(value >> 24);

            return bytes;
        }
        internal static byte[] GetBytesMSB(uint value)
        {
            byte[] bytes = new byte[4];

            bytes[3] = (byte)(value);
            bytes[2] = (byte)(value >> 8);
            bytes[1] = (byte)(value >> 16);
            bytes[0] = (byte)(value >> 24);

            return bytes;
        }

        #endregion
    }
}
