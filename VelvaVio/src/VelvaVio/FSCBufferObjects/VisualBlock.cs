using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelviLia;
using VelvaVio.View.DesignerCanvas;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// This Class provides the Visual block for the widgets (Block Items on the Library that you drag and drop into the workspace.)
    /// </summary>
    public class VisualBlock : Border
    {
        //Information about Block
        public string[] InputNames; //This is basically just a temporary holder to count the inputs of the block.
        public string[] OutputNames;
        public string qName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public int FunctionNum { get; set; }
        public int blockNumber { get; set; }
        public int blockStorage { get; set; }
        public int blockRetStorage { get; set; }
        public int addNum { get; set; }
        public int[] occupiedInp;  //This is to determine if an input already has a connection
        public int[] occupiedOut;  //This is to determine if an output already has a connection


        public List<Input> Inputs = new List<Input>();
        public List<Output> Outputs = new List<Output>();

        /// <summary>
        /// this Constructor Creates the visual object for the designer and to apply color-coordinated shortnames from a template.
        /// </summary>
        /// <param name="item">the type of item to copy the properties from</param>
        public VisualBlock(Block item)
        {
            // The block itself takes no mouse input.
            IsHitTestVisible = false;

            // Set some properties (from the class that was stored in the FSC File
            qName = item.Name;
            DisplayName = item.DisplayName;
            Description = item.Description;
            FunctionNum = item.FunctionNum;
            blockNumber = item.blockNumber;
            blockStorage = item.BlockStorage;
            blockRetStorage = item.BlockRetStorage;
            // These are the Block's own list objects and are not copied, so later edits to input
            // values here also show in item.
            Inputs = item.InputList; //This list was made in the FSCDocument, and should be the same as the FSCITemset Item Type.
                                     //if you need to edit the list, you do this in the interface below.
            Outputs = item.OutputList;
            // ToArray makes new arrays, so the name arrays do not follow later changes to item's
            // name lists.
            InputNames = item.InputNames.ToArray();
            OutputNames = item.OutputNames.ToArray();

            //Resize the occupied arrays so we don't go out of bounds
            occupiedInp = new int[Inputs.Count];
            occupiedOut = new int[Outputs.Count];
            //so we can double check quickly if all the inputs are occupied out of the total block.

            // Set up visual representation
            Background = Brushes.White;
            // The width is fixed, and changeTextBlock sets Height to fit its lines of text.
            Width = 80;
            Height = 20;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1);

            Child = new TextBlock
            {
                Text = DisplayName,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Clones the Inputs.
        /// </summary>
        /// <returns>a list that can be used in a different location.</returns>
        public List<Input> CloneInputs()
        {
            // Each element is replaced by its Clone() result in a new list, so adding to or
            // removing from the result leaves Inputs untouched. Order is kept.
            List<Input> nInp = new List<Input>();

            foreach (Input ii2 in Inputs)
            {
                Input cloneInp = (Input)ii2.Clone();

                nInp.Add(cloneInp);
            }
            return nInp;
        }

        /// <summary>
        /// This changes the text displayed on the block.
        /// </summary>
        public void changeTextBlock()
        {
            List<Input> UpdatedInputs = new List<Input>();
            List<Input> ComparatorType;
            ComparatorType = new List<Input>();

            string newText;
            //Knocks off any inputs that shouldn't be displayed.
            foreach (Input ii2 in Inputs)
            {
                // For bInNONC, visibility comes from its own value: it is shown only when Value is
                // "1", and any earlier displayInBlock setting is overwritten. This writes to the
                // shared Input objects.
                if (ii2.Name == "bInNONC")
                {
                    if (ii2.Value == "1")
                    {
                        ii2.displayInBlock = true;
                    }
                    else
                    {
                        ii2.displayInBlock = false;
                    }
                }
                if (ii2.displayInBlock)
                {
                    UpdatedInputs.Add(ii2);
                }

            }

            //Block Name, Number, Shortcode
            newText = DisplayName + "\n" + blockNumber;

            //Special Case for Preset Union.
            if (qName == "blckLOGIC")
            {
                Input i4 = Inputs[3];
                string logic = "";
                Input i5 = Inputs[4];
                //Comparator Type
                Input f2 = Inputs[5];
                Input sc1 = Inputs[6];
                Input tr1 = Inputs[7];

                string compA = "";
                string compB = "";
                string compC = "";

                string comparator1 = "";

                // "0" gives the bare letter. Any other value adds a prime.
                if (f2.Value == "0")
                {
                    compA = "A";
                }
                else
                {
                    compA = "A'";
                }
                if (sc1.Value == "0")
                {
                    compB = "B";
                }
                else
                {
                    compB = "B'";
                }
                if (tr1.Value == "0")
                {
                    compC = "C";
                }
                else
                {
                    compC = "C'";
                }
                // Values outside the listed cases leave the operator text empty.
                switch (i4.Value)
                {
                    case "0":
                        logic = "AND";
                        break;
                    case "1":
                        logic = "OR";
                        break;
                    case "2":
                        logic = "NAND";
                        break;
                    case "3":
                        logic = "NOR";
                        break;
                }
                switch (i5.Value)
                {
                    case "0":
                        comparator1 = "AND";
                        break;
                    case "1":
                        comparator1 = "OR";
                        break;
                }

                // Example: i4 "1", i5 "0", f2 "1", sc1 and tr1 "0" gives "(A' OR B)" then "AND C".
                string nName = "(" + compA + " " + logic + " " + compB + ")" + "\n" + comparator1 + " " + compC;
                newText = newText + "\n" + nName;
            }


            foreach (Input i3 in UpdatedInputs)
            {
                newText = newText + "\n" + i3.shortName + " : " + i3.Value;
            }

            // A new TextBlock replaces Child on every call.
            TextBlock newBlock = new TextBlock
            {
                Text = newText,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            newBlock.Measure(new Size(Width, double.PositiveInfinity));
            Child = newBlock;
            Height = System.Math.Max(20, newBlock.DesiredSize.Height + BorderThickness.Top + BorderThickness.Bottom);
        }

        public VisualBlock()
        {
            
        }
    }
}
