/*
 * Turns a DraveZa_Library Block into a WPF Border that draws the block on a diagram. The Block
 * constructor copies the block's identity, takes over its input and output lists, and shows a
 * small box with the display name. changeTextBlock later rebuilds the content from the current
 * input values and returns the size it chose. It formats each shown input through the private
 * Convert routine and picks a layout by DisplayName: seven names (AIN, AOUT, DOUT, TOUT, ROUT,
 * DIN, COMM) get extra columns of labelled boxes, filled from option-board inputs and DrawFileInfo
 * settings. Because the input list and its items are shared with the Block and with clones, the
 * displayInBlock and DisplayValue writes made by changeTextBlock are seen by all of them.
 */
using DraveZa_Library;
using ZoomAndPan;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace DraveZa.ViewModel
{
    /// <summary>
    /// A Border subclass that is at once the drawn element and the holder of the block's data.
    /// changeTextBlock rebuilds its Child. Its BorderBrush starts black and turns white when a
    /// side-column layout is drawn.
    /// </summary>
    public class BlockVM : Border
    {
        /// <summary>
        /// The Block this view was built from. Clone hands the same reference to the copy, and the
        /// parameterless constructor leaves it null.
        /// </summary>
        Block sourceBlock;



        /// <summary>
        /// Identity values copied once from the Block by the Block constructor. They are value or
        /// string copies, so a later assignment on the Block's properties does not change them
        /// here.
        /// </summary>
        public Guid UniqueID { get; set; }
        /// <summary>
        /// Compared with "blckLOGIC" in changeTextBlock to decide whether the logic expression text
        /// is added to the body.
        /// </summary>
        public string IDName { get; set; }
        /// <summary>
        /// Shown in the header row of the layout. In changeTextBlock it is the key that selects one
        /// of the seven side-column layouts or the default one.
        /// </summary>
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public Byte BlockVersion { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public int FunctionNum { get; set; }
        /// <summary>
        /// Shown in the bottom row of the layout built by changeTextBlock. Neither constructor sets
        /// it, so it reads 0 until something assigns it.
        /// </summary>
        public int blockNumber { get; set; }
        public int addNum { get; set; }
        public bool SingleUse { get; set; }
        /// <summary>
        /// Records the border brush the block is meant to have: black from the Block constructor,
        /// white once changeTextBlock draws a side-column layout.
        /// </summary>
        public Brush defaultBrush { get; set; }

        /// <summary>
        /// One int per input slot. The Block constructor creates it zeroed, with length
        /// Inputs.Count; the parameterless constructor leaves it null.
        /// </summary>
        public int[] occupiedInp;
        /// <summary>
        /// Same for the outputs, with length Outputs.Count.
        /// </summary>
        public int[] occupiedOut;

        /// <summary>
        /// Replaced by the Block's own InputList in the Block constructor, so the items here are
        /// the Block's items. changeTextBlock reads entries at fixed indexes, so the order of this
        /// list matters.
        /// </summary>
        public List<BlockItem> Inputs = new List<BlockItem>();
       
        /// <summary>
        /// Likewise replaced by the Block's OutputList. Within this class it is used only to size
        /// occupiedOut and is passed on by Clone.
        /// </summary>
        public List<BlockItem> Outputs = new List<BlockItem>();

        /// <summary>
        /// Formats a raw integer string that carries InternalDecPt implied decimal places so that
        /// it shows DisplayDecPt places, cutting off lower digits rather than rounding. It walks
        /// from the 10^InternalDecPt place downward: everything at or above that place is printed
        /// as one group, then one digit per place, with the point inserted before the place held in
        /// RequestedDecPt. Examples: "12345" with 2 and 1 gives "123.4", "12349" also gives
        /// "123.4", and "5" with 2 and 2 gives "0.05".
        /// </summary>
        private string Convert(string Value, int InternalDecPt, string InternalType, int DisplayDecPt)
        {
            // Values of type BIT are returned exactly as stored, without parsing.
            if (InternalType != "BIT")
            {
                // System.Convert is written out in full because this private method, also named
                // Convert, hides it inside the class. A null Value parses as 0. Text that is not
                // an integer throws a FormatException, which passes out through changeTextBlock.
                Int64 whole = System.Convert.ToInt64(Value);
                int digits = InternalDecPt;
                int RequestedDecPt = DisplayDecPt;
                // Number of low places that are dropped. With InternalDecPt 2 and DisplayDecPt 1
                // this is 1, so the loop stops at n = 1 and the hundredths digit is never printed.
                int RemainingDigits = digits - RequestedDecPt;
                // When no places are dropped, the loop runs down to n = 0, so the point index
                // moves down by one. With 2 and 2, RequestedDecPt becomes 1, the point goes in
                // before the tenths digit, and "12345" gives "123.45".
                if (RemainingDigits <= 0)
                {
                    RemainingDigits = 0;
                    RequestedDecPt--;
                }
                // When more places are dropped than kept, the point index is raised to the last
                // printed place. With 3 and 1, RemainingDigits is 2 and RequestedDecPt becomes 2,
                // so "12345" prints "12", then ".", then "3", giving "12.3".
                if (RemainingDigits > RequestedDecPt)
                {
                    RequestedDecPt = RemainingDigits;
                }
                // Built left to right. It stays empty while only leading zero groups have been
                // seen.
                string stringWhole = "";
                // n counts places from the top. The first pass divides by 10^InternalDecPt and
                // prints everything at or above that place; each later pass prints one digit, down
                // to RemainingDigits.
                for (int n = digits; n >= RemainingDigits; n--)
                {
                    // The point goes in before the digit at place RequestedDecPt. A RequestedDecPt
                    // of 0 or below never matches, so those results get no point.
                    if ((n == RequestedDecPt) && (RequestedDecPt != 0))
                    {
                        // Supplies a leading zero when nothing has been printed yet, so a value
                        // below one starts with "0." rather than ".".
                        if (stringWhole.Length == 0)
                            stringWhole += "0";
                        stringWhole += ".";
                    }
                    // Integer division truncates toward zero, so for a negative whole every group
                    // comes out zero or negative. The divisor is made with Convert.ToInt32, so
                    // InternalDecPt must stay at 9 or below. 10^10 does not fit in an int, and
                    // Convert.ToInt32 throws an OverflowException.
                    Int64 digit = System.Convert.ToInt64(whole / System.Convert.ToInt32(Math.Pow(10, System.Convert.ToDouble(n))));
                    // A negative group is printed as its absolute value. A single minus sign is
                    // put at the very front the first time one appears, even in front of an
                    // already written "0.". For example, "-45" with 2 and 2 becomes "0.", then
                    // "-0.4", then "-0.45".
                    if (digit < 0)
                    {
                        stringWhole += Math.Abs(digit).ToString();
                        if (!stringWhole.StartsWith("-"))
                            stringWhole = "-" + stringWhole;
                    }
                    else if (!((stringWhole.Length == 1) && (digit == 0) & (stringWhole == "0")))
                    {
                        // Zero groups are skipped while nothing has been printed, which drops
                        // leading zeros. At n = 0 the lone "0" is still written, so a value of 0
                        // with no places prints "0". The enclosing test also declines to append a
                        // zero right after a string that is exactly "0".
                        if ((stringWhole.Length == 0) && (digit == 0))
                        {
                            if (n == 0)
                                stringWhole += digit.ToString();
                        }
                        else
                            stringWhole += digit.ToString();
                    }
                    // Removes the printed group so the next pass sees only the lower places. For
                    // "-12345" with 2 places the first group is -123, and whole becomes -45.
                    whole -= System.Convert.ToInt64(digit * Math.Pow(10, n));
                }
                return stringWhole;
            }
            else
                return Value;
        }

        /// <summary>
        /// Builds the view from a library Block. It copies the block's identity, takes over its
        /// input and output lists by reference, sizes the occupied arrays, and shows an 80 by 20
        /// white box with a 1-unit black border and the display name centred. changeTextBlock later
        /// replaces this content with the full layout.
        /// </summary>
        public BlockVM(Block item)
        {
            sourceBlock = item;

            // With hit testing off, mouse input passes through this element to whatever lies
            // beneath it. Clone carries the flag over to the copy.
            IsHitTestVisible = false;

            UniqueID = item.UniqueID;
            IDName = item.Name;
            DisplayName = item.DisplayName;
            Description = item.Description;
            BlockVersion = item.BlockVersion;
            FunctionNum = item.FunctionNumber;
            SingleUse = item.SingleUse;

            // The lists are assigned, not copied. The view, the Block and any Clone hold the same
            // list objects and BlockItem instances, which is why changeTextBlock's writes are
            // visible through the Block.
            this.Inputs = item.InputList;
            this.Outputs = item.OutputList;
            // Has to run after the list assignment so the arrays get the Block's counts rather
            // than the zero length of the empty initialisers.
            occupiedInp = new int[Inputs.Count];
            occupiedOut = new int[Outputs.Count];

            // The starting look before changeTextBlock is a plain labelled box. defaultBrush
            // records the same black as BorderBrush.
            Background = Brushes.White;
            Width = 80;
            Height = 20;
            BorderBrush = Brushes.Black;
            defaultBrush = Brushes.Black;
            BorderThickness = new Thickness(1);
            // This TextBlock is the whole content until changeTextBlock assigns a new Child.
            Child = new TextBlock()
            {
                Text = DisplayName,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        /// <summary>
        /// Leaves sourceBlock, UniqueID and the occupied arrays unset. Inputs and Outputs are the empty
        /// field initialisers.
        /// </summary>
        public BlockVM()
        {

        }



        /// <summary>
        /// The view itself is a new element, with its own visual tree and no parent. Its data is a
        /// shallow copy. The copy shares Inputs, Outputs, both occupied arrays, the
        /// brushes and sourceBlock with the original, so editing a parameter through either instance
        /// affects both. Use CloneInputs to get a separate input list.
        /// </summary>
        public BlockVM Clone()
        {
            // Starts from the parameterless constructor, so none of the Block constructor's setup
            // runs and every value below has to be copied explicitly.
            BlockVM l = new BlockVM();
            l.sourceBlock = sourceBlock;
            l.UniqueID = UniqueID;
            l.IDName = IDName;
            l.DisplayName = DisplayName;
            l.Description = Description;
            l.BlockVersion = BlockVersion;
            l.Min = Min;
            l.Max = Max;
            l.FunctionNum = FunctionNum;
            l.blockNumber = blockNumber;
            l.addNum = addNum;
            l.SingleUse = SingleUse;
            l.defaultBrush = defaultBrush;
            l.occupiedInp = occupiedInp;
            l.occupiedOut = occupiedOut;
            l.Inputs = Inputs;
            l.Outputs = Outputs;
            // Layout values are copied, including any MinWidth and MinHeight raised by
            // changeTextBlock, so the copy is drawn at the same size as the original.
            l.IsHitTestVisible = IsHitTestVisible;
            l.Background = Background;
            l.Width = Width;
            l.Height = Height;
            l.MinWidth = MinWidth;
            l.MinHeight = MinHeight;
            l.BorderBrush = BorderBrush;
            l.BorderThickness = BorderThickness;
            // A WPF element can have only one logical parent, so the child cannot be placed in two
            // borders. Saving it to XAML and parsing it back builds a fresh tree that carries the
            // serialised property values. A null child stays null.
            l.Child = Child == null ? null : (UIElement)XamlReader.Parse(XamlWriter.Save(Child));
            return l;
        }

        /// <summary>
        /// Returns a new list holding the result of BlockItem.Clone for each input, in the same
        /// order, so the list itself is separate from Inputs. How much of each item gets copied
        /// depends on BlockItem.Clone.
        /// </summary>
        public List<BlockItem> CloneInputs()
        {
            List<BlockItem> myBlockList = new List<BlockItem>();
            foreach (BlockItem l in Inputs)
            {
                BlockItem m = (BlockItem)l.Clone();
                myBlockList.Add(m);
            }
            return myBlockList;
        }

        /// <summary>
        /// Rebuilds this element's Child from the current input values and returns the size chosen
        /// for it. It first picks the inputs to show and formats them into one body text, then
        /// builds a seven-row inner grid around that text. Finally it wraps that grid in a
        /// side-column layout chosen by DisplayName, or uses it as it is. Besides Child it can
        /// change BorderBrush, BorderThickness, defaultBrush, MinWidth, MinHeight, Width and
        /// Height, and it writes displayInBlock and DisplayValue on the shared input items.
        /// </summary>
        public Size changeTextBlock()
        {
            // The fallback size, returned when the chosen case sets none of its own. The default
            // case with two or fewer shown inputs returns it unchanged.
            Size mySize = new Size(84, 84);
            List<BlockItem> displaylist = new List<BlockItem>();
            // Collects the inputs whose text is shown inside the block, in the order they have in
            // Inputs.
            foreach (BlockItem myInput in Inputs)
            {
                // An input named bInNONC sets its own visibility from its value: "1" shows it and
                // any other value hides it, overwriting whatever displayInBlock held before. The
                // write lands on the shared BlockItem.
                if (myInput.Name == "bInNONC")
                {
                    if (myInput.Value == "1")
                    {
                        myInput.displayInBlock = true;
                    }
                    else
                        myInput.displayInBlock = false;
                }
                // The flag is read after the bInNONC override, so that input's new setting already
                // applies on this pass.
                if (myInput.displayInBlock == true)
                {
                    displaylist.Add(myInput);
                }
            }
            // Collects the body text. A newline is added only when something is already there, so
            // the text never starts with a blank line.
            string s = "";

            // This tests IDName, not DisplayName, so the logic text is added whichever layout the
            // switch below picks.
            if (IDName == "blckLOGIC")
            {
                // Reads fixed positions 3 to 7, so a blckLOGIC block needs at least eight inputs.
                // A shorter list makes the List indexer throw an ArgumentOutOfRangeException.
                BlockItem FunctionInput = Inputs[3];
                BlockItem BlockAInput = Inputs[4];
                BlockItem BlockInversion = Inputs[5];
                BlockItem BlockBInput = Inputs[6];
                BlockItem BlockcInput = Inputs[7];
                string functionString = "";

                string inversionA = "";
                string inversionB = "";
                string inversionC = "";
                string messageA = "";
                // Inputs[5], [6] and [7] each prefix their letter with "/" when their value is
                // anything other than "0". The letter A takes its prefix from Inputs[5], while
                // Inputs[4] feeds messageA below.
                if (BlockInversion.Value == "0")
                {
                    inversionA = "A";
                }
                else
                {
                    inversionA = "/A";
                }
                if (BlockBInput.Value == "0")
                {
                    inversionB = "B";
                }
                else
                {
                    inversionB = "/B";
                }
                if (BlockcInput.Value == "0")
                {
                    inversionC = "C";
                }
                else
                {
                    inversionC = "/C";
                }
                // Inputs[3] values "1" to "4" give the operator placed between A and B. Any other
                // value leaves it empty, which gives text such as "(A  B)".
                switch (FunctionInput.Value)
                {
                    case "1": functionString = "AND"; break;
                    case "2": functionString = "or"; break;
                    case "3": functionString = "NAND"; break;
                    case "4": functionString = "NOR"; break;
                }
                // Inputs[4] gives the operator placed before C. Only "1" and "2" are recognised;
                // anything else leaves it empty.
                switch (BlockAInput.Value)
                {
                    case "1": messageA = "AND"; break;
                    case "2": messageA = "or"; break;
                }


                // Example: Inputs[3] "1", [5] "0", [6] "1", [4] "2" and [7] "0" give "(A AND /B)"
                // on one line and "or C" on the next.
                string message = "(" + inversionA + " " + functionString + " " + inversionB + ")\n" + messageA + " " + inversionC;
                s += message;

            }

            // Adds one line per shown input, each formatted through Convert from the item's raw
            // value and its decimal settings.
            foreach (BlockItem i in displaylist)
            {

                // The formatted text is also stored on the item, so the Block and any view sharing
                // that item see the same DisplayValue.
                i.DisplayValue = this.Convert(i.Value, i.InternalDecPt, i.InternalType, i.DisplayDecPt);
                // An empty DisplayLabel falls back to shortName. Either way the line reads "label
                // : value".
                if (i.DisplayLabel == "")
                {
                    if (s != "")
                        s += "\n";
                    s += i.shortName + " : " + i.DisplayValue;
                }
                else
                {
                    if (s != "")
                        s += "\n";
                    s += i.DisplayLabel + " : " + i.DisplayValue;
                }
            }


            // myContainer and blockA are filled only by the side-column cases. The default case
            // uses blockB alone.
            Grid myContainer = new Grid();
            Grid blockA = new Grid();
            Grid blockB = new Grid();
            blockB.ShowGridLines = false;
            // blockB ends up with seven equal star rows: the name in row 0, a rule at the top of
            // row 1, the body text across rows 1 to 5, a rule at the bottom of row 5, and the
            // block number in row 6. Rows are added in step with the children, but Grid reads
            // Grid.Row only at layout time, so all that counts is the total of seven by then.
            blockB.RowDefinitions.Add(new RowDefinition());
            TextBlock textSpace = new TextBlock()
            {
                Text = DisplayName,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black)
            };
            // Grid.Row is an attached property set on the child itself; the Grid picks it up when
            // the child is added to its Children.
            textSpace.SetValue(Grid.RowProperty, 0);
            blockB.Children.Add(textSpace);
            blockB.RowDefinitions.Add(new RowDefinition());
            // A Border 2 units tall with a 1-unit outline draws as a solid bar. Width NaN means
            // automatic, so with Stretch the bar spans the whole row.
            Border line1 = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                Height = 2,
                Width = double.NaN,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            line1.SetValue(Grid.RowProperty, 1);
            blockB.Children.Add(line1);
            blockB.RowDefinitions.Add(new RowDefinition());
            blockB.RowDefinitions.Add(new RowDefinition());
            blockB.RowDefinitions.Add(new RowDefinition());

            // The body text from s, including the logic expression and the input lines, centred in
            // the middle of the block.
            TextBlock myDisplay = new TextBlock()
            {
                Text = s,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.Black),
            };
            myDisplay.SetValue(Grid.RowProperty, 1);
            // Row 1 with a span of 5 covers rows 1 to 5, so the text is centred between the two
            // rules, which sit at the top of row 1 and the bottom of row 5.
            myDisplay.SetValue(Grid.RowSpanProperty, 5);
            blockB.Children.Add(myDisplay);
            blockB.RowDefinitions.Add(new RowDefinition());
            Border line2 = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Bottom,
                Height = 2,
                Width = double.NaN,
                BorderBrush = Brushes.Black,
                BorderThickness = new Thickness(1)
            };
            line2.SetValue(Grid.RowProperty, 5);
            blockB.Children.Add(line2);
            blockB.RowDefinitions.Add(new RowDefinition());
            TextBlock textSpace1 = new TextBlock();
            // The text shows blockNumber as it was when this method ran. A later change to the
            // property does not update it until the next call.
            textSpace1.Text = blockNumber.ToString();
            textSpace1.HorizontalAlignment = HorizontalAlignment.Center;
            textSpace1.VerticalAlignment = VerticalAlignment.Center;
            textSpace1.Foreground = new SolidColorBrush(Colors.Black);
            textSpace1.SetValue(Grid.RowProperty, 6);
            blockB.Children.Add(textSpace1);

            // The side-column layouts below share one pattern. blockB sits inside a 3-unit black
            // border spanning three star columns, with one or two extra columns of plain labels
            // and boxed values beside it. Negative margins on blockA push those columns past the
            // element's edge, and this element's border turns white. Each case also raises
            // MinWidth and MinHeight, which take precedence over the smaller Width and Height set
            // by the Block constructor.
            switch (DisplayName)
            {
                // AIN gets one column on the left with six rows: LETTER, boxed BlockOptoStatus,
                // "+", boxed BlockStatus, "-" and boxed BlockWiper. The strings come from the
                // OPTION BOARD input at Inputs[0] and the INPUT CHANNEL input at Inputs[1].
                case "AIN":
                    {
                        blockA.ShowGridLines = false;
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        string BlockOptoStatus = "";
                        string BlockStatus = "";
                        string BlockWiper = "";

                        string LETTER = "";
                        // The DisplayName checks confirm what sits at each index, but not that the
                        // index exists, so Inputs needs at least two entries here. When a check
                        // fails or no case matches, every string stays empty and the boxes are
                        // drawn blank.
                        if (Inputs[0].DisplayName == "OPTION BOARD")
                        {
                            // Board value "0" maps channels 1 to 5 directly. "1" and "2" also
                            // depend on the board type read from DrawFileInfo.OptionBoard1 or
                            // OptionBoard2.
                            switch (Inputs[0].Value)
                            {
                                case "0":
                                    if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                    {
                                        switch (Inputs[1].Value)
                                        {
                                            case "1": LETTER = "+24"; BlockOptoStatus = "16"; BlockStatus = "17"; BlockWiper = "18"; break;
                                            case "2": LETTER = "+24"; BlockOptoStatus = "16"; BlockStatus = "19"; BlockWiper = "20"; break;
                                            case "3": LETTER = "+24"; BlockOptoStatus = "16"; BlockStatus = "21"; BlockWiper = "22"; break;
                                            case "4": LETTER = "+24"; BlockOptoStatus = "16"; BlockStatus = "23"; BlockWiper = "24"; break;
                                            case "5": LETTER = "+24"; BlockOptoStatus = "16"; BlockStatus = "25"; BlockWiper = "26"; break;
                                        }
                                    }
                                    break;
                                case "1":
                                    // Board type 1 accepts channels 1 to 5, and types 2 and 3 only
                                    // channels 1 to 3. Type 4 accepts only channels 1 and 2 and
                                    // uses a different LETTER. Type 0 and any other value leave
                                    // the strings empty.
                                    switch (DrawFileInfo.OptionBoard1)
                                	{
                                        case 0: break;
                                        case 1:
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-40"; BlockWiper = "1-41"; break;
                                                    case "2": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-42"; BlockWiper = "1-43"; break;
                                                    case "3": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-44"; BlockWiper = "1-45"; break;
                                                    case "4": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-46"; BlockWiper = "1-47"; break;
                                                    case "5": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-48"; BlockWiper = "1-49"; break;
                                                }
                                            }
                                            break;
                                        case 2:
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-40"; BlockWiper = "1-41"; break;
                                                    case "2": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-42"; BlockWiper = "1-43"; break;
                                                    case "3": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-44"; BlockWiper = "1-45"; break;
                                                }
                                            }
                                            break;
                                        case 3:
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-40"; BlockWiper = "1-41"; break;
                                                    case "2": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-42"; BlockWiper = "1-43"; break;
                                                    case "3": LETTER = "+24"; BlockOptoStatus = "27"; BlockStatus = "1-44"; BlockWiper = "1-45"; break;
                                                }
                                            }
                                            break;
                                        case 4:
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1": LETTER = "+5"; BlockOptoStatus = "1-48"; BlockStatus = "1-49"; BlockWiper = "1-51"; break;
                                                    case "2": LETTER = "+5"; BlockOptoStatus = "1-48"; BlockStatus = "1-50"; BlockWiper = "1-51"; break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case "2":
                                    // The same mapping as for board "1", read from
                                    // DrawFileInfo.OptionBoard2 and using that board's own
                                    // strings.
                                    switch (DrawFileInfo.OptionBoard2)
                                    {
                                        case 0: break;
                                        case 1:
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-40"; BlockWiper = "2-41"; break;
                                                    case "2": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-42"; BlockWiper = "2-43"; break;
                                                    case "3": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-44"; BlockWiper = "2-45"; break;
                                                    case "4": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-46"; BlockWiper = "2-47"; break;
                                                    case "5": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-48"; BlockWiper = "2-49"; break;
                                                }
                                            }
                                            break;
                                        case 2:
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-40"; BlockWiper = "2-41"; break;
                                                    case "2": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-42"; BlockWiper = "2-43"; break;
                                                    case "3": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-44"; BlockWiper = "2-45"; break;
                                                }
                                            }
                                            break;
                                        case 3:
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-40"; BlockWiper = "2-41"; break;
                                                    case "2": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-42"; BlockWiper = "2-43"; break;
                                                    case "3": LETTER = "+24"; BlockOptoStatus = "28"; BlockStatus = "2-44"; BlockWiper = "2-45"; break;
                                                }
                                            }
                                            break;
                                        case 4:
                                            if (Inputs[1].DisplayName == "INPUT CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1": LETTER = "+5"; BlockOptoStatus = "2-48"; BlockStatus = "2-49"; BlockWiper = "2-51"; break;
                                                    case "2": LETTER = "+5"; BlockOptoStatus = "2-48"; BlockStatus = "2-50"; BlockWiper = "2-51"; break;
                                                }
                                            }
                                            break;
                                    }
                                    break;


                            }
                        }
                        // Each row is added just before the element that uses it, so the n-th
                        // element added goes into row n - 1, giving six rows for AIN.
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace2 = new TextBlock();
                        textSpace2.Text = LETTER;
                        textSpace2.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace2.VerticalAlignment = VerticalAlignment.Center;
                        textSpace2.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace2.SetValue(Grid.RowProperty, 0);
                        myContainer.Children.Add(textSpace2);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace3 = new TextBlock();
                        textSpace3.Text = BlockOptoStatus;
                        textSpace3.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace3.VerticalAlignment = VerticalAlignment.Center;
                        textSpace3.Foreground = new SolidColorBrush(Colors.Black);
                        Border border3 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        // The TextBlock goes inside the Border so the outline surrounds the value.
                        // The Border, not the text, is the Grid's direct child, so the row index
                        // is set on the Border.
                        border3.Child = textSpace3;
                        border3.SetValue(Grid.RowProperty, 1);
                        myContainer.Children.Add(border3);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace4 = new TextBlock();
                        textSpace4.Text = "+";
                        textSpace4.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace4.VerticalAlignment = VerticalAlignment.Center;
                        textSpace4.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace4.SetValue(Grid.RowProperty, 2);
                        myContainer.Children.Add(textSpace4);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace5 = new TextBlock();
                        textSpace5.Text = BlockStatus;
                        textSpace5.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace5.VerticalAlignment = VerticalAlignment.Center;
                        textSpace5.Foreground = new SolidColorBrush(Colors.Black);
                        Border border5 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1)
                        };
                        border5.Child = textSpace5;
                        border5.SetValue(Grid.RowProperty, 3);
                        myContainer.Children.Add(border5);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace6 = new TextBlock();
                        textSpace6.Text = "-";
                        textSpace6.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace6.VerticalAlignment = VerticalAlignment.Center;
                        textSpace6.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace6.SetValue(Grid.RowProperty, 4);
                        myContainer.Children.Add(textSpace6);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace7 = new TextBlock();
                        textSpace7.Text = BlockWiper;
                        textSpace7.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace7.VerticalAlignment = VerticalAlignment.Center;
                        textSpace7.Foreground = new SolidColorBrush(Colors.Black);
                        Border border7 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border7.Child = textSpace7;
                        border7.SetValue(Grid.RowProperty, 5);
                        myContainer.Children.Add(border7);

                        // The column goes into column 0, capped at 100 units tall and aligned to
                        // the bottom of blockA.
                        myContainer.SetValue(Grid.ColumnProperty, 0);
                        myContainer.MaxHeight = 100;
                        myContainer.VerticalAlignment = VerticalAlignment.Bottom;
                        blockA.Children.Add(myContainer);
                        // Three more star columns make four equal ones. blockB spans columns 1 to
                        // 3, so the side column gets a quarter of blockA's width.
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        Border border1 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3),
                        };
                        border1.Child = blockB;
                        border1.SetValue(Grid.ColumnProperty, 1);
                        border1.SetValue(Grid.ColumnSpanProperty, 3);
                        blockA.Children.Add(border1);
                        // Worked example with the 84-unit minimum width and the zero border set
                        // below: blockA is 84 + 31 + 3 = 118 wide and starts 31 units left of the
                        // element. Each column is 29.5 wide, so the side column covers about -31
                        // to -1.5, just outside the left edge, and blockB covers the rest. The -3
                        // margins let blockA run 3 units past the top, bottom and right.
                        blockA.Margin = new Thickness(-31, -3, -3, -3);

                        // Assigning Child discards the previous content, whether that was the
                        // constructor's TextBlock or the result of an earlier call.
                        Child = blockA;
                        // The element's own border turns white with zero thickness, so only
                        // blockB's 3-unit black frame shows. defaultBrush is set to the same
                        // white.
                        BorderBrush = Brushes.White;
                        BorderThickness = new Thickness(0);
                        defaultBrush = Brushes.White;
                        // 124 units tall, the tallest of these layouts, to make room for the
                        // six-row side column. The Min values make the element take this size over
                        // the constructor's 80 by 20.
                        mySize = new Size(84, 124);
                        this.MinWidth = 84;
                        this.MinHeight = 124;
                    }
                    break;
                // AOUT puts blockB across columns 0 to 2 and a four-row column in column 3 on the
                // right: unboxed BlockStatus, boxed BlockWiper, "-" and boxed BlockReturn. It
                // checks Inputs[1] for OPTION BOARD and Inputs[2] for CHANNEL, so at least three
                // inputs are needed.
                case "AOUT":
                    {
                        string BlockWiper = "";
                        string BlockStatus = "";
                        string BlockReturn = "";
                        blockA.ShowGridLines = false;
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        Border border2 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3),
                        };
                        border2.Child = blockB;
                        border2.SetValue(Grid.ColumnProperty, 0);
                        border2.SetValue(Grid.ColumnSpanProperty, 3);
                        blockA.Children.Add(border2);
                        // This fourth column is added after blockB's three, and the side column is
                        // placed in it at index 3.
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        if (Inputs[1].DisplayName == "OPTION BOARD")
                        {
                            // Board "0" knows channels 1 and 2. Boards "1" and "2" fill the
                            // strings only when their DrawFileInfo board type is 3.
                            switch (Inputs[1].Value)
                            {
                                case "0":
                                    if (Inputs[2].DisplayName == "CHANNEL")
                                    {
                                        switch (Inputs[2].Value)
                                        {
                                            case "1": BlockStatus = "+"; BlockWiper = "11"; BlockReturn = "12"; break;
                                            case "2": BlockStatus = "+"; BlockWiper = "13"; BlockReturn = "14"; break;
                                        }
                                    }
                                    break;
                                case "1":
                                    switch (DrawFileInfo.OptionBoard1)
                                	{
                                        case 0: break;
                                        case 3:
                                            if (Inputs[2].DisplayName == "CHANNEL")
                                            {
                                                switch (Inputs[2].Value)
                                                {
                                                    case "1": BlockStatus = "+"; BlockWiper = "1-48"; BlockReturn = "1-49"; break;
                                                    case "2": BlockStatus = "+"; BlockWiper = "1-50"; BlockReturn = "1-51"; break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case "2":
                                    switch (DrawFileInfo.OptionBoard2)
                                    {
                                        case 0: break;
                                        case 3:
                                            if (Inputs[2].DisplayName == "CHANNEL")
                                            {
                                                switch (Inputs[2].Value)
                                                {
                                                    case "1": BlockStatus = "+"; BlockWiper = "2-48"; BlockReturn = "2-49"; break;
                                                    case "2": BlockStatus = "+"; BlockWiper = "2-50"; BlockReturn = "2-51"; break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                            }
                        }

                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace2 = new TextBlock();
                        textSpace2.Text = BlockStatus;
                        textSpace2.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace2.VerticalAlignment = VerticalAlignment.Center;
                        textSpace2.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace2.SetValue(Grid.RowProperty, 0);
                        myContainer.Children.Add(textSpace2);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace3 = new TextBlock();
                        textSpace3.Text = BlockWiper;
                        textSpace3.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace3.VerticalAlignment = VerticalAlignment.Center;
                        textSpace3.Foreground = new SolidColorBrush(Colors.Black);
                        Border border3 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border3.Child = textSpace3;
                        border3.SetValue(Grid.RowProperty, 1);
                        myContainer.Children.Add(border3);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace4 = new TextBlock();
                        textSpace4.Text = "-";
                        textSpace4.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace4.VerticalAlignment = VerticalAlignment.Center;
                        textSpace4.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace4.SetValue(Grid.RowProperty, 2);
                        myContainer.Children.Add(textSpace4);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace5 = new TextBlock();
                        textSpace5.Text = BlockReturn;
                        textSpace5.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace5.VerticalAlignment = VerticalAlignment.Center;
                        textSpace5.Foreground = new SolidColorBrush(Colors.Black);
                        Border border5 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border5.Child = textSpace5;
                        border5.SetValue(Grid.RowProperty, 3);
                        myContainer.Children.Add(border5);
                        myContainer.SetValue(Grid.ColumnProperty, 3);
                        myContainer.MaxHeight = 100;
                        myContainer.VerticalAlignment = VerticalAlignment.Bottom;
                        blockA.Children.Add(myContainer);
                        // The -38 right margin pushes blockA past the right edge. With the
                        // 104-unit minimum width and a 1-unit border, blockA runs from -2 to 141,
                        // about 143 wide. Each column is about 36 wide, so column 3 lies from
                        // roughly 105 to 141, just right of the outer edge at 104.
                        blockA.Margin = new Thickness(-3, -3, -38, -3);
                        Child = blockA;
                        // Only the brush changes here. BorderThickness stays as it was (1 after
                        // the Block constructor), so a thin white outline remains around the
                        // element.
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;
                        // 104 by 104 is the widest of the side-column layouts, which matches the
                        // larger right margin used above.
                        mySize = new Size(104, 104);
                        this.MinWidth = 104;
                        this.MinHeight = 104;
                    }
                    break;
                // DOUT uses the same arrangement as AOUT, with a six-row right column: LETTER,
                // boxed BlockStatus, "OC", boxed BlockWiper, "-" and boxed BlockOC.
                case "DOUT":
                    {
                        string BlockWiper = "";
                        string BlockStatus = "";
                        string LETTER = "";
                        string BlockOC = "";
                        blockA.ShowGridLines = false;
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        Border border2 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3),
                        };
                        border2.Child = blockB;
                        border2.SetValue(Grid.ColumnProperty, 0);
                        border2.SetValue(Grid.ColumnSpanProperty, 3);
                        blockA.Children.Add(border2);
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        // Only board value "0" is mapped here, for channels 1 to 4 of the OUTPUT
                        // CHANNEL input at Inputs[2]. Any other board value leaves all four
                        // strings empty.
                        if (Inputs[1].DisplayName == "OPTION BOARD")
                        {
                            switch (Inputs[1].Value)
                            {
                                case "0":
                                    if (Inputs[2].DisplayName == "OUTPUT CHANNEL")
                                    {
                                        switch (Inputs[2].Value)
                                        {
                                            case "1": LETTER = "PS"; BlockStatus = "4"; BlockWiper = "5"; BlockOC = "9"; break;
                                            case "2": LETTER = "PS"; BlockStatus = "4"; BlockWiper = "6"; BlockOC = "9"; break;
                                            case "3": LETTER = "PS"; BlockStatus = "4"; BlockWiper = "7"; BlockOC = "9"; break;
                                            case "4": LETTER = "PS"; BlockStatus = "4"; BlockWiper = "8"; BlockOC = "9"; break;
                                        }
                                    }
                                    break;
                            }
                        }
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace2 = new TextBlock();
                        textSpace2.Text = LETTER;
                        textSpace2.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace2.VerticalAlignment = VerticalAlignment.Center;
                        textSpace2.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace2.SetValue(Grid.RowProperty, 0);
                        myContainer.Children.Add(textSpace2);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace3 = new TextBlock();
                        textSpace3.Text = BlockStatus;
                        textSpace3.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace3.VerticalAlignment = VerticalAlignment.Center;
                        textSpace3.Foreground = new SolidColorBrush(Colors.Black);
                        Border border3 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border3.Child = textSpace3;
                        border3.SetValue(Grid.RowProperty, 1);
                        myContainer.Children.Add(border3);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace4 = new TextBlock();
                        textSpace4.Text = "OC";
                        textSpace4.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace4.VerticalAlignment = VerticalAlignment.Center;
                        textSpace4.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace4.SetValue(Grid.RowProperty, 2);
                        myContainer.Children.Add(textSpace4);
                        myContainer.RowDefinitions.Add(new RowDefinition());


                        TextBlock textSpace5 = new TextBlock();
                        textSpace5.Text = BlockWiper;
                        textSpace5.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace5.VerticalAlignment = VerticalAlignment.Center;
                        textSpace5.Foreground = new SolidColorBrush(Colors.Black);
                        Border border5 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border5.Child = textSpace5;
                        border5.SetValue(Grid.RowProperty, 3);
                        myContainer.Children.Add(border5);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace6 = new TextBlock();
                        textSpace6.Text = "-"; ;
                        textSpace6.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace6.VerticalAlignment = VerticalAlignment.Center;
                        textSpace6.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace6.SetValue(Grid.RowProperty, 4);
                        myContainer.Children.Add(textSpace6);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace7 = new TextBlock();
                        textSpace7.Text = BlockOC;
                        textSpace7.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace7.VerticalAlignment = VerticalAlignment.Center;
                        textSpace7.Foreground = new SolidColorBrush(Colors.Black);
                        Border border7 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border7.Child = textSpace7;
                        border7.SetValue(Grid.RowProperty, 5);
                        myContainer.Children.Add(border7);
                        myContainer.SetValue(Grid.ColumnProperty, 3);
                        myContainer.MaxHeight = 100;
                        myContainer.VerticalAlignment = VerticalAlignment.Bottom;
                        blockA.Children.Add(myContainer);
                        // With an 84-unit body and a 1-unit border, blockA runs from -2 to 115, so
                        // each of the four columns is about 29 wide. Column 3 lies from about 86
                        // to 115, just outside the right edge at 84.
                        blockA.Margin = new Thickness(-3, -3, -32, -3);
                        Child = blockA;
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;
                        // The Min values again take precedence over the constructor's 80 by 20, so
                        // the element shows at 84 by 104.
                        mySize = new Size(84, 104);
                        this.MinWidth = 84;
                        this.MinHeight = 104;
                    }
                    break;
                // TOUT has side columns on both sides. A four-row left column holds LETTER, boxed
                // BlockLive, "N" and boxed BlockNeutral; blockB spans columns 1 to 3; a six-row
                // right column in column 4 holds H, boxed BlockStatus, "dec", boxed BlockWiper,
                // "N" and boxed BlockOC. Its settings come from Inputs[30] and Inputs[31], so the
                // list needs at least 32 entries.
                case "TOUT":
                    {
                        string BlockWiper = "";
                        string BlockStatus = "";
                        string LETTER = "";
                        string BlockOC = "";
                        string BlockLive = "";
                        string BlockNeutral = "";
                        string H = "";
                        blockA.ShowGridLines = false;
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        if (Inputs[30].DisplayName == "OPTION BOARD")
                        {
                            // Only board values "1", "2" and "3" are mapped. Boards "1" and "2"
                            // need board type 4 and a TRIAC PAIR value of 1 or 2. Board "3" needs
                            // OptionBoard3 to be 5 and does not look at the pair input.
                            switch (Inputs[30].Value)
                            {
                                case "1":
                                    switch (DrawFileInfo.OptionBoard1)
                                	{
                                        case 0: break;
                                        case 4:
                                            if (Inputs[31].DisplayName == "TRIAC PAIR")
                                            {
                                                switch (Inputs[31].Value)
                                                {
                                                    case "1":
                                                        LETTER = "H"; BlockLive = "1-40"; BlockNeutral = "1-41"; H = "inc";
                                                        BlockStatus = "1-42";
                                                        BlockWiper = "1-43";
                                                        BlockOC = "1-44";
                                                        break;
                                                    case "2":
                                                        LETTER = "H"; BlockLive = "1-40"; BlockNeutral = "1-41"; H = "inc";
                                                        BlockStatus = "1-45"; BlockWiper = "1-46"; BlockOC = "1-47";
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case "2":
                                    switch (DrawFileInfo.OptionBoard2)
                                    {
                                        case 0: break;
                                        case 4:
                                            if (Inputs[31].DisplayName == "TRIAC PAIR")
                                            {
                                                switch (Inputs[31].Value)
                                                {
                                                    case "1":
                                                        LETTER = "H"; BlockLive = "2-40"; BlockNeutral = "2-41"; H = "inc";
                                                        BlockStatus = "2-42";
                                                        BlockWiper = "2-43";
                                                        BlockOC = "2-44";
                                                        break;
                                                    case "2":
                                                        LETTER = "H"; BlockLive = "2-40"; BlockNeutral = "2-41"; H = "inc";
                                                        BlockStatus = "2-45"; BlockWiper = "2-46"; BlockOC = "2-47";
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case "3":
                                    switch (DrawFileInfo.OptionBoard3)
                                    {
                                        case 0: break;
                                        case 5:
                                            LETTER = "H"; BlockLive = "29"; BlockNeutral = "33"; H = "inc";
                                            BlockStatus = "30";
                                            BlockWiper = "31";
                                            BlockOC = "32";
                                            break;
                                    }
                                    break;
                            }
                        }
                        // The left column gets its own grid because myContainer is kept for the
                        // right-hand column.
                        Grid insideFirstGrid = new Grid();
                        insideFirstGrid.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace2 = new TextBlock();
                        textSpace2.Text = LETTER;
                        textSpace2.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace2.VerticalAlignment = VerticalAlignment.Center;
                        textSpace2.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace2.SetValue(Grid.RowProperty, 0);
                        insideFirstGrid.Children.Add(textSpace2);
                        insideFirstGrid.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace3 = new TextBlock();
                        textSpace3.Text = BlockLive;
                        textSpace3.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace3.VerticalAlignment = VerticalAlignment.Center;
                        textSpace3.Foreground = new SolidColorBrush(Colors.Black);
                        Border border3 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1)
                        };
                        border3.Child = textSpace3;
                        border3.SetValue(Grid.RowProperty, 1);
                        insideFirstGrid.Children.Add(border3);
                        insideFirstGrid.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace4 = new TextBlock();
                        textSpace4.Text = "N";
                        textSpace4.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace4.VerticalAlignment = VerticalAlignment.Center;
                        textSpace4.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace4.SetValue(Grid.RowProperty, 2);
                        insideFirstGrid.Children.Add(textSpace4);
                        insideFirstGrid.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace5 = new TextBlock();
                        textSpace5.Text = BlockNeutral;
                        textSpace5.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace5.VerticalAlignment = VerticalAlignment.Center;
                        textSpace5.Foreground = new SolidColorBrush(Colors.Black);
                        Border border5 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border5.Child = textSpace5;
                        border5.SetValue(Grid.RowProperty, 3);
                        insideFirstGrid.Children.Add(border5);
                        insideFirstGrid.SetValue(Grid.ColumnProperty, 0);
                        insideFirstGrid.MaxHeight = 100;
                        insideFirstGrid.VerticalAlignment = VerticalAlignment.Bottom;
                        blockA.Children.Add(insideFirstGrid);
                        // Columns 1 to 3 hold blockB. A fifth column added after it holds the
                        // right-hand column, giving five equal columns in total.
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        Border border2 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3),
                        };
                        border2.Child = blockB;
                        border2.SetValue(Grid.ColumnProperty, 1);
                        border2.SetValue(Grid.ColumnSpanProperty, 3);
                        blockA.Children.Add(border2);
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        // From here the right-hand column is built in myContainer, starting again
                        // at row 0.
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace6 = new TextBlock();
                        textSpace6.Text = H;
                        textSpace6.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace6.VerticalAlignment = VerticalAlignment.Center;
                        textSpace6.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace6.SetValue(Grid.RowProperty, 0);
                        myContainer.Children.Add(textSpace6);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace7 = new TextBlock();
                        textSpace7.Text = BlockStatus;
                        textSpace7.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace7.VerticalAlignment = VerticalAlignment.Center;
                        textSpace7.Foreground = new SolidColorBrush(Colors.Black);
                        Border border7 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border7.Child = textSpace7;
                        border7.SetValue(Grid.RowProperty, 1);
                        myContainer.Children.Add(border7);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace8 = new TextBlock();
                        textSpace8.Text = "dec";
                        textSpace8.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace8.VerticalAlignment = VerticalAlignment.Center;
                        textSpace8.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace8.SetValue(Grid.RowProperty, 2);
                        myContainer.Children.Add(textSpace8);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace9 = new TextBlock();
                        textSpace9.Text = BlockWiper;
                        textSpace9.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace9.VerticalAlignment = VerticalAlignment.Center;
                        textSpace9.Foreground = new SolidColorBrush(Colors.Black);
                        Border border9 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1)
                        };
                        border9.Child = textSpace9;
                        border9.SetValue(Grid.RowProperty, 3);
                        myContainer.Children.Add(border9);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace10 = new TextBlock();
                        textSpace10.Text = "N";
                        textSpace10.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace10.VerticalAlignment = VerticalAlignment.Center;
                        textSpace10.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace10.SetValue(Grid.RowProperty, 4);
                        myContainer.Children.Add(textSpace10);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace11 = new TextBlock();
                        textSpace11.Text = BlockOC;
                        textSpace11.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace11.VerticalAlignment = VerticalAlignment.Center;
                        textSpace11.Foreground = new SolidColorBrush(Colors.Black);
                        Border border11 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border11.Child = textSpace11;
                        border11.SetValue(Grid.RowProperty, 5);
                        myContainer.Children.Add(border11);
                        myContainer.SetValue(Grid.ColumnProperty, 4);
                        myContainer.MaxHeight = 100;
                        myContainer.VerticalAlignment = VerticalAlignment.Bottom;
                        blockA.Children.Add(myContainer);
                        // Margins of 32 on both sides: with an 84-unit body and a 1-unit border,
                        // blockA runs from -31 to 115, about 146 wide. Each of the five columns is
                        // about 29 wide, so column 0 lies just left of the element and column 4
                        // just right of it.
                        blockA.Margin = new Thickness(-32, -3, -32, -3);
                        Child = blockA;
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;
                        mySize = new Size(84, 104);
                        this.MinWidth = 84;
                        this.MinHeight = 104;
                    }
                    break;
                // ROUT puts blockB across columns 0 to 2 and a right-hand column in column 3: N,
                // boxed BlockWiper, "C", boxed BlockStatus and, only when N1 is not empty, "NC"
                // and boxed N1.
                case "ROUT":
                    {
                        string BlockWiper = "";
                        string BlockStatus = "";
                        string N = "";
                        string N1 = "";
                        blockA.ShowGridLines = false;
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        Border border2 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3),
                        };
                        border2.Child = blockB;
                        border2.SetValue(Grid.ColumnProperty, 0);
                        border2.SetValue(Grid.ColumnSpanProperty, 3);
                        blockA.Children.Add(border2);
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        if (Inputs[1].DisplayName == "OPTION BOARD")
                        {
                            // Board "0" fills N1 for channels 1 and 2. Boards "1" and "2" with
                            // board type 5 set N1 to empty, so their column has four rows.
                            switch (Inputs[1].Value)
                            {
                                case "0":
                                    if (Inputs[2].DisplayName == "OUTPUT CHANNEL")
                                    {
                                        switch (Inputs[2].Value)
                                        {
                                            case "1": N = "NO"; BlockWiper = "5U"; BlockStatus = "4U"; N1 = "3U"; break;
                                            case "2": N = "NO"; BlockWiper = "8U"; BlockStatus = "7U"; N1 = "6U"; break;
                                        }
                                    }
                                    break;
                                case "1":
                                    switch (DrawFileInfo.OptionBoard1)
                                	{
                                        case 0: break;
                                        case 5:
                                            if (Inputs[2].DisplayName == "OUTPUT CHANNEL")
                                            {
                                                switch (Inputs[2].Value)
                                                {
                                                    case "1": N = "NO"; BlockWiper = "1-40"; BlockStatus = "1-41"; N1 = ""; break;
                                                    case "2": N = "NO"; BlockWiper = "1-42"; BlockStatus = "1-43"; N1 = ""; break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case "2":
                                    switch (DrawFileInfo.OptionBoard2)
                                    {
                                        case 0: break;
                                        case 5:
                                            if (Inputs[2].DisplayName == "OUTPUT CHANNEL")
                                            {
                                                switch (Inputs[2].Value)
                                                {
                                                    case "1": N = "NO"; BlockWiper = "2-40"; BlockStatus = "2-41"; N1 = ""; break;
                                                    case "2": N = "NO"; BlockWiper = "2-42"; BlockStatus = "2-43"; N1 = ""; break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                            }
                        }
                        // As in the other layouts, each row is added just before its element, so
                        // the four fixed elements land in rows 0 to 3.
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace2 = new TextBlock();
                        textSpace2.Text = N;
                        textSpace2.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace2.VerticalAlignment = VerticalAlignment.Center;
                        textSpace2.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace2.SetValue(Grid.RowProperty, 0);
                        myContainer.Children.Add(textSpace2);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace3 = new TextBlock();
                        textSpace3.Text = BlockWiper;
                        textSpace3.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace3.VerticalAlignment = VerticalAlignment.Center;
                        textSpace3.Foreground = new SolidColorBrush(Colors.Black);
                        Border border3 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border3.Child = textSpace3;
                        border3.SetValue(Grid.RowProperty, 1);
                        myContainer.Children.Add(border3);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace4 = new TextBlock();
                        textSpace4.Text = "C";
                        textSpace4.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace4.VerticalAlignment = VerticalAlignment.Center;
                        textSpace4.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace4.SetValue(Grid.RowProperty, 2);
                        myContainer.Children.Add(textSpace4);
                        myContainer.RowDefinitions.Add(new RowDefinition());


                        TextBlock textSpace5 = new TextBlock();
                        textSpace5.Text = BlockStatus;
                        textSpace5.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace5.VerticalAlignment = VerticalAlignment.Center;
                        textSpace5.Foreground = new SolidColorBrush(Colors.Black);
                        Border border5 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border5.Child = textSpace5;
                        border5.SetValue(Grid.RowProperty, 3);
                        myContainer.Children.Add(border5);
                        // Rows 4 and 5 are created only in this branch. Without N1 the grid ends
                        // at row 3 instead of carrying two empty rows.
                        if(N1 != "")
                        {
                            myContainer.RowDefinitions.Add(new RowDefinition());

                            TextBlock textSpace6 = new TextBlock();
                            textSpace6.Text = "NC";
                            textSpace6.HorizontalAlignment = HorizontalAlignment.Center;
                            textSpace6.VerticalAlignment = VerticalAlignment.Center;
                            textSpace6.Foreground = new SolidColorBrush(Colors.Black);
                            textSpace6.SetValue(Grid.RowProperty, 4);
                            myContainer.Children.Add(textSpace6);

                            myContainer.RowDefinitions.Add(new RowDefinition());
                            TextBlock textSpace7 = new TextBlock();
                            textSpace7.Text = N1;
                            textSpace7.HorizontalAlignment = HorizontalAlignment.Center;
                            textSpace7.VerticalAlignment = VerticalAlignment.Center;
                            textSpace7.Foreground = new SolidColorBrush(Colors.Black);
                            Border border7 = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1),
                            };
                            border7.Child = textSpace7;
                            border7.SetValue(Grid.RowProperty, 5);
                            myContainer.Children.Add(border7);
                        }
                        myContainer.SetValue(Grid.ColumnProperty, 3);
                        myContainer.MaxHeight = 100;
                        myContainer.VerticalAlignment = VerticalAlignment.Bottom;
                        blockA.Children.Add(myContainer);
                        // Same right-hand placement as DOUT: about 29 units per column on an
                        // 84-unit body, with column 3 just past the right edge.
                        blockA.Margin = new Thickness(-3, -3, -32, -3);
                        Child = blockA;
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;
                        mySize = new Size(84, 104);
                        this.MinWidth = 84;
                        this.MinHeight = 104;
                    }
                    break;
                // DIN puts a four-row column on the left (H, boxed BlockStatus, "N" and boxed
                // BlockWiper) and blockB across columns 1 to 3. The settings come from OPTION
                // BOARD at Inputs[0] and CHANNEL at Inputs[1].
                case "DIN":
                    {

                        string BlockStatus = "";
                        string BlockWiper = "";
                        string H = "";
                        blockA.ShowGridLines = false;
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        if (Inputs[0].DisplayName == "OPTION BOARD")
                        {
                            switch (Inputs[0].Value)
                            {
                                // Board "0" maps channels 1 to 5, all sharing the same BlockWiper
                                // string. Boards "1" and "2" need board type 5 and map channels 1
                                // to 4.
                                case "0":
                                    if (Inputs[1].DisplayName == "CHANNEL")
                                    {
                                        switch (Inputs[1].Value)
                                        {
                                            case "1":
                                                H = "H";
                                                BlockStatus = "4L";
                                                BlockWiper = "1L";
                                                break;
                                            case "2":
                                                H = "H";
                                                BlockStatus = "5L";
                                                BlockWiper = "1L";
                                                break;
                                            case "3":
                                                H = "H";
                                                BlockStatus = "6L";
                                                BlockWiper = "1L";
                                                break;
                                            case "4":
                                                H = "H";
                                                BlockStatus = "7L";
                                                BlockWiper = "1L";
                                                break;
                                            case "5":
                                                H = "H";
                                                BlockStatus = "8L";
                                                BlockWiper = "1L";
                                                break;
                                        }
                                    }
                                    break;
                                case "1":
                                    switch (DrawFileInfo.OptionBoard1)
                                	{
                                        case 0: break;
                                        case 5:
                                            if (Inputs[1].DisplayName == "CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        H = "H";
                                                        BlockStatus = "1-44";
                                                        BlockWiper = "1-45";
                                                        break;
                                                    case "2":
                                                        H = "H";
                                                        BlockStatus = "1-46";
                                                        BlockWiper = "1-47";
                                                        break;
                                                    case "3":
                                                        H = "H";
                                                        BlockStatus = "1-48";
                                                        BlockWiper = "1-49";
                                                        break;
                                                    case "4":
                                                        H = "H";
                                                        BlockStatus = "1-50";
                                                        BlockWiper = "1-51";
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                                case "2":
                                    switch (DrawFileInfo.OptionBoard2)
                                    {
                                        case 0: break;
                                        case 5:
                                            if (Inputs[1].DisplayName == "CHANNEL")
                                            {
                                                switch (Inputs[1].Value)
                                                {
                                                    case "1":
                                                        H = "H";
                                                        BlockStatus = "2-44";
                                                        BlockWiper = "2-45";
                                                        break;
                                                    case "2":
                                                        H = "H";
                                                        BlockStatus = "2-46";
                                                        BlockWiper = "2-47";
                                                        break;
                                                    case "3":
                                                        H = "H";
                                                        BlockStatus = "2-48";
                                                        BlockWiper = "2-49";
                                                        break;
                                                    case "4":
                                                        H = "H";
                                                        BlockStatus = "2-50";
                                                        BlockWiper = "2-51";
                                                        break;
                                                }
                                            }
                                            break;
                                    }
                                    break;
                            }
                        }
                            // These rows are built whether or not any string was filled, so an
                            // unmatched DIN still draws its labels and two blank boxes.
                            myContainer.RowDefinitions.Add(new RowDefinition());

                            TextBlock textSpace4 = new TextBlock();
                            textSpace4.Text = H;
                            textSpace4.HorizontalAlignment = HorizontalAlignment.Center;
                            textSpace4.VerticalAlignment = VerticalAlignment.Center;
                            textSpace4.Foreground = new SolidColorBrush(Colors.Black);
                            textSpace4.SetValue(Grid.RowProperty, 0);
                            myContainer.Children.Add(textSpace4);
                            myContainer.RowDefinitions.Add(new RowDefinition());

                            TextBlock textSpace5 = new TextBlock();
                            textSpace5.Text = BlockStatus;
                            textSpace5.HorizontalAlignment = HorizontalAlignment.Center;
                            textSpace5.VerticalAlignment = VerticalAlignment.Center;
                            textSpace5.Foreground = new SolidColorBrush(Colors.Black);
                            Border border21 = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1),
                            };
                            border21.Child = textSpace5;
                            border21.SetValue(Grid.RowProperty, 1);
                            myContainer.Children.Add(border21);
                            myContainer.RowDefinitions.Add(new RowDefinition());

                            TextBlock textSpace6 = new TextBlock();
                            textSpace6.Text = "N";
                            textSpace6.HorizontalAlignment = HorizontalAlignment.Center;
                            textSpace6.VerticalAlignment = VerticalAlignment.Center;
                            textSpace6.Foreground = new SolidColorBrush(Colors.Black);
                            textSpace6.SetValue(Grid.RowProperty, 2);
                            myContainer.Children.Add(textSpace6);
                            myContainer.RowDefinitions.Add(new RowDefinition());

                            TextBlock textSpace7 = new TextBlock();
                            textSpace7.Text = BlockWiper;
                            textSpace7.HorizontalAlignment = HorizontalAlignment.Center;
                            textSpace7.VerticalAlignment = VerticalAlignment.Center;
                            textSpace7.Foreground = new SolidColorBrush(Colors.Black);
                            Border border3 = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(1),
                            };
                            border3.Child = textSpace7;
                            border3.SetValue(Grid.RowProperty, 3);
                            myContainer.Children.Add(border3);
                            myContainer.SetValue(Grid.ColumnProperty, 0);
                            myContainer.MaxHeight = 100;
                            myContainer.VerticalAlignment = VerticalAlignment.Bottom;
                            blockA.Children.Add(myContainer);
                            blockA.ColumnDefinitions.Add(new ColumnDefinition());
                            blockA.ColumnDefinitions.Add(new ColumnDefinition());
                            blockA.ColumnDefinitions.Add(new ColumnDefinition());
                            Border border2 = new Border
                            {
                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                VerticalAlignment = VerticalAlignment.Stretch,
                                Height = double.NaN,
                                Width = double.NaN,
                                BorderBrush = Brushes.Black,
                                BorderThickness = new Thickness(3),
                            };
                            border2.Child = blockB;
                            border2.SetValue(Grid.ColumnProperty, 1);
                            border2.SetValue(Grid.ColumnSpanProperty, 3);
                            blockA.Children.Add(border2);
                            // Only the left margin is negative here, so blockA is not pulled past
                            // the top, bottom or right edges as it is in AIN.
                            blockA.Margin = new Thickness(-32, 0, 0, 0);
                            Child = blockA;
                            BorderBrush = Brushes.White;
                            defaultBrush = Brushes.White;
                            mySize = new Size(84, 104);
                            this.MinWidth = 84;
                            this.MinHeight = 104;
                        
                    }
                    break;
                // COMM uses fixed strings with no input lookup, so it does not depend on the
                // contents of Inputs. It draws a six-row left column and blockB across columns 1
                // to 3, at 84 by 84.
                case "COMM":
                    {
                        // These four values are constants placed straight into the label and box
                        // rows below.
                        string BlockOptoSignal = "1";
                        string BlockSignal = "2";
                        string BlockTerminal = "3";
                        string BlockLink = "D+";
                        blockA.ShowGridLines = false;
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());

                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace2 = new TextBlock();
                        textSpace2.Text = BlockLink;
                        textSpace2.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace2.VerticalAlignment = VerticalAlignment.Center;
                        textSpace2.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace2.SetValue(Grid.RowProperty, 0);
                        myContainer.Children.Add(textSpace2);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace3 = new TextBlock();
                        textSpace3.Text = BlockOptoSignal;
                        textSpace3.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace3.VerticalAlignment = VerticalAlignment.Center;
                        textSpace3.Foreground = new SolidColorBrush(Colors.Black);
                        Border border3 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border3.Child = textSpace3;
                        border3.SetValue(Grid.RowProperty, 1);
                        myContainer.Children.Add(border3);
                        myContainer.RowDefinitions.Add(new RowDefinition());

                        TextBlock textSpace4 = new TextBlock();
                        textSpace4.Text = "D-";
                        textSpace4.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace4.VerticalAlignment = VerticalAlignment.Center;
                        textSpace4.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace4.SetValue(Grid.RowProperty, 2);
                        myContainer.Children.Add(textSpace4);
                        myContainer.RowDefinitions.Add(new RowDefinition());


                        TextBlock textSpace5 = new TextBlock();
                        textSpace5.Text = BlockSignal;
                        textSpace5.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace5.VerticalAlignment = VerticalAlignment.Center;
                        textSpace5.Foreground = new SolidColorBrush(Colors.Black);
                        Border border5 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border5.Child = textSpace5;
                        border5.SetValue(Grid.RowProperty, 3);
                        myContainer.Children.Add(border5);
                        myContainer.RowDefinitions.Add(new RowDefinition());
                        TextBlock textSpace6 = new TextBlock();
                        textSpace6.Text = "PS";
                        textSpace6.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace6.VerticalAlignment = VerticalAlignment.Center;
                        textSpace6.Foreground = new SolidColorBrush(Colors.Black);
                        textSpace6.SetValue(Grid.RowProperty, 4);
                        myContainer.Children.Add(textSpace6);

                        myContainer.RowDefinitions.Add(new RowDefinition());
                        TextBlock textSpace7 = new TextBlock();
                        textSpace7.Text = BlockTerminal;
                        textSpace7.HorizontalAlignment = HorizontalAlignment.Center;
                        textSpace7.VerticalAlignment = VerticalAlignment.Center;
                        textSpace7.Foreground = new SolidColorBrush(Colors.Black);
                        Border border7 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(1),
                        };
                        border7.Child = textSpace7;
                        border7.SetValue(Grid.RowProperty, 5);
                        myContainer.Children.Add(border7);

                        myContainer.SetValue(Grid.ColumnProperty, 0);
                        myContainer.MaxHeight = 100;
                        myContainer.VerticalAlignment = VerticalAlignment.Bottom;
                        blockA.Children.Add(myContainer);
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        blockA.ColumnDefinitions.Add(new ColumnDefinition());
                        Border border1 = new Border
                        {
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            Height = double.NaN,
                            Width = double.NaN,
                            BorderBrush = Brushes.Black,
                            BorderThickness = new Thickness(3),
                        };
                        border1.Child = blockB;
                        border1.SetValue(Grid.ColumnProperty, 1);
                        border1.SetValue(Grid.ColumnSpanProperty, 3);
                        blockA.Children.Add(border1);
                        // Same left placement as DIN. With an 84-unit body and a 1-unit border,
                        // blockA starts at -31, so the side column of about 29 units lies just
                        // outside the left edge.
                        blockA.Margin = new Thickness(-32, 0, 0, 0);
                        Child = blockA;
                        BorderBrush = Brushes.White;
                        defaultBrush = Brushes.White;
                        // The smallest of the side-column layouts, which matches the fallback size
                        // set at the top of the method.
                        mySize = new Size(84, 84);
                        this.MinWidth = 84;
                        this.MinHeight = 84;
                    }
                    break;
                default:
                    {
                        //this uses the existing block layout as its not worth redoing every block at this time.
                        if (displaylist.Count > 2)
                        {
                            // With more than two shown inputs the block grows by 20 units per
                            // displayed line: 4 shown inputs give 20 × (4 + 1) + 4 = 104. Width
                            // and Height are set directly rather than MinWidth and MinHeight. With
                            // two or fewer shown inputs the element keeps its current size and the
                            // 84 by 84 fallback is returned.
                            mySize = new Size(84, (20 * (displaylist.Count + 1) + 4));
                            Width = 84;
                            Height = (20 * (displaylist.Count + 1) + 4);
                        }
                        // blockB becomes the whole content, framed by this element's own border
                        // widened to 3 units instead of by a wrapping Border. The brush is left as
                        // it was, black after the constructor.
                        Child = blockB;
                        BorderThickness = new Thickness(3);
                    }
                    break;

            }
            // The size chosen by the case above, or the 84 by 84 fallback for the default case
            // with two or fewer shown inputs.
            return mySize;
        }


    }
}
