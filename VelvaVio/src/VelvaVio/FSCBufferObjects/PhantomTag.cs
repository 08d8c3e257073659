/*
 * Describes one FSC I/O point (analog or discrete, input or output, raw or formatted) and turns it
 * into a row of tag settings. The constructor fixes the point's kind, number, node and address and
 * fills the editable fields with defaults; setLabel later replaces all the editable text in one
 * call. buildTag reads all of these and returns a string array whose positions follow
 * AnalogCategories or DiscreteCategories. As a side effect it sets Name and, for discrete points,
 * bitLocation, so Name stays null until buildTag has run, and a later setLabel changes no row
 * until buildTag is called again.
 */
using System;
using System.ComponentModel;
using DraveZa_Library;
using VelvaVio;

namespace VelvaVio.FSCBufferObjects
{
    public class PhantomTag
    {
        /// <summary>
        /// Set once by the constructor and read by buildTag to pick the row form: IsRaw selects the
        /// _UNF form with fixed ranges, IsAnalog the analog layout, and IsInput the AI or DI form
        /// over AO or RO.
        /// </summary>
        private bool IsRaw;
        private bool IsAnalog;
        private bool IsInput;
        /// <summary>
        /// Node appears in Name as N followed by the number. itemNumber follows the point prefix in
        /// Name and also feeds the label, the alarm text and the discrete bit number.
        /// </summary>
        private int Node;
        private int itemNumber;
        /// <summary>
        /// False from construction until setLabel runs; nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool LabelSet;
        /// <summary>
        /// Holds the row from the last buildTag call, which also returns this same array. Each call
        /// assigns a new array rather than editing the old one.
        /// </summary>
        public string[] CommaSeperatedTagInfo;

        public string readValue { get; set; }
        /// <summary>
        /// Placed between [FSC. and ] as the Value column of every row, with no check of its form.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Written only by buildTag, in its discrete branches; analog builds leave whatever value
        /// it had, 0 by default.
        /// </summary>
        public int bitLocation { get; set; }
        /// <summary>
        /// Written by buildTag with the same text as the row's first entry: node 3, analog input 2,
        /// raw gives FSC.IO.N3.AI2_UNF.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// label always goes into the Label column after a point prefix. desc goes into the Desc
        /// column only when it is non-empty.
        /// </summary>
        public string label { get; set; }
        public string desc { get; set; }
        /// <summary>
        /// Range and format fields used only by formatted (non-raw) rows; raw rows use fixed values
        /// instead. They are strings and reach the row without any parsing.
        /// </summary>
        public string dataTo { get; set; }
        public string dataFrom { get; set; }
        public string displayTo { get; set; }
        public string displayFrom { get; set; }
        /// <summary>
        /// Format text for formatted discrete rows; raw discrete rows use the literal On and Off
        /// instead.
        /// </summary>
        public string On { get; set; }
        public string Off { get; set; }
        public string digitsBefore { get; set; }
        public string digitsAfter { get; set; }
        /// <summary>
        /// Compared by exact string with Scale to Integer in buildTag to choose the raw display
        /// range, and copied into the ScaleTo column of every analog row.
        /// </summary>
        public string scaleAs { get; set; }
        public string Units { get; set; }





        /// <summary>
        /// Column names for discrete rows: every discrete row built by buildTag has the same 24
        /// entries in this order, so the fifth entry is the TakeBit text, such as Bit 0.
        /// </summary>
        string[] DiscreteCategories = new string[] { "Name", "Value", "Extent", "FlagTreatAs", "TakeBit",
                              "Manipulate", "Access", "Sim", "OnWrite", "HasSP", "Label", "Desc",
                              "Class", "FormType", "Format / On", "Format / Off", "ColType", "Color / On",
                              "Color / Off", "Event1 / Mode", "Event2 / Mode", "Trigger1 / Mode",
                              "Trigger2 / Mode", "Sec / Access" };

        /// <summary>
        /// Column names for analog rows: every analog row has the same 37 entries in this order, so
        /// ScaleTo is the eighth, DataMin and DataMax the ninth and tenth, and DispMin and DispMax
        /// the eleventh and twelfth.
        /// </summary>
        string[] AnalogCategories = new string[] { "Name", "Value", "Extent", "Manipulate", "TreatAs",
                              "Access", "RdMode", "ScaleTo", "DataMin", "DataMax", "DispMin", "DispMax",
                              "Sim", "OnWrite", "HasSP", "Label", "Desc", "Class", "FormType", "LimitMin",
                              "LimitMax", "LimitType", "Format / Radix", "Format / Signed", "Format / Before",
                              "Format / After", "Format / Leading", "Format / Group", "Format / Prefix",
                              "Format / Units", "ColType", "Event1 / Mode", "Event2 / Mode", "Trigger1 / Mode",
                              "Trigger2 / Mode", "QuickPlot / Mode", "Sec / Access" };

