/*
 * Splits every output of every block into discrete or analog label lists of the form
 * B<block>.O<output>. A valType of exactly "Bit" means discrete; any other value means analog. For
 * example, output 1 of block 2 with type Bit gives "B2.O1" in discreteOutputs. Labels keep block
 * order, then output order.
 */
using System.Collections.Generic;
using BelviLia;
namespace VelvaVio.FSCBufferObjects.InBuffer
{
	static class Arrays
	{
        public static void buildOutputArrays(List<VisualBlock> blockList, out List<string> discreteOutputs, out List<string> analogOutputs)
        {
            analogOutputs = new List<string>();
            discreteOutputs = new List<string>();
            foreach (VisualBlock b in blockList)
            {
                foreach (BelviLia.Output d in b.Outputs)
                {
                    if(d.valType =="Bit")
                    {
                        discreteOutputs.Add("B" + b.blockNumber.ToString() + ".O" + d.outputNumber.ToString());
                    }
                    else
                    {
                        analogOutputs.Add("B" + b.blockNumber.ToString() + ".O" + d.outputNumber.ToString());
                    }
                }
            }
        }
	}
}
