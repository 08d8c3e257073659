/*
 * Supplies stateless helpers for Modbus data handling: big-endian 16-bit packing, the LRC
 * checksum, ASCII-hex encoding of bytes, and unpacking and packing of coil bit arrays. Small
 * generic utilities cover copying arrays, merging dictionaries and comparing lists. The list
 * helpers sort the caller's lists in place, and FormatRptString reads the clock. ModBusException
 * carries a numeric code from the driver.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelviLia
{
    // Some static methods that aid in some of the conversions needed during file I/O 
    // operations, along with some Modbus static methods to aid in this conversion.
    
    // Breakout for Modbus Coms to aid in initial bootup from DAQ
    public class Helper
    {
        #region MODBus Static Methods

        /// <summary>
        /// Big-endian: high byte first, so 0x1234 becomes {0x12, 0x34}.
        /// </summary>
        public static byte[] CvtUInt16ToByte2(UInt16 uNum)
        {
            byte[] msg = { 0, (byte)(uNum & 0xff) };
            msg[0] = (byte)((uNum >> 8) & 0xff);
            return msg;
        }

        /// <summary>
        /// Inverse of CvtUInt16ToByte2; it reads only the first two bytes, and a shorter array
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static UInt16 CvtByte2ToUInt16(byte[] yNum)
        {
            return (UInt16)(yNum[0] * 256 + yNum[1]);
        }


        /// <summary>
        /// Returns the two's complement of the byte sum truncated to 8 bits, so the buffer plus the
        /// LRC sums to 0 mod 256. Example: {0x01, 0x02} sums to 3, ~3 + 1 = -3, low byte 0xFD, and
        /// 3 + 0xFD = 0x100.
        /// </summary>
        public static byte CalcLRC(byte[] yBuf)
        {
            int sum = 0;
            for (int i = 0; i < yBuf.Length; i++) sum += yBuf[i];
            return (byte)(~sum + 1);
        }

        /// <summary>
        /// High nibble first, upper case: 0x3A becomes {0x33, 0x41}, the ASCII text "3A".
        /// </summary>
        public static byte[] ByteToAcsiiHex(byte yByte)
        {
            byte[] AscHex = new byte[2];
            byte temp = (byte)(yByte & 0x0F);
            byte temp2 = (byte)((yByte >> 4) & 0x0F);
            AscHex[0] = ToHex(temp2);
            AscHex[1] = ToHex(temp);
            return AscHex;
        }

        private static byte ToHex(byte yByte)
        {
            // Nibbles 0 to 9 map to '0' to '9' (0x30 upward); 10 to 15 add 0x37, so 10 becomes
            // 0x41 ('A') through 15 as 'F'.
            if (yByte >= 0 && yByte <= 9) return (byte)(yByte + 0x30);
            else return (byte)(yByte + 0x37);
        }

        public static byte AsciiHexToByte(String AscHex)
        {
            // AllowHexSpecifier accepts hex digits of either case with no "0x" prefix; text above
            // FF throws OverflowException, and empty or non-hex text throws FormatException.
            return byte.Parse(AscHex, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

        /// <summary>
        /// Unpacks the least significant bit first within each byte, so byte 0x05 with 3 coils
        /// gives {1, 0, 1}; spare high bits are ignored, and asking for more coils than there are
        /// bits throws ArgumentException.
        /// </summary>
        public static UInt16[] ConvertCoils(byte[] yCoils, int nNumCoils)
        {
            UInt16[] Coils = null;

            if (nNumCoils <= (yCoils.Length * 8)) // enough coils in this response
            {
                Coils = new UInt16[nNumCoils];
                int bitIndex = 0x0;
                int byteIndex = 0;
                for (int nCoil = 0; nCoil < nNumCoils; nCoil++)
                {
                    // The wrap is checked before reading, so coil index 8 reads bit 0 of the
                    // second byte.
                    if (bitIndex == 8)
                    {
                        bitIndex = 0;
                        byteIndex += 1;
                    }
                    byte yMask = 0x01;
                    yMask <<= bitIndex;
                    if ((yCoils[byteIndex] & yMask) != 0) Coils[nCoil] = 1;
                    else Coils[nCoil] = 0;
                    bitIndex += 1;
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Tried to read {0} coil(s) from a response containing {1}", nNumCoils, (yCoils.Length * 8)));
            }

            return Coils;
        }

        /// <summary>
        /// Inverse of ConvertCoils: each group of up to 8 values fills one byte, least significant
        /// bit first, and any nonzero value sets its bit. Example: 10 values need 2 bytes, and {1,
        /// 0, 1} packs to 0x05 with the unused bits left 0.
        /// </summary>
        public static byte[] ConvertToCoils(UInt16[] vals)
        {
            // round up to the next byte representation
            int len = vals.Length / 8;
            if (vals.Length % 8 != 0)
            {
                len += 1;
            }
            // initialize to all off
            byte[] coils = new byte[len];
            for (int i = 0; i < vals.Length; i += 1)
            {
                int byteOfst = i / 8;
                int bitOfst = i % 8;
                byte mask = (byte)(1 << bitOfst);
                if (vals[i] != 0)
                {
                    coils[byteOfst] |= mask;
                }
                else
                {
                    coils[byteOfst] &= (byte)(~mask);
                }
            }

            return coils;
        }
        #endregion

        /// <summary>
        /// Only eSetToFixed maps to eFixed; every other integer, including values outside the enum,
        /// maps to eVariable.
        /// </summary>
        public static Common.eD4AHistorySel SwitchSettingToHistorySel(int Setting)
        {
            // This function does not attempt to return eAll setting. 
            if (Setting == (int)Common.eSwitchSetting.eSetToFixed) return Common.eD4AHistorySel.eFixed;
            // default is to return eVariable (variable length)
            return Common.eD4AHistorySel.eVariable;
        }
        /// <summary>
        /// Builds a new array holding each element's Clone result, so how deep the copy goes
        /// depends on each element's Clone. An empty array gives an empty array, and a null array
        /// or element throws NullReferenceException.
        /// </summary>
        public static T[] OneLevelDeepCopy<T>(T[] origA) where T : ICloneable
        {
            T[] newA = new T[origA.Length];
            for (int nN = 0; nN < origA.Length; nN++)
            {
                newA[nN] = (T)origA[nN].Clone();
            }
            return newA;
        }

        // merge From into To by setting
        public static void UpdateDictionary<TKey, TVal>(Dictionary<TKey, TVal> To,
                                                        Dictionary<TKey, TVal> From)
        {
            // Keys found in From overwrite To's values; keys only in To are kept.
            foreach (KeyValuePair<TKey, TVal> KV in From)
            {
                To[KV.Key] = From[KV.Key];
            }
        }
        public static void UpdateDictionary<TKey, TVal>(Dictionary<TKey, TVal> To,
                                                        IEnumerable<KeyValuePair<TKey, TVal>> From)
        {
            // Accepts any sequence of pairs; if a key appears more than once, the last pair wins.
            foreach (KeyValuePair<TKey, TVal> KV in From)
            {
                To[KV.Key] = KV.Value;
            }
        }
        
        // returns intersection of two lists.
        public static List<T> ListIntersection<T>(List<T> l1, List<T> l2)
        {
            // Sorts both caller lists in place with the default comparer, so types without an
            // ordering throw InvalidOperationException. The result is sorted, and duplicates in l1
            // are kept when matched: {2, 2, 3} with {2} gives {2, 2}.
            l1.Sort(); l2.Sort();

            List<T> ret = new List<T>();
            foreach(T o in l1)
            {
                if(l2.BinarySearch(o) >= 0)
                {
                    ret.Add(o);
                }
            }
            return ret;
        }

        // returns l1 - (l1 intersect l2)
        public static List<T> ListDifference<T>(List<T> l1, List<T> l2)
        {
            // Same in-place sorting as ListIntersection; {1, 2, 2, 3} minus {2} gives {1, 3}.
            l1.Sort();
            l2.Sort();

            List<T> ret = new List<T>();
            foreach(T o in l1)
            {
                if(l2.BinarySearch(o) < 0)
                {
                    ret.Add(o);
                }
            }
            return ret;
        }

        // adds a timestamp string
        public static string FormatRptString(string sRpt)
        {
            // Uses local time and the current culture's long date and time formats, so the prefix
            // text varies by machine settings.
            DateTime rptDate = DateTime.Now;
            return $"{rptDate.ToLongDateString()}, {rptDate.ToLongTimeString()} : {sRpt}";
        }
    }

    // Exception from the driver
    public class ModBusException : IOException
    {
        /// <summary>
        /// Holds the code passed by the thrower; base() gives the IOException no custom message, so
        /// callers read this field for detail.
        /// </summary>
        public readonly int ExceptionCode;
        public ModBusException(int code) : base()
        {
            ExceptionCode = code;
        }
    }
}
