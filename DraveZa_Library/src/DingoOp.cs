/*
 * Static helpers: a do-nothing progress callback, hex parsing of serial numbers (1A gives 26), and
 * a serial string built from a date and time in BCD digits.
 */
using System;

namespace DraveZa_Library
{
    public class DingoOp
    {
        public static ProgressReportCallback NullProgressCallback = new ProgressReportCallback((int soFar, int Total) => { });

        // Static date routines
        public static uint GetSerialNumberUINT(string sn) {
            return uint.Parse(sn, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Packs 0 to 99 as two BCD digits, so 42 becomes 0x42 (66); values from 100 up give 0.
        /// </summary>
        static int bcd(int i)
        {
            int BCDi;
            if (i < 10)
                BCDi = i;
            else if (i < 100) {
                BCDi = i / 10;
                BCDi <<= 4;
                BCDi += i % 10;
            }
            else
                BCDi = 0;
            return BCDi;
        }


        /// <summary>
        /// Gives month as one hex digit, then day and year minus 2000 as BCD pairs, then minutes of
        /// the day split into hundreds (one hex digit) and the rest in BCD. For example, 13:45 is
        /// 825 minutes, giving 8 and 25.
        /// </summary>
        public static string SerialNumberForDate(DateTime date) {
            int day = bcd(date.Day);
            int year = bcd(date.Year - 2000);
            int time = date.Hour * 60 + date.Minute;
            int time2 = time / 100;
            time = bcd(time % 100);

            return string.Format("{0:X1}{1:X2}{2:X2}{3:X1}{4:X2}",
                                 date.Month, day, year,
                                 time2, time);
        }

    }
}
