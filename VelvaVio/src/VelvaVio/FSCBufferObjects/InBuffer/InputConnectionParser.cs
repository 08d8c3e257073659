/*
 * Decodes each little-endian 16-bit word into a "[c,b]" string, where c is the low 4 bits and b
 * the upper 12. For example, 0x0123 becomes "[3,18]". The input length must be even.
 */
using System.Collections.Generic;

namespace VelvaVio.FSCBufferObjects.InBuffer
{
	class InputConnectionParser
	{
        public List<string> ConMap = new List<string>();

        public InputConnectionParser(byte[] inputConns)
        {
            for (int j = 0; j < inputConns.Length; j += 2)
            {
                ushort tempCon = (ushort)((inputConns[j + 1] << 8) + inputConns[j]);
                ushort Cindex = (ushort)(tempCon & 15);
                ushort bindex = (ushort)((tempCon & 65520) >> 4);
                string thiscon = "[" + Cindex.ToString() + "," + bindex.ToString() + "]";
                ConMap.Add(thiscon);
            }
        }
	}
}
