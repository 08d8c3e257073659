/*
 * Describes one function block as read from a definition file: numeric identifiers, a version,
 * rule function names, and ordered input and output items. Items are appended through addInput and
 * addOutput, which keep each item list in step with a parallel list of names. Clone produces a
 * copy whose item lists hold cloned items.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace DraveZa_Library
{
    public class Block : DingoItem
    {
        public string LegacyController { get; set; }

        Guid uniqueid;
        public Guid UniqueID
        {
            get { return uniqueid; }
            set
            {
                if (uniqueid != value)
                {
                    uniqueid = value;
                }
            }
        }

        public UInt16 FunctionNumber { get; set; }
        public UInt16 LegacyFunctionNumber { get; set; }
        public Byte BlockVersion { get; set; }
        public String VersionConverterFunction { get; set; }
        public string RulesFunction { get; set; }    
        public UInt16 NumItems;
        public bool SingleUse { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field, then Inputs and Outputs are replaced with new lists
        /// of cloned items, so edits to the copy's items leave the original's alone. InputNames and
        /// OutputNames are not replaced, so both blocks refer to the same name lists.
        /// </summary>
        public override object Clone()
        {
            Block newBlock = (Block)this.MemberwiseClone();

            newBlock.Inputs = new List<BlockItem>(this.Inputs.Count);
            newBlock.Outputs = new List<BlockItem>(this.Outputs.Count);

            foreach (BlockItem item in this.Inputs)
            {
                newBlock.Inputs.Add(((BlockItem)(item.Clone())));
            }

            foreach (BlockItem item in this.Outputs)
            {
                newBlock.Outputs.Add(((BlockItem)(item.Clone())));
            }

            return newBlock;
        }

        public Block Copy()
        {
            return (Block)Clone();
        }

        List<BlockItem> Inputs = new List<BlockItem>();
        List<BlockItem> Outputs = new List<BlockItem>();
        public List<BlockItem> InputList { get { return Inputs; } }
        public List<BlockItem> OutputList { get { return Outputs; } }
        
        public List<string> InputNames = new List<string>();
        public List<string> OutputNames = new List<string>();

        /// <summary>
        /// InputNames[i] names InputList[i] only as long as items are added here rather than
        /// through InputList directly.
        /// </summary>
        public void addInput(BlockItem input)
        {
            Inputs.Add(input);
            InputNames.Add(input.Name);
        }

        public void addOutput(BlockItem output)
        {
            Outputs.Add(output);
            OutputNames.Add(output.Name);
        }

        /// <summary>
        /// Convert.ToUInt16 gives 0 for null and throws for text that is not a whole number from 0
        /// to 65535.
        /// </summary>
        public virtual UInt16 ToUInt16(string val)
        {
            return Convert.ToUInt16(val);
        }
    }
}