        /// <summary>
        /// Only the kind flags, item number, node and address come from the caller. Every editable
        /// field starts at a fixed default, and LabelSet stays false.
        /// </summary>
        public PhantomTag(bool israw, bool isanalog, bool isinput, int itemnum, int nodeNum, string address)
        {
            // These defaults let buildTag work without setLabel. A formatted analog row then gets
            // data 0 to 10000, display 400 to 2000, two digits on each side and units mA, and a
            // formatted discrete row gets On and Off.
            label = "Spare";
            desc = "";
            dataTo = "10000";
            dataFrom = "0";
            displayTo = "2000";
            displayFrom = "400";
            On = "On";
            Off = "Off";
            digitsBefore = "2";
            digitsAfter = "2";
            Units = " mA";
            IsRaw = israw;
            IsAnalog = isanalog;
            IsInput = isinput;
            itemNumber = itemnum;
            Address = address;
            Node = nodeNum;
            // With this default, a raw analog row built before any setLabel call uses the 400 to
            // 2000 display range.
            scaleAs = "Scale to Integer";
        }

        /// <summary>
        /// Raised only when OnPropertyChange is called. The property setters and setLabel do not
        /// call it, so changes made through them raise nothing by themselves.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; with no subscribers, the null-conditional
        /// call does nothing.
        /// </summary>
        public void OnPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Replaces every editable field at once and sets LabelSet. No value is checked or parsed,
        /// so any text reaches the row as given, and Name and CommaSeperatedTagInfo stay as they
        /// were until buildTag runs again.
        /// </summary>
        public void setLabel(string newDesc, string newLab, string datafrom, string datato, string displayfrom, string displayto, string on, string off, 
            string digitsBef, string digitsAft, string units, string scaleas)
        {
            desc = newDesc;
            label = newLab;
            dataFrom = datafrom;
            dataTo = datato;
            displayFrom = displayfrom;
            displayTo = displayto;
            On = on;
            Off = off;
            digitsBefore = digitsBef;
            digitsAfter = digitsAft;
            Units = units;
            LabelSet = true;
            scaleAs = scaleas;
        }

