/*
 * Pins the marshalled sizes and field offsets of the config-image structs, and the byte order of
 * the 32-bit union. Any change to field order, packing or array lengths fails these asserts.
 */
using System.Runtime.InteropServices;
using InteropTest;
using static InteropTest.Structs;

namespace VelvaVio.Tests.InteropTest
{
    // ConfigClass builds the controller's config image by marshalling these structs and sizes its
    // block area from their marshalled sizes; the firmware reads the same offsets.
    public class StructLayoutTests
    {
        [Fact]
        public void ConfigImageStructsHaveTheFirmwareLayout()
        {
            Assert.Equal(64, Marshal.SizeOf<BlockRuntime>());
            Assert.Equal(20, (int)Marshal.OffsetOf<BlockRuntime>("CRC"));
            Assert.Equal(38, (int)Marshal.OffsetOf<BlockRuntime>("Name"));
            Assert.Equal(56, (int)Marshal.OffsetOf<BlockRuntime>("BlockFuncNum"));
            Assert.Equal(60, (int)Marshal.OffsetOf<BlockRuntime>("BlockVersion"));

            // Each item is 32 bytes, the same size ExtensionsTests expects from ToBytes on a
            // BlockItemRuntime.
            Assert.Equal(32, Marshal.SizeOf<BlockItemRuntime>());
            Assert.Equal(4, (int)Marshal.OffsetOf<BlockItemRuntime>("InverseValue"));
            Assert.Equal(12, (int)Marshal.OffsetOf<BlockItemRuntime>("CRC"));
            Assert.Equal(14, (int)Marshal.OffsetOf<BlockItemRuntime>("Source"));
            Assert.Equal(22, (int)Marshal.OffsetOf<BlockItemRuntime>("ItemID"));
            Assert.Equal(26, (int)Marshal.OffsetOf<BlockItemRuntime>("ReadOnly"));

            Assert.Equal(8, Marshal.SizeOf<BlockItemSource>());
            Assert.Equal(2, (int)Marshal.OffsetOf<BlockItemSource>("SourceBlockNum"));
        }

        [Fact]
        public void UnionViewsShareLittleEndianBytes()
        {
            var value = new t32Union { U32 = 0x12345678 };

            // On a little-endian host, U16_1 is the low half (0x5678) and U16_2 the high half. B1
            // is the lowest byte (0x78) and B4 the highest (0x12).
            Assert.Equal((0x5678, 0x1234, 0x78, 0x12), (value.U16_1, value.U16_2, value.B1, value.B4));
        }
    }
}
