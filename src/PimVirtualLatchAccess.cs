/*
 * Keeps a latch's contents as a little-endian byte array in memory and lets callers read and write
 * it as a whole number (ulong, UInt32, int), as arrays of bytes or 16-, 32- or 64-bit words, or as
 * a slice starting at a byte offset. Every writer first checks the inherited m_Lock flag; a locked
 * latch reports success but stays unchanged. Whole-number writes clear the array and then fill its
 * low bytes, while array writes overwrite only the bytes they cover. SetMask and LazySetMask are
 * built on the UInt32 Get and Set pair.
 */
using System;
using System.Linq;
using Agilent.ObtPhysics;


namespace Agilent.ObtPhysics
{
    public class PimVirtualLatchAccess : LatchBase
    {
        /// <summary>
        /// Backing store for the latch value, sized to m_NumberOfBytes; byte 0 is the least
        /// significant byte, both in the shift-based reads and writes and, on a little-endian
        /// platform, in the Buffer.BlockCopy paths.
        /// </summary>
        protected byte[]    m_ValueArray = null;

        public PimVirtualLatchAccess(LatchDef ld) : base(ld)
        {
            // Every byte starts as 0xFF, so until the first Set a 2-byte latch reads back as
            // 0xFFFF through Value.
            m_ValueArray = new byte[m_NumberOfBytes];
            for (int i = 0; i < m_NumberOfBytes; i++)
            {
                m_ValueArray[i] = 0xFF;
            }
        }
        /// <summary>
        /// Read-only view built from the first 8 bytes through Get(ref UInt64); a latch shorter
        /// than 8 bytes leaves the upper bytes of the result zero.
        /// </summary>
        public override ulong Value
        {
            get
            {
                ulong     value = 0;
                Get(ref value);
                return value; 
            }
        }
        /// <summary>
        /// Stores the low bytes of value into the array and zeroes the rest; returns false only
        /// when the array is null.
        /// </summary>
        public override bool Set(ulong value)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                // At most 8 bytes fit in a ulong, so a longer array keeps zeros past byte 7.
                int       copyLen = Math.Min(m_ValueArray.Length, 8);

                for (int i = 0; i < m_ValueArray.Length; i++ )
                    m_ValueArray[i] = 0;

                // A width that is not a whole number of bytes gets its unused top bits cleared,
                // e.g. SizeInBits 12 gives mask 0xFFF, so 0x1234 becomes 0x234 and a 2-byte array
                // holds [0x34, 0x02].
                if ((m_LatchDef.SizeInBits % 8) != 0)
                {
                    // The 64-bit check avoids shifting by the full width.
                    ulong maskValue = m_LatchDef.SizeInBits < 64 ? (1UL<<m_LatchDef.SizeInBits)-1 : UInt64.MaxValue;
                    value &= maskValue;
                }

                for (int i = 0; i < copyLen; i++)
                {
                    byte    t = (byte)((value >> i*8) & 0xFF);
                    m_ValueArray[i] = t;
                }

                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Whole-array copy from 64-bit words; bytes beyond what the buffer supplies keep their old
        /// contents.
        /// </summary>
        public override bool Set(ulong[] buffer)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                // Number of words needed to cover the array, rounded up: a 10-byte array needs 2
                // words, then it is capped by the buffer length.
                int     copyLen = m_ValueArray.Length/8;
                if (m_ValueArray.Length%8 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, buffer.Length);

