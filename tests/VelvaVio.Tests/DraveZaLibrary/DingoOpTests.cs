/*
 * Checks serial numbers built from a date and parsed back as eight hex digits.
 */
using System;
using DraveZa_Library;

namespace VelvaVio.Tests.DraveZaLibrary
{
    public class DingoOpTests
    {
        [Fact]
        public void SerialNumberForADateReadsBackAsHex()
        {
            // 2024-11-05 13:45 gives B for month 11, 05 for the day, 24 for the year, and 825, the
            // minutes since midnight.
            string sn = DingoOp.SerialNumberForDate(new DateTime(2024, 11, 5, 13, 45, 0));
            Assert.Equal("B0524825", sn);
            Assert.Equal(0xB0524825u, DingoOp.GetSerialNumberUINT(sn));
        }

        [Theory]
        [InlineData(2031, 10, 31, 23, 59, "A3131E39")]
        [InlineData(2009, 1, 1, 0, 0, "10109000")]
        public void FieldsAreDecimalDigitsButMonthAndHundredsOfMinutesAreHex(int y, int mo, int d, int h, int mi, string expected)
        {
            // 23:59 is minute 1439, written E39 with the hundreds 14 as one hex digit.
            Assert.Equal(expected, DingoOp.SerialNumberForDate(new DateTime(y, mo, d, h, mi, 0)));
        }

        [Fact]
        public void AnEnteredSerialNumberMustBeAtMostEightHexDigits()
        {
            // G is not a hex digit, and nine digits overflow a uint.
            Assert.Throws<FormatException>(() => DingoOp.GetSerialNumberUINT("B05G4825"));
            Assert.Throws<OverflowException>(() => DingoOp.GetSerialNumberUINT("1B0524825"));
        }
    }
}
