/*
 * Unit tests for the virtual latch layer. Latches come either from the source and receiver
 * modules, looked up by name, or straight from a LatchDef of a chosen bit width. Each test writes
 * values through the Set overloads and reads them back through Value and Get. The cases cover
 * lookup by name, masking to widths that are not whole bytes or that pass 32 and 64 bits, the Lock
 * flag, array transfers with counts and byte offsets, and masked writes.
 */
using System;
using System.Linq;
using Agilent.ObtPhysics;
using Xunit;

namespace PimVirtualModules.Tests
{
    public class LatchTests
    {
        /// <summary>
        /// Builds a read/write latch with fixed names, so the only thing tests vary is sizeInBits.
        /// </summary>
        private static PimVirtualLatchAccess Latch(int sizeInBits)
        {
            return new PimVirtualLatchAccess(new LatchDef("Test", "Common", "Test", LatchAccessType.ReadWrite, 0, sizeInBits));
        }

        [Fact]
        public void Source_latches_are_listed_then_written_and_read_by_name()
        {
            var source = new PimVirtualSource();
            // The source lists its latch names in the same order as its static RegDefs table, so
            // adding or reordering a definition there changes this list.
            Assert.Equal(PimVirtualSource.RegDefs.Select(d => d.Name), source.GetSupportedLatchNames());
            IPimLatchAccess latch = source.GetLatch("Rev");
            // Before any write, Rev reads 0xFF.
            Assert.Equal(0xFFUL, latch.Value);
            Assert.True(latch.Set(0xABUL));
            // A second lookup by name returns the written value, so writes persist across lookups.
            Assert.Equal(0xABUL, source.GetLatch("Rev").Value);
        }

        [Fact]
        public void Receiver_latches_are_listed_then_written_and_read_by_name()
        {
            var receiver = new PimVirtualRx();
            Assert.Contains("BoardID", receiver.GetSupportedLatchNames());
            IPimLatchAccess latch = receiver.GetLatch("JtagTDI");
            Assert.True(latch.Set(0x12345678UL));
            Assert.Equal(0x12345678UL, receiver.GetLatch("JtagTDI").Value);
            // JtagTDO reads all 32 bits set, whatever was just written to JtagTDI.
            Assert.Equal(0xFFFFFFFFUL, receiver.GetLatch("JtagTDO").Value);
        }

        [Fact]
        public void Widths_that_are_not_whole_bytes_are_masked()
        {
            var slot = Latch(5);
            // A fresh 5-bit latch reads 0xFF, so the initial value is not masked to the width;
            // only Set applies the mask.
            Assert.Equal(0xFFUL, slot.Value);
            slot.Set(0xFFUL);
            // 0xFF & 0x1F = 0x1F: only the low five bits survive.
            Assert.Equal(0x1FUL, slot.Value);
            var twelve = Latch(12);
            twelve.Set(0x1234u);
            // 0x1234 & 0xFFF = 0x234: twelve bits keep the low three hex digits.
            Assert.Equal(0x234UL, twelve.Value);
            // The int -1 fills the whole 12-bit width, giving 0xFFF.
            twelve.Set(-1);
            Assert.Equal(0xFFFUL, twelve.Value);

            // Widths past 32 bits keep every bit a value brings that fits the width.
            var wide = Latch(36);
            // 0xF123456789 needs 40 bits; masking to 36 drops the top hex digit F and leaves
            // 0x123456789.
            wide.Set(0xF123456789UL);
            Assert.Equal(0x123456789UL, wide.Value);
            wide.Set(0x87654321u);
            Assert.Equal(0x87654321UL, wide.Value);
            // The int -1 brings only 32 bits, so the 36-bit latch reads 0xFFFFFFFF, not
            // 0xFFFFFFFFF; there is no sign extension into bits 32 to 35.
            wide.Set(-1);
            Assert.Equal(0xFFFFFFFFUL, wide.Value);
            // 68 bits is wider than a ulong, yet a 60-bit value written through Set reads back
            // whole through Value.
            var widest = Latch(68);
            widest.Set(0x123456789ABCDEFUL);
            Assert.Equal(0x123456789ABCDEFUL, widest.Value);
        }

