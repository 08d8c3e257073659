/*
 * Holds an editable panel configuration as fixed sets of display channels, alarm channels, push
 * buttons, LEDs, loop-screen rows and quick parameters, each wrapped in a WPF collection view for
 * binding. Tags that these rows can point at are gathered on demand by walking every designer item
 * on every page of every node in the node manager. The configuration leaves in three ways:
 * getPanelString emits a bracket-sectioned text block headed by its line count, Serialize writes
 * an XML tree, and DeSerialize writes such a tree back onto the rows the constructor built, so the
 * constructor must run first. A second small class fills serial-port setting combo boxes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using VelvaVio.View.DesignerCanvas;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SerialComms;

namespace VelvaVio.ViewModel
{
    /// <summary>
    /// The number and order of rows in each collection are fixed by the constructor; DeSerialize
    /// depends on that order because it finds a row by using its number as a list index.
    /// </summary>
    public class PanelDataScreenViewModel
    {

        /// <summary>
        /// Node manager whose nodes and pages are rescanned on every read of the three tag-list
        /// properties.
        /// </summary>
        private PCCIV_NodeManager NMtoUse;
        /// <summary>
        /// Each view wraps a List built in the constructor; enumerating the view gives rows in
        /// construction order because no sort or filter is set here, and DeSerialize edits the same
        /// row objects through SourceCollection.
        /// </summary>
        public ICollectionView Dis { get; private set; }
        public ICollectionView Alm { get; private set; }
        public ICollectionView PBs { get; private set; }
        public ICollectionView LEDs { get; private set; }
        public ICollectionView LSBG { get; private set; }
        /// <summary>
        /// Single object holding the two loop names that getPanelString writes as the two lines
        /// right after the [LoopStuff] header.
        /// </summary>
        public LoopScreenStrings LSST { get; private set; }
        /// <summary>
        /// Single flag, true by default, written under [BargraphBlinking] and saved as BGBLEbool.
        /// </summary>
        public BargraphBlinker BGBlink { get; private set; }
        public ICollectionView QPs { get; private set; }
        /// <summary>
        /// Backing lists for the three tag properties; each getter replaces its list with a new one
        /// on every read.
        /// </summary>
        private List<Tag> listOfTags = new List<Tag>();
        private List<Tag> listOfDiscreteTags = new List<Tag>();
        private List<Tag> listOfAnalogTags = new List<Tag>();

        /// <summary>
        /// All data tags and alarm tags on every page, preceded by a Tag built from the node
        /// manager alone. Order follows the node dictionary, then each node's pages, then each
        /// canvas's children. Push buttons, LEDs, loop rows and quick parameters look their saved
        /// source tag up in this list.
        /// </summary>
        public List<Tag> ListOfTags
        {
            get
            {
                // A new list is built on each read, so a list assigned through the setter is
                // replaced at the next read, and every read costs a full scan of all pages.
                listOfTags = new List<Tag>();
                listOfTags.Add(new Tag(NMtoUse));
                foreach (PCCIV_Node n in NMtoUse.Nodes.Values)
                {
                    foreach(DesignerCanvas drawing in n.NodePages.Values)
                    {
                        // OfType keeps only DesignerItem children; other elements on the canvas
                        // are ignored.
                        foreach (DesignerItem item in drawing.Children.OfType<DesignerItem>())
                        {
                            // A DataTagFlag item contributes its dt tag and an AlarmTagFlag item
                            // its at tag; items of any other type add nothing.
                            if (item.itemType == "DataTagFlag")
                            {
                                listOfTags.Add(item.dt);
                            }
                            if (item.itemType == "AlarmTagFlag")
                            {
                                listOfTags.Add(item.at);
                            }
                        }
                    }
                }
                return listOfTags;
            }
            set { this.listOfTags = value; }
        }

        /// <summary>
        /// Same walk as ListOfTags but keeps only tags whose valueType is neither "BIT" nor "Bit".
        /// The comparison is case-sensitive, so a valueType of "bit" counts as analog. Display
        /// channels resolve their source tag from this list.
        /// </summary>
        public List<Tag> ListOfAnalogTags
        {
            get
            {
                listOfAnalogTags = new List<Tag>();
                listOfAnalogTags.Add(new Tag(NMtoUse));
                foreach (PCCIV_Node n in NMtoUse.Nodes.Values)
                {
                    foreach (DesignerCanvas drawing in n.NodePages.Values)
                    {
                        foreach (DesignerItem item in drawing.Children.OfType<DesignerItem>())
                        {
                            // For example, a data tag with valueType "INT" is added here, while
                            // one with "Bit" goes to ListOfDiscreteTags instead.
                            if (item.itemType == "DataTagFlag" && item.dt.valueType != "BIT" && item.dt.valueType != "Bit")
                            {
                                listOfAnalogTags.Add(item.dt);
                            }
                            if (item.itemType == "AlarmTagFlag" && item.at.valueType != "BIT" && item.at.valueType != "Bit")
                            {
                                listOfAnalogTags.Add(item.at);
                            }
                        }
                    }
                }
                return listOfAnalogTags;
            }
            set { this.listOfAnalogTags = value; }
        }

        /// <summary>
        /// Complement of ListOfAnalogTags: only tags whose valueType is exactly "BIT" or "Bit".
        /// Each data or alarm tag lands in exactly one of the two lists, while the leading
        /// node-manager Tag appears in both. Alarm channels resolve their source tag from this
        /// list.
        /// </summary>
        public List<Tag> ListOfDiscreteTags
        {
            get
            {
                listOfDiscreteTags = new List<Tag>();
                listOfDiscreteTags.Add(new Tag(NMtoUse));
                foreach (PCCIV_Node n in NMtoUse.Nodes.Values)
                {
                    foreach (DesignerCanvas drawing in n.NodePages.Values)
                    {
                        foreach (DesignerItem item in drawing.Children.OfType<DesignerItem>())
                        {
                            if (item.itemType == "DataTagFlag")
                            {
                                if (item.dt.valueType == "BIT" || item.dt.valueType == "Bit")
                                {
                                    listOfDiscreteTags.Add(item.dt);
                                }
                            }
                            if (item.itemType == "AlarmTagFlag")
                            {
                                if (item.at.valueType == "BIT" || item.at.valueType == "Bit")
                                {
                                    listOfDiscreteTags.Add(item.at);
                                }
                            }
                        }
                    }
                }
                return listOfDiscreteTags;
            }
            set { this.listOfDiscreteTags = value; }
        }
        /// <summary>
        /// The casts throw if the sender is not a ComboBox or the selected item is not a Tag, and a
        /// null selection makes the DisplayName read throw.
        /// </summary>
        public void tagCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Tag dispTag = (Tag)((ComboBox)sender).SelectedItem;
            var str = dispTag.DisplayName;
        }

        /// <summary>
        /// Builds the panel text from the current rows, section by section, in a fixed order, and
        /// prefixes it with "&lt;n&gt;\n", where n is the number of lines that follow, counted
        /// while building. Alarm rows receive autoresetAlarms; every other row formats itself with
        /// no argument.
        /// </summary>
        public string getPanelString(bool autoresetAlarms)
        {
            // Counts each newline-terminated line appended below, including the bracketed header
            // lines.
            int lines = 0;
            string retVal_Panel = "";

            //Dis
            retVal_Panel += "[DisChannels]\n";
            lines++;
            // Each row supplies its own line via getDescription, in construction order.
            foreach (DisChannel i in Dis)
            {
                retVal_Panel += i.getDescription() + "\n";
                lines++;
            }
            //Alm
            retVal_Panel += "[AlmChannels]\n";
            lines++;
            foreach (AlmChannel a in Alm)
            {
                retVal_Panel += a.getDescription(autoresetAlarms) + "\n";
                lines++;
            }
            //PBs
            retVal_Panel += "[PushButtons]\n";
            lines++;
            foreach (PushButton p in PBs)
            {
                retVal_Panel += p.getDescription() + "\n";
                lines++;
            }

            //LEDs
            retVal_Panel += "[LEDs]\n";
            lines++;
            foreach (LED l in LEDs)
            {
                retVal_Panel += l.getDescription() + "\n";
                lines++;

            }

            //LSBGs
            retVal_Panel += "[LoopStuff]\n";
            lines++;
            // The two loop names sit between the [LoopStuff] header and the nine loop-screen rows.
            retVal_Panel += LSST.Loop1Name + "\n";
            lines++;
            retVal_Panel += LSST.Loop2Name + "\n";
            lines++;
            foreach (LoopScreenRow lsbg in LSBG)
            {
                retVal_Panel += lsbg.getDescription() + "\n";
                lines++;

            }

            //QPs
            retVal_Panel += "[QPs]\n";
            lines++;
            foreach (QuickParams qp in QPs)
            {
                retVal_Panel += qp.getDescription() + "\n";
                lines++;

            }

            //Bargraph Blink
            retVal_Panel += "[BargraphBlinking]\n";
            lines++;
            // Written as the literal lowercase words true or false.
            if (BGBlink.BargraphBlink == true)
            {
                retVal_Panel += "true\n";
                lines++;
            }
            else
            {
                retVal_Panel += "false\n";
                lines++;
            }
            //Config Name
            retVal_Panel += "[ConfigName]\n";
            lines++;
            // Only the file name is kept; any directory part of DrawFileInfo.FileName is dropped.
            string name = Path.GetFileName(DrawFileInfo.FileName);
            retVal_Panel += name + "\n";
            lines++;
            //Date and Time
            retVal_Panel += "[ConfigWritten]\n";
            lines++;
            // The timestamp uses local time and the current culture's short formats. It is
            // appended with no trailing newline and without incrementing lines, so it ends the
            // text and sits outside the count.
            retVal_Panel += DateTime.Now.ToShortTimeString() + " " + DateTime.Now.ToShortDateString();

            // With the constructor defaults, the count is 11 + 11 + 5 + 7 + 12 (header, two names,
            // nine rows) + 10 + 2 + 2 + 1 = 61, so the result starts with "<61>".
            return "<" + lines.ToString() + ">\n" + retVal_Panel;
        }
        /// <summary>
        /// Builds every row with its default values. The sizes set here (10 display, 10 alarm, 4
        /// buttons, 6 LEDs, 9 loop rows, 9 quick parameters) are the only index ranges DeSerialize
        /// accepts.
        /// </summary>
        public PanelDataScreenViewModel(PCCIV_NodeManager toUse)
        {

            NMtoUse = toUse;
            // Ten display channels numbered 1 to 10, each with two decimal places, zero 0, span
            // 10000 and an empty message.
            List<DisChannel> dislist = new List<DisChannel>()
            {
                new DisChannel(){ChannelNum = 1, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum = 2, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum = 3, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum = 4, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum = 5, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum = 6, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum = 7, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum = 8, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum = 9, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                new DisChannel(){ChannelNum =10, DecPt = 2, Zero = 0, Span = 10000, Message=""},
                
            };
            Dis = CollectionViewSource.GetDefaultView(dislist);

            // Ten alarm channels, each labelled with its own number and starting in manual-reset
            // mode.
            List<AlmChannel> almlist = new List<AlmChannel>()
            {
                new AlmChannel(){ChannelNum = 1, ChannelLabel = "1", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 2, ChannelLabel = "2", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 3, ChannelLabel = "3", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 4, ChannelLabel = "4", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 5, ChannelLabel = "5", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 6, ChannelLabel = "6", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 7, ChannelLabel = "7", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 8, ChannelLabel = "8", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 9, ChannelLabel = "9", AlarmMode = alarmMode.Manual_Reset, Message=""},
                new AlmChannel(){ChannelNum = 10, ChannelLabel = "10", AlarmMode = alarmMode.Manual_Reset, Message=""}
            };
            Alm = CollectionViewSource.GetDefaultView(almlist);

            // Four push buttons; the description text gives each button's corner position.
            List<PushButton> pblist = new List<PushButton>()
            {
                new PushButton(){ButtonNum = 1, Description="1 (UL)"},
                new PushButton(){ButtonNum = 2, Description="2 (UR)"},
                new PushButton(){ButtonNum = 3, Description="3 (LL)"},
                new PushButton(){ButtonNum = 4, Description="4 (LR)"}
            };
            PBs = CollectionViewSource.GetDefaultView(pblist);

            // LEDs 1 to 4 have messages disabled and fixed to "N/A"; only LEDs 5 and 6 take a
            // message. DeSerialize restores a saved message only for those two.
            List<LED> ledlist = new List<LED>()
            {
                new LED(){LedNum=1,Description="1 (UL)", EnabledMessage = false, Message="N/A"},
                new LED(){LedNum=2,Description="2 (UR)", EnabledMessage = false, Message = "N/A"},
                new LED(){LedNum=3,Description="3 (LL)", EnabledMessage = false, Message = "N/A"},
                new LED(){LedNum=4,Description="4 (LR)", EnabledMessage = false, Message = "N/A"},
                new LED(){LedNum=5,Description="5 (ML)", EnabledMessage = true},
                new LED(){LedNum=6,Description="6 (MR)", EnabledMessage = true}
            };
            LEDs = CollectionViewSource.GetDefaultView(ledlist);

            // Nine loop-screen rows. Their labels are also the keys DeSerialize matches on, so
            // changing a label here stops saved source tags from reattaching to that row.
            List<LoopScreenRow> lsbglist = new List<LoopScreenRow>()
            {
                new LoopScreenRow(){Label = "Loop 1 PV bargraph"},
                new LoopScreenRow(){Label = "Loop 1 SP bargraph"},
                new LoopScreenRow(){Label = "Loop 1 OUT bargraph"},
                new LoopScreenRow(){Label = "Loop 1 Auto/Manual"},
                new LoopScreenRow(){Label = "Loop 2 PV bargraph"},
                new LoopScreenRow(){Label = "Loop 2 SP bargraph"},
                new LoopScreenRow(){Label = "Loop 2 OUT bargraph"},
                new LoopScreenRow(){Label = "Loop 2 Auto/Manual"},
                new LoopScreenRow(){Label = "Loop Select"}
            };
            LSBG = CollectionViewSource.GetDefaultView(lsbglist);
            // Default loop names, used until a loaded file supplies others.
            LSST = new LoopScreenStrings() { Loop1Name = "Loop1Name", Loop2Name = "Loop2Name" };
            BGBlink = new BargraphBlinker() { BargraphBlink = true };

            // Nine quick parameters numbered 1 to 9, with no message or source set.
            List<QuickParams> qplist = new List<QuickParams>()
            {            
                new QuickParams(){ParamNum=1},
                new QuickParams(){ParamNum=2},
                new QuickParams(){ParamNum=3},
                new QuickParams(){ParamNum=4},
                new QuickParams(){ParamNum=5},
                new QuickParams(){ParamNum=6},
                new QuickParams(){ParamNum=7},
                new QuickParams(){ParamNum=8},
                new QuickParams(){ParamNum=9}                
            };
            QPs = CollectionViewSource.GetDefaultView(qplist);

        }

        //Below is serialize-related
        public XElement Serialize()
        {
            XElement root = new XElement("PanelData");

            XElement DisNode = new XElement("DISs");
            XElement AlmNode = new XElement("ALMs");
            XElement PBSNode = new XElement("PBs");
            XElement LEDNode = new XElement("LEDs");
            XElement LSBGNode = new XElement("LSBGs");
            XElement LSSTNode = new XElement("LSSTs");
            XElement BGBLENode = new XElement("BGBLE");
            XElement QPNode = new XElement("QPs");

            // For example, channel 3 becomes a Dis element holding ChanNum 3, Message, Zero, Span
            // and DecPt, plus a SourceTag element only if a tag is assigned.
            foreach (DisChannel d in Dis)
            {
                XElement dis = new XElement("Dis");

                dis.Add(new XElement("ChanNum", d.ChannelNum));
                dis.Add(new XElement("Message", d.Message));
                dis.Add(new XElement("Zero", d.Zero));
                dis.Add(new XElement("Span", d.Span));
                dis.Add(new XElement("DecPt", d.DecPt));
                if (d.SourceTag != null)
                {
                    dis.Add(new XElement("SourceTag", d.SourceTag.DisplayName));
                }

                DisNode.Add(dis);
            }

            foreach (AlmChannel a in Alm)
            {
                XElement alm = new XElement("Alm");

                alm.Add(new XElement("ChanNum", a.ChannelNum));
                alm.Add(new XElement("Message", a.Message));
                alm.Add(new XElement("Label", a.ChannelLabel));
                // The enum is written as its member name, which Enum.Parse reads back in
                // DeSerialize.
                alm.Add(new XElement("Mode", a.AlarmMode));
                if (a.SourceTag != null)
                {
                    alm.Add(new XElement("SourceTag", a.SourceTag.DisplayName));
                }

                AlmNode.Add(alm);
            }

            foreach (PushButton p in PBs)
            {
                XElement pb = new XElement("PB");

                pb.Add(new XElement("ButtonNum", p.ButtonNum));
                pb.Add(new XElement("LMOH", p.LowerMessageOnHigh));
                pb.Add(new XElement("LMOL", p.LowerMessageOnLow));
                pb.Add(new XElement("UMOH", p.UpperMessageOnHigh));
                pb.Add(new XElement("UMOL", p.UpperMessageOnLow));
                pb.Add(new XElement("Type", p.Type));
                if (p.SourceTag != null)
                {
                    pb.Add(new XElement("SourceTag", p.SourceTag.DisplayName));
                }

                PBSNode.Add(pb);
            }

            foreach (LED led in LEDs)
            {
                XElement Led = new XElement("LED");

                Led.Add(new XElement("ledNum", led.LedNum));
                Led.Add(new XElement("Message", led.Message));
                if (led.SourceTag != null)
                {
                    Led.Add(new XElement("SourceTag", led.SourceTag.DisplayName));
                }

                LEDNode.Add(Led);
            }

            // Loop rows store only a label and a source tag; the label identifies the row when
            // loading.
            foreach (LoopScreenRow l in LSBG)
            {
                XElement lsbg = new XElement("LSBG");

                lsbg.Add(new XElement("Label", l.Label));
                if (l.SourceTag != null)
                {
                    lsbg.Add(new XElement("SourceTag", l.SourceTag.DisplayName));
                }

                LSBGNode.Add(lsbg);
            }
            LSSTNode.Add(new XElement("Loop1Name", LSST.Loop1Name));
            LSSTNode.Add(new XElement("Loop2Name", LSST.Loop2Name));
            // A bool given to XElement is written as "true" or "false", which Convert.ToBoolean
            // accepts when reading back.
            BGBLENode.Add(new XElement("BGBLEbool", BGBlink.BargraphBlink));

            foreach (QuickParams qp in QPs)
            {
                XElement qpss = new XElement("QP");

                qpss.Add(new XElement("paramNum", qp.ParamNum));
                qpss.Add(new XElement("Message", qp.Message));
                if (qp.SourceTag != null)
                {
                    qpss.Add(new XElement("SourceTag", qp.SourceTag.DisplayName));
                }

                QPNode.Add(qpss);
            }

            root.Add(DisNode);
            root.Add(AlmNode);
            root.Add(PBSNode);
            root.Add(LEDNode);
            root.Add(LSBGNode);
            root.Add(LSSTNode);
            root.Add(BGBLENode);
            root.Add(QPNode);

            return root;
        }

        /// <summary>
        /// Applies a PanelData tree to the existing rows instead of creating new ones. Each element
        /// found overwrites one field, and any field whose element is missing keeps its current
        /// value. Numbered rows are found by position, loop rows by label, and source tags by
        /// DisplayName.
        /// </summary>
        public void DeSerialize(XElement root)
        {
            // Elements over a sequence gives an empty sequence when a group is missing, so that
            // section's loop does nothing. The two single-element lookups can return null and are
            // checked before use.
            var Diss = root.Elements("DISs").Elements("Dis");
            var Alms = root.Elements("ALMs").Elements("Alm");
            var Pbbs = root.Elements("PBs").Elements("PB");
            var leds = root.Elements("LEDs").Elements("LED");
            var lsbgs = root.Elements("LSBGs").Elements("LSBG");
            var lssts = root.Element("LSSTs");
            var bglight = root.Element("BGBLE");
            var qpss = root.Elements("QPs").Elements("QP");

            foreach (XElement xDis in Diss)
            {
                // num starts at 0, so an entry with no ChanNum applies its fields to the first
                // channel.
                int num = 0;

                if (xDis.Element("ChanNum") != null)
                {
                    // Converts the 1-based number in the file to a list index; for example,
                    // ChanNum 3 gives index 2, the third channel. A number outside 1 to 10 makes
                    // ElementAt throw ArgumentOutOfRangeException, and non-numeric text makes
                    // Convert.ToInt32 throw FormatException.
                    num = Convert.ToInt32(xDis.Element("ChanNum").Value.ToString()) - 1;
                    // Writes the same number back onto the row.
                    Dis.SourceCollection.Cast<DisChannel>().ElementAt(num).ChannelNum = Convert.ToByte(num+1);
                }

                if (xDis.Element("Message") != null)
                {
                    Dis.SourceCollection.Cast<DisChannel>().ElementAt(num).Message = xDis.Element("Message").Value;
                }

                if (xDis.Element("Zero") != null)
                {
                    // Zero and Span must fit Int16 (-32768 to 32767); larger text throws
                    // OverflowException. The default span of 10000 fits.
                    Dis.SourceCollection.Cast<DisChannel>().ElementAt(num).Zero = Convert.ToInt16(xDis.Element("Zero").Value);
                }

                if (xDis.Element("Span") != null)
                {
                    Dis.SourceCollection.Cast<DisChannel>().ElementAt(num).Span = Convert.ToInt16(xDis.Element("Span").Value);
                }

                if (xDis.Element("DecPt") != null)
                {
                    Dis.SourceCollection.Cast<DisChannel>().ElementAt(num).DecPt = Convert.ToByte(xDis.Element("DecPt").Value);
                }

                // Searches the analog tags for a matching DisplayName. The loop does not stop at
                // the first match, so when names repeat, the last matching tag wins. With no
                // match, the existing SourceTag stays in place. Reading ListOfAnalogTags here
                // rescans every page for each such entry.
                if (xDis.Element("SourceTag") != null)
                {
                    string sourceTagName = xDis.Element("SourceTag").Value;
                    foreach (Tag t in ListOfAnalogTags)
                    {
                        if (t.DisplayName == sourceTagName)
                        {
                            Dis.SourceCollection.Cast<DisChannel>().ElementAt(num).SourceTag = t;
                        }
                    }
                }
            }

            foreach (XElement xAlm in Alms)
            {
                int num = 0;

                if (xAlm.Element("ChanNum") != null)
                {
                    num = Convert.ToInt32(xAlm.Element("ChanNum").Value.ToString()) - 1;
                    Alm.SourceCollection.Cast<AlmChannel>().ElementAt(num).ChannelNum = Convert.ToByte(num+1);
                }

                if (xAlm.Element("Message") != null)
                {
                    Alm.SourceCollection.Cast<AlmChannel>().ElementAt(num).Message = xAlm.Element("Message").Value;
                }

                if (xAlm.Element("Label") != null)
                {
                    Alm.SourceCollection.Cast<AlmChannel>().ElementAt(num).ChannelLabel = xAlm.Element("Label").Value;
                }

                if (xAlm.Element("Mode") != null)
                {
                    // Enum.Parse takes the member name as written by Serialize; an unknown name
                    // throws ArgumentException.
                    alarmMode am = (alarmMode)Enum.Parse(typeof(alarmMode), xAlm.Element("Mode").Value);
                    Alm.SourceCollection.Cast<AlmChannel>().ElementAt(num).AlarmMode = am;
                }

                if (xAlm.Element("SourceTag") != null)
                {
                    string sourceTagName = xAlm.Element("SourceTag").Value;
                    // Alarm sources are searched only among discrete tags, so a saved name that
                    // now belongs to an analog tag is not reattached.
                    foreach (Tag t in ListOfDiscreteTags)
                    {
                        if (t.DisplayName == sourceTagName)
                        {
                            Alm.SourceCollection.Cast<AlmChannel>().ElementAt(num).SourceTag = t; 
                        }
                    }
                }
            }

            foreach (XElement xPb in Pbbs)
            {
                int num = 0;

                if (xPb.Element("ButtonNum") != null)
                {
                    // Same 1-based mapping; valid button numbers are 1 to 4.
                    num = Convert.ToInt32(xPb.Element("ButtonNum").Value.ToString()) - 1;
                    PBs.SourceCollection.Cast<PushButton>().ElementAt(num).ButtonNum = Convert.ToByte(num+1);
                }

                if (xPb.Element("LMOH") != null)
                {
                    PBs.SourceCollection.Cast<PushButton>().ElementAt(num).LowerMessageOnHigh = xPb.Element("LMOH").Value;
                }

                if (xPb.Element("LMOL") != null)
                {
                    PBs.SourceCollection.Cast<PushButton>().ElementAt(num).LowerMessageOnLow = xPb.Element("LMOL").Value;
                }

                if (xPb.Element("UMOH") != null)
                {
                    PBs.SourceCollection.Cast<PushButton>().ElementAt(num).UpperMessageOnHigh = xPb.Element("UMOH").Value;
                }

                if (xPb.Element("UMOL") != null)
                {
                    PBs.SourceCollection.Cast<PushButton>().ElementAt(num).UpperMessageOnLow = xPb.Element("UMOL").Value;
                }

                if (xPb.Element("Type") != null)
                {
                    buttonType bt = (buttonType)Enum.Parse(typeof(buttonType), xPb.Element("Type").Value);
                    PBs.SourceCollection.Cast<PushButton>().ElementAt(num).Type = bt;
                }

                if (xPb.Element("SourceTag") != null)
                {
                    string sourceTagName = xPb.Element("SourceTag").Value;
                    // Push-button sources are searched among all tags, both discrete and analog.
                    foreach (Tag t in ListOfTags)
                    {
                        if (t.DisplayName == sourceTagName)
                        {
                            PBs.SourceCollection.Cast<PushButton>().ElementAt(num).SourceTag = t;
                        }
                    }
                }
            }

            foreach (XElement xled in leds)
            {
                int num = 0;

                if (xled.Element("ledNum") != null)
                {
                    // Same 1-based mapping; valid LED numbers are 1 to 6.
                    num = Convert.ToInt32(xled.Element("ledNum").Value.ToString()) - 1;
                    LEDs.SourceCollection.Cast<LED>().ElementAt(num).LedNum = Convert.ToByte(num+1);
                }

                // num + 1 > 4 limits the message restore to LEDs 5 and 6, so LEDs 1 to 4 keep
                // their "N/A". An entry without ledNum leaves num at 0, so its message is skipped
                // as well.
                if (xled.Element("Message") != null && num+1 > 4)
                {
                    LEDs.SourceCollection.Cast<LED>().ElementAt(num).Message = xled.Element("Message").Value;
                }

                if (xled.Element("SourceTag") != null)
                {
                    string sourceTagName = xled.Element("SourceTag").Value;
                    foreach (Tag t in ListOfTags)
                    {
                        if (t.DisplayName == sourceTagName)
                        {
                            LEDs.SourceCollection.Cast<LED>().ElementAt(num).SourceTag = t;
                        }
                    }
                }
            }

            // Loop rows are matched by comparing the saved Label text with each constructor label,
            // not by position. A saved label that matches no row is ignored, and only the
            // SourceTag is restored.
            foreach (XElement xlsbg in lsbgs)
            {
                if (xlsbg.Element("Label") != null)
                {
                    foreach (LoopScreenRow lsbg in LSBG)
                    {
                        if (xlsbg.Element("Label").Value.ToString() == lsbg.Label)
                        {
                            if (xlsbg.Element("SourceTag") != null)
                            {
                                string sourceTagName = xlsbg.Element("SourceTag").Value;
                                foreach (Tag t in ListOfTags)
                                {
                                    if (t.DisplayName == sourceTagName)
                                    {
                                        lsbg.SourceTag = t;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The null checks let an older file without these groups leave the constructor
            // defaults untouched.
            if (lssts != null && lssts.Element("Loop1Name") != null)
            {
                LSST.Loop1Name = lssts.Element("Loop1Name").Value;
            }

            if (lssts != null && lssts.Element("Loop2Name") != null)
            {
                LSST.Loop2Name = lssts.Element("Loop2Name").Value;
            }

            if (bglight != null && bglight.Element("BGBLEbool") != null)
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case; any other text
                // throws FormatException.
                BGBlink.BargraphBlink = Convert.ToBoolean(bglight.Element("BGBLEbool").Value);
            }

            foreach (XElement xqp in qpss)
            {
                int num = 0;

                if (xqp.Element("paramNum") != null)
                {
                    // Same 1-based mapping; valid parameter numbers are 1 to 9.
                    num = Convert.ToInt32(xqp.Element("paramNum").Value.ToString()) - 1;
                    QPs.SourceCollection.Cast<QuickParams>().ElementAt(num).ParamNum = Convert.ToByte(num+1);
                }

                if (xqp.Element("Message") != null)
                {
                    QPs.SourceCollection.Cast<QuickParams>().ElementAt(num).Message = xqp.Element("Message").Value;
                }

                if (xqp.Element("SourceTag") != null)
                {
                    string sourceTagName = xqp.Element("SourceTag").Value;
                    foreach (Tag t in ListOfTags)
                    {
                        if (t.DisplayName == sourceTagName)
                        {
                            QPs.SourceCollection.Cast<QuickParams>().ElementAt(num).SourceTag = t;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Creates its serial communications object on construction. Its three fill methods take the
    /// target as object and cast it to ComboBox, so passing anything else throws
    /// InvalidCastException.
    /// </summary>
    internal class SerialMonitorVM
    {
        private SerialComms.SerialComms comms;

        System.Windows.Media.Color[] MessageColor = {System.Windows.Media.Colors.Blue, System.Windows.Media.Colors.Green, System.Windows.Media.Colors.Black,
            System.Windows.Media.Colors.Orange, System.Windows.Media.Colors.Red}; //Input, Output, text, response, throw out
        public SerialMonitorVM()
        {
            comms = new SerialComms.SerialComms();
        }

        public void SetParityValues(object obj)
        {
            // Adds each enum member name as a string, so a selected value must be parsed back to
            // the enum. Items.Add appends, so calling this twice on the same box lists every name
            // twice.
            foreach (string str in Enum.GetNames(typeof(Parity)))
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }

        public void SetStopBitValues(object obj)
        {
            // Same pattern as SetParityValues: adds StopBits member names as strings, appending to
            // whatever the box already holds.
            foreach (string str in Enum.GetNames(typeof(StopBits)))
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }

        public void SetPortNameValues(object obj)
        {
            // GetPortNames reports the ports present at the moment of the call; a port attached
            // later appears only when this is called again, and calling it again also duplicates
            // existing entries.
            foreach (string str in SerialPort.GetPortNames())
            {
                ((ComboBox)obj).Items.Add(str);
            }
        }
    }
}