        /// <summary>
        /// Picks one of ten row forms: analog or discrete, input or output, raw or formatted, with
        /// discrete inputs further split at item 16. Every branch assigns a new array to
        /// CommaSeperatedTagInfo and sets Name.
        /// </summary>
        public string[] buildTag()
        {
            // Display range for raw analog rows: 4 and 20 unless scaleAs is exactly Scale to
            // Integer, which gives 400 and 2000, so that default puts 400 in DispMin and 2000 in
            // DispMax.
            string maxMA = "20";
            string minMA = "4";

            // Exact, case-sensitive comparison; any other text, including null, keeps 4 and 20.
            if (scaleAs == "Scale to Integer")
            {
                maxMA = "2000";
                minMA = "400";
            }


            // Analog rows follow AnalogCategories; the discrete branch below follows
            // DiscreteCategories.
            if (IsAnalog)
            {

                // Input and output analog rows are nearly identical. Only the prefix and the Sim
                // column differ: 500 for inputs, empty for outputs.
                if (IsInput)
                {
                    // Desc column text: empty when desc is null or empty, otherwise the AI prefix,
                    // the item number and desc, so item 2 with desc Feed pressure gives AI.2 Feed
                    // pressure.
                    string alarmMsg = "";

                    if (!string.IsNullOrEmpty(desc))
                    {
                        alarmMsg = ("AI." + itemNumber.ToString() + " " + desc);
                    }

                    // Raw form: the data range is fixed at 0 to 10000, the display range comes
                    // from minMA and maxMA, with two digits on each side and units mA. Of the
                    // editable fields, only scaleAs, label and desc are used.
                    if (IsRaw)
                    {
                        // Column order follows AnalogCategories: name, bracketed address, Extent
                        // 0, Manipulate None, TreatAs Default Integer, Access Read Only, then
                        // ScaleTo and the four range values. The Label column always gets the AI
                        // prefix, so the default label shows as AI.n Spare.
                        CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".AI" + itemNumber.ToString() + "_UNF",
                                                            "[FSC." + Address + "]",
                                                            "0",
                                                            "None",
                                                            "Default Integer",
                                                            "Read Only",
                                                            "",
                                                            scaleAs,
                                                            "0",
                                                            "10000",
                                                            minMA,
                                                            maxMA,
                                                            "500",
                                                            "",
                                                            "No",
                                                            "AI." + itemNumber.ToString() + " " + label,
                                                            alarmMsg,
                                                            "",
                                                            "Numeric",
                                                            "",
                                                            "",
                                                            "Automatic",
                                                            "Decimal",
                                                            "Soft Sign",
                                                            "2",
                                                            "2",
                                                            "None",
                                                            "No",
                                                            "",
                                                            " mA",
                                                            "General",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Default for Object"};

                        // Name repeats the row's first entry, with the _UNF suffix for raw.
                        Name = "FSC.IO.N" + Node.ToString() + ".AI" + itemNumber.ToString() + "_UNF";
                    }
                    else
                    {
                        // Formatted form: same layout as the raw row, but the ranges, digit counts
                        // and units come from dataFrom, dataTo, displayFrom, displayTo,
                        // digitsBefore, digitsAfter and Units; minMA and maxMA are not used.
                        CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".AI" + itemNumber.ToString() + "_FMT",
                                                            "[FSC." + Address + "]",
                                                            "0",
                                                            "None",
                                                            "Default Integer",
                                                            "Read Only",
                                                            "",
                                                            scaleAs,
                                                            dataFrom,
                                                            dataTo,
                                                            displayFrom,
                                                            displayTo,
                                                            "500",
                                                            "",
                                                            "No",
                                                            "AI." + itemNumber.ToString() + " " + label,
                                                            alarmMsg,
                                                            "",
                                                            "Numeric",
                                                            "",
                                                            "",
                                                            "Automatic",
                                                            "Decimal",
                                                            "Soft Sign",
                                                            digitsBefore,
                                                            digitsAfter,
                                                            "None",
                                                            "No",
                                                            "",
                                                            Units,
                                                            "General",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Default for Object"};

                        // The _FMT suffix marks the formatted form; the raw and formatted names
                        // for the same point differ only in this suffix.
                        Name = "FSC.IO.N" + Node.ToString() + ".AI" + itemNumber.ToString() + "_FMT";
                    }

                }
                else 
                {
                    // Output branch: same structure as the input branch, with AO instead of AI in
                    // the name, label and alarm text.
                    string alarmMsg = "";

                    if (!string.IsNullOrEmpty(desc))
                    {
                        alarmMsg = ("AO." + itemNumber.ToString() + " " + desc);
                    }

                    if (IsRaw)
                    {
                        // Differs from the raw input row only in the AO prefix and an empty Sim
                        // column where inputs carry 500; Access is still Read Only.
                        CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".AO" + itemNumber.ToString() + "_UNF",
                                                            "[FSC." + Address + "]",
                                                            "0",
                                                            "None",
                                                            "Default Integer",
                                                            "Read Only",
                                                            "",
                                                            scaleAs,
                                                            "0",
                                                            "10000",
                                                            minMA,
                                                            maxMA,
                                                            "",
                                                            "",
                                                            "No",
                                                            "AO." + itemNumber.ToString() + " " + label,
                                                            alarmMsg,
                                                            "",
                                                            "Numeric",
                                                            "",
                                                            "",
                                                            "Automatic",
                                                            "Decimal",
                                                            "Soft Sign",
                                                            "2",
                                                            "2",
                                                            "None",
                                                            "No",
                                                            "",
                                                            " mA",
                                                            "General",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Default for Object"};

                        // Name uses the AO prefix and the _UNF suffix, matching the row's first
                        // entry.
                        Name = "FSC.IO.N" + Node.ToString() + ".AO" + itemNumber.ToString() + "_UNF";
                    }
                    else
                    {
                        // Formatted output row: user ranges, digits and units as in the formatted
                        // input row, with an empty Sim column.
                        CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".AO" + itemNumber.ToString() + "_FMT",
                                                            "[FSC." + Address + "]",
                                                            "0",
                                                            "None",
                                                            "Default Integer",
                                                            "Read Only",
                                                            "",
                                                            scaleAs,
                                                            dataFrom,
                                                            dataTo,
                                                            displayFrom,
                                                            displayTo,
                                                            "",
                                                            "",
                                                            "No",
                                                            "AO." + itemNumber.ToString() + " " + label,
                                                            alarmMsg,
                                                            "",
                                                            "Numeric",
                                                            "",
                                                            "",
                                                            "Automatic",
                                                            "Decimal",
                                                            "Soft Sign",
                                                            digitsBefore,
                                                            digitsAfter,
                                                            "None",
                                                            "No",
                                                            "",
                                                            Units,
                                                            "General",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Default for Object"};
                        // Name uses the AO prefix and the _FMT suffix, matching the row's first
                        // entry.
                        Name = "FSC.IO.N" + Node.ToString() + ".AO" + itemNumber.ToString() + "_FMT";

                    }

                }
            }
            else
            {
                // Discrete rows take a single bit of the addressed value instead of a range: the
                // TakeBit column holds Bit n, and the same n is stored in bitLocation.
                if (IsInput)
                {
                    string alarmMsg = "";

                    // Alarm text is built as for analog points, with the DI prefix.
                    if (!string.IsNullOrEmpty(desc))
                    {
                        alarmMsg = ("DI." + itemNumber.ToString() + " " + desc);
                    }

                    // Discrete inputs are split into banks of 16: items 1 to 16 use bits 0 to 15,
                    // and items from 17 restart at bit 0, so item 17 gives Bit 0 and item 20 gives
                    // Bit 3. The subtraction is not repeated for later items, so item 33 yields
                    // Bit 16.
                    if (itemNumber <= 16)
                    {

                        // Raw discrete rows use the literal On and Off in the two format columns;
                        // the formatted branch uses the On and Off fields instead. Colors, events
                        // and access are the same in both.
                        if (IsRaw)
                        {
                            // Column order follows DiscreteCategories: name, bracketed address,
                            // Extent 0, FlagTreatAs Bit Array Little-Endian, TakeBit, Manipulate
                            // None, Access Read Only, empty Sim and OnWrite, HasSP No, then label
                            // and alarm text.
                            CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".DI" + itemNumber.ToString() + "_UNF",
                                                            "[FSC." + Address + "]",
                                                            "0",
                                                            "Bit Array Little-Endian",
                                                            "Bit " + (itemNumber - 1).ToString(),
                                                            "None",
                                                            "Read Only",
                                                            "",
                                                            "",
                                                            "No",
                                                            "DI." + itemNumber.ToString() + " " + label,
                                                            alarmMsg,
                                                            "",
                                                            "Two-State",
                                                            "On",
                                                            "Off",
                                                            "Two-State",
                                                            "Lime on Black",
                                                            "Red on Black",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Default for Object"};
                            // Name and the row's first entry come from the same expression: node
                            // 1, item 5, raw gives FSC.IO.N1.DI5_UNF.
                            Name = "FSC.IO.N" + Node.ToString() + ".DI" + itemNumber.ToString() + "_UNF";
                            // Kept in step with the TakeBit text above: item 5 gives Bit 4 and
                            // bitLocation 4.
                            bitLocation = (itemNumber - 1);
                        }
                        else
                        {
                            // Formatted form of the first bank; only the name suffix and the On
                            // and Off columns differ from the raw row.
                            CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".DI" + itemNumber.ToString() + "_FMT",
                                                            "[FSC." + Address + "]",
                                                            "0",
                                                            "Bit Array Little-Endian",
                                                            "Bit " + (itemNumber - 1).ToString(),
                                                            "None",
                                                            "Read Only",
                                                            "",
                                                            "",
                                                            "No",
                                                            "DI." + itemNumber.ToString() + " " + label,
                                                            alarmMsg,
                                                            "",
                                                            "Two-State",
                                                            On,
                                                            Off,
                                                            "Two-State",
                                                            "Lime on Black",
                                                            "Red on Black",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Default for Object"};
                            Name = "FSC.IO.N" + Node.ToString() + ".DI" + itemNumber.ToString() + "_FMT";
                            // Matches the Bit text in this row: item 16 gives 15.
                            bitLocation = (itemNumber - 1);
                        }
                    }
                    else
                    {
                        // Second bank: the bit is itemNumber minus 17, so item 32 gives Bit 15.
                        if (IsRaw)
                        {

                            CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".DI" + itemNumber.ToString() + "_UNF",
                                                            "[FSC." + Address + "]",
                                                            "0",
                                                            "Bit Array Little-Endian",
                                                            "Bit " + (itemNumber - 17).ToString(),
                                                            "None",
                                                            "Read Only",
                                                            "",
                                                            "",
                                                            "No",
                                                            "DI." + itemNumber.ToString() + " " + label,
                                                            alarmMsg,
                                                            "",
                                                            "Two-State",
                                                            "On",
                                                            "Off",
                                                            "Two-State",
                                                            "Lime on Black",
                                                            "Red on Black",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Default for Object"};
                            Name = "FSC.IO.N" + Node.ToString() + ".DI" + itemNumber.ToString() + "_UNF";
                            // Same offset as this row's TakeBit text.
                            bitLocation = (itemNumber - 17);
                        }
                        else
                        {
                            // Formatted form of the second bank, using the On and Off fields.
                            CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".DI" + itemNumber.ToString() + "_FMT",
                                                            "[FSC." + Address + "]",
                                                            "0",
                                                            "Bit Array Little-Endian",
                                                            "Bit " + (itemNumber - 17).ToString(),
                                                            "None",
                                                            "Read Only",
                                                            "",
                                                            "",
                                                            "No",
                                                            "DI." + itemNumber.ToString() + " " + label,
                                                            alarmMsg,
                                                            "",
                                                            "Two-State",
                                                            On,
                                                            Off,
                                                            "Two-State",
                                                            "Lime on Black",
                                                            "Red on Black",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Disabled",
                                                            "Default for Object"};
                            Name = "FSC.IO.N" + Node.ToString() + ".DI" + itemNumber.ToString() + "_FMT";
                            bitLocation = (itemNumber - 17);
                        }
                    }
                }                    
                else
                {
                    // Discrete outputs use the RO prefix and are not split into banks.
                    string alarmMsg = "";

                    if (!string.IsNullOrEmpty(desc))
                    {
                        alarmMsg = ("RO." + itemNumber.ToString() + " " + desc);
                    }

                    // Bits for RO points are shifted up: the bit is itemNumber plus 4, so item 1
                    // gives Bit 5 and item 3 gives Bit 7. Raw and formatted rows use the same
                    // shift.
                    if (IsRaw)
                    {
                        CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".RO" + itemNumber.ToString() + "_UNF",
                                                        "[FSC." + Address + "]",
                                                        "0",
                                                        "Bit Array Little-Endian",
                                                        "Bit " + (itemNumber + 4).ToString(),
                                                        "None",
                                                        "Read Only",
                                                        "",
                                                        "",
                                                        "No",
                                                        "RO." + itemNumber.ToString() + " " + label,
                                                        alarmMsg,
                                                        "",
                                                        "Two-State",
                                                        "On",
                                                        "Off",
                                                        "Two-State",
                                                        "Lime on Black",
                                                        "Red on Black",
                                                        "Disabled",
                                                        "Disabled",
                                                        "Disabled",
                                                        "Disabled",
                                                        "Default for Object"};

                        // Name for a raw RO point: node 2, item 1 gives FSC.IO.N2.RO1_UNF.
                        Name = "FSC.IO.N" + Node.ToString() + ".RO" + itemNumber.ToString() + "_UNF";
                        // Matches the Bit text in this row, so item 1 gives 5.
                        bitLocation = (itemNumber + 4);
                    }
                    else
                    {
                        // Formatted RO row; like the DI rows, it is marked Read Only in the Access
                        // column.
                        CommaSeperatedTagInfo = new string[] { "FSC.IO.N" + Node.ToString() + ".RO" + itemNumber.ToString() + "_FMT",
                                                        "[FSC." + Address + "]",
                                                        "0",
                                                        "Bit Array Little-Endian",
                                                        "Bit " + (itemNumber + 4).ToString(),
                                                        "None",
                                                        "Read Only",
                                                        "",
                                                        "",
                                                        "No",
                                                        "RO." + itemNumber.ToString() + " " + label,
                                                        alarmMsg,
                                                        "",
                                                        "Two-State",
                                                        On,
                                                        Off,
                                                        "Two-State",
                                                        "Lime on Black",
                                                        "Red on Black",
                                                        "Disabled",
                                                        "Disabled",
                                                        "Disabled",
                                                        "Disabled",
                                                        "Default for Object"};


                        Name = "FSC.IO.N" + Node.ToString() + ".RO" + itemNumber.ToString() + "_FMT";
                        bitLocation = (itemNumber + 4);
                    }
                }            
            }
            // The same array object stays in CommaSeperatedTagInfo, so changes the caller makes to
            // the returned array also show in the field until the next call.
            return CommaSeperatedTagInfo;
        }
    }
}
