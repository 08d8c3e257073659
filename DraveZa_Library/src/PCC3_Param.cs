/*
 * One parameter of a function definition. The reader fills every field except Value from the
 * definition table, Value comes from configuration constants, and Clone is shallow.
 */
namespace DraveZa_Library
{
    public class PCC3_Param
    {
        public uint paramNum;
        public uint funcNum;
        public string Description;

        public uint Offset;
        public int Min;
        public int Max;
        public int Default;
        public int Value;
        public uint Decimal;

        public byte Security;
        public byte Type;
        public string Name;

        public PCC3_Param()
        {

        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
