/*
 * One input of a function definition; source is filled later from configuration constants. Clone
 * returns a shallow copy.
 */
using System;

namespace DraveZa_Library
{
    public class PCC3_Input : ICloneable
    {
        public uint inputNum;
        public uint funcNum;
        public string Description;
        public string shortName;
        public byte Security;
        public byte Type;
        public string source;
        public int ModbusOffset;

        public PCC3_Input()
        {

        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
