/*
 * Decodes little-endian byte arrays into integer lists: 32-bit values, 16-bit values, packed
 * connection pairs and bit-packed discrete values. The multi-byte decoders need input lengths that
 * are multiples of their element size, or reading past the end throws.
 */
using System.Collections.Generic;
using BelviLia;

namespace VelvaVio.FSCBufferObjects.InBuffer
{
	static class InValueConversions
	{
        public static void ConvertAnalogValuesToIntValues(byte[] valueBytes, out List<int> valueList)
        {
            valueList = new List<int>();

            for (int j = 0; j < valueBytes.Length; j += 4)
            {
                int tempInt = 0;
                // A top byte of 0x80 or more gives a negative result; for example, FF FF FF FF
                // decodes to -1.
                tempInt = valueBytes[j];
                tempInt += valueBytes[j + 1] << 8;
                tempInt += valueBytes[j + 2] << 16;
                tempInt += valueBytes[j + 3] << 24;
                valueList.Add(tempInt);
            }
        }
        public static void ConvertAnalog16ValuesToIntValues(byte[] valueBytes, out List<int> valueList)
        {
            valueList = new List<int>();

            for (int j = 0; j < valueBytes.Length; j += 2)
            {
                int tempInt = 0;
                // No sign extension is applied, so FF FF gives 65535.
                tempInt = valueBytes[j];
                tempInt += valueBytes[j + 1] << 8;
                valueList.Add(tempInt);
            }
        }
        public static void ConvertArrayIndexPairsIntArrays(byte[] pairs, out List<int[]> converted)
        {
            converted = new List<int[]>();
            for (int j = 0; j < pairs.Length; j += 2)
            {
                // The low 4 bits go to cindex and the upper 12 bits to bindex. For example, bytes
                // 23 01 form 0x0123, giving cindex 3 and bindex 18.
                ushort tempCon = (ushort)((pairs[j + 1] << 8) + pairs[j]);
                ushort cindex = (ushort)(tempCon & 15);
                ushort bindex = (ushort)((tempCon & 65520) >> 4);
                converted.Add(new int[] { cindex, bindex });
            }
        }
        public static void ConvertDiscreteValuesToIntValues(byte[] valueBytes, out List<int> valueList)
        {            
            valueList = new List<int>();
            for (int j = 0; j < valueBytes.Length; j++)
            {
                // Each byte yields eight values, least significant bit first; for example, 0x05
                // gives 1,0,1,0,0,0,0,0.
                for (int k = 0; k < 8; k++)
                {
                    int tempInt = 0;
                    if ((valueBytes[j] & (1 << k)) != 0)
                    {
                        tempInt = 1;
                    }
                    else
                    {
                        tempInt = 0;
                    }
                    valueList.Add(tempInt);
                }
            }
        }
	}
}
