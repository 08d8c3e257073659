/*
 * Builds discrete and analog label lists of the form B<block>.O<output> from a BlocklistIn's
 * finalBlockList when constructed. An output whose ValueType is "Bit" counts as discrete; all
 * others count as analog. Changes made to the block list later are not reflected.
 */
using System.Collections.Generic;

namespace VelvaVio.FSCBufferObjects.InBuffer
{
    class Outputlist
    {
        public List<string> DiscreteOutputs = new List<string>();
        public List<string> AnalogOutputs = new List<string>();

        public Outputlist(BlocklistIn blocklistin)
        {
            foreach (VisualBlock b in blocklistin.finalBlockList)
            {
                foreach (BelviLia.Output o in b.Outputs)
                {
                    if (o.ValueType == "Bit")
                    {
                        DiscreteOutputs.Add("B" + b.blockNumber.ToString() + ".O" + o.outputNumber.ToString());
                    }
                    else
                    {
                        AnalogOutputs.Add("B" + b.blockNumber.ToString() + ".O" + o.outputNumber.ToString());
                    }
                }
            }
        }
    }
}
