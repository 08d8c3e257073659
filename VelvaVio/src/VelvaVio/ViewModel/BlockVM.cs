/*
 * Builds the picture of one diagram block as a WPF Border from a Block, keeping the list objects
 * returned by its InputList and OutputList without copying them. The constructor that takes a
 * Block copies its identity fields and shows a plain box with DisplayName. changeTextBlock then
 * replaces that content with a grid for a given ControllerType. It formats each displayed input
 * through Convert, stores the text in that BlockItem, and for known DisplayName values adds tab
 * cells filled from option board and channel inputs and from DrawFileInfo. These are read only
 * during that call, so it must run again after they change.
 */
#define GEN3
#define PCC4

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DraveZa_Library;

namespace VelvaVio.ViewModel
{
    /// <summary>
    /// Derives from Border so the block can be placed straight into a WPF panel. Its own members
    /// are plain CLR fields and auto-properties, not dependency properties, so setting them raises
    /// no change notification and triggers no layout. What appears on screen is the Child installed
    /// by the constructor or by the latest changeTextBlock call, unless a caller assigns Child
    /// itself.
    /// </summary>
    public class BlockVM : Border
    {
        /// <summary>
        /// Holds the Block passed to the constructor that takes one; the parameterless constructor
        /// leaves it null.
        /// </summary>
        Block sourceBlock;

        /// <summary>
        /// UniqueID, IDName, DisplayName, Description, BlockVersion and FunctionNum are each read
        /// once from the matching Block members by the constructor that takes a Block. Guid and the
        /// numeric types are values and strings are immutable, so assigning new values here later
        /// leaves that Block as it was. changeTextBlock compares IDName with "blckLOGIC" to decide
        /// on gate text, but switches on DisplayName to pick a layout, so the two names play
        /// separate roles.
        /// </summary>
        public Guid UniqueID     { get; set; }
        public string IDName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public byte BlockVersion { get; set; }
        public string Min        { get; set; }
        public string Max        { get; set; }
        public UInt16 FunctionNum { get; set;  }

        /// <summary>
        /// Shown as text in the bottom row of the block body that changeTextBlock builds. Neither
        /// constructor sets it, so it reads 0 until a caller assigns a number, and a later change
        /// shows only after changeTextBlock runs again.
        /// </summary>
        public int blockNumber { get; set; }
        public int addNum { get; set; }

        /// <summary>
        /// The constructor that takes a Block allocates one zero-filled int per entry of Inputs and
        /// of Outputs, counted at that moment. Nothing in this class resizes them if the lists
        /// later grow or shrink, and the parameterless constructor leaves both arrays null.
        /// </summary>
        public int[] occupiedInp;
        public int[] occupiedOut;

        /// <summary>
        /// Backing field for DisplayIOTabs. It starts false, so the AIN, DIN, AOUT, DOUT and ROUT
        /// layouts draw no tab cells until a caller turns it on.
        /// </summary>
        bool displayIOTabs;

        /// <summary>
        /// changeTextBlock reads this for the AIN, DIN, AOUT and ROUT layouts under PCC4 or FSC,
        /// and for DOUT under PCC4 only; TOUT and COMM draw their tabs under PCC4 without looking
        /// at it. The setter does nothing beyond storing the value, so a change becomes visible
        /// only after changeTextBlock is called again.
        /// </summary>
        public bool DisplayIOTabs
        {
            get { return displayIOTabs; }
            set {
                if (displayIOTabs != value)
                {
                    displayIOTabs = value;
                }
            }
        }

        public bool SingleUse { get; set; }

        /// <summary>
        /// Records the border brush the block is meant to show in its normal state. It starts
        /// black, and changeTextBlock sets it to white for every named layout, where BorderBrush
        /// also turns white. The default layout touches neither, so both stay black unless an
        /// earlier call went through a named layout.
        /// </summary>
        public Brush defaultBrush { get; set; }

        /// <summary>
        /// Formats a raw internal value with the number of decimal places to display.
        /// Bit values are returned unchanged.
        /// </summary>
        private string Convert(string Value, int InternalDecPt, string InternalType, int DisplayDecPt)
        {
            // The match is case-sensitive, so only "BIT" and "Bit" return Value as it is. Any
            // other spelling, such as "bit", and a null InternalType go to the numeric path, where
            // Value must then hold a whole number.
            if (InternalType != "BIT" && InternalType != "Bit")
            {
                // Value is the scaled integer with no decimal point of its own. Convert.ToInt64
                // turns a null string into 0, so a missing value formats as zero. Text that is not
                // a whole number, such as "12.5", throws FormatException, and a number outside the
                // long range throws OverflowException; neither is caught in this method.
                long a = System.Convert.ToInt64(Value);
                // nd walks down the powers of ten from InternalDecPt and is also the loop counter.
                // dd is reused below to hold the power at which the point is written.
                int nd = InternalDecPt;
                int dd = DisplayDecPt;
                // i is the lowest power of ten that gets written, so the lowest InternalDecPt -
                // DisplayDecPt digits are dropped without rounding. Example: Value "1234",
                // InternalDecPt 2, DisplayDecPt 1 gives i = 1. The loop writes 12, then ".", then
                // 3, and stops before the units digit, returning "12.3" for the stored 12.34.
                int i = nd - dd;
                // When the display asks for as many decimals as are stored, or more, nothing is
                // dropped (i = 0) and no zeros are added. Example: Value "1234" with both decimal
                // counts at 2 writes "12", ".", "3", "4" and returns "12.34".
                if (i <= 0)
                {
                    i = 0;
                }
                // dd is the power at which the point is inserted, just before that power's digit
                // is appended. The point always goes just below the stored units digit, at power
                // InternalDecPt - 1. With no display decimals or no internal decimals dd is -1,
                // so no point is written. Example: Value "12345", InternalDecPt 3, DisplayDecPt 1
                // gives i = 2 and dd = 2. The loop writes 12, then ".", then 3, and returns "12.3".
                dd = DisplayDecPt > 0 ? InternalDecPt - 1 : -1;
                string b = "";
                // Each pass handles one power of ten, from InternalDecPt down to i, so there are
                // InternalDecPt - i + 1 passes. The first pass divides by ten to the power
                // InternalDecPt and so writes the whole integer part as one chunk, however many
                // digits it has; every later pass writes a single digit. Example: Value "98765"
                // with both decimal counts at 2 runs passes at 2, 1 and 0, writing 987, then the
                // point and 6, then 5, giving "987.65".
                for ( ; i <= nd; nd-- )
                {
                    if (nd == dd)
                    {
                        // When the integer part is zero, the zero chunks are held back, so nothing
                        // has been written by the time the point is reached, and a leading "0"
                        // goes in first. Example: Value "5" with InternalDecPt 1 and DisplayDecPt
                        // 1: the first pass gets 0 and writes nothing, the second adds "0." and
                        // then 5, and "0.5" is returned.
                        if (b.Length == 0)
                            b += "0";
                        b += ".";
                    }
                    // Integer division truncates toward zero, so for a negative a each chunk is
                    // negative or zero, and its magnitude is what gets written. Because i is
                    // clamped to zero or more and nd never drops below i, the divisor is always a
                    // whole power of ten.
                    long n = System.Convert.ToInt64(a / System.Convert.ToInt32(Math.Pow(10, System.Convert.ToDouble(nd))));
                    // The sign is written once, at the front, when the first negative chunk
                    // appears; later chunks add only their magnitude, because b already starts
                    // with "-". Example: Value "-1234" with both decimal counts at 2 writes "12",
                    // puts "-" in front, then adds ".3" and "4", giving "-12.34". When the integer
                    // part is zero the sign arrives after the "0.": Value "-5" with InternalDecPt
                    // 1 and DisplayDecPt 1 builds "0.5" and then returns "-0.5".
                    if (n < 0)
                    {
                        b += Math.Abs(n);
                        if (!b.StartsWith("-"))
                        {
                            b = "-" + b;
                        }
                    } 
                    else
                    {
                        if (b.Length == 1 && n == 0 && b == "0")
                        {
                        }
                        else
                        {
                            // Zero chunks are suppressed while nothing has been written yet,
                            // except on the last pass, which without a point is the units
                            // position. A value under one with no display decimals therefore
                            // returns "0" rather than an empty string. Example: Value "0" with
                            // both counts at 0 gives "0"; Value "5" with InternalDecPt 1 and
                            // DisplayDecPt 0 gives "0"; Value "120" with both at 0 gives "120".
                            if (b.Length == 0 && n == 0)
                            {
                                if (nd == i)
                                {
                                    b += n;
                                }
                            }
                            else
                            {
                                b += n;
                            }
                        }
                    }
                    // Removes the part just written, so the next pass sees only the lower digits.
                    // Example: for Value "1234" with InternalDecPt 2 the remainder is 34 after the
                    // chunk 12, and 4 after the digit 3. For a negative value the subtracted chunk
                    // is itself negative, so the remainder stays negative or reaches zero.
                    a -= System.Convert.ToInt64(n * Math.Pow(10, nd));
                }
                // When both decimal counts are zero or more, the last pass always writes
                // something, so the result is never empty. A negative count can put i above
                // InternalDecPt; the loop then makes no pass and an empty string comes back.
                return b;
            }
            else
            {
                // Bit values skip parsing entirely, so Value comes back unchanged, even if it is
                // null or not a number.
                return Value;
            }
        }


        /// <summary>
        /// These start as empty lists, so a BlockVM made with the parameterless constructor can
        /// still be iterated and displays no input lines. The constructor that takes a Block
        /// replaces both with the list objects that Block returns.
        /// </summary>
        public List<BlockItem> Inputs = new List<BlockItem>();
        public List<BlockItem> Outputs = new List<BlockItem>();