        [Fact]
        public void A_locked_latch_keeps_its_contents()
        {
            var latch = Latch(16);
            latch.Set(0x1234UL);
            // With Lock set, every Set overload still returns true but the contents stay 0x1234,
            // so a caller can't tell from the return value that the write was dropped.
            latch.Lock = true;
            Assert.True(latch.Set(0x5678UL));
            Assert.True(latch.Set(new ulong[] { 0x9ABC }));
            Assert.True(latch.Set(2, new byte[] { 1, 2 }, 0));
            Assert.Equal(0x1234UL, latch.Value);
        }

        [Fact]
        public void Arrays_are_written_and_read_back_byte_for_byte()
        {
            var latch = Latch(32);
            latch.Set(new ulong[] { 0x12345678 });
            Assert.Equal(0x12345678UL, latch.Value);
            var longs = new ulong[1];
            latch.Get(longs);
            Assert.Equal(0x12345678UL, longs[0]);

            // Two ushorts go in little-endian order, 0xBEEF in bytes 0-1 and 0xDEAD in bytes 2-3,
            // so Value reads 0xDEADBEEF.
            latch.Set(new ushort[] { 0xBEEF, 0xDEAD });
            Assert.Equal(0xDEADBEEFUL, latch.Value);
            // The form here is (count, array, byte offset into the latch): one ushort lands at
            // bytes 2-3. Get(2, shorts, 0) then reads both halves, and Get(1, shorts, 2) reads the
            // upper half into shorts[0].
            latch.Set(1, new ushort[] { 0x1111 }, 2);
            var shorts = new ushort[2];
            latch.Get(2, shorts, 0);
            Assert.Equal(new ushort[] { 0xBEEF, 0x1111 }, shorts);
            latch.Get(1, shorts, 2);
            Assert.Equal(0x1111, shorts[0]);

            // Five bytes of storage take the first five bytes of two 32-bit words.
            var forty = Latch(40);
            // Storage is 44 33 22 11 88. Only the low byte of the second word fits, so Value is
            // 0x8811223344 and the second word read back is 0x88.
            forty.Set(new uint[] { 0x11223344, 0x55667788 });
            Assert.Equal(0x8811223344UL, forty.Value);
            var words = new uint[2];
            forty.Get(words);
            Assert.Equal(new uint[] { 0x11223344, 0x88 }, words);
            // Writing at byte offset 1 fills bytes 1-4 with the low four bytes of the ulong, 08 07
            // 06 05. Byte 0 keeps 0x44.
            forty.Set(1, new ulong[] { 0x0102030405060708 }, 1);
            var bytes = new byte[5];
            forty.Get(bytes);
            Assert.Equal(new byte[] { 0x44, 0x08, 0x07, 0x06, 0x05 }, bytes);
            // Bytes 1-4 become DD CC BB AA. Reading four bytes from offset 1 gives 0xAABBCCDD.
            // Reading a ulong from offset 0 gets only the five stored bytes, 0xAABBCCDD44.
            forty.Set(1, new uint[] { 0xAABBCCDD }, 1);
            forty.Get(1, words, 1);
            Assert.Equal(0xAABBCCDDu, words[0]);
            forty.Get(1, longs, 0);
            Assert.Equal(0xAABBCCDD44UL, longs[0]);
            forty.Get(shorts);
            Assert.Equal(new ushort[] { 0xDD44, 0xBBCC }, shorts);
        }

        [Fact]
        public void SetMask_changes_only_the_masked_bits()
        {
            var latch = Latch(8);
            latch.Set(0xF0UL);
            // The results fit the arguments as (value, mask): 0xF0 with bits 0x03 set from 0x0F
            // gives 0xF3. Then 0xF3 with bits 0xF0 cleared to 0x00 gives 0x03.
            latch.SetMask(0x0F, 0x03);
            Assert.Equal(0xF3UL, latch.Value);
            latch.LazySetMask(0x00, 0xF0);
            Assert.Equal(0x03UL, latch.Value);
        }
    }
}
