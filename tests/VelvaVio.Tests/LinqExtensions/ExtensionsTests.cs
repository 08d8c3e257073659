/*
 * Checks the LinqExtensions byte helpers. It covers hex text to bytes and back, struct marshalling
 * to bytes and back along with its length checks, and Segment's splitting of an array into
 * fixed-size pieces.
 */
using System;
using System.Linq;
using LinqExtensions;
using static InteropTest.Structs;

namespace VelvaVio.Tests.LinqExtensions
{
    public class ExtensionsTests
    {
        [Fact]
        public void HexStringRoundTrip()
        {
            byte[] bytes = { 0x00, 0x0A, 0xA5, 0xFF };

            Assert.Equal("000AA5FF", bytes.ToHexString());
            Assert.Equal(bytes, "000AA5FF".FromHexString());
            // An odd-length string keeps only whole pairs: "ab" becomes 0xAB and the trailing "c"
            // is dropped. Lower-case hex digits parse too.
            Assert.Equal(new byte[] { 0xAB }, "abc".FromHexString());
        }

        [Fact]
        public void StructRoundTripAndShortInput()
        {
            var item = new BlockItemRuntime { ItemID = 0x1234, IsTagged = 1 };
            item.Value.U32 = 0xDEADBEEF;
            item.Source.SourceBlockNum = 7;

            byte[] bytes = item.ToBytes();
            var back = bytes.ToStrucure<BlockItemRuntime>();

            Assert.Equal(32, bytes.Length);
            // Value is the first field, so 0xDEADBEEF appears at offset 0 with its low byte first.
            Assert.Equal(new byte[] { 0xEF, 0xBE, 0xAD, 0xDE }, bytes.Take(4));
            Assert.Equal((0xDEADBEEF, 0x1234, 7, 1), (back.Value.U32, back.ItemID, back.Source.SourceBlockNum, back.IsTagged));
            // Thirty-one bytes is one short of the struct's 32, so the conversion must throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => bytes.Take(31).ToStrucure<BlockItemRuntime>());
        }

        [Fact]
        public void StructThatCannotBeMarshalledIsNotReturnedAsZeros()
        {
            // Message is given 3 bytes instead of the length its layout declares, so ToBytes must
            // throw instead of returning bytes.
            var block = new global::InteropTest.BlockRuntime { Message = new byte[3], Name = new byte[16] };

            Assert.Throws<ArgumentException>(() => block.ToBytes());
        }

        [Fact]
        public void SegmentPadsOnlyTheLastPiece()
        {
            byte[] bytes = Enumerable.Range(1, 10).Select(i => (byte)i).ToArray();

            var padded = bytes.Segment(4, 0);
            var plain = bytes.Segment(4);

            // Ten bytes split into fours gives 1-4, 5-8 and 9-10. With a pad value the last piece
            // is filled to four with zeros; without one it stays two bytes long.
            Assert.Equal(new[] { 4, 4, 4 }, padded.Select(s => s.Count()));
            Assert.Equal(new byte[] { 9, 10, 0, 0 }, padded[2]);
            Assert.Equal(new byte[] { 9, 10 }, plain[2]);
        }
    }
}