        /// <summary>
        /// After this runs, Inputs and Outputs are the list objects item returned, not copies, and
        /// the occupied arrays match their counts at this moment. The white 80 by 20 box with
        /// DisplayName is only a starting look: changeTextBlock replaces the content and raises the
        /// minimum size to at least 84 by 84.
        /// </summary>
        public BlockVM(Block item)
        {
            sourceBlock = item;
            // With hit testing off, this element and everything it contains are skipped by mouse
            // hit tests, so a click on the block reaches whatever lies beneath it.
            this.IsHitTestVisible = false;


            // Each value is taken at this moment; later changes to item's members do not reach
            // these properties.
            UniqueID = item.UniqueID;
            IDName = item.Name;
            DisplayName = item.DisplayName;
            Description = item.Description;
            BlockVersion = item.BlockVersion;
            FunctionNum = item.FunctionNumber;
            SingleUse = item.SingleUse;

            // These are plain assignments, so Inputs and Outputs refer to the very list objects
            // item returned. changeTextBlock later changes the displayInBlock and DisplayValue of
            // the BlockItem objects inside Inputs in place.
            Inputs = item.InputList;
            Outputs = item.OutputList;

            occupiedInp = new int[Inputs.Count];
            occupiedOut = new int[Outputs.Count];

            Background = Brushes.White ;
            // Starting size only. The default layout in changeTextBlock recomputes Height only
            // while it is 84 or less, so this small height lets the first call size the block from
            // its displayed inputs, and Width 80 is lifted to 84 there.
            Width = 80;
            Height = 20;
			
            // defaultBrush gets the same black as BorderBrush, keeping the two in step until
            // changeTextBlock changes them.
            BorderBrush = Brushes.Black;
            defaultBrush = Brushes.Black;
            BorderThickness = new Thickness(1);

            // A single centred line showing DisplayName. changeTextBlock throws it away on every
            // call by assigning a new Child.
            Child = new TextBlock
            {
                Text = DisplayName,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Leaves everything at its defaults: Inputs and Outputs stay empty lists, the occupied
        /// arrays and the string properties stay null, and no Child is set. A null DisplayName
        /// matches no case label in changeTextBlock, so such an instance takes the default layout,
        /// with a body that has no value lines.
        /// </summary>
        public BlockVM()
        {
            defaultBrush = Brushes.Black;

        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: each field of the new object refers to the same
        /// instance as in this one. The copy therefore shares the Inputs and Outputs lists, the
        /// occupied arrays, sourceBlock and the brushes, and changing a BlockItem through the copy
        /// changes it here as well. CloneInputs builds a separate list from each item's own Clone.
        /// </summary>
        public BlockVM Clone()
        {
            BlockVM newBlock = (BlockVM)this.MemberwiseClone();
            return newBlock;
        }

        /// <summary>
        /// Returns a new list holding each input's Clone in the current order; each copy is
        /// whatever BlockItem.Clone produces. Outputs are not copied, and this object's Inputs list
        /// is left as it is, so the caller has to put the result where it is needed. An empty
        /// Inputs gives an empty list.
        /// </summary>
        public List<BlockItem> CloneInputs()
        {
            List<BlockItem> CloneInput = new List<BlockItem>();
            foreach (BlockItem item in Inputs)
            {
                // The cast throws InvalidCastException if an item's Clone returns something that
                // is not a BlockItem, and then no list is returned.
                BlockItem newBlock = (BlockItem)item.Clone();
                CloneInput.Add(newBlock);
            }
            return CloneInput;
        }
        

        /// <summary>
        /// Rebuilds the block's content for thisType and returns the size the new layout needs. It
        /// first settles which inputs appear in the body and formats their values, then builds a
        /// body grid with the name, the value lines and blockNumber. Finally it picks a layout by
        /// DisplayName: known names wrap the body with tab cells and set MinWidth and MinHeight,
        /// while any other name shows the body alone and sets Width and Height. Each call creates
        /// every element anew, so only Width, Height, BorderBrush, BorderThickness and defaultBrush
        /// carry over from earlier calls.
        /// </summary>
        public Size changeTextBlock(ControllerType thisType)
        {
            // Fallback size and minimums. Each layout below assigns its own values to all three,
            // so these only mark the starting point.
            Size temp = new Size(84, 84);
            MinWidth = 84;
            MinHeight = 84;

            // Collects, in Inputs order, the items whose displayInBlock is true after the pass
            // below. Only these get a value line in the body, and only their count sizes the
            // default layout.
            List<BlockItem> inputsInBlock = new List<BlockItem>();

            foreach (BlockItem item in Inputs)
            {
                // An input named "bInNONC" has its displayInBlock flag rewritten from its own
                // Value on every call: "1" shows it, and any other value, null included, hides it.
                // Any earlier setting of that flag is lost.
                if (item.Name == "bInNONC")
                {
                    if (item.Value == "1")
                    {
                        item.displayInBlock = true;
                    }
                    else
                    {
                        item.displayInBlock = false;
                    }
                }

                // Items with any other name keep whatever displayInBlock flag they already carry;
                // this method does not change it.
                if (item.displayInBlock)
                {
                    inputsInBlock.Add(item);
                }
            }
            // Accumulates the body text. Lines are joined with "\n" and nothing goes before the
            // first line, so an empty result means there is neither gate text nor any displayed
            // input.
            string tempDisplayValue = "";

            // Gate text is added only when IDName is exactly "blckLOGIC". Such a block needs at
            // least eight inputs, because positions 3 to 7 are read by index and a shorter list
            // makes the indexer throw ArgumentOutOfRangeException before anything is drawn.
            if (IDName == "blckLOGIC")
            {
                // Positions 3 and 4 are read as the two gate codes and positions 5 to 7 as the
                // invert settings for the letters A, B and C.
                BlockItem gate1 = Inputs[3];
                BlockItem gate2 = Inputs[4];
                BlockItem invertA = Inputs[5];
                BlockItem invertB = Inputs[6];
                BlockItem invertC = Inputs[7];
                string gate1Text = "";
                string gate2Text = "";
                string aText = "";
                string bText = "";
                string cText = "";

                // Each letter is shown plainly only when its invert Value is exactly "0"; any
                // other value, null included, puts a "/" in front of it.
                if (invertA.Value == "0")
                {
                    aText = "A";
                }
                else
                {
                    aText = "/A";
                }
                if (invertB.Value == "0")
                {
                    bText = "B";
                }
                else
                {
                    bText = "/B";
                }
                if (invertC.Value == "0")
                {
                    cText = "C";
                }
                else
                {
                    cText = "/C";
                }

                // Gate codes depend on the controller type: under PCC4 gate 1 takes "1" to "4" for
                // AND, or, NAND and NOR. A code not listed for the type, or any other
                // ControllerType, leaves that gate word empty, and the text is still built with
                // the empty word in place.
                switch (thisType)
                {
                    case ControllerType.PCC4:
                    {
                        switch (gate1.Value)
                        {
                            case "1":
                                gate1Text = "AND";
                                break;
                            case "2":
                                gate1Text = "or";
                                break;
                            case "3":
                                gate1Text = "NAND";
                                break;
                            case "4":
                                gate1Text = "NOR";
                                break;
                        }
                        // Gate 2 lists only two codes, so a "3" or "4" here gives an empty word.
                        switch (gate2.Value)
                        {
                            case "1":
                                gate2Text = "AND";
                                break;
                            case "2":
                                gate2Text = "or";
                                break;
                        }
                        break;
                    }
                    // FSC moves every code down by one: "0" to "3" give the same four words as "1"
                    // to "4" under PCC4, and gate 2 accepts "0" and "1".
                    case ControllerType.FSC:
                    {
                        switch (gate1.Value)
                        {
                            case "0":
                                gate1Text = "AND";
                                break;
                            case "1":
                                gate1Text = "or";
                                break;
                            case "2":
                                gate1Text = "NAND";
                                break;
                            case "3":
                                gate1Text = "NOR";
                                break;
                        }
                        switch (gate2.Value)
                        {
                            case "0":
                                gate2Text = "AND";
                                break;
                            case "1":
                                gate2Text = "or";
                                break;
                        }
                        break;
                    }
                }

                // Two lines: the first gate in parentheses, then the second gate with C. Example:
                // invert values "1", "0", "0" with gate codes "3" and "2" under PCC4 give "(/A
                // NAND B)" and "or C". Under another ControllerType both words are empty, which
                // gives "(A  B)" and " C", with the doubled and leading spaces.
                tempDisplayValue += "(" + aText + " " + gate1Text + " " + bText + ")\n" + gate2Text + " " + cText;
            }

                // Runs for every block, not only "blckLOGIC" ones, and adds one line per displayed
                // input after any gate text. Example: an input with shortName "SP", no
                // DisplayLabel, Value "1234", InternalDecPt 2 and DisplayDecPt 1 adds the line "SP
                // : 12.3".
                foreach (BlockItem check in inputsInBlock)
                {
                    // The formatted text is stored on the BlockItem itself and stays there after
                    // this call. An input whose Value does not parse makes Convert throw here,
                    // which stops the rebuild before Child is replaced, so the previous content
                    // stays on screen.
                    check.DisplayValue = Convert(check.Value, check.InternalDecPt, check.InternalType, check.DisplayDecPt);

                    // A null or empty DisplayLabel falls back to shortName; any other text, even
                    // spaces only, is used as it is.
                    if (check.DisplayLabel == "" || check.DisplayLabel == null)
                    {
                        if (tempDisplayValue != "")
                        {
                            tempDisplayValue += "\n";
                        }
                        // Example: shortName "SP" with DisplayValue "0.5" adds "SP : 0.5"; the
                        // spaces around the colon are part of the format.
                        tempDisplayValue += check.shortName + " : " + check.DisplayValue;
                    }
                    else
                    {
                        if (tempDisplayValue != "")
                        {
                            tempDisplayValue += "\n";
                        }
                        tempDisplayValue += check.DisplayLabel + " : " + check.DisplayValue;
                    }
                }


            // temporary is the outer grid that holds the body and the tab column in the named
            // layouts, tempTop holds the tab cells, and tempBottom is the body. Which of them ends
            // up as Child depends on the layout chosen by DisplayName.
            Grid temporary = new Grid();
            Grid tempTop = new Grid();
            Grid tempBottom = new Grid();
            tempBottom.ShowGridLines = false;

            // tempBottom ends up with seven equal rows, numbered 0 to 6, added as the elements
            // that use them are built. Row 0 holds the name, rows 1 to 5 the value text, with a
            // line at the top of row 1 and another at the bottom of row 5, and row 6 the block
            // number.
            tempBottom.RowDefinitions.Add(new RowDefinition());
            TextBlock tempTextblock = new TextBlock
            {
                Text = DisplayName,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            };
            // Row 0 shows DisplayName, the same text the constructor showed.
            tempTextblock.SetValue(Grid.RowProperty, 0);
            tempBottom.Children.Add(tempTextblock);


            tempBottom.RowDefinitions.Add(new RowDefinition());
            // A strip two units high with a one-unit border, held at the top of row 1, that draws
            // the line between the name and the value text.
            Border tempBorder1 = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                Height = 2,
                Width = double.NaN,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            tempBorder1.SetValue(Grid.RowProperty, 1);
            tempBottom.Children.Add(tempBorder1);

            tempBottom.RowDefinitions.Add(new RowDefinition());
            tempBottom.RowDefinitions.Add(new RowDefinition());
            tempBottom.RowDefinitions.Add(new RowDefinition());

            // Text is the whole accumulated string, gate lines first, so all the value lines of a
            // block share this one TextBlock.
            TextBlock tempTextblock2 = new TextBlock
            {
                Text = tempDisplayValue,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            };
            // Starting at row 1 and spanning five rows gives the value text rows 1 to 5, so it is
            // centred in the band between the two line strips.
            tempTextblock2.SetValue(Grid.RowProperty, 1);
            tempTextblock2.SetValue(Grid.RowSpanProperty, 5);
            tempBottom.Children.Add(tempTextblock2);

            tempBottom.RowDefinitions.Add(new RowDefinition());
            // The matching strip at the bottom of row 5 closes the value band from below.
            Border tempBorder2 = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Bottom,
                Height = 2,
                Width = double.NaN,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            tempBorder2.SetValue(Grid.RowProperty, 5);
            tempBottom.Children.Add(tempBorder2);

            tempBottom.RowDefinitions.Add(new RowDefinition());
            // The block number fills the last row; changing blockNumber shows only after another
            // call.
            TextBlock tempTextblock3 = new TextBlock
            {
                Text = blockNumber.ToString(),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            };
            tempTextblock3.SetValue(Grid.RowProperty, 6);
            tempBottom.Children.Add(tempTextblock3);

            // The layout is chosen by DisplayName, not IDName, with exact, case-sensitive matches;
            // a null or unlisted name goes to default. AIN, DIN, AOUT, DOUT, TOUT, ROUT and COMM
            // each put the body in a thick bordered cell beside a tab column. Most of them read
            // inputs at fixed positions, so a block with one of these names must have entries at
            // those positions or the list indexer throws.
            switch (DisplayName)
            {
                // AIN puts the tab column to the left of the body. Its strings start empty apart
                // from "+" and "-", so a board or channel setting with no listed case still draws
                // the tab rows, with those two signs and blank boxes.
                case "AIN":
                {
                        string PlusLow = "";
                        string PlusHigh = "";
                        string PlusOff = "";
                        string topRight = "";
                        string topLeft = "+";
                        string bottomRight = "-";

                        temporary.ShowGridLines = false;

                        // Column 0 is added first for the tabs. Three more are added after the
                        // tabs are built, so the body can span columns 1 to 3.
                        temporary.ColumnDefinitions.Add(new ColumnDefinition());

                        switch (thisType)
                        {
                            case ControllerType.PCC4:
                            {
                                // Under PCC4 nothing is chosen unless index 0 is an OPTION BOARD
                                // entry whose Value is "0", "1" or "2". With "0" and an INPUT
                                // CHANNEL entry at index 1, channels "1" to "5" each get their own
                                // PlusHigh and PlusOff, while topRight and PlusLow are the same
                                // for all five. Example: channel "3" sets "+24", "16", "21" and
                                // "22".
                                if (Inputs[0].DisplayName == "OPTION BOARD" && Inputs[0].Value == "0" && Inputs[1].DisplayName == "INPUT CHANNEL")
                                {
                                        switch (Inputs[1].Value)
                                    {
                                            case "1":
                                                {
                                                    topRight = "+24";
                                                    PlusLow = "16";
                                                    PlusHigh = "17";
                                                    PlusOff = "18";
                                                    break;
                                                }
                                            case "2":
                                                {
                                                    topRight = "+24";
                                                    PlusLow = "16";
                                                    PlusHigh = "19";
                                                    PlusOff = "20";
                                                    break;
                                                }
                                            case "3":
                                                {
                                                    topRight = "+24";
                                                    PlusLow = "16";
                                                    PlusHigh = "21";
                                                    PlusOff = "22";
                                                    break;
                                                }
                                            case "4":
                                                {
                                                    topRight = "+24";
                                                    PlusLow = "16";
                                                    PlusHigh = "23";
                                                    PlusOff = "24";
                                                    break;
                                                }
                                            case "5":
                                                {
                                                    topRight = "+24";
                                                    PlusLow = "16";
                                                    PlusHigh = "25";
                                                    PlusOff = "26";
                                                    break;
                                                }
                                    }
                                }

                                // Board "1" chooses strings by the value of
                                // DrawFileInfo.OptionBoard1, read at call time, so a change there
                                // shows only after another call. The values 1, 2 and 3 give the
                                // same strings for the channels they list, 4 gives a different
                                // set, and 0 or any unlisted value leaves the defaults. Example:
                                // value 1 with channel "4" sets "+24", "27", "1-46" and "1-47".
                                if (Inputs[0].DisplayName == "OPTION BOARD" && Inputs[0].Value == "1")
                                {
                                    switch (DrawFileInfo.OptionBoard1)
                                    {
                                        case 0:
                                        {
                                            break;
                                        }
                                        case 1:
                                        {
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-40";
                                                            PlusOff = "1-41";
                                                            break;
                                                        }
                                                    case "2":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-42";
                                                            PlusOff = "1-43";
                                                            break;
                                                        }
                                                    case "3":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-44";
                                                            PlusOff = "1-45";
                                                            break;
                                                        }
                                                    case "4":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-46";
                                                            PlusOff = "1-47";
                                                            break;
                                                        }
                                                    case "5":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-48";
                                                            PlusOff = "1-49";
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        }
                                        // Values 2 and 3 list only channels "1" to "3", so channel
                                        // "4" or "5" under them keeps the empty defaults.
                                        case 2:
                                        {

                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-40";
                                                            PlusOff = "1-41";
                                                            break;
                                                        }
                                                    case "2":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-42";
                                                            PlusOff = "1-43";
                                                            break;
                                                        }
                                                    case "3":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-44";
                                                            PlusOff = "1-45";
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        }
                                        case 3:
                                        {

                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-40";
                                                            PlusOff = "1-41";
                                                            break;
                                                        }
                                                    case "2":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-42";
                                                            PlusOff = "1-43";
                                                            break;
                                                        }
                                                    case "3":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "27";
                                                            PlusHigh = "1-44";
                                                            PlusOff = "1-45";
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        }
                                        // Value 4 sets topRight to "+5" and lists two channels
                                        // that share PlusLow and PlusOff and differ only in
                                        // PlusHigh.
                                        case 4:
                                        {
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        {
                                                            topRight = "+5";
                                                            PlusLow = "1-48";
                                                            PlusHigh = "1-49";
                                                            PlusOff = "1-51";
                                                            break;
                                                        }
                                                    case "2":
                                                        {
                                                            topRight = "+5";
                                                            PlusLow = "1-48";
                                                            PlusHigh = "1-50";
                                                            PlusOff = "1-51";
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }

                                // Board "2" follows the same pattern as board "1", with
                                // DrawFileInfo.OptionBoard2 as the selector and "28" and the "2-"
                                // strings in place of "27" and the "1-" strings. Each selector
                                // value lists the same channels as under board "1". Example:
                                // OptionBoard2 at 4 with channel "2" gives "+5", "2-48", "2-50"
                                // and "2-51".
                                if (Inputs[0].DisplayName == "OPTION BOARD" && Inputs[0].Value == "2")
                                {
                                    switch (DrawFileInfo.OptionBoard2)
                                    {
                                        case 0:
                                        {
                                            break;
                                        }
                                        case 1:
                                        {
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-40";
                                                            PlusOff = "2-41";
                                                            break;
                                                        }
                                                    case "2":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-42";
                                                            PlusOff = "2-43";
                                                            break;
                                                        }
                                                    case "3":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-44";
                                                            PlusOff = "2-45";
                                                            break;
                                                        }
                                                    case "4":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-46";
                                                            PlusOff = "2-47";
                                                            break;
                                                        }
                                                    case "5":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-48";
                                                            PlusOff = "2-49";
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        }
                                        case 2:
                                        {
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-40";
                                                            PlusOff = "2-41";
                                                            break;
                                                        }
                                                    case "2":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-42";
                                                            PlusOff = "2-43";
                                                            break;
                                                        }
                                                    case "3":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-44";
                                                            PlusOff = "2-45";
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        }
                                        case 3:
                                        {

                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-40";
                                                            PlusOff = "2-41";
                                                            break;
                                                        }
                                                    case "2":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-42";
                                                            PlusOff = "2-43";
                                                            break;
                                                        }
                                                    case "3":
                                                        {
                                                            topRight = "+24";
                                                            PlusLow = "28";
                                                            PlusHigh = "2-44";
                                                            PlusOff = "2-45";
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        }
                                        case 4:
                                        {
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        {
                                                            topRight = "+5";
                                                            PlusLow = "2-48";
                                                            PlusHigh = "2-49";
                                                            PlusOff = "2-51";
                                                            break;
                                                        }
                                                    case "2":
                                                        {
                                                            topRight = "+5";
                                                            PlusLow = "2-48";
                                                            PlusHigh = "2-50";
                                                            PlusOff = "2-51";
                                                            break;
                                                        }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                            // Under FSC the only entry read is at index 3, so such an AIN block
                            // needs at least four inputs. If that entry's DisplayName is not
                            // "Channel", all strings stay at their defaults.
                            case ControllerType.FSC:
                            {
                                if (Inputs[3].DisplayName == "Channel")
                                {
                                    // Once a Channel entry is found, the three labels change even
                                    // if its Value matches no case, so an unlisted channel still
                                    // shows these labels with blank boxes. Channels "1" to "8"
                                    // each set their own three strings; for example "5" sets
                                    // "138", "137" and "141".
                                    topRight = "22 V+";
                                    topLeft = "mA";
                                    bottomRight = "Shld";

                                    switch (Inputs[3].Value)
                                    {
                                        case "1":
                                            {
                                                PlusLow = "126";
                                                PlusHigh = "125";
                                                PlusOff = "129";
                                                break;
                                            }
                                        case "2":
                                            {
                                                PlusLow = "128";
                                                PlusHigh = "127";
                                                PlusOff = "130";
                                                break;
                                            }
                                        case "3":
                                            {
                                                PlusLow = "132";
                                                PlusHigh = "131";
                                                PlusOff = "135";
                                                break;
                                            }
                                        case "4":
                                            {
                                                PlusLow = "134";
                                                PlusHigh = "133";
                                                PlusOff = "136";
                                                break;
                                            }
                                        case "5":
                                            {
                                                PlusLow = "138";
                                                PlusHigh = "137";
                                                PlusOff = "141";
                                                break;
                                            }
                                        case "6":
                                            {
                                                PlusLow = "140";
                                                PlusHigh = "139";
                                                PlusOff = "142";
                                                break;
                                            }
                                        case "7":
                                            {
                                                PlusLow = "144";
                                                PlusHigh = "143";
                                                PlusOff = "147";
                                                break;
                                            }
                                        case "8":
                                            {
                                                PlusLow = "146";
                                                PlusHigh = "145";
                                                PlusOff = "148";
                                                break;
                                            }
                                    }
                                }
                                break;
                            }
                        }

                        // Tabs are built only when DisplayIOTabs is on and the type is PCC4 or
                        // FSC. Otherwise tempTop stays an empty grid but is still placed in column
                        // 0, so the body keeps the same position and width whether or not the tabs
                        // are drawn.
                        if (DisplayIOTabs && (thisType == ControllerType.PCC4 || thisType == ControllerType.FSC))
                        {
                            // The tab grid gets six rows: unboxed rows 0, 2 and 4 show topRight,
                            // topLeft and bottomRight, and boxed rows 1, 3 and 5 show PlusLow,
                            // PlusHigh and PlusOff.
                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput1Top = new TextBlock
                            {
                                Text = topRight,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput1Top.SetValue(Grid.RowProperty, 0);
                            tempTop.Children.Add(tempTextblockInput1Top);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput2Left = new TextBlock
                            {
                                Text = PlusLow,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            // Each value cell is wrapped in a box with a one-unit border stretched
                            // to fill its row, which sets it apart from the unboxed label rows.
                            Border tb1Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            // The border, not the TextBlock, is given the row, so the box fills
                            // the whole row and the text is centred inside it.
                            tb1Border.Child = tempTextblockInput2Left;
                            tb1Border.SetValue(Grid.RowProperty, 1);
                            tempTop.Children.Add(tb1Border);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput3BottomTop = new TextBlock
                            {
                                Text = topLeft,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput3BottomTop.SetValue(Grid.RowProperty, 2);
                            tempTop.Children.Add(tempTextblockInput3BottomTop);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput4BottomBottom = new TextBlock
                            {
                                Text = PlusHigh,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb2Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb2Border.Child = tempTextblockInput4BottomBottom;
                            tb2Border.SetValue(Grid.RowProperty, 3);
                            tempTop.Children.Add(tb2Border);

                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput5OutputTop = new TextBlock
                            {
                                Text = bottomRight,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput5OutputTop.SetValue(Grid.RowProperty, 4);
                            tempTop.Children.Add(tempTextblockInput5OutputTop);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput6OutputBottom = new TextBlock
                            {
                                Text = PlusOff,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb3Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };

                            tb3Border.Child = tempTextblockInput6OutputBottom;
                            tb3Border.SetValue(Grid.RowProperty, 5);
                            tempTop.Children.Add(tb3Border);
                        }

                        // MaxHeight 100 with bottom alignment keeps the tab grid to at most 100
                        // units at the foot of its column, so in the taller AIN block, at least
                        // 124 high, the tabs sit along the lower part of the body.
                        tempTop.SetValue(Grid.ColumnProperty, 0);
                        tempTop.MaxHeight = 100;
                        tempTop.VerticalAlignment = VerticalAlignment.Bottom;
                        temporary.Children.Add(tempTop);

                        // With four star columns of equal share, the tab column gets a quarter of
                        // the grid's width and the body the other three quarters.
                        temporary.ColumnDefinitions.Add(new ColumnDefinition());
                        temporary.ColumnDefinitions.Add(new ColumnDefinition());
                        temporary.ColumnDefinitions.Add(new ColumnDefinition());
                        // The body border is three units thick, heavier than the one-unit boxes in
                        // the tabs.
                        Border tb = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3)
                        };
                        // The body grid becomes this border's child, so the name, value lines and
                        // number all sit inside the thick frame.
                        tb.Child = tempBottom;
                        tb.SetValue(Grid.ColumnProperty, 1);
                        tb.SetValue(Grid.ColumnSpanProperty, 3);

                        temporary.Children.Add(tb);

                        // Negative margins let the grid reach beyond the block's own box: 31 units
                        // past the left edge, where the tab column sits, and 3 units on the other
                        // sides.
                        temporary.Margin = new Thickness(-31, -3, -3, -3);

                        Child = temporary;
                        // The outer border is painted white and, in this layout only, given zero
                        // thickness; the visible outline comes from the body's thick border.
                        BorderBrush = Brushes.White;
                        BorderThickness = new Thickness(0);
                        defaultBrush = Brushes.White;

                        // AIN reports 84 by 124, the tallest of the named layouts. Width and
                        // Height are left as they are, and in WPF layout MinWidth and MinHeight
                        // win over a smaller Width or Height.
                        temp = new Size(84, 124);
                        MinWidth = 84;
                        MinHeight = 124;
                        break;
                }
                // DIN also puts its tab column on the left. C starts as "N", which adds the third
                // and fourth tab rows by default; only the FSC branch clears it.
                case "DIN":
                {
                    string NO = "";
                    string C = "N";
                    string NC = "";
                    string Label = "";

                    temporary.ShowGridLines = false;

                    temporary.ColumnDefinitions.Add(new ColumnDefinition());

                    switch (thisType)
                    {
                        case ControllerType.PCC4:
                        {
                            // Under PCC4, with OPTION BOARD "0" at index 0 and a CHANNEL entry at
                            // index 1, channels "1" to "5" share Label "H" and NC "1L" and differ
                            // only in NO. Example: channel "2" shows "H", "5L", "N" and "1L", top
                            // to bottom.
                            if (Inputs[0].DisplayName == "OPTION BOARD" && Inputs[0].Value == "0" && Inputs[1].DisplayName == "CHANNEL")
                            {
                                switch (Inputs[1].Value)
                                {
                                    case "1":
                                    {
                                        Label = "H";
                                        NO = "4L";
                                        NC = "1L";
                                        break;
                                    }
                                    case "2":
                                    {
                                        Label = "H";
                                        NO = "5L";
                                        NC = "1L";
                                        break;
                                    }
                                    case "3":
                                    {
                                        Label = "H";
                                        NO = "6L";
                                        NC = "1L";
                                        break;
                                    }
                                    case "4":
                                    {
                                        Label = "H";
                                        NO = "7L";
                                        NC = "1L";
                                        break;
                                    }
                                    case "5":
                                    {
                                        Label = "H";
                                        NO = "8L";
                                        NC = "1L";
                                        break;
                                    }
                                }
                            }

                            // Boards "1" and "2" give strings only when the matching DrawFileInfo
                            // value is 5 and index 1 is a CHANNEL entry. Channels "1" to "4" then
                            // each get their own NO and NC. Example: board "1", channel "3" gives
                            // "H", "1-48", "N" and "1-49".
                            if (Inputs[0].DisplayName == "OPTION BOARD" && Inputs[0].Value == "1")
                            {
                                if (Inputs[1].DisplayName == "CHANNEL")
                                {
                                    switch (DrawFileInfo.OptionBoard1)
                                    {
                                        case 0:
                                        {
                                            break;
                                        }
                                        case 5:
                                        {
                                            switch (Inputs[1].Value)
                                            {
                                                case "1":
                                                {
                                                    Label = "H";
                                                    NO = "1-44";
                                                    NC = "1-45";
                                                    break;
                                                }
                                                case "2":
                                                {
                                                    Label = "H";
                                                    NO = "1-46";
                                                    NC = "1-47";
                                                    break;
                                                }
                                                case "3":
                                                {
                                                    Label = "H";
                                                    NO = "1-48";
                                                    NC = "1-49";
                                                    break;
                                                }
                                                case "4":
                                                {
                                                    Label = "H";
                                                    NO = "1-50";
                                                    NC = "1-51";
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            // Same as board "1", using DrawFileInfo.OptionBoard2 and the "2-"
                            // strings.
                            if (Inputs[0].DisplayName == "OPTION BOARD" && Inputs[0].Value == "2")
                            {
                                if (Inputs[1].DisplayName == "CHANNEL")
                                {
                                    switch (DrawFileInfo.OptionBoard2)
                                    {
                                        case 0:
                                        {
                                            break;
                                        }
                                        case 5:
                                        {
                                            switch (Inputs[1].Value)
                                            {
                                                case "1":
                                                {
                                                    Label = "H";
                                                    NO = "2-44";
                                                    NC = "2-45";
                                                    break;
                                                }
                                                case "2":
                                                {
                                                    Label = "H";
                                                    NO = "2-46";
                                                    NC = "2-47";
                                                    break;
                                                }
                                                case "3":
                                                {
                                                    Label = "H";
                                                    NO = "2-48";
                                                    NC = "2-49";
                                                    break;
                                                }
                                                case "4":
                                                {
                                                    Label = "H";
                                                    NO = "2-50";
                                                    NC = "2-51";
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        }
                        // Under FSC, a Channel entry at index 2 puts its Value straight into the
                        // first box and clears C, so only the label row and that box are drawn.
                        // Without such an entry the defaults stay, and C "N" still adds two more
                        // rows with empty boxes.
                        case ControllerType.FSC:
                        {
                            if (Inputs[2].DisplayName == "Channel")
                            {
                                Label = "";
                                C = "";
                                NC = "";
                                NO = Inputs[2].Value.ToString();
                            }
                            break;
                        }
                    }

                    // Same gating as AIN: when tabs are off, or the type is neither PCC4 nor FSC,
                    // an empty tempTop still takes up the column.
                    if (DisplayIOTabs && (thisType == ControllerType.PCC4 || thisType == ControllerType.FSC))
                    {
                        tempTop.RowDefinitions.Add(new RowDefinition());
                        TextBlock tempTextblockInput1Top = new TextBlock
                        {
                            Text = Label,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = new SolidColorBrush(Colors.Black)
                        };
                        tempTextblockInput1Top.SetValue(Grid.RowProperty, 0);
                        tempTop.Children.Add(tempTextblockInput1Top);


                        tempTop.RowDefinitions.Add(new RowDefinition());
                        TextBlock tempTextblockInput2Left = new TextBlock
                        {
                            Text = NO,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = new SolidColorBrush(Colors.Black)
                        };

                        Border tb1Border = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1)
                        };
                        tb1Border.Child = tempTextblockInput2Left;
                        tb1Border.SetValue(Grid.RowProperty, 1);
                        tempTop.Children.Add(tb1Border);

                        // The third and fourth rows are added only when C is not empty, so the FSC
                        // layout has two rows and the PCC4 layout four.
                        if (C != "")
                        {
                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput3BottomTop = new TextBlock
                            {
                                Text = C,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput3BottomTop.SetValue(Grid.RowProperty, 2);
                            tempTop.Children.Add(tempTextblockInput3BottomTop);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput4BottomBottom = new TextBlock
                            {
                                Text = NC,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb2Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb2Border.Child = tempTextblockInput4BottomBottom;
                            tb2Border.SetValue(Grid.RowProperty, 3);
                            tempTop.Children.Add(tb2Border);
                        }
                    }

                    // tempTop goes into column 0 whether or not it received any rows.
                    tempTop.SetValue(Grid.ColumnProperty, 0);
                    tempTop.MaxHeight = 100;
                    tempTop.VerticalAlignment = VerticalAlignment.Bottom;
                    temporary.Children.Add(tempTop);

                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    Border tb = new Border
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Height = double.NaN,
                        Width = double.NaN,
                        BorderBrush = Brushes.Black,
                        BorderThickness = new Thickness(3)
                    };
                    tb.Child = tempBottom;
                    tb.SetValue(Grid.ColumnProperty, 1);
                    tb.SetValue(Grid.ColumnSpanProperty, 3);

                    temporary.Children.Add(tb);

                    // DIN moves the grid 32 units left so the tab column reaches outside the
                    // block, and unlike AIN it keeps zero margins on the other sides.
                    temporary.Margin = new Thickness(-32, 0, 0, 0);

                    Child = temporary;
                    BorderBrush = Brushes.White;
                    // Only the brushes turn white here. BorderThickness keeps its current value: 1
                    // from the constructor, or 3 if an earlier call took the default layout.
                    defaultBrush = Brushes.White;

                    // DIN reports 84 by 104.
                    temp = new Size(84, 104);
                    MinWidth = 84;
                    MinHeight = 104;
                    break;
                }
                // AOUT puts the body first and the tab column on the right, in column 3. PlusOff
                // starts as "-" and fills an unboxed label row here, while PlusLow and PlusHigh
                // fill the boxes.
                case "AOUT":
                {
                        string PlusLow = "";
                        string PlusHigh = "";
                        string PlusOff = "-";
                        string PlusSign = "";

                        temporary.ShowGridLines = false;


                    // The body is added before the type check, in columns 0 to 2 with a three-unit
                    // border; the fourth column for the tabs comes after it.
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    Border tbT = new Border
                    {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3)
                        };
                        tbT.Child = tempBottom;
                    tbT.SetValue(Grid.ColumnProperty, 0);
                        tbT.SetValue(Grid.ColumnSpanProperty, 3);

                        temporary.Children.Add(tbT);

                        temporary.ColumnDefinitions.Add(new ColumnDefinition());
                        switch (thisType)
                        {
                            case ControllerType.PCC4:
                            {
                                // Under PCC4 the board is read at index 1 and the channel at index
                                // 2, one place later than in AIN and DIN. Board "0" lists channels
                                // "1" and "2", while boards "1" and "2" give strings only when the
                                // matching DrawFileInfo value is 3. Example: board "1" with
                                // OptionBoard1 at 3 and channel "2" gives "+", "1-50" and "1-51".
                                if (Inputs[1].DisplayName == "OPTION BOARD" && Inputs[1].Value == "0" && Inputs[2].DisplayName == "CHANNEL")
                                {
                                    switch (Inputs[2].Value)
                                    {
                                        case "1":
                                            {
                                                PlusSign = "+";
                                                PlusLow = "11";
                                                PlusHigh = "12";
                                                break;
                                            }
                                        case "2":
                                            {
                                                PlusSign = "+";
                                                PlusLow = "13";
                                                PlusHigh = "14";
                                                break;
                                            }
                                    }
                                }

                                if (Inputs[1].DisplayName == "OPTION BOARD" && Inputs[1].Value == "1")
                                {
                                    if (DrawFileInfo.OptionBoard1 == 3 && Inputs[2].DisplayName == "CHANNEL")
                                    {
                                        switch (Inputs[2].Value)
                                        {
                                            case "1":
                                            {
                                                PlusSign = "+";
                                                PlusLow = "1-48";
                                                PlusHigh = "1-49";
                                                break;
                                            }
                                            case "2":
                                            {
                                                PlusSign = "+";
                                                PlusLow = "1-50";
                                                PlusHigh = "1-51";
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (Inputs[1].DisplayName == "OPTION BOARD" && Inputs[1].Value == "2")
                                {
                                    if (DrawFileInfo.OptionBoard2 == 3 && Inputs[2].DisplayName == "CHANNEL")
                                    {
                                        switch (Inputs[2].Value)
                                        {
                                            case "1":
                                            {
                                                PlusSign = "+";
                                                PlusLow = "2-48";
                                                PlusHigh = "2-49";
                                                break;
                                            }
                                            case "2":
                                            {
                                                PlusSign = "+";
                                                PlusLow = "2-50";
                                                PlusHigh = "2-51";
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                            // Under FSC, a Channel entry at index 3 changes both unboxed labels
                            // whatever its Value, and channels "1" to "3" fill the two boxes; for
                            // example "2" gives "121" and "122".
                            case ControllerType.FSC:
                            {
                                if (Inputs[3].DisplayName == "Channel")
                                {
                                    PlusSign = "mA +";
                                    PlusOff = "mA -/S";
                                    switch (Inputs[3].Value)
                                    {
                                        case "1":
                                        {
                                            PlusLow = "119";
                                            PlusHigh = "120";
                                            break;
                                        }
                                        case "2":
                                        {
                                            PlusLow = "121";
                                            PlusHigh = "122";
                                            break;
                                        }
                                        case "3":
                                        {
                                            PlusLow = "123";
                                            PlusHigh = "124";
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }

                        if (DisplayIOTabs && (thisType == ControllerType.PCC4 || thisType == ControllerType.FSC))
                        {
                            // Four rows: PlusSign unboxed, PlusLow boxed, PlusOff unboxed,
                            // PlusHigh boxed.
                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput1Top = new TextBlock
                            {
                                Text = PlusSign,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput1Top.SetValue(Grid.RowProperty, 0);
                            tempTop.Children.Add(tempTextblockInput1Top);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput2Left = new TextBlock
                            {
                                Text = PlusLow,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb1Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb1Border.Child = tempTextblockInput2Left;
                            tb1Border.SetValue(Grid.RowProperty, 1);
                            tempTop.Children.Add(tb1Border);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput3BottomTop = new TextBlock
                            {
                                Text = PlusOff,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput3BottomTop.SetValue(Grid.RowProperty, 2);
                            tempTop.Children.Add(tempTextblockInput3BottomTop);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput4BottomBottom = new TextBlock
                            {
                                Text = PlusHigh,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb2Border = new Border
                {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };

                            tb2Border.Child = tempTextblockInput4BottomBottom;
                            tb2Border.SetValue(Grid.RowProperty, 3);
                            tempTop.Children.Add(tb2Border);
                        }

                        // Column 3 is the fourth column added above, to the right of the three
                        // body columns.
                        tempTop.SetValue(Grid.ColumnProperty, 3);
                        tempTop.MaxHeight = 100;
                        tempTop.VerticalAlignment = VerticalAlignment.Bottom;
                        temporary.Children.Add(tempTop);

                        // The right margin of 38 units carries the tab column past the block's
                        // right edge; the other sides get 3.
                        temporary.Margin = new Thickness(-3, -3, -38, -3);

                        Child = temporary;
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;

                        // AOUT is the only named layout that reports a width above 84: 104 by 104.
                        temp = new Size(104, 104);
                        MinWidth = 104;
                        MinHeight = 104;
                        break;
                }
                // DOUT uses the right-hand tab column like AOUT. Middle and Lower are fixed
                // unboxed labels, and the strings are chosen without looking at thisType.
                case "DOUT":
                {
                        string C = "";
                        string NO = "";
                        string NC = "";
                        string Label = "";
                        string Middle = "OC";
                        string Lower = "-";

                        temporary.ShowGridLines = false;

                        temporary.ColumnDefinitions.Add(new ColumnDefinition());
                        temporary.ColumnDefinitions.Add(new ColumnDefinition());
                        temporary.ColumnDefinitions.Add(new ColumnDefinition());
                        Border tbT = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3)
                        };
                        tbT.Child = tempBottom;
                        tbT.SetValue(Grid.ColumnProperty, 0);
                        tbT.SetValue(Grid.ColumnSpanProperty, 3);

                        temporary.Children.Add(tbT);

                        temporary.ColumnDefinitions.Add(new ColumnDefinition());

                        // Indexes 1 and 2 are read for every controller type. Only OPTION BOARD
                        // "0" with an OUTPUT CHANNEL entry gives strings: channels "1" to "4"
                        // share Label "PS", NO "4" and NC "9" and differ only in C. Example:
                        // channel "3" shows "PS", "4", "OC", "7", "-" and "9" from top to bottom.
                        if (Inputs[1].DisplayName == "OPTION BOARD" && Inputs[1].Value == "0" && Inputs[2].DisplayName == "OUTPUT CHANNEL")
                        {
                            switch (Inputs[2].Value)
                            {
                                case "1":
                                    {
                                        Label = "PS";
                                        NO = "4";
                                        C = "5";
                                        NC = "9";
                                        break;
                                    }
                                case "2":
                                    {
                                        Label = "PS";
                                        NO = "4";
                                        C = "6";
                                        NC = "9";
                                        break;
                                    }
                                case "3":
                                    {
                                        Label = "PS";
                                        NO = "4";
                                        C = "7";
                                        NC = "9";
                                        break;
                                    }
                                case "4":
                                    {
                                        Label = "PS";
                                        NO = "4";
                                        C = "8";
                                        NC = "9";
                                        break;
                                    }
                            }
                        }

                        // Only PCC4 passes this test, so an FSC DOUT block shows an empty tab
                        // column even with DisplayIOTabs on.
                        if (DisplayIOTabs && thisType == ControllerType.PCC4)
                        {
                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput1Top = new TextBlock
                            {
                                Text = Label,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput1Top.SetValue(Grid.RowProperty, 0);
                            tempTop.Children.Add(tempTextblockInput1Top);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput2Left = new TextBlock
                            {
                                Text = NO,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb1Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb1Border.Child = tempTextblockInput2Left;
                            tb1Border.SetValue(Grid.RowProperty, 1);
                            tempTop.Children.Add(tb1Border);


                            // Row 2 is the fixed "OC" label; C fills the boxed row 3 and NC the
                            // boxed row 5, after the "-" label.
                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput3BottomTop = new TextBlock
                            {
                                Text = Middle,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput3BottomTop.SetValue(Grid.RowProperty, 2);
                            tempTop.Children.Add(tempTextblockInput3BottomTop);

                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput4BottomBottom = new TextBlock
                            {
                                Text = C,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb2Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb2Border.Child = tempTextblockInput4BottomBottom;
                            tb2Border.SetValue(Grid.RowProperty, 3);
                            tempTop.Children.Add(tb2Border);

                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput5OutputTop = new TextBlock
                            {
                                Text = Lower,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput5OutputTop.SetValue(Grid.RowProperty, 4);
                            tempTop.Children.Add(tempTextblockInput5OutputTop);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput6OutputBottom = new TextBlock
                            {
                                Text = NC,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb3Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };

                            tb3Border.Child = tempTextblockInput6OutputBottom;
                            tb3Border.SetValue(Grid.RowProperty, 5);
                            tempTop.Children.Add(tb3Border);
                        }
                        tempTop.SetValue(Grid.ColumnProperty, 3);
                        tempTop.MaxHeight = 100;
                        tempTop.VerticalAlignment = VerticalAlignment.Bottom;
                        temporary.Children.Add(tempTop);

                        // Right margin 32 carries the tab column past the block's right edge; the
                        // other sides get 3.
                        temporary.Margin = new Thickness(-3, -3, -32, -3);

                        Child = temporary;
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;

                        // DOUT reports 84 by 104.
                        temp = new Size(84, 104);
                        MinWidth = 84;
                        MinHeight = 104;
                        break;
                }
                // TOUT has tab columns on both sides of the body. The board is read at index 30,
                // so such a block needs at least 31 inputs, and 32 when board "1" or "2" meets the
                // DrawFileInfo value 4 and the entry at index 31 is read.
                case "TOUT":
                {
                        string NO = "";
                        string NC = "";
                        string Label = "";
                        string Label2 = "";
                        string Label3 = "";
                        string Label4 = "";
                        string Label5 = "";
                        string LabelDec = "dec";
                        string LabelN = "N";

                        temporary.ShowGridLines = false;

                    temporary.ColumnDefinitions.Add(new ColumnDefinition());

                        // Boards "1" and "2" need the matching DrawFileInfo value 4 and a TRIAC
                        // PAIR entry at index 31. Pairs "1" and "2" share Label, NO, NC and Label5
                        // and differ only in Label2, Label3 and Label4. Example: board "2", pair
                        // "2" gives "H", "2-40", "N", "2-41" on the left and "inc", "2-45", "dec",
                        // "2-46", "N", "2-47" on the right.
                        if (Inputs[30].DisplayName == "OPTION BOARD" )
                        {
                            switch (Inputs[30].Value)
                            {
                                case "1":
                                {
                                    switch (DrawFileInfo.OptionBoard1)
                                    {
                                        case 0:
                                        {
                                            break;
                                        }
                                        case 4:
                                        {
                                            if (Inputs[31].DisplayName == "TRIAC PAIR")
                                            {
                                                switch (Inputs[31].Value)
                                                {
                                                    case "1":
                                                    {
                                                        Label = "H";
                                                        NO = "1-40";
                                                        NC = "1-41";
                                                        Label5 = "inc";
                                                        Label2 = "1-42";
                                                        Label3 = "1-43";
                                                        Label4 = "1-44";
                                                        break;
                                                    }
                                                    case "2":
                                                    {
                                                        Label = "H";
                                                        NO = "1-40";
                                                        NC = "1-41";
                                                        Label5 = "inc";
                                                        Label2 = "1-45";
                                                        Label3 = "1-46";
                                                        Label4 = "1-47";
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    break;
                                }
                                case "2":
                                {
                                    switch (DrawFileInfo.OptionBoard2)
                                    {
                                        case 0:
                                        {
                                            break;
                                        }
                                        case 4:
                                        {
                                            if (Inputs[31].DisplayName == "TRIAC PAIR")
                                            {
                                                switch (Inputs[31].Value)
                                                {
                                                    case "1":
                                                    {
                                                        Label = "H";
                                                        NO = "2-40";
                                                        NC = "2-41";
                                                        Label5 = "inc";
                                                        Label2 = "2-42";
                                                        Label3 = "2-43";
                                                        Label4 = "2-44";
                                                        break;
                                                    }
                                                    case "2":
                                                    {
                                                        Label = "H";
                                                        NO = "2-40";
                                                        NC = "2-41";
                                                        Label5 = "inc";
                                                        Label2 = "2-45";
                                                        Label3 = "2-46";
                                                        Label4 = "2-47";
                                                        break;
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                    break;
                                }
                                // Board "3" uses DrawFileInfo.OptionBoard3 and needs the value 5;
                                // it then sets fixed strings without reading the entry at index
                                // 31.
                                case "3":
                                {
                                    switch (DrawFileInfo.OptionBoard3)
                                    {
                                        case 0:
                                        {
                                            break;
                                        }
                                        case 5:
                                        {
                                            Label = "H";
                                            NO = "29";
                                            NC = "33";
                                            Label5 = "inc";
                                            Label2 = "30";
                                            Label3 = "31";
                                            Label4 = "32";
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                        }

                        // Everything here is built only under PCC4, the left tabs, the body border
                        // and the right tab rows alike, and DisplayIOTabs is not consulted. For
                        // any other type temporary holds only the empty tempTop.
                        if (thisType == ControllerType.PCC4)
                        {
                            // tempLeft is a separate grid for the left-hand tabs, placed in column
                            // 0; tempTop is used for the right-hand tabs.
                            Grid tempLeft = new Grid();

                            tempLeft.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockLeft1Top = new TextBlock
                            {
                                Text = Label,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockLeft1Top.SetValue(Grid.RowProperty, 0);
                            tempLeft.Children.Add(tempTextblockLeft1Top);


                            tempLeft.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockLeft2 = new TextBlock
                            {
                                Text = NO,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tbLeft1Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tbLeft1Border.Child = tempTextblockLeft2;
                            tbLeft1Border.SetValue(Grid.RowProperty, 1);
                            tempLeft.Children.Add(tbLeft1Border);


                            tempLeft.RowDefinitions.Add(new RowDefinition());
                            // The third row uses the literal "N", the same text LabelN gives on
                            // the right.
                            TextBlock tempTextblockLeft3 = new TextBlock
                            {
                                Text = "N",
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockLeft3.SetValue(Grid.RowProperty, 2);
                            tempLeft.Children.Add(tempTextblockLeft3);


                            tempLeft.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockLeft4 = new TextBlock
                            {
                                Text = NC,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tbLeft2Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tbLeft2Border.Child = tempTextblockLeft4;
                            tbLeft2Border.SetValue(Grid.RowProperty, 3);
                            tempLeft.Children.Add(tbLeft2Border);

                            tempLeft.SetValue(Grid.ColumnProperty, 0);
                            tempLeft.MaxHeight = 100;
                            tempLeft.VerticalAlignment = VerticalAlignment.Bottom;
                            temporary.Children.Add(tempLeft);

                            // Columns 1 to 3 are added here for the body, and a fifth column
                            // follows for the right-hand tabs, giving five equal columns in all.
                            temporary.ColumnDefinitions.Add(new ColumnDefinition());
                            temporary.ColumnDefinitions.Add(new ColumnDefinition());
                            temporary.ColumnDefinitions.Add(new ColumnDefinition());
                            Border tbT = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(3)
                            };
                            tbT.Child = tempBottom;
                            tbT.SetValue(Grid.ColumnProperty, 1);
                            tbT.SetValue(Grid.ColumnSpanProperty, 3);

                            temporary.Children.Add(tbT);
                            temporary.ColumnDefinitions.Add(new ColumnDefinition());

                            // The right tab grid gets six rows: Label5, Label2 boxed, "dec",
                            // Label3 boxed, "N", and Label4 boxed.
                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput1Top = new TextBlock
                            {
                                Text = Label5,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput1Top.SetValue(Grid.RowProperty, 0);
                            tempTop.Children.Add(tempTextblockInput1Top);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput2Left = new TextBlock
                            {
                                Text = Label2,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb1Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb1Border.Child = tempTextblockInput2Left;
                            tb1Border.SetValue(Grid.RowProperty, 1);
                            tempTop.Children.Add(tb1Border);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput3BottomTop = new TextBlock
                            {
                                Text = LabelDec,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput3BottomTop.SetValue(Grid.RowProperty, 2);
                            tempTop.Children.Add(tempTextblockInput3BottomTop);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput4BottomBottom = new TextBlock
                            {
                                Text = Label3,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb2Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb2Border.Child = tempTextblockInput4BottomBottom;
                            tb2Border.SetValue(Grid.RowProperty, 3);
                            tempTop.Children.Add(tb2Border);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput5OutputTop = new TextBlock
                            {
                                Text = LabelN,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput5OutputTop.SetValue(Grid.RowProperty, 4);
                            tempTop.Children.Add(tempTextblockInput5OutputTop);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput6OutputBottom = new TextBlock
                            {
                                Text = Label4,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb3Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };

                            tb3Border.Child = tempTextblockInput6OutputBottom;
                            tb3Border.SetValue(Grid.RowProperty, 5);
                            tempTop.Children.Add(tb3Border);
                        }

                        // Column 4 is the fifth column, which exists only when the PCC4 branch
                        // added it; with a single column, WPF places tempTop in the last column
                        // there is.
                        tempTop.SetValue(Grid.ColumnProperty, 4);
                        tempTop.MaxHeight = 100;
                        tempTop.VerticalAlignment = VerticalAlignment.Bottom;
                        temporary.Children.Add(tempTop);

                        // Margins of 32 on both left and right let both tab columns reach outside
                        // the block.
                        temporary.Margin = new Thickness(-32, -3, -32, -3);

                    Child = temporary;
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;

                    temp = new Size(84, 104);
                        MinWidth = 84;
                        MinHeight = 104;

                        break;
                }
                // ROUT uses the right-hand tab column. C fills the top label, CText and NCText the
                // unboxed labels above the second and third boxes, and Label the third box, which
                // is drawn only when Label is not empty.
                case "ROUT":
                {
                        string C = "";
                        string NO = "";
                        string NC = "";
                        string Label = "";
                        // CText and NCText start as "C" and "NC"; only the FSC branch changes
                        // them.
                        string CText = "C";
                        string NCText = "NC";

                        temporary.ShowGridLines = false;

                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    Border tbT = new Border
                    {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3)
                        };
                        tbT.Child = tempBottom;
                    tbT.SetValue(Grid.ColumnProperty, 0);
                        tbT.SetValue(Grid.ColumnSpanProperty, 3);

                        temporary.Children.Add(tbT);

                        temporary.ColumnDefinitions.Add(new ColumnDefinition());
                        switch (thisType)
                        {
                            case ControllerType.PCC4:
                            {
                                // Under PCC4, board "0" with an OUTPUT CHANNEL entry lists
                                // channels "1" and "2" with all three boxes. Example: channel "2"
                                // shows "NO", "8U", "C", "7U", "NC" and "6U", top to bottom.
                                if (Inputs[1].DisplayName == "OPTION BOARD" && Inputs[1].Value == "0" && Inputs[2].DisplayName == "OUTPUT CHANNEL")
                                {
                                    switch (Inputs[2].Value)
                                    {
                                        case "1":
                                        {
                                            C = "NO";
                                            NO = "5U";
                                            NC = "4U";
                                            // Board "0" is the only PCC4 case that fills Label;
                                            // boards "1" and "2" need the DrawFileInfo value 5 and
                                            // set Label to "", so they draw only two boxes.
                                            Label = "3U";
                                            break;
                                        }
                                        case "2":
                                        {
                                            C = "NO";
                                            NO = "8U";
                                            NC = "7U";
                                            Label = "6U";
                                            break;
                                        }
                                    }
                                }

                                if (Inputs[1].DisplayName == "OPTION BOARD" && Inputs[1].Value == "1")
                                {
                                    if (Inputs[2].DisplayName == "OUTPUT CHANNEL")
                                    {
                                        switch (DrawFileInfo.OptionBoard1)
                                        {
                                            case 0:
                                            {
                                                break;
                                            }
                                            case 5:
                                            {
                                                switch (Inputs[2].Value)
                                                {
                                                    case "1":
                                                    {
                                                        C = "NO";
                                                        NO = "1-40";
                                                        NC = "1-41";
                                                        Label = "";
                                                        break;
                                                    }
                                                    case "2":
                                                    {
                                                        C = "NO";
                                                        NO = "1-42";
                                                        NC = "1-43";
                                                        Label = "";
                                                        break;
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }

                                if (Inputs[1].DisplayName == "OPTION BOARD" && Inputs[1].Value == "2")
                                {
                                    if (Inputs[2].DisplayName == "OUTPUT CHANNEL")
                                    {
                                        switch (DrawFileInfo.OptionBoard2)
                                        {
                                            case 0:
                                            {
                                                break;
                                            }
                                            case 5:
                                            {
                                                switch (Inputs[2].Value)
                                                {
                                                    case "1":
                                                    {
                                                        C = "NO";
                                                        NO = "2-40";
                                                        NC = "2-41";
                                                        Label = "";
                                                        break;
                                                    }
                                                    case "2":
                                                    {
                                                        C = "NO";
                                                        NO = "2-42";
                                                        NC = "2-43";
                                                        Label = "";
                                                        break;
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                            // Under FSC, a Channel entry at index 3 sets C and CText even when its
                            // Value matches no case. Channels "1" to "5" share NO "25" and leave
                            // Label empty, so they draw four rows; for example "4" shows "C",
                            // "25", "NO" and "29".
                            case ControllerType.FSC:
                            {
                                if (Inputs[3].DisplayName == "Channel")
                                {
                                    C = "C";
                                    CText = "NO";
                                    switch (Inputs[3].Value)
                                    {
                                        case "1":
                                        {
                                            NO = "25";
                                            NC = "26";
                                            break;
                                        }
                                        case "2":
                                        {
                                            NO = "25";
                                            NC = "27";
                                            break;
                                        }
                                        case "3":
                                        {
                                            NO = "25";
                                            NC = "28";
                                            break;
                                        }
                                        case "4":
                                        {
                                            NO = "25";
                                            NC = "29";
                                            break;
                                        }
                                        case "5":
                                        {
                                            NO = "25";
                                            NC = "30";
                                            break;
                                        }
                                        // Channels "6" to "10" switch all three labels to "NC" and
                                        // fill Label, so six rows are drawn. Example: channel "8"
                                        // shows "NC", "37", "NC", "38", "NC" and "39".
                                        case "6":
                                        {
                                            C = "NC";
                                            CText = "NC";
                                            NCText = "NC";
                                            NO = "31";
                                            NC = "32";
                                            Label = "33";
                                            break;
                                        }
                                        case "7":
                                        {
                                            C = "NC";
                                            CText = "NC";
                                            NCText = "NC";
                                            NO = "34";
                                            NC = "35";
                                            Label = "36";
                                            break;
                                        }
                                        case "8":
                                        {
                                            C = "NC";
                                            CText = "NC";
                                            NCText = "NC";
                                            NO = "37";
                                            NC = "38";
                                            Label = "39";
                                            break;
                                        }
                                        case "9":
                                        {
                                            C = "NC";
                                            CText = "NC";
                                            NCText = "NC";
                                            NO = "40";
                                            NC = "41";
                                            Label = "42";
                                            break;
                                        }
                                        case "10":
                                        {
                                            C = "NC";
                                            CText = "NC";
                                            NCText = "NC";
                                            NO = "43";
                                            NC = "44";
                                            Label = "45";
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }

                        // Same DisplayIOTabs and controller type test as AIN, DIN and AOUT.
                        if (DisplayIOTabs && (thisType == ControllerType.PCC4 || thisType == ControllerType.FSC))
                        {
                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput1Top = new TextBlock
                            {
                                Text = C,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            // Row 0 shows C as an unboxed label, not as a box.
                            tempTextblockInput1Top.SetValue(Grid.RowProperty, 0);
                            tempTop.Children.Add(tempTextblockInput1Top);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput2Left = new TextBlock
                            {
                                Text = NO,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb1Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb1Border.Child = tempTextblockInput2Left;
                            tb1Border.SetValue(Grid.RowProperty, 1);
                            tempTop.Children.Add(tb1Border);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput3BottomTop = new TextBlock
                            {
                                Text = CText,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };
                            tempTextblockInput3BottomTop.SetValue(Grid.RowProperty, 2);
                            tempTop.Children.Add(tempTextblockInput3BottomTop);


                            tempTop.RowDefinitions.Add(new RowDefinition());
                            TextBlock tempTextblockInput4BottomBottom = new TextBlock
                            {
                                Text = NC,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = new SolidColorBrush(Colors.Black)
                            };

                            Border tb2Border = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1)
                            };
                            tb2Border.Child = tempTextblockInput4BottomBottom;
                            tb2Border.SetValue(Grid.RowProperty, 3);
                            tempTop.Children.Add(tb2Border);

                            // The last label and box are skipped when Label is empty, which
                            // happens for boards "1" and "2", for FSC channels "1" to "5", and
                            // when no case matched.
                            if (Label != "")
                            {
                                tempTop.RowDefinitions.Add(new RowDefinition());
                                TextBlock tempTextblockInput5OutputTop = new TextBlock
                                {
                                    Text = NCText,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Foreground = new SolidColorBrush(Colors.Black)
                                };
                                tempTextblockInput5OutputTop.SetValue(Grid.RowProperty, 4);
                                tempTop.Children.Add(tempTextblockInput5OutputTop);


                                tempTop.RowDefinitions.Add(new RowDefinition());
                                TextBlock tempTextblockInput6OutputBottom = new TextBlock
                                {
                                    Text = Label,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Foreground = new SolidColorBrush(Colors.Black)
                                };

                                Border tb3Border = new Border
                                {
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    VerticalAlignment = VerticalAlignment.Stretch,
                                    Height = double.NaN,
                                    Width = double.NaN,
                                    BorderBrush = Brushes.Black,
                                    BorderThickness = new Thickness(1)
                                };
                                tb3Border.Child = tempTextblockInput6OutputBottom;
                                tb3Border.SetValue(Grid.RowProperty, 5);
                                tempTop.Children.Add(tb3Border);
                            }
                        }

                        tempTop.SetValue(Grid.ColumnProperty, 3);
                        tempTop.MaxHeight = 100;
                        tempTop.VerticalAlignment = VerticalAlignment.Bottom;
                        temporary.Children.Add(tempTop);

                        temporary.Margin = new Thickness(-3, -3, -32, -3);

                        Child = temporary;
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;

                        temp = new Size(84, 104);
                        MinWidth = 84;
                        MinHeight = 104;
                        break;
                }
                // COMM shows fixed strings that depend on no input, so it reads no input by index.
                // Its tab column is on the left and is filled only under PCC4, without checking
                // DisplayIOTabs.
                case "COMM":
                {
                    string Pin1 = "1";
                    string Pin2 = "2";
                    string Pin3 = "3";
                    string DataPlus = "D+";
                    string DataMinus = "D-";
                    string Supply = "PS";

                    temporary.ShowGridLines = false;

                    temporary.ColumnDefinitions.Add(new ColumnDefinition());

                    // Six rows: "D+", "1" boxed, "D-", "2" boxed, "PS", and "3" boxed.
                    if (thisType == ControllerType.PCC4)
                    {
                        tempTop.RowDefinitions.Add(new RowDefinition());
                        TextBlock tempTextblockInput1Top = new TextBlock
                        {
                            Text = DataPlus,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = new SolidColorBrush(Colors.Black)
                        };
                        tempTextblockInput1Top.SetValue(Grid.RowProperty, 0);
                        tempTop.Children.Add(tempTextblockInput1Top);


                        tempTop.RowDefinitions.Add(new RowDefinition());
                        TextBlock tempTextblockInput2Left = new TextBlock
                        {
                            Text = Pin1,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = new SolidColorBrush(Colors.Black)
                        };

                        Border tb1Border = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1)
                        };
                        tb1Border.Child = tempTextblockInput2Left;
                        tb1Border.SetValue(Grid.RowProperty, 1);
                        tempTop.Children.Add(tb1Border);


                        tempTop.RowDefinitions.Add(new RowDefinition());
                        TextBlock tempTextblockInput3BottomTop = new TextBlock
                        {
                            Text = DataMinus,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = new SolidColorBrush(Colors.Black)
                        };
                        tempTextblockInput3BottomTop.SetValue(Grid.RowProperty, 2);
                        tempTop.Children.Add(tempTextblockInput3BottomTop);


                        tempTop.RowDefinitions.Add(new RowDefinition());
                        TextBlock tempTextblockInput4BottomBottom = new TextBlock
                        {
                            Text = Pin2,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = new SolidColorBrush(Colors.Black)
                        };

                        Border tb2Border = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1)
                        };
                        tb2Border.Child = tempTextblockInput4BottomBottom;
                        tb2Border.SetValue(Grid.RowProperty, 3);
                        tempTop.Children.Add(tb2Border);


                        tempTop.RowDefinitions.Add(new RowDefinition());
                        TextBlock tempTextblockInput5OutputTop = new TextBlock
                        {
                            Text = Supply,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = new SolidColorBrush(Colors.Black)
                        };
                        tempTextblockInput5OutputTop.SetValue(Grid.RowProperty, 4);
                        tempTop.Children.Add(tempTextblockInput5OutputTop);


                        tempTop.RowDefinitions.Add(new RowDefinition());
                        TextBlock tempTextblockInput6OutputBottom = new TextBlock
                        {
                            Text = Pin3,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            Foreground = new SolidColorBrush(Colors.Black)
                        };

                        Border tb3Border = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1)
                        };
                        tb3Border.Child = tempTextblockInput6OutputBottom;
                        tb3Border.SetValue(Grid.RowProperty, 5);
                        tempTop.Children.Add(tb3Border);
                    }

                    // Placed in column 0 for every type; under any type but PCC4 it stays an empty
                    // grid.
                    tempTop.SetValue(Grid.ColumnProperty, 0);
                    tempTop.MaxHeight = 100;
                    tempTop.VerticalAlignment = VerticalAlignment.Bottom;
                    temporary.Children.Add(tempTop);

                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    temporary.ColumnDefinitions.Add(new ColumnDefinition());
                    Border tb = new Border
                    {
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch,
                        Height = double.NaN,
                        Width = double.NaN,
                        BorderBrush = Brushes.Black,
                        BorderThickness = new Thickness(3)
                    };
                    tb.Child = tempBottom;
                    tb.SetValue(Grid.ColumnProperty, 1);
                    tb.SetValue(Grid.ColumnSpanProperty, 3);

                    temporary.Children.Add(tb);

                    // Same margins as DIN: 32 units out to the left for the tabs and none
                    // elsewhere.
                    temporary.Margin = new Thickness(-32, 0, 0, 0);

                    Child = temporary;
                    BorderBrush = Brushes.White;
                    defaultBrush = Brushes.White;

                    // COMM reports 84 by 84, the smallest of the named layouts.
                    temp = new Size(84, 84);
                    MinWidth = 84;
                    MinHeight = 84;
                    break;
                }
                // Any other DisplayName, null included, shows the body alone with no tab column,
                // and sets Width and Height themselves rather than only the minimums. BorderBrush
                // and defaultBrush are not touched here.
                default:
                {
                    temp = new Size(84, 84);
                    MinWidth = 84;
                    MinHeight = 84;

                    // Height is recalculated only while it is 84 or less, as it is after the
                    // constructor set 20. A Height above 84, from an earlier call or set
                    // elsewhere, is kept as it is whatever the number of displayed inputs.
                    if (Height <= 84)
                    {
                        if (inputsInBlock.Count > 2)
                        {
                            // Twenty units for each displayed input plus one more for the name
                            // row, plus 4. Example: four displayed inputs give 20 times 5 plus 4,
                            // which is 104; three give 84; two or fewer take MinHeight, which is
                            // also 84.
                            Height = 20 * (inputsInBlock.Count + 1) + 4;
                        }
                        else
                        {
                            Height = MinHeight;
                        }
                    }
                    // The returned height follows the Height actually in force, not the 84 set
                    // above.
                    temp = new Size(temp.Width, Height);

                    // Width is lifted from the constructor's 80 to 84 but never reduced, so a
                    // block that is already wider keeps its width.
                    if (Width <= 84)
                    {
                        Width = 84;
                    }
                    temp = new Size (Width, temp.Height);

                    // tempBottom becomes Child directly, and the outer border takes thickness 3 so
                    // it frames the body the way the inner body border does in the named layouts.
                    Child = tempBottom;
                    BorderThickness = new Thickness(3);

                    break;
                }
            }

            // The caller gets the size worked out by the chosen layout: the MinWidth and MinHeight
            // values for the named layouts, and the actual Width and Height for the default one.
            return temp;
        }
    }
}