                // The byte count is cut back to the array length, so with 2 words for a 10-byte
                // array only 10 bytes move; a 1-word buffer moves 8.
                Buffer.BlockCopy(buffer, 0, m_ValueArray, 0, Math.Min(copyLen * 8, m_ValueArray.Length));
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Mirror of Set(ulong[]): fills the buffer's leading words from the array; a trailing
        /// partial word gets only the array's remaining bytes, and its other bytes keep whatever
        /// the buffer held.
        /// </summary>
        public override bool Get(ulong[] buffer)
        {
            if (m_ValueArray != null)
            {
                int     copyLen = m_ValueArray.Length/8;
                if (m_ValueArray.Length%8 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, buffer.Length);

                Buffer.BlockCopy(m_ValueArray, 0, buffer, 0, Math.Min(copyLen * 8, m_ValueArray.Length));
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Same scheme as Set(ulong) but only up to 4 bytes are written; the whole array is still
        /// zeroed first.
        /// </summary>
        public bool Set(UInt32 value)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                int       copyLen = Math.Min(m_ValueArray.Length, 4);

                for (int i = 0; i < m_ValueArray.Length; i++ )
                    m_ValueArray[i] = 0;

                if ((m_LatchDef.SizeInBits % 8) != 0)
                {
                    // For SizeInBits 20 the mask is 0xFFFFF; 32 or more leaves the value unmasked.
                    UInt32 maskValue = m_LatchDef.SizeInBits < 32 ? (UInt32)((1<<m_LatchDef.SizeInBits)-1) : UInt32.MaxValue;
                    value &= maskValue;
                }

                for (int i = 0; i < copyLen; i++)
                {
                    byte    t = (byte)((value >> i*8) & 0xFF);
                    m_ValueArray[i] = t;
                }

                return true;
            }
   
            return false;
        }

        /// <summary>
        /// Signed variant; the bytes written are the two's-complement bytes of value, so -1 with a
        /// 4-byte array stores four 0xFF bytes.
        /// </summary>
        public bool Set(int value)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                int       copyLen = Math.Min(m_ValueArray.Length, 4);

                for (int i = 0; i < m_ValueArray.Length; i++ )
                    m_ValueArray[i] = 0;

                if ((m_LatchDef.SizeInBits % 8) != 0)
                {
                    // Widths of 32 bits or more use -1, which keeps every bit.
                    int maskValue = m_LatchDef.SizeInBits < 32 ? (1<<m_LatchDef.SizeInBits)-1 : -1;
                    value &= maskValue;

                }

                for (int i = 0; i < copyLen; i++)
                {
                    byte    t = (byte)((value >> i*8) & 0xFF);
                    m_ValueArray[i] = t;
                }

                return true;
            }
   
