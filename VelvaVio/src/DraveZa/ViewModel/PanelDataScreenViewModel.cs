/*
 * Builds the panel data screen's grids (display channels, alarm channels, push buttons, LEDs, loop
 * screen rows, loop names, bargraph blink flag and quick parameters) as collection views over
 * fixed-size lists, and offers them tag choices gathered from the node manager's designer pages.
 * Serialize writes every entry to a PanelData XElement, storing a chosen source tag only by its
 * DisplayName. DeSerialize writes values back into the lists the constructor created, resolving
 * each tag name against the freshly rebuilt tag lists. getPanelString renders the same state as a
 * sectioned text block headed by its line count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using DraveZa.View.DesignerCanvas;
using System.Xml.Linq;

namespace DraveZa.ViewModel
{
    public class PanelDataScreenViewModel
    {
        /// <summary>
        /// Node manager given to the constructor; every tag-list getter scans its Nodes and uses it
        /// to build the leading Tag entry.
        /// </summary>
        private NodeManager NMtoUse;
        private List<Tag> listOfTags = new List<Tag>();
        private List<Tag> listOfDiscreteTags = new List<Tag>();
        private List<Tag> listOfAnalogTags = new List<Tag>();

        /// <summary>
        /// Ten display channels; DeSerialize casts SourceCollection back to List&lt;DisChannel&gt;,
        /// which works only because the constructor builds the view over that exact list type.
        /// </summary>
        public ICollectionView Dis { get; private set; }
        public ICollectionView Alm { get; private set; }
        public ICollectionView PBs { get; private set; }
        public ICollectionView LEDs { get; private set; }
        public ICollectionView LSBG { get; private set; }
        /// <summary>
        /// Single object rather than a collection view; its two names are written to the LSSTs
        /// element and to the LoopStuff section.
        /// </summary>
        public LoopScreenStrings LSST { get; private set; }
        public BargraphBlinker BGBlink { get; private set; }
        public ICollectionView QPs { get; private set; }

        /// <summary>
        /// This is a list that contains all of the tags for the controller's active tag map 
        /// </summary>
        /// <remarks>
        /// This is the list of tags that is given to the tag text boxes in the 
        /// Panel Data Screens view.
        /// </remarks>
        #region ListOfTags Property
        public List<Tag> ListOfTags
        {
            /// <summary>
            /// Populate the list of tags with the tags in the active node's tag map
            /// </summary>
            /// <returns></returns>
            get
            {
                // Rebuilt from scratch on every get, so each read rescans every node, page and
                // designer item and picks up tags added since the last read.
                listOfTags = new List<Tag>();
                // A Tag built from the node manager is always entry 0, ahead of any scanned tag.
                listOfTags.Add(new Tag(NMtoUse));
                foreach (Node n in NMtoUse.Nodes.Values)
                {
                    foreach (DesignerCanvas dc in n.NodePages.Values)
                    {
                        foreach (DesignerItem i in dc.Children.OfType<DesignerItem>())
                        {
                            // Only items flagged DataTagFlag or AlarmTagFlag contribute; the first
                            // adds its dt tag and the second its at tag, so one item can add at
                            // most one tag per flag it matches.
                            if (i.itemType == "DataTagFlag")
                            {
                                listOfTags.Add(i.dt);
                            }
                            if (i.itemType == "AlarmTagFlag")
                            {
                                listOfTags.Add(i.at);
                            }
                        }
                    }
                }
                return listOfTags;
            }
            set
            {
                listOfTags = value;
            }
        }
        #endregion

        #region ListofAnalogTags Property
        public List<Tag> ListOfAnalogTags
        {
            /// <summary>
            /// Populate the list of tags with the tags in the active node's tag map
            /// </summary>
            /// <returns></returns>
            get
            {
                // Same scan as ListOfTags, but keeps only tags whose valueType is anything other
                // than "BIT"; the leading node-manager Tag is still added unconditionally.
                listOfAnalogTags = new List<Tag>();
                listOfAnalogTags.Add(new Tag(NMtoUse));
                foreach (Node n in NMtoUse.Nodes.Values)
                {
                    foreach (DesignerCanvas dc in n.NodePages.Values)
                    {
                        foreach (DesignerItem i in dc.Children.OfType<DesignerItem>())
                        {
                            // The valueType test reads i.dt, so it is evaluated only after the
                            // itemType check has passed for that item.
                            if (i.itemType == "DataTagFlag" && i.dt.valueType != "BIT")
                            {
                                listOfAnalogTags.Add(i.dt);
                            }
                            if (i.itemType == "AlarmTagFlag" && i.at.valueType != "BIT")
                            {
                                listOfAnalogTags.Add(i.at);
                            }
                        }
                    }
                }
                return listOfAnalogTags;
            }
            set
            {
                listOfAnalogTags = value;
            }
        }
        #endregion

        #region listOfDiscreteTags Property
        public List<Tag> ListOfDiscreteTags
        {
            /// <summary>
            /// Populate the list of tags with the tags in the active node's tag map
            /// </summary>
            /// <returns></returns>
            get
            {
                // Complement of ListOfAnalogTags: keeps only tags whose valueType is exactly
                // "BIT", plus the same unconditional leading Tag.
                listOfDiscreteTags = new List<Tag>();
                listOfDiscreteTags.Add(new Tag(NMtoUse));
                foreach (Node n in NMtoUse.Nodes.Values)
                {
                    foreach (DesignerCanvas dc in n.NodePages.Values)
                    {
                        foreach (DesignerItem i in dc.Children.OfType<DesignerItem>())
                        {
                            if (i.itemType == "DataTagFlag" && i.dt.valueType == "BIT")
                            {
                                listOfDiscreteTags.Add(i.dt);
                            }
                            if (i.itemType == "AlarmTagFlag" && i.at.valueType == "BIT")
                            {
                                listOfDiscreteTags.Add(i.at);
                            }
                        }
                    }
                }
                return listOfDiscreteTags;
            }
            set
            {
                listOfDiscreteTags = value;
            }
        }
        #endregion

        public void tagCB_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var x = ((Tag)((System.Windows.Controls.ComboBox)sender).SelectedItem).DisplayName;
        }

        /// <summary>
        /// Constructor that sets up the grids
        /// </summary>
        /// <remarks>
        /// Initializes the collection views for the 'Dis', 'Alm', 'PBs', and 'QuickParams' Tags.
        /// Adds a reference to every channel's tag(property). Intially set to nothing.
        /// Setting the List Views' Itemssource to the collection views will render the list view items which
        /// contain text boxes (etc) for each entry in the respective List
        /// </remarks>
        #region Initialize Collection Views
        public PanelDataScreenViewModel(NodeManager toUse)
        {
            // Stored before the collections are built so the tag-list getters can be read as soon
            // as construction finishes.
            NMtoUse = toUse;
            //dis
            var col1 = new List<DisChannel>()
            {
                new DisChannel() {ChannelNum = 1,  DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 2, DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 3, DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 4, DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 5, DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 6, DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 7, DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 8, DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 9, DecPt = 2,Zero = 0, Span = 10000, Message ="" },
                new DisChannel() {ChannelNum = 10,DecPt = 2,Zero = 0, Span = 10000, Message ="" }
            };
            // GetDefaultView wraps the list itself, so later writes through SourceCollection
            // change the same objects the view shows.
            Dis = CollectionViewSource.GetDefaultView(col1);
            //alm
            var col2 = new List<AlmChannel>()
            {
                new AlmChannel() {ChannelNum = 1, ChannelLabel = "1", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 2, ChannelLabel = "2", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 3, ChannelLabel = "3", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 4, ChannelLabel = "4", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 5, ChannelLabel = "5", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 6, ChannelLabel = "6", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 7, ChannelLabel = "7", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 8, ChannelLabel = "8", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 9, ChannelLabel = "9", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset},
                new AlmChannel() {ChannelNum = 10, ChannelLabel = "10", AlarmMode = DraveZa.ViewModel.alarmMode.Manual_Reset, }
            };
            // All ten alarm channels start in Manual_Reset with labels "1" to "10"; a saved Label
            // or Mode overrides these during DeSerialize.
            Alm = CollectionViewSource.GetDefaultView(col2);
            //pbs
            var col3 = new List<PushButton>()
            {
                new PushButton(){ ButtonNum = 1, Description = "1 (UL)"},
                new PushButton(){ ButtonNum = 2, Description = "2 (UR)"},
                new PushButton(){ ButtonNum = 3, Description = "3 (LL)"},
                new PushButton(){ ButtonNum = 4, Description = "4 (LR)"}

            };
            // Exactly four buttons; saved ButtonNum values must stay within 1 to 4 or DeSerialize
            // indexes past the list.
            PBs = CollectionViewSource.GetDefaultView(col3);
            //leds
            var col4 = new List<LED>()
            {
                new LED(){ LedNum = 1, Description = "1 (UL)", EnabledMessage = false, Message = "N/A"},
                new LED(){ LedNum = 2, Description = "2 (UR)", EnabledMessage = false, Message = "N/A"},
                new LED(){ LedNum = 3, Description = "3 (LL)", EnabledMessage = false, Message = "N/A"},
                new LED(){ LedNum = 4, Description = "4 (LR)", EnabledMessage = false, Message = "N/A"},
                new LED(){ LedNum = 5, Description = "5 (ML)", EnabledMessage = true},
                new LED(){ LedNum = 6, Description = "6 (MR)", EnabledMessage = true}               
            };
            // LEDs 1 to 4 carry the fixed message "N/A" with EnabledMessage false, while 5 and 6
            // accept messages; DeSerialize keeps this split by ignoring saved messages for LEDs 1
            // to 4.
            LEDs = CollectionViewSource.GetDefaultView(col4);
            //LSBGs
            var col5 = new List<LoopScreenRow>()
            {
                new LoopScreenRow() {Label = "Loop 1 PV bargraph" },
                new LoopScreenRow() {Label = "Loop 1 SP bargraph" },
                new LoopScreenRow() {Label = "Loop 1 OUT bargraph" },
                new LoopScreenRow() {Label = "Loop 1 Auto/Manual" },
                new LoopScreenRow() {Label = "Loop 2 PV bargraph" },
                new LoopScreenRow() {Label = "Loop 2 SP bargraph" },
                new LoopScreenRow() {Label = "Loop 2 OUT bargraph" },
                new LoopScreenRow() {Label = "Loop 2 Auto/Manual" },
                new LoopScreenRow() {Label = "Loop Select" }
            };
            // The nine labels here are the keys DeSerialize matches saved LSBG rows against, so
            // changing a label orphans any previously saved source tag for that row.
            LSBG = CollectionViewSource.GetDefaultView(col5);
            //LSST
            LSST = new LoopScreenStrings() { Loop1Name = "Loop1Name", Loop2Name = "Loop2Name" };
            //bgble
            BGBlink = new BargraphBlinker() { BargraphBlink = true };
            //QPs
            var col6 = new List<QuickParams>()
            {
                new QuickParams(){ ParamNum = 1},
                new QuickParams(){ParamNum = 2},
                new QuickParams(){ParamNum = 3},
                new QuickParams(){ParamNum = 4},
                new QuickParams(){ParamNum = 5},
                new QuickParams(){ParamNum = 6},
                new QuickParams(){ParamNum = 7},
                new QuickParams(){ParamNum = 8},
                new QuickParams(){ParamNum = 9},
            };
            // Nine quick parameters, numbered 1 to 9; saved paramNum values are turned into list
            // indexes by subtracting one.
            QPs = CollectionViewSource.GetDefaultView(col6);

        }
        #endregion

        #region Serialize Node
        /// <summary>
        /// Produces PanelData with eight child groups in fixed order; each collection entry becomes
        /// one child element whose number field lets DeSerialize find its slot again.
        /// </summary>
        public XElement Serialize()
        {
            XElement root = new XElement("PanelData");

            XElement dises = new XElement("DISs");
            XElement alms = new XElement("ALMs");
            XElement pbs = new XElement("PBs");
            XElement leds = new XElement("LEDs");
            XElement lsbgs = new XElement("LSBGs");
            XElement lsst = new XElement("LSSTs");
            XElement bgble = new XElement("BGBLE");
            XElement qps = new XElement("QPs");

            // Enumerates the view, so entries come out in the view's current order rather than
            // necessarily by channel number; DeSerialize places them by ChanNum, so either order
            // reads back correctly.
            foreach (var i in Dis)
            {
                XElement buf = new XElement("Dis");
                buf.Add(new XElement("ChanNum", ((DisChannel)i).ChannelNum));
                buf.Add(new XElement("Message", ((DisChannel)i).Message));
                buf.Add(new XElement("Zero", ((DisChannel)i).Zero));
                buf.Add(new XElement("Span", ((DisChannel)i).Span));
                buf.Add(new XElement("DecPt", ((DisChannel)i).DecPt));
                // SourceTag is written only when a tag is chosen; on load its absence leaves the
                // entry's existing SourceTag untouched rather than clearing it.
                if (((DisChannel)i).SourceTag != null)
                {
                    buf.Add(new XElement("SourceTag", ((DisChannel)i).SourceTag.DisplayName));
                }
                dises.Add(buf);
            }
            foreach (var i in Alm)
            {
                XElement buf = new XElement("Alm");
                buf.Add(new XElement("ChanNum", ((AlmChannel)i).ChannelNum));
                buf.Add(new XElement("Message", ((AlmChannel)i).Message));
                buf.Add(new XElement("Label", ((AlmChannel)i).ChannelLabel));
                // The enum value goes into the element as its name text, which is what Enum.Parse
                // reads back on load.
                buf.Add(new XElement("Mode", ((AlmChannel)i).AlarmMode));
                if (((AlmChannel)i).SourceTag != null)
                {
                    buf.Add(new XElement("SourceTag", ((AlmChannel)i).SourceTag.DisplayName));
                }
                alms.Add(buf);
            }
            foreach (var i in PBs)
            {
                XElement buf = new XElement("PB");
                buf.Add(new XElement("ButtonNum", ((PushButton)i).ButtonNum));
                // Push button message fields are stored under short element names that DeSerialize
                // must match exactly: LMOH, LMOL, UMOH and UMOL.
                buf.Add(new XElement("LMOH", ((PushButton)i).LowerMessageOnHigh));
                buf.Add(new XElement("LMOL", ((PushButton)i).LowerMessageOnLow));
                buf.Add(new XElement("UMOH", ((PushButton)i).UpperMessageOnHigh));
                buf.Add(new XElement("UMOL", ((PushButton)i).UpperMessageOnLow));
                buf.Add(new XElement("Type", ((PushButton)i).Type));
                if (((PushButton)i).SourceTag != null)
                {
                    buf.Add(new XElement("SourceTag", ((PushButton)i).SourceTag.DisplayName));
                }
                pbs.Add(buf);
            }
            foreach (var i in LEDs)
            {
                XElement buf = new XElement("LED");
                buf.Add(new XElement("ledNum", ((LED)i).LedNum));
                // The message is written for all six LEDs even though DeSerialize applies it only
                // to LEDs 5 and 6.
                buf.Add(new XElement("Message", ((LED)i).Message));
                if (((LED)i).SourceTag != null)
                {
                    buf.Add(new XElement("SourceTag", ((LED)i).SourceTag.DisplayName));
                }
                leds.Add(buf);
            }
            foreach (var i in LSBG)
            {
                XElement buf = new XElement("LSBG");
                // Loop rows carry no index; the Label text itself identifies the row on reload.
                buf.Add(new XElement("Label", ((LoopScreenRow)i).Label));
                if (((LoopScreenRow)i).SourceTag != null)
                {
                    buf.Add(new XElement("SourceTag", ((LoopScreenRow)i).SourceTag.DisplayName));
                }
                lsbgs.Add(buf);
            }
            lsst.Add(new XElement("Loop1Name", LSST.Loop1Name));
            lsst.Add(new XElement("Loop2Name", LSST.Loop2Name));
            // XElement writes the bool as "true" or "false", which Convert.ToBoolean parses back
            // on load.
            bgble.Add(new XElement("BGBLEbool", (BGBlink.BargraphBlink)));
            foreach (var i in QPs)
            {
                XElement buf = new XElement("QP");
                buf.Add(new XElement("paramNum", ((QuickParams)i).ParamNum));
                buf.Add(new XElement("Message", ((QuickParams)i).Message));
                if (((QuickParams)i).SourceTag != null)
                {
                    buf.Add(new XElement("SourceTag", ((QuickParams)i).SourceTag.DisplayName));
                }
                qps.Add(buf);
            }
            root.Add(dises);
            root.Add(alms);
            root.Add(pbs);
            root.Add(leds);
            root.Add(lsbgs);
            root.Add(lsst);
            root.Add(bgble);
            root.Add(qps);
            return root;
           
        }
        #endregion

        #region DeSerialize Node
        /// <summary>
        /// Updates the existing entries in place rather than replacing the collections, so bound
        /// views keep their source lists; an XElement missing any group simply leaves that group's
        /// current values.
        /// </summary>
        public void DeSerialize(XElement root)
        {
            IEnumerable<XElement> disHolder = root.Elements("DISs").Elements("Dis");
            IEnumerable<XElement> almHolder = root.Elements("ALMs").Elements("Alm");
            IEnumerable<XElement> pbHolder = root.Elements("PBs").Elements("PB");
            IEnumerable<XElement> ledHolder = root.Elements("LEDs").Elements("LED");
            IEnumerable<XElement> lsbgHolder = root.Elements("LSBGs").Elements("LSBG");
            XElement lsstHolder = root.Element("LSSTs");
            XElement bgbleHolder = root.Element("BGBLE");
            IEnumerable<XElement> qpsHolder = root.Elements("QPs").Elements("QP");

            foreach (XElement i in disHolder)
            {
                // When an element has no ChanNum, dest stays 0 and every later field in that
                // element is written onto channel 1.
                int dest = 0;
                if (i.Element("ChanNum") != null)
                {
                    // Saved channel numbers are 1-based: ChanNum "3" gives dest 2, and ChannelNum
                    // is then reassigned 3. A value outside 1 to 10 makes the List indexer throw
                    // ArgumentOutOfRangeException, and non-numeric text makes Convert throw
                    // FormatException.
                    dest = Convert.ToInt32(i.Element("ChanNum").Value.ToString()) - 1;
                    ((List<DisChannel>)Dis.SourceCollection)[dest].ChannelNum = Convert.ToByte(dest + 1);
                }
                if (i.Element("Message") != null)
                {
                    ((List<DisChannel>)Dis.SourceCollection)[dest].Message = i.Element("Message").Value;
                }
                // Zero and Span are parsed as 16-bit values, so text outside -32768 to 32767
                // raises OverflowException; the default Span of 10000 fits.
                if (i.Element("Zero") != null)
                {
                    ((List<DisChannel>)Dis.SourceCollection)[dest].Zero = Convert.ToInt16(i.Element("Zero").Value);
                }
                if (i.Element("Span") != null)
                {
                    ((List<DisChannel>)Dis.SourceCollection)[dest].Span = Convert.ToInt16(i.Element("Span").Value);
                }
                if (i.Element("DecPt") != null)
                {
                    ((List<DisChannel>)Dis.SourceCollection)[dest].DecPt = Convert.ToByte(i.Element("DecPt").Value);
                }
                if (i.Element("SourceTag") != null)
                {
                    string ValueHolder = i.Element("SourceTag").Value;
                    // Display channels resolve only against analog (non-BIT) tags; every match is
                    // assigned with no break, so if two tags share a DisplayName the last one in
                    // the list wins, and with no match the SourceTag keeps its current value.
                    foreach (Tag t in ListOfAnalogTags)
                    {
                        if (t.DisplayName == ValueHolder)
                        {
                            ((List<DisChannel>)Dis.SourceCollection)[dest].SourceTag = t;
                        }
                    }
                }
            }
            foreach (XElement i in almHolder)
            {
                int dest = 0;
                if (i.Element("ChanNum") != null)
                {
                    dest = Convert.ToInt32(i.Element("ChanNum").Value.ToString()) - 1;
                    ((List<AlmChannel>)Alm.SourceCollection)[dest].ChannelNum = Convert.ToByte(dest + 1);
                }
                if (i.Element("Message") != null)
                {
                    ((List<AlmChannel>)Alm.SourceCollection)[dest].Message = i.Element("Message").Value;
                }
                if (i.Element("Label") != null)
                {
                    ((List<AlmChannel>)Alm.SourceCollection)[dest].ChannelLabel = i.Element("Label").Value;
                }
                if (i.Element("Mode") != null)
                {
                    // Enum.Parse accepts the enum name that Serialize wrote; text that names no
                    // alarmMode member throws ArgumentException and stops the remaining load.
                    alarmMode savedMode = (alarmMode)Enum.Parse(typeof(alarmMode), i.Element("Mode").Value);
                    ((List<AlmChannel>)Alm.SourceCollection)[dest].AlarmMode = savedMode;
                }
                if (i.Element("SourceTag") != null)
                {
                    string ValueHolder = i.Element("SourceTag").Value;
                    // Alarm channels resolve only against BIT tags, so a saved analog tag name
                    // here finds no match and is dropped.
                    foreach (Tag t in ListOfDiscreteTags)
                    {
                        if (t.DisplayName == ValueHolder)
                        {
                            ((List<AlmChannel>)Alm.SourceCollection)[dest].SourceTag = t;
                        }
                    }
                }
            }
            foreach (XElement i in pbHolder)
            {
                int dest = 0;
                if (i.Element("ButtonNum") != null)
                {
                    dest = Convert.ToInt32(i.Element("ButtonNum").Value.ToString()) - 1;
                    ((List<PushButton>)PBs.SourceCollection)[dest].ButtonNum = Convert.ToByte(dest + 1);
                }
                if (i.Element("LMOH") != null)
                {
                    ((List<PushButton>)PBs.SourceCollection)[dest].LowerMessageOnHigh = i.Element("LMOH").Value;
                }
                if (i.Element("LMOL") != null)
                {
                    ((List<PushButton>)PBs.SourceCollection)[dest].LowerMessageOnLow = i.Element("LMOL").Value;
                }
                if (i.Element("UMOH") != null)
                {
                    ((List<PushButton>)PBs.SourceCollection)[dest].UpperMessageOnHigh = i.Element("UMOH").Value;
                }
                if (i.Element("UMOL") != null)
                {
                    ((List<PushButton>)PBs.SourceCollection)[dest].UpperMessageOnLow =i.Element("UMOL").Value;
                }
                if (i.Element("Type") != null)
                {
                    // Same name round trip as the alarm Mode, parsed against buttonType.
                    buttonType savedType = (buttonType)Enum.Parse(typeof(buttonType), i.Element("Type").Value);
                    ((List<PushButton>)PBs.SourceCollection)[dest].Type = savedType;
                }
                if (i.Element("SourceTag") != null)
                {
                    string ValueHolder = i.Element("SourceTag").Value;
                    // Push buttons, LEDs, loop rows and quick parameters resolve against the
                    // unfiltered ListOfTags, which is rebuilt on each loop iteration that reaches
                    // it.
                    foreach (Tag t in ListOfTags)
                    {
                        if (t.DisplayName == ValueHolder)
                        {
                            ((List<PushButton>)PBs.SourceCollection)[dest].SourceTag = t;
                        }
                    }
                }
            }
            foreach (XElement i in ledHolder)
            {
                int dest = 0;
                if (i.Element("ledNum") != null)
                {
                    dest = Convert.ToInt32(i.Element("ledNum").Value.ToString()) - 1;
                    ((List<LED>)LEDs.SourceCollection)[dest].LedNum = Convert.ToByte(dest + 1);
                }
                if (i.Element("Message") != null)
                {
                    // Only LEDs numbered 5 and 6 take a saved message; LEDs 1 to 4 keep the "N/A"
                    // set by the constructor.
                    if ((dest + 1) > 4)
                    {
                        ((List<LED>)LEDs.SourceCollection)[dest].Message = i.Element("Message").Value;
                    }
                }
                if (i.Element("SourceTag") != null)
                {
                    string ValueHolder = i.Element("SourceTag").Value;
                    foreach (Tag t in ListOfTags)
                    {
                        if (t.DisplayName == ValueHolder)
                        {
                            ((List<LED>)LEDs.SourceCollection)[dest].SourceTag = t;
                        }
                    }
                }
            }
            foreach (XElement i in lsbgHolder)
            {
                if (i.Element("Label") != null)
                {
                    // Walks the nine constructor rows and assigns the tag to whichever row's Label
                    // equals the saved Label text; a saved label matching no row is skipped
                    // without error.
                    foreach (LoopScreenRow l in LSBG)
                    {
                        if (i.Element("Label").Value.ToString() == l.Label)
                        {
                            if (i.Element("SourceTag") != null)
                            {
                                string ValueHolder = i.Element("SourceTag").Value;
                                foreach (Tag t in ListOfTags)
                                {
                                    if (t.DisplayName == ValueHolder)
                                    {
                                        l.SourceTag = t;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Both guards are needed because Element returns null when LSSTs or its child is
            // absent, and reading Value on null would throw.
            if (lsstHolder != null && lsstHolder.Element("Loop1Name") != null)
            {
                LSST.Loop1Name = lsstHolder.Element("Loop1Name").Value;
            }
            if (lsstHolder != null && lsstHolder.Element("Loop2Name") != null)
            {
                LSST.Loop2Name = lsstHolder.Element("Loop2Name").Value;
            }
            if (bgbleHolder != null && bgbleHolder.Element("BGBLEbool") != null)
            {
                BGBlink.BargraphBlink = Convert.ToBoolean(bgbleHolder.Element("BGBLEbool").Value);
            }
            foreach (XElement i in qpsHolder)
            {
                // Same 1-based slot mapping as the channels: paramNum "9" lands in index 8, and a
                // missing paramNum sends the values to quick parameter 1.
                int dest = 0;
                if (i.Element("paramNum") != null)
                {
                    dest = Convert.ToInt32(i.Element("paramNum").Value.ToString()) - 1;
                    ((List<QuickParams>)QPs.SourceCollection)[dest].ParamNum = Convert.ToByte(dest + 1);
                }
                if (i.Element("Message") != null)
                {
                    ((List<QuickParams>)QPs.SourceCollection)[dest].Message = i.Element("Message").Value;
                }
                if (i.Element("SourceTag") != null)
                {
                    string ValueHolder = i.Element("SourceTag").Value;
                    foreach (Tag t in ListOfTags)
                    {
                        if (t.DisplayName == ValueHolder)
                        {
                            ((List<QuickParams>)QPs.SourceCollection)[dest].SourceTag = t;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// A string of the channels, the labels, max min, decimal places, etc.
        /// </summary>
        /// <returns>A formatted string with all channel data</returns>
        #region getPanelString
        public string getPanelString(bool autoresetAlarms)
        {
            // Counts the text lines appended, for the "<n>" header: with the constructor's counts
            // (10, 10, 4, 6, two loop names plus 9 rows, 9) it totals 61. The timestamp is
            // appended without a trailing newline and without incrementing, so it is not included
            // in the count.
            int line = 0;
            string panelString = "";

            //Disch
            panelString += "[DisChannels]\n"; line++;
            foreach (DisChannel dc in Dis)
            {
                panelString += dc.getDescription() + "\n"; line++;
            }
            //Alarm Channels Channels
            panelString += "[AlmChannels]\n"; line++;
            foreach (AlmChannel ac in Alm)
            {
                // autoresetAlarms is passed straight to each alarm channel's description; this
                // method does not change AlmChannel's stored AlarmMode.
                panelString += ac.getDescription(autoresetAlarms) + "\n"; line++;
            }
            //PBs
            panelString += "[PushButtons]\n"; line++;
            foreach (PushButton pb in PBs)
            {
                panelString += pb.getDescription() + "\n"; line++;
            }
            //LEDs
            panelString += "[LEDs]\n"; line++;
            foreach (LED l in LEDs)
            {
                panelString += l.getDescription() + "\n"; line++;
            }
            //LoopStuff
            panelString += "[LoopStuff]\n"; line++;
            // The loop names precede the nine loop rows inside one LoopStuff section, so a reader
            // expects two name lines before the row descriptions.
            panelString += LSST.Loop1Name + "\n"; line++;
            panelString += LSST.Loop2Name + "\n"; line++;
            foreach (var i in LSBG)
            {
                panelString += ((LoopScreenRow)i).getDescription() + "\n"; line++;
            }
            //QP
            panelString += "[QPs]\n"; line++;
            foreach (var i in QPs)
            {
                panelString += ((QuickParams)i).getDescription() + "\n"; line++;
            }
            //bgble
            panelString += "[BargraphBlinking]\n"; line++;
            if (BGBlink.BargraphBlink)
            {
                panelString += "true\n"; line++;
            }
            else
            {
                panelString += "false\n"; line++;
            }
            //file name
            panelString += "[ConfigName]\n"; line++;
            // Only the file name portion of DrawFileInfo.FileName is written, with its directory
            // removed.
            String fileString = System.IO.Path.GetFileName(DrawFileInfo.FileName);
            panelString += fileString + "\n"; line++;

            //date
            panelString += "[ConfigWritten]\n"; line++;
            // Uses the local clock with the current culture's short time and date formats, so the
            // text varies by machine settings.
            panelString += System.DateTime.Now.ToShortTimeString() + " " + System.DateTime.Now.ToShortDateString();

            // The count header goes in front of the body, e.g. "<61>\n[DisChannels]\n...".
            return "<" + line + ">\n" + panelString;
        }
        #endregion

    }
}
