/*
 * Holds one auxiliary output row of a function definition; Clone returns a shallow
 * member-by-member copy.
 */
namespace DraveZa_Library
{
    public class PCC3_Aux_Out
    {
        public uint funcNum;
        public string AnalogOrDiscrete;
        public byte OutIndex;
        public string Description;

        public PCC3_Aux_Out()
        {

        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

}