            return false;
        }

        /// <summary>
        /// Writes up to count bytes starting at byte targetStartPos; the length is the smaller of
        /// count and the bytes left after the offset.
        /// </summary>
        public bool Set(int count, byte[] buffer, uint targetStartPos)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                // The difference is computed as long because targetStartPos is unsigned, e.g.
                // length 8, offset 6, count 4 gives 2 bytes.
                long     copyLen = Math.Min(m_ValueArray.Length - targetStartPos, count);

                for (uint i = targetStartPos; i < targetStartPos + copyLen; i++ )
                    m_ValueArray[i] = 0;

                Buffer.BlockCopy(buffer, 0, m_ValueArray, (int)targetStartPos, (int)copyLen);
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Offset write from 16-bit words: with a 5-byte array and offset 2, 3 bytes remain, which
        /// rounds up to 2 words; with count 4 the copy is min(2*2, 3) = 3 bytes, so the second word
        /// contributes only its low byte.
        /// </summary>
        public bool Set(int count, UInt16[] buffer, uint targetStartPos)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                int     copyLen = (int)(m_ValueArray.Length - targetStartPos)/2;
                if ((m_ValueArray.Length - targetStartPos)%2 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, count);

                Buffer.BlockCopy(buffer, 0, m_ValueArray, (int)targetStartPos, Math.Min(copyLen * 2, m_ValueArray.Length - (int)targetStartPos));
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Same as the 16-bit offset write with 4-byte words; for 7 bytes left it allows 2 words
        /// and copies at most 7 bytes.
        /// </summary>
        public bool Set(int count, UInt32[] buffer, uint targetStartPos)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                int     copyLen = (int)(m_ValueArray.Length - targetStartPos)/4;
                if ((m_ValueArray.Length - targetStartPos)%4 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, count);

                Buffer.BlockCopy(buffer, 0, m_ValueArray, (int)targetStartPos, Math.Min(copyLen * 4, m_ValueArray.Length - (int)targetStartPos));
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Same pattern with 8-byte words.
        /// </summary>
        public bool Set(int count, ulong[] buffer, uint targetStartPos)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                int     copyLen = (int)(m_ValueArray.Length - targetStartPos)/8;
                if ((m_ValueArray.Length - targetStartPos)%8 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, count);

                Buffer.BlockCopy(buffer, 0, m_ValueArray, (int)targetStartPos, Math.Min(copyLen * 8, m_ValueArray.Length - (int)targetStartPos));
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Copies the leading bytes; a shorter buffer leaves the array's tail untouched and a
        /// longer one is truncated.
        /// </summary>
        public bool Set(byte[] buffer)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                int     copyLen = Math.Min(m_ValueArray.Length, buffer.Length);

                Buffer.BlockCopy(buffer, 0, m_ValueArray, 0, copyLen);
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Word count is the array length halved and rounded up, then capped by the buffer, and the
        /// byte count is cut back to the array length.
        /// </summary>
        public bool Set(UInt16[] buffer)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                int     copyLen = m_ValueArray.Length/2;
                if (m_ValueArray.Length%2 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, buffer.Length);

                Buffer.BlockCopy(buffer, 0, m_ValueArray, 0, Math.Min(copyLen * 2, m_ValueArray.Length));
                
                return true;
            }
   
            return false;
        }
        public bool Set(UInt32[] buffer)
        {
            if (m_Lock) return true;

            if (m_ValueArray != null)
            {
                int     copyLen = m_ValueArray.Length/4;
                if (m_ValueArray.Length%4 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, buffer.Length);

                Buffer.BlockCopy(buffer, 0, m_ValueArray, 0, Math.Min(copyLen * 4, m_ValueArray.Length));
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Rebuilds the value from up to 4 low bytes, shifting byte i left by 8*i; bytes [0x78,
        /// 0x56, 0x34, 0x12] give 0x12345678.
        /// </summary>
        public bool Get(ref UInt32 value)
        {
            if (m_ValueArray != null)
            {
                int       copyLen = Math.Min(m_ValueArray.Length, 4);
                value = 0;
                for (int i = 0; i < copyLen; i++)
                {
                    value |= (UInt32)(m_ValueArray[i] << (i*8));
                }

                return true;
            }
   
            return false;
        }
        /// <summary>
        /// The fourth byte is shifted by 24, so a top byte of 0x80 or more makes the result
        /// negative.
        /// </summary>
        public bool Get(ref int value)
        {
            if (m_ValueArray != null)
            {
                int       copyLen = Math.Min(m_ValueArray.Length, 4);
                value = 0;
                for (int i = 0; i < copyLen; i++)
                {
                    value |= (m_ValueArray[i] << (i*8));
                }

                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Each byte is widened to UInt64 before shifting so that shifts of 32 to 56 bits keep
        /// their value.
        /// </summary>
        public bool Get(ref UInt64 value)
        {
            if (m_ValueArray != null)
            {
                int       copyLen = Math.Min(m_ValueArray.Length, 8);
                value = 0;
                for (int i = 0; i < copyLen; i++)
                {
                    value |= (UInt64)m_ValueArray[i] << (i*8);
                }

                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Reads up to count bytes starting at targetStartPos into the start of buffer, using the
        /// same length rule as the byte offset Set.
        /// </summary>
        public bool Get(int count, byte[] buffer, uint targetStartPos)
        {
            if (m_ValueArray != null)
            {
                long     copyLen = Math.Min(m_ValueArray.Length - targetStartPos, count);
                Buffer.BlockCopy(m_ValueArray, (int)targetStartPos, buffer, 0, (int)copyLen);
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Offset read into 16-bit words; the byte count is cut back to what remains after the
        /// offset, so an odd remainder fills only the low byte of the last word.
        /// </summary>
        public bool Get(int count, UInt16[] buffer, uint targetStartPos)
        {
            if (m_ValueArray != null)
            {
                int     copyLen = (int)(m_ValueArray.Length - targetStartPos)/2;
                if ((m_ValueArray.Length - targetStartPos)%2 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, count);

                Buffer.BlockCopy(m_ValueArray, (int)targetStartPos, buffer, 0, Math.Min(copyLen * 2, m_ValueArray.Length - (int)targetStartPos));
                
                return true;
            }
   
            return false;
        }
        public bool Get(int count, UInt32[] buffer, uint targetStartPos)
        {
            if (m_ValueArray != null)
            {
                int     copyLen = (int)(m_ValueArray.Length - targetStartPos)/4;
                if ((m_ValueArray.Length - targetStartPos)%4 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, count);

                Buffer.BlockCopy(m_ValueArray, (int)targetStartPos, buffer, 0, Math.Min(copyLen * 4, m_ValueArray.Length - (int)targetStartPos));
                
                return true;
            }
   
            return false;
        }
        public bool Get(int count, ulong[] buffer, uint targetStartPos)
        {
            if (m_ValueArray != null)
            {
                int     copyLen = (int)(m_ValueArray.Length - targetStartPos)/8;
                if ((m_ValueArray.Length - targetStartPos)%8 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, count);

                Buffer.BlockCopy(m_ValueArray, (int)targetStartPos, buffer, 0, Math.Min(copyLen * 8, m_ValueArray.Length - (int)targetStartPos));
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Copies the smaller of the two lengths from the start of the array.
        /// </summary>
        public bool Get(byte[] buffer)
        {
            if (m_ValueArray != null)
            {
                int     copyLen = Math.Min(m_ValueArray.Length, buffer.Length);

                Buffer.BlockCopy(m_ValueArray, 0, buffer, 0, copyLen);
                
                return true;
            }
   
            return false;
        }
        public bool Get(UInt16[] buffer)
        {
            if (m_ValueArray != null)
            {
                int     copyLen = m_ValueArray.Length/2;
                if (m_ValueArray.Length%2 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, buffer.Length);

                Buffer.BlockCopy(m_ValueArray, 0, buffer, 0, Math.Min(copyLen * 2, m_ValueArray.Length));
                
                return true;
            }
   
            return false;
        }
        public bool Get(UInt32[] buffer)
        {
            if (m_ValueArray != null)
            {
                int     copyLen = m_ValueArray.Length/4;
                if (m_ValueArray.Length%4 != 0)
                    copyLen++;
                copyLen = Math.Min(copyLen, buffer.Length);

                Buffer.BlockCopy(m_ValueArray, 0, buffer, 0, Math.Min(copyLen * 4, m_ValueArray.Length));
                
                return true;
            }
   
            return false;
        }
        /// <summary>
        /// Read-modify-write of the low 32 bits: with current 0x12345678, mask 0x0000FF00 and value
        /// 0xAB00 the result is 0x1234AB78; because Set(UInt32) clears the whole array, bytes after
        /// the fourth become zero.
        /// </summary>
        public void SetMask(UInt32 value, UInt32 mask)
        {
            UInt32 current = 0;
            Get(ref current);
            UInt32 t = (current & ~mask) | (value & mask);
            Set(t);
        }
        /// <summary>
        /// Same merge, but Set is called only when the merged value differs, so an unchanged value
        /// leaves every byte, including those past the fourth, as it was.
        /// </summary>
        public void LazySetMask(UInt32 value, UInt32 mask)
        {
            UInt32 current = 0;
            Get(ref current);
            UInt32 t = (current & ~mask) | (value & mask);
            if (current != t) Set(t);
        }
    }
}
