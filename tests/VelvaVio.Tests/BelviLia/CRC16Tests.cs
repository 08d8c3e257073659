/*
 * Checks the reflected CRC-16 routines against the check string "123456789" and against empty
 * input, and checks that folding a 16-bit value into a running CRC equals the CRC over the same
 * bytes with the value appended low byte first.
 */
using System.Linq;
using System.Text;
using BelviLia;

namespace VelvaVio.Tests.BelviLiaTests
{
    public class CRC16Tests
    {
        [Fact]
        public void ReversedCrcOfTheCheckString()
        {
            Assert.Equal(0x4B37, CRC16.CRCrev16(Encoding.ASCII.GetBytes("123456789")));
            // Empty input leaves the start value 0xFFFF unchanged.
            Assert.Equal(0xFFFF, CRC16.CRCrev16(new byte[0]));
        }

        [Fact]
        public void AccumulatingAValueEqualsCrcOverItsBytesLowFirst()
        {
            byte[] head = { 0x10, 0x20, 0x30 };

            ushort folded = CRC16.CRC16revAccum(0xBEEF, CRC16.CRCrev16(head));

            Assert.Equal(CRC16.CRCrev16(head.Concat(new byte[] { 0xEF, 0xBE }).ToArray()), folded);
        }
    }
}
