/*
 * Turns a received block sequence into numbered visual blocks and then lists their output labels.
 * makeblocklist has to succeed first, because generateOutputs reads finalBlockList and only
 * makeblocklist fills it.
 */
using System.Collections.Generic;
using System.Windows;
using BelviLia;

namespace VelvaVio.FSCBufferObjects.InBuffer
{
    public class BlocklistIn
    {
        
        private List<Block> tempblockList = new List<Block>();
        public List<VisualBlock> finalBlockList = new List<VisualBlock>();
        bool Cancel;
        /// <summary>
        /// Each byte is a function number looked up in thisSet. Every block with that number is
        /// cloned and appended, so one byte can add several blocks. An unmatched byte shows a
        /// message, stops the scan and returns false before finalBlockList is touched.
        /// </summary>
        public bool makeblocklist(byte[] blocksequence, FSCItemSet thisSet)
        {
            foreach (byte functionNum in blocksequence)
            {
                bool found = false;
                foreach (Block candidate in thisSet.GetAllBlocks())
                {
                    if (System.Convert.ToInt16(functionNum) == candidate.FunctionNum)
                    {
                        tempblockList.Add((Block)candidate.Clone());
                        found = true;
                    }
                }
                if (!found)
                {
                    MessageBox.Show("This FSC contains Blocks that do not exist in the loaded FSCDraw Block Set.", "Missing Items", MessageBoxButton.OK);
					Cancel = true;
                    break;
                }
            }
            if (!Cancel)
            {
	int i = 0;
            	foreach (Block block in tempblockList)
            	{
            		VisualBlock vb = new VisualBlock(block);
            		// Block numbers are positions in tempblockList starting at 0, so the third
            		// block becomes B2 in output labels.
            		vb.blockNumber = i;
			finalBlockList.Add(vb);
			i++;
            	}
            	return true;
            }
            else
            {
            return false;
            }
        }
        /// <summary>
        /// The out order here is analog first, the reverse of Arrays.buildOutputArrays. Null blocks
        /// and null output lists are skipped. Any valType other than "Bit" goes to the analog list.
        /// </summary>
        public void generateOutputs(out List<string> AnalogOutputs, out List<string> DiscreteOutputs)
        {
            AnalogOutputs = new List<string>();
            DiscreteOutputs = new List<string>();
            for (int i = 0; i < finalBlockList.Count; i++)
            {
                VisualBlock vb = finalBlockList[i];
                if (vb != null && vb.Outputs != null)
                {
                    for (int k = 0; k < vb.Outputs.Count; k++)
                    {
                        if (vb.Outputs[k].valType != "Bit")
                        {
                            AnalogOutputs.Add("B" + vb.blockNumber.ToString() + ".O" + vb.Outputs[k].outputNumber.ToString());
                        }
                        else
                        {
                            DiscreteOutputs.Add("B" + vb.blockNumber.ToString() + ".O" + vb.Outputs[k].outputNumber.ToString());
                        }
                    }
                }
            }
        }
    }
}
