/*
 * Holds the configuration of one tag placed on the designer canvas and turns it into flat
 * key/value dictionaries. A Tag is bound to either a PCCIV_NodeManager or an FSCNodeManager, and
 * several methods branch on whether the PCCIV one is set. Renaming through DisplayName or
 * AlarmName rewrites the XAML shown by the attached DesignerItem, then re-registers the item with
 * its off-page connector through OffPageable and cleanupOffPage. For data tags, CreateTag fills
 * CompiledTag. For alarm tags, CompileTag picks event actions and labels, may build the companion
 * CompiledStringTag, and then calls createCompiledTag. resolveTreatAs and reverseTreatAs keep
 * valType in step with the valTypeIndex and signIndex pair.
 */
namespace VelvaVio
{
    using DraveZa_Library;
    using VelvaVio.View.DesignerCanvas;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Xml;

    /// <summary>
    /// A Tag is used in one of two roles. As a data tag it is built by the constructors taking a
    /// value type or a BlockItem and compiled by CreateTag. As an alarm tag it is built by the
    /// constructors marked For Alarm and compiled by CompileTag.
    /// </summary>
    public class Tag
    {
        /// <summary>
        /// The designer item that shows this tag. Renaming rewrites its Content, and off-page
        /// handling reads its at and dt items. createCompiledTag and OffpageTag cast its Parent to
        /// DesignerCanvas, so it must sit on a canvas before those run.
        /// </summary>
        public DesignerItem TagBlock { get; set; }

        //////////////////// System Tag Attributes \\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\
        private PCCIV_NodeManager NMtoUse;
        /// <summary>
        /// Each constructor sets only one of NMtoUse and FSCNMtoUse. cleanupOffPage, OffPageable
        /// and CreateTag use NMtoUse when it is non-null and otherwise FSCNMtoUse, so the FSC one
        /// is dereferenced whenever the PCCIV one is absent.
        /// </summary>
        private FSCNodeManager FSCNMtoUse;
        /// <summary>
        /// When true, CreateTag prefixes the tag name with the source device and a dot, e.g. device
        /// FSC and name Flow give FSC.Flow.
        /// </summary>
        public bool SystemTagFlag { get; set; }
        private short type;
        private bool offpageable;
        public int bufferPosition;
        public int TagNode { get; set; }
        /// <summary>
        /// Set at construction and read by CreateTag and reverseTreatAs to choose between the
        /// register path (register, SINT16, SINT32, UINT16, UINT32) and the bit path. valType
        /// starts from it but is rewritten by resolveTreatAs, so the two can differ.
        /// </summary>
        public string valueType { get; set; }

        //////////////////// UDT Tag attributes \\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\

        public string valType { get; set; }
        /// <summary>
        /// valTypeIndex and signIndex hold TagValType and TagSignType values. resolveTreatAs turns
        /// the pair into valType and treatAs, and reverseTreatAs derives the pair back from
        /// valType.
        /// </summary>
        public int valTypeIndex { get; set; }
        public int signIndex { get; set; }
        public int wordOrder { get; set; }
        /// <summary>
        /// Copied from the BlockItem. That constructor divides Min and Max by a non-zero
        /// tagReadDivisor before storing them in minValue and maxValue.
        /// </summary>
        public int tagReadDivisor { get; set; }
        public int tagWriteMultiplier { get; set; }
        public string defaultTagType { get; set; }
        public int defaultTagDecPt { get; set; }
        public int internalDecPt { get; set; }
        public string internalType { get; set; }

        //////////////////// Alarm Tag Attributes \\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\\
        public string alarmLabel { get; set; }
        public int AlarmNode { get; set; }
        public ushort CRC { get; set; }
        public byte ReadOnly { get; set; }
        public string passwordLevel { get; set; }
        //////////////////// Command Tag Attributes \\\\\\\\\\\\\\\\\\\\\\\\\\\\\\
        public string addressMode { get; set; }

        //////////////////// Device Info Attributes \\\\\\\\\\\\\\\\\\\\\\\\\\\\\\
        public string hookFunc { get; set; }
        /// <summary>
        /// Detaches TagBlock from the off-page connector named after its at item, then from the one
        /// named after its dt item. It clears the offpageable flag even when TagBlock is null. The
        /// connector list comes from the PCCIV manager when set, else from the FSC manager. A name
        /// not in that list leaves the TagBlock fields untouched.
        /// </summary>
        public void cleanupOffPage()
        {
            this.offpageable = false;
            if (TagBlock != null)
            {
                if ((TagBlock.at != null) && (TagBlock.at.DisplayName != null))
                {
                    if (NMtoUse != null)
                    {
                        if (NMtoUse.offpageconnectors.offpageconnectorNames.Contains(TagBlock.at.DisplayName))
                        {
                            // removeItem runs only when the block is actually in the connector's
                            // list. The four fields below are reset whenever the name is
                            // registered.
                            if ((TagBlock.offscreenBlock != null)
                                && TagBlock.offscreenBlock.theseOffpages.Contains(TagBlock))
                            { TagBlock.offscreenBlock.removeItem(TagBlock); }
                            TagBlock.offscreenBlock = null;
                            TagBlock.offscreeninout = null;
                            TagBlock.OffPageName = "";
                            TagBlock.isOffscreenSource = false;
                        }
                    }
                    else
                    {
                        // Reached only with NMtoUse null, so FSCNMtoUse must be set whenever at
                        // has a name.
                        if (FSCNMtoUse.OffpageConnectors.offpageconnectorNames.Contains(TagBlock.at.DisplayName))
                        {
                            if ((TagBlock.offscreenBlock != null) && TagBlock.offscreenBlock.theseOffpages.Contains(TagBlock))
                            { TagBlock.offscreenBlock.removeItem(TagBlock); }
                            TagBlock.offscreenBlock = null;
                            TagBlock.offscreeninout = null;
                            TagBlock.OffPageName = "";
                            TagBlock.isOffscreenSource = false;
                        }

                    }
                }
                // The dt item gets the same steps after the at item. If both are registered, both
                // passes run, and the second finds offscreenBlock already null.
                if ((TagBlock.dt != null) && (TagBlock.dt.DisplayName != null))
                {
                    if (NMtoUse != null)
                    {
                        if (NMtoUse.offpageconnectors.offpageconnectorNames.Contains(TagBlock.dt.DisplayName))
                        {
                            if ((TagBlock.offscreenBlock != null) && TagBlock.offscreenBlock.theseOffpages.Contains(TagBlock))
                            { TagBlock.offscreenBlock.removeItem(TagBlock); }
                            TagBlock.offscreenBlock = null;
                            TagBlock.offscreeninout = null;
                            TagBlock.OffPageName = "";
                            TagBlock.isOffscreenSource = false;
                        }
                    }
                    else
                    {
                        if (FSCNMtoUse.OffpageConnectors.offpageconnectorNames.Contains(TagBlock.dt.DisplayName))
                        {
                            if ((TagBlock.offscreenBlock != null) && TagBlock.offscreenBlock.theseOffpages.Contains(TagBlock))
                            { TagBlock.offscreenBlock.removeItem(TagBlock); }
                            TagBlock.offscreenBlock = null;
                            TagBlock.offscreeninout = null;
                            TagBlock.OffPageName = "";
                            TagBlock.isOffscreenSource = false;
                        }

                    }
                }
                 
            }
        }
        /// <summary>
        /// Setting true records the flag and attaches TagBlock to the connectors named after its at
        /// and dt items. Setting false calls cleanupOffPage. The getter only reports the flag and
        /// does no lookup.
        /// </summary>
        public bool OffPageable
        {
            get
            {
                return offpageable
                    ;
            }
            set
            {
                if (value)
                {
                    this.offpageable = true;
                    if (TagBlock != null)
                    {
                        if (TagBlock.at != null)
                        {
                            if (NMtoUse != null)
                            {
                                // An existing connector with this name gets TagBlock added to its
                                // items and made its Source. The last tag made off-pageable under
                                // a name therefore becomes that connector's source.
                                if (NMtoUse.offpageconnectors.offpageconnectorNames.Contains(TagBlock.at.DisplayName))
                                {
                                    OffPageConnector existingOffpage = NMtoUse.offpageconnectors.getOFFpageConnector(TagBlock.at.DisplayName);
                                    existingOffpage.addItem(TagBlock);
                                    TagBlock.OffPageName = TagBlock.at.DisplayName;
                                    TagBlock.isOffscreenSource = true;
                                    existingOffpage.Source = TagBlock;
                                }
                                else
                                {
                                    // When no connector has that name, a new OffPageConnector is
                                    // built from TagBlock, the name and the manager's connector
                                    // collection, and TagBlock is marked as its source.
                                    OffPageConnector newoffpage = new OffPageConnector(TagBlock, TagBlock.at.DisplayName, NMtoUse.offpageconnectors);
                                    TagBlock.OffPageName = TagBlock.at.DisplayName;
                                    TagBlock.isOffscreenSource = true;
                                    newoffpage.Source = TagBlock;
                                }
                            }
                            else
                            {
                                if (FSCNMtoUse.OffpageConnectors.offpageconnectorNames.Contains(TagBlock.at.DisplayName))
                                {
                                    OffPageConnector existingOffpage = FSCNMtoUse.OffpageConnectors.getOFFpageConnector(TagBlock.at.DisplayName);
                                    existingOffpage.addItem(TagBlock);
                                    TagBlock.OffPageName = TagBlock.at.DisplayName;
                                    TagBlock.isOffscreenSource = true;
                                    existingOffpage.Source = TagBlock;
                                }
                                else
                                {
                                    OffPageConnector newoffpage = new OffPageConnector(TagBlock, TagBlock.at.DisplayName, FSCNMtoUse.OffpageConnectors);
                                    TagBlock.OffPageName = TagBlock.at.DisplayName;
                                    TagBlock.isOffscreenSource = true;
                                    newoffpage.Source = TagBlock;
                                }
                            }

                        }
                        // The dt item is handled after the at item, so when both exist OffPageName
                        // ends up holding the dt name. For example, at named A and dt named B
                        // leave OffPageName as B.
                        if (TagBlock.dt != null)
                        {
                            if (NMtoUse != null)
                            {
                                if (NMtoUse.offpageconnectors.offpageconnectorNames.Contains(TagBlock.dt.DisplayName))
                                {
                                    OffPageConnector existingOffpage = NMtoUse.offpageconnectors.getOFFpageConnector(TagBlock.dt.DisplayName);
                                    existingOffpage.addItem(TagBlock);
                                    TagBlock.OffPageName = TagBlock.dt.DisplayName;
                                    TagBlock.isOffscreenSource = true;
                                    existingOffpage.Source = TagBlock;
                                }
                                else
                                {
                                    OffPageConnector newoffpage = new OffPageConnector(TagBlock, TagBlock.dt.DisplayName, NMtoUse.offpageconnectors);
                                    TagBlock.OffPageName = TagBlock.dt.DisplayName;
                                    TagBlock.isOffscreenSource = true;
                                    newoffpage.Source = TagBlock;
                                }
                            }
                            else
                            {
                                if (FSCNMtoUse.OffpageConnectors.offpageconnectorNames.Contains(TagBlock.dt.DisplayName))
                                {
                                    OffPageConnector existingOffpage = FSCNMtoUse.OffpageConnectors.getOFFpageConnector(TagBlock.dt.DisplayName);
                                    existingOffpage.addItem(TagBlock);
                                    TagBlock.OffPageName = TagBlock.dt.DisplayName;
                                    TagBlock.isOffscreenSource = true;
                                    existingOffpage.Source = TagBlock;
                                }
                                else
                                {
                                    OffPageConnector newoffpage = new OffPageConnector(TagBlock, TagBlock.dt.DisplayName, FSCNMtoUse.OffpageConnectors);
                                    TagBlock.OffPageName = TagBlock.dt.DisplayName;
                                    TagBlock.isOffscreenSource = true;
                                    newoffpage.Source = TagBlock;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Turning the flag off detaches TagBlock through cleanupOffPage, which also
                    // clears the flag.
                    cleanupOffPage();
                }
            }
        }
        public string prefixString { get; set; }
        public string actualName { get; set; }
        string name = "";
        /// <summary>
        /// Shares the name field with AlarmName, and a null value is ignored. If the value differs
        /// and TagBlock exists, the block is detached from off-page connectors. Its Content is
        /// serialized to XAML, the Text attribute is rewritten to the new name, and the XAML is
        /// loaded back as new Content. An off-pageable tag is then re-attached through OffPageable.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return name;
            }
            set
            {
                if (value != null)
                {
                    string newName = value;
                    char x = '&';
                    // Every '&' becomes '_', so A&B&C is stored as A_B_C.
                    newName = newName.Replace(x, '_');
                    string oldname = name;
                    // Read before cleanupOffPage, which clears offpageable. Without this copy the
                    // tag could not be re-attached at the end.
                    bool isOffpage = offpageable;
                    // The test uses the raw value while name holds the sanitized one. Setting A&B
                    // a second time therefore compares A&B with A_B and rewrites the XAML again,
                    // this time matching on the stored A_B.
                    if (value != oldname)
                    {
                        if (TagBlock != null)
                        {
                            cleanupOffPage();
                            // The whole Content tree is turned into XAML text so the shown name
                            // can be changed by string replacement.
                            string coreBlock = XamlWriter.Save(TagBlock.Content);
                            string xaml = null;
                            // Replacement is tried in order: the Tag placeholder, the old name
                            // exactly, the old name padded by one space on each side, then any
                            // Text attribute. For example, old name Pump and new name Pump2 turn
                            // Text="Pump" into Text="Pump2". Replace changes every matching
                            // occurrence, not just the first.
                            if (coreBlock.Contains("Text=\"Tag\""))
                            {
                                xaml = coreBlock.Replace("Text=\"Tag\"", "Text=\"" + newName + "\"");
                            }
                            else if (coreBlock.Contains("Text=\"" + oldname + "\""))
                            {
                                xaml = coreBlock.Replace("Text=\"" + oldname + "\"", "Text=\"" + newName + "\"");
                            }
                            else if (coreBlock.Contains("Text=\" " + oldname + " \""))
                            {
                                xaml = coreBlock.Replace("Text=\" " + oldname + " \"", "Text=\"" + newName + "\"");
                            }
                            else if (coreBlock.Contains("Text=\""))
                            {
                                // When the Text attribute holds something else, Border content has
                                // its child TextBlock set directly and is serialized again; the
                                // cast expects the child to be a TextBlock. Any other content type
                                // keeps its XAML as it was, so its shown text does not follow the
                                // rename.
                                if (TagBlock.Content.GetType() == typeof(Border))
                                {
                                    Border border = (Border)TagBlock.Content;
                                    TextBlock text = (TextBlock)border.Child;
                                    text.Text = newName;
                                    border.Child = text;
                                    TagBlock.Content = border;
                                    xaml = XamlWriter.Save(TagBlock.Content);
                                }
                                else
                                {
                                    xaml = coreBlock;
                                }
                            }
                            else
                            {
                                // With no Text attribute at all, the last 11 characters are
                                // dropped. That is the length of the /></Border> tail appended
                                // back, so the Text attribute lands just before the element
                                // closes.
                                xaml = coreBlock.Substring(0, coreBlock.Length - 11);
                                xaml = xaml + "Text=\"" + newName + "\"" + "/></Border>";
                            }
                            // The edited XAML is parsed into a new object tree that replaces
                            // TagBlock.Content. XAML that does not parse makes XamlReader.Load
                            // throw.
                            object temp = XamlReader.Load(XmlReader.Create(new StringReader(xaml)));
                            TagBlock.Content = temp;
                        }
                    }
                    // name is updated even when TagBlock is null, so tags built off-canvas still
                    // keep the sanitized name.
                    name = newName;
                    // Re-attaches using TagBlock's current at and dt items; the connector names
                    // come from those items, not from this tag's name.
                    if (isOffpage)
                    {
                        this.OffPageable = true;
                    }
                }
            }
        }
        /// <summary>
        /// Alarm-tag counterpart of DisplayName over the same name field, so the two always read
        /// the same value. It looks for the Alarm Tag placeholder instead of Tag. Its any-Text
        /// branch expects Content to be a Border whose child is a TextBlock.
        /// </summary>
        public string AlarmName
        {
            get
            {
                return name;
            }
            set
            {
                if (value != null)
                {
                    string newName = value;
                    char x = '&';
                    newName = newName.Replace(x, '_');
                    string oldname = name;
                    bool isOffPage = offpageable;
                    if (value != oldname)
                    {
                        if (this.TagBlock != null)
                        {
                            cleanupOffPage();
                            string coreBlock = XamlWriter.Save(this.TagBlock.Content);
                            string xaml = null;
                            if (coreBlock.Contains("Text=\"Alarm Tag\""))
                            {
                                xaml = coreBlock.Replace("Text=\"Alarm Tag\"", "Text=\"" + newName + "\"");
                            }
                            else if (coreBlock.Contains("Text=\"" + oldname + "\""))
                            {
                                xaml = coreBlock.Replace("Text=\"" + oldname + "\"", "Text=\"" + newName + "\"");
                            }
                            else if (coreBlock.Contains("Text=\" " + oldname + " \""))
                            {
                                xaml = coreBlock.Replace("Text=\" " + oldname + " \"", "Text=\"" + newName + "\"");
                            }
                            else if (coreBlock.Contains("Text=\""))
                            {
                                Border border = (Border)this.TagBlock.Content;
                                TextBlock text = (TextBlock)border.Child;
                                text.Text = newName;
                                border.Child = text;
                                this.TagBlock.Content = border;
                                xaml = XamlWriter.Save(this.TagBlock.Content);
                            }
                            else
                            {
                                xaml = coreBlock.Substring(0, coreBlock.Length - 11);
                                xaml = xaml + "Text=\"" + newName + "\"" + "/></Border>";
                            }
                            object temp = XamlReader.Load(XmlReader.Create(new StringReader(xaml)));
                            this.TagBlock.Content = temp;

                        }
                    }
                    name = newName;
                    if (isOffPage)
                    {
                        this.OffPageable = true;
                    }
                }
            }

        }

        public bool blockInput { get; set; }
        /// <summary>
        /// Brushes parsed from ARGB hex strings by the static converter. The converter is
        /// initialized with the type, before any instance field initializer runs.
        /// </summary>
        public System.Windows.Media.Brush dataTagBrush = (Brush)converter.ConvertFromString("#FF16C15C");
        public System.Windows.Media.Brush alarmTagBrush = (Brush)converter.ConvertFromString("#FF910808");
        public string sourceDevice { get; set; }
        string srcAddress;
        /// <summary>
        /// Digits of the device address. CreateTag and createCompiledTag read its Length, so it
        /// must be non-null before compiling.
        /// </summary>
        public string sourceAddress
        {
            get
            {
                return srcAddress;
            }
            set
            {
                if (value != srcAddress)
                {
                    srcAddress = value;
                }
            }
        }
        public string manipulation { get; set; }
        public string access { get; set; }
        public string scaling { get; set; }
        public string dataFrom { get; set; } = "";
        public string dataTo { get; set; } = "";
        public string displayFrom { get; set; } = "";
        public string displayTo { get; set; } = "";
        public string dataLabel { get; set; } = "";
        public string dataDescription { get; set; } = "";
        public string minValue { get; set; }
        public string maxValue { get; set; }
        public string Default { get; set; }
        string numBase = "Decimal";
        /// <summary>
        /// Starts as Decimal and is exported by CreateTag as Format / Radix on numeric tags.
        /// </summary>
        public string radix
        {
            get
            {
                return numBase;
            }
            set
            {
                if (numBase != value)
                {
                    numBase = value;
                }
            }
        }
        public string signMode { get; set; }
        public string digitsbeforeDP { get; set; }
        public string digitsafterDP { get; set; }
        public string units = "";
        public string Units
        {
            get
            {
                return units;
            }
            set
            {
                if (value != units)
                {
                    units = value;
                }
            }
        }

        public string Alarm1EventName { get; set; }
        public string Alarm2EventName { get; set; }
        public string onstate = "";
        public string OnState
        {
            get
            {
                return onstate;
            }
            set
            {
                if (value != onstate)
                {
                    onstate = value;
                }
            }
        }
        public string offstate = "";
        public string OffState
        {
            get
            {
                return offstate;
            }
            set
            {
                if (value != offstate)
                {
                    offstate = value;
                }
            }
        }
        //////////////////// Internal-only Member Variables \\\\\\\\\\\\\\\\\\\\\\\
        public string localRemote { get; set; }
        public string readValue { get; set; }
        public bool referencing { get; set; }
        public int FormatType { get; set; }
        //  0 = Numeric
        //  1 = String
        //  2 = Two State
        //  3 = Multi State
        //  4 = Selector
        public string Limit { get; set; }
        public string Multi_State_Default { get; set; }
        public int MatchType { get; set; }
        public string Alarm1EventMode { get; set; }
        public string Alarm2EventMode { get; set; }
        public string Alarm1Trigger { get; set; }
        public string Alarm2Trigger { get; set; }
        string alarm1siren = "No";
        public string Alarm1Siren
        {
            get
            {
                return alarm1siren;
            }
            set
            {
            }
        }
        public string Alarm1Accept { get; set; }
        string alarm2siren = "No";
        public string Alarm2Siren
        {
            get
            {
                return alarm2siren;
            }
            set
            {
            }
        }
        public string Alarm2Accept { get; set; }
        public string Alarm1onActive { get; set; }
        public string Alarm1onClear { get; set; }
        public string Alarm2onActive { get; set; }
        public string Alarm2onClear { get; set; }
        public string Alarm1Enable { get; set; }
        public string Alarm2Enable { get; set; }
        public string onState { get; set; }
        public string offState { get; set; }
        public bool FieldEditable { get; set; }
        public bool isOldStyle { get; set; }
        Guid uniqueid;
        /// <summary>
        /// Created lazily: the first read of an empty id generates a new Guid and keeps it.
        /// Assigning Guid.Empty makes the next read generate a fresh one.
        /// </summary>
        public Guid UniqueID
        {
            get
            {
                if (uniqueid == Guid.Empty)
                {
                    uniqueid = Guid.NewGuid();
                }
                return uniqueid;
            }
            set
            {
                if (uniqueid != value)
                {
                    uniqueid = value;
                }
            }
        }
        int _extent = 0;
        /// <summary>
        /// A value above zero makes CreateTag use ArrayName as the tag name. It is exported as
        /// Extent, except on 32-bit numeric tags, which always export 0.
        /// </summary>
        public int Extent
        {
            get
            {
                return _extent;
            }
            set
            {
                if (value != _extent)
                {
                    _extent = value;
                }
            }
        }
        string _arrayName = "";
        public string ArrayName
        {
            get
            {
                return _arrayName;
            }
            set
            {
                if (value != _arrayName)
                {
                    _arrayName = value;
                }
            }
        }
        /// <summary>
        /// Keyed by state index. Each array holds the data value at [0] and the text at [1]. It
        /// must be set before CreateTag compiles a multi-state tag.
        /// </summary>
        public Dictionary<int, string[]> multiStates { get; set; }
        Dictionary<string, string> _thingsToInherit;

        /// <summary>
        /// Never returns null. A missing dictionary, including one set to null, is replaced by a
        /// new empty one on the next read.
        /// </summary>
        public Dictionary<string, string> thingsToInherit
        {
            get
            {
                if (_thingsToInherit == null)
                {
                    _thingsToInherit = new Dictionary<string, string>();
                }
                return _thingsToInherit;
            }
            set
            {
                if (_thingsToInherit != value)
                {
                    _thingsToInherit = value;
                }
            }
        }
        /// <summary>
        /// Data-tag constructor for a PCCIV target. A value type of register, SINT16, SINT32,
        /// UINT16 or UINT32 gets numeric defaults: data and display ranges of 0 to 10000, and five
        /// digits before the point with none after. Any other string gets single-bit defaults with
        /// On and Off states.
        /// </summary>
        public Tag(string vT, PCCIV_NodeManager nmtouse)
        {
            this.NMtoUse = nmtouse;
            this.SystemTagFlag = false;
            this.valueType = vT;
            if ((this.valueType == "register") || (this.valueType == "SINT16") || (this.valueType == "SINT32") || (this.valueType == "UINT16") || (this.valueType == "UINT32"))
            {
                valType = valueType;
                this.access = "Read Only";
                this.manipulation = "None";
                this.FormatType = 0;
                this.scaling = "Scale to Integer";
                this.dataFrom = "0";
                this.dataTo = "10000";
                this.displayFrom = "0";
                this.displayTo = "10000";
                this.signMode = "SoftSign";
                this.digitsbeforeDP = "5";
                this.digitsafterDP = "0";
                this.localRemote = "0";
            }
            else
            {
                // Numeric-only settings such as scaling and minValue are left unset on this path,
                // and FormatType keeps its default of 0.
                valType = "BIT";
                this.access = "Read Only";
                this.manipulation = "None";
                this.treatAs = "Single Bit";
                this.OnState = "On";
                this.OffState = "Off";
                this.localRemote = "0";
            }

        }
        /// <summary>
        /// Same defaults as the PCCIV constructor, but bound to an FSC manager.
        /// </summary>
        public Tag(string vT, FSCNodeManager nmtouse)
        {
            this.FSCNMtoUse = nmtouse;
            this.SystemTagFlag = false;
            this.valueType = vT;
            if ((this.valueType == "register") || (this.valueType == "SINT16") || (this.valueType == "SINT32") || (this.valueType == "UINT16") || (this.valueType == "UINT32"))
            {
                valType = valueType;
                this.access = "Read Only";
                this.manipulation = "None";
                this.FormatType = 0;
                this.scaling = "Scale to Integer";
                this.dataFrom = "0";
                this.dataTo = "10000";
                this.displayFrom = "0";
                this.displayTo = "10000";
                this.signMode = "SoftSign";
                this.digitsbeforeDP = "5";
                this.digitsafterDP = "0";
                this.localRemote = "0";
            }
            else
            {
                valType = "BIT";
                this.access = "Read Only";
                this.manipulation = "None";
                this.treatAs = "Single Bit";
                this.OnState = "On";
                this.OffState = "Off";
                this.localRemote = "0";
            }

        }

        /// <summary>
        /// Builds a data tag from a BlockItem. Only BIT or Bit give a bit tag. Every other
        /// DefaultTagType, FLOAT included, becomes register and is then narrowed by the switch and
        /// resolveTreatAs. A null BlockItem leaves everything but the manager at its default.
        /// </summary>
        public Tag(BlockItem inout, PCCIV_NodeManager nmtouse)
        {
            this.NMtoUse = nmtouse;
            if (inout != null)
            {
                if ((inout.DefaultTagType == "BIT") || (inout.DefaultTagType == "Bit"))
                { this.valueType = "BIT"; }
                else { this.valueType = "register"; }
                if ((this.valueType == "register") || (this.valueType == "SINT16") || (this.valueType == "SINT32") || (this.valueType == "UINT16") || (this.valueType == "UINT32"))
                {
                    valType = valueType;
                    this.access = "Read Only";
                    this.manipulation = "None";
                    this.FormatType = 0;
                    this.scaling = "Scale to Integer";
                    this.dataFrom = "0";
                    this.dataTo = "10000";
                    this.displayFrom = "0";
                    this.displayTo = "10000";
                    this.signMode = "SoftSign";
                    this.digitsbeforeDP = "5";
                    this.digitsafterDP = "0";
                    this.localRemote = "0";
                }
                else
                {
                    valType = "BIT";
                    this.access = "Read Only";
                    this.manipulation = "None";
                    this.treatAs = "Single Bit";
                    this.OnState = "On";
                    this.OffState = "Off";
                    this.localRemote = "0";
                }
                this.internalType = inout.InternalType;
                this.internalDecPt = inout.InternalDecPt;
                this.defaultTagDecPt = inout.DefaultTagDecPt;
                this.defaultTagType = inout.DefaultTagType;
                this.tagReadDivisor = inout.TagReadDivisor;
                this.tagWriteMultiplier = inout.TagWriteMultiplier;
                this.minValue = inout.Min;
                // Min and Max are parsed as 64-bit integers and divided by a non-zero read
                // divisor. Integer division truncates toward zero, so Min -1005 with divisor 10
                // gives -100. Non-numeric text makes Convert.ToInt64 throw.
                long scaledMin = Convert.ToInt64(this.minValue);
                if (this.tagReadDivisor != 0)
                {
                    scaledMin /= tagReadDivisor;
                }
                this.minValue = scaledMin.ToString();
                this.maxValue = inout.Max;
                long scaledMax = Convert.ToInt64(this.maxValue);
                if (this.tagReadDivisor != 0)
                {
                    scaledMax /= tagReadDivisor;
                }
                this.maxValue = scaledMax.ToString();
                this.digitsafterDP = (inout.DefaultTagDecPt).ToString();
                // The two sides of the decimal point share five digits, so DefaultTagDecPt 2 gives
                // 2 digits after and 3 before.
                this.digitsbeforeDP = (5 - Convert.ToInt16(this.digitsafterDP)).ToString();
                // Sets the size and sign index pair for the known integer types and FLOAT. BIT,
                // Bit and any unlisted type leave both indexes as they were.
                switch (this.defaultTagType)
                {
                    case "UINT16":
                        valTypeIndex = (int)TagValType.short_signed;
                        signIndex = (int)TagSignType.unsigned;
                        break;
                    case "SINT16":
                        valTypeIndex = (int)TagValType.short_signed;
                        signIndex = (int)TagSignType.signed;
                        break;
                    case "SINT32":
                        valTypeIndex = (int)TagValType.Long_integer;
                        signIndex = (int)TagSignType.signed;
                        break;
                    case "UINT32":
                        valTypeIndex = (int)TagValType.Long_integer;
                        signIndex = (int)TagSignType.unsigned;
                        break;
                    case "FLOAT":
                        valTypeIndex = (int)TagValType.Float;
                        signIndex = (int)TagSignType.unsigned;
                        break;
                    case "BIT":
                        break;
                    case "Bit":
                        break;
                }
                // Turns the index pair into valType and treatAs. For example, SINT32 sets
                // Long_integer and signed, and ends as valType SINT32 with treatAs Signed Integer.
                resolveTreatAs();
            }
        }
        /// <summary>
        /// Alarm-tag constructor. It sets the lowercase onState and offState read by
        /// eventnamechecks and createCompiledTag, not the OnState and OffState used by data tags.
        /// </summary>
        public Tag(PCCIV_NodeManager nmtouse) // For Alarm!!!
        {
            this.NMtoUse = nmtouse;
            this.SystemTagFlag = false;
            this.localRemote = "0";
            this.onState = "On";
            this.offState = "Off";
            this.access = "Read Only";
        }
        /// <summary>
        /// FSC counterpart of the alarm constructor above, with the same defaults.
        /// </summary>
        public Tag(FSCNodeManager nmtouse) // For Alarm!!!
        {
            this.FSCNMtoUse = nmtouse;
            this.SystemTagFlag = false;
            this.localRemote = "0";
            this.onState = "On";
            this.offState = "Off";
            this.access = "Read Only";
        }
        /// <summary>
        /// Assigning DisplayName here goes through its setter, but with TagBlock still null it only
        /// stores the sanitized name. Categories and Values start null and must be filled before
        /// findAddress is called.
        /// </summary>
        public Tag(string name, string type, FSCNodeManager nmtoUse)
        {
            FSCNMtoUse = nmtoUse; 
            DisplayName = name;
            Categories = null;
            Values = null;
            valType  = type;
            valueType = valType;

        }
        /// <summary>
        /// Reads the entry of Values at the position of the Value entry in the parallel Categories
        /// array. It falls back to index 1 when no category is named Value.
        /// </summary>
        public string findAddress()
        {
            int pointofinterest = 1;
            for (int i = 0; i < Categories.Length; i++)
            {
                if (Categories[i] == "Value")
                {
                    pointofinterest = i;
                    break;
                }
            }
            string retval = Values[pointofinterest];
            // Drops the first five characters and the last one, so [FSC.400123] gives 400123.
            retval = retval.Substring(5, retval.Length - 6);
            return retval;
        }
        /// <summary>
        /// Parallel arrays: Categories[i] names the field whose text is in Values[i].
        /// </summary>
        public string[] Categories;

        public string[] Values;

        public static BrushConverter converter = new BrushConverter();

        /// <summary>
        /// Casts TagBlock.Parent to DesignerCanvas, which throws if the block has any other parent,
        /// and gathers TagBlock's connectors into a local list.
        /// </summary>
        public void OffpageTag()
        {
            DesignerCanvas cnvs = (DesignerCanvas)this.TagBlock.Parent; //The canvas
            List<Connector> connectors = new List<Connector>();
            List<Connection> connections = new List<Connection>();
            cnvs.GetConnectors(this.TagBlock, connectors);

        }
        /// <summary>
        /// Inverse of resolveTreatAs: maps a sized valType back to valTypeIndex and signIndex, so
        /// UINT16 gives short_signed with unsigned. It runs only for a register-type valueType. A
        /// valType of register, or any other unlisted one, leaves the pair unchanged.
        /// </summary>
        public void reverseTreatAs()
        {
            if ((valueType == "register") || (this.valueType == "SINT16") || (this.valueType == "SINT32") || (this.valueType == "UINT16") || (this.valueType == "UINT32"))
            {

                switch (valType)
                {
                    case "UINT16":
                        valTypeIndex = (int)TagValType.short_signed;
                        signIndex = (int)TagSignType.unsigned;
                        break;
                    case "SINT16":
                        valTypeIndex = (int)TagValType.short_signed;
                        signIndex = (int)TagSignType.signed;
                        break;
                    case "SINT32":
                        valTypeIndex = (int)TagValType.Long_integer;
                        signIndex = (int)TagSignType.signed;
                        break;
                    case "UINT32":
                        valTypeIndex = (int)TagValType.Long_integer;
                        signIndex = (int)TagSignType.unsigned;
                        break;
                    case "FLOAT":
                        valTypeIndex = (int)TagValType.Float;
                        signIndex = (int)TagSignType.unsigned;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Index 0 is 16-bit, 1 is 32-bit and 2 is FLOAT. signIndex 0 is unsigned and any other
        /// value is signed. FLOAT leaves treatAs as it was. Any valType other than register,
        /// SINT16, SINT32, UINT16, UINT32 or FLOAT is reset to BIT and Single Bit.
        /// </summary>
        public void resolveTreatAs()
        {
            // A valTypeIndex that matches none of the three cases leaves valType and treatAs
            // untouched, so register stays register.
            if ((valType == "register") || (this.valType == "SINT16") || (this.valType == "SINT32") || (this.valType == "UINT16") || (this.valType == "UINT32") || (this.valType == "FLOAT"))
            {
                switch (valTypeIndex)
                {
                    case (int)TagValType.short_signed:
                        if (signIndex == (int)TagSignType.unsigned)
                        { valType = "UINT16"; treatAs = "Unsigned Integer"; }
                        else
                        { valType = "SINT16"; treatAs = "Signed Integer"; }
                        break;
                    case (int)TagValType.Long_integer:
                        if (signIndex == (int)TagSignType.unsigned)
                        { valType = "UINT32"; treatAs = "Unsigned Integer"; }
                        else
                        { valType = "SINT32"; treatAs = "Signed Integer"; }
                        break;
                    case (int)TagValType.Float:
                        valType = "FLOAT";
                        break;
                }
            }
            else
            {
                valType = "BIT";
                treatAs = "Single Bit";
            }
        }
        public string treatAs { get; set; }
        /// <summary>
        /// Builds CompiledTag for a data tag. It first syncs valType and treatAs from the index
        /// pair, then picks the device name and tag name. It then fills one of three key sets:
        /// numeric, multi-state or two-state bit. The address is cut or padded to five digits,
        /// given a type prefix digit and wrapped as [device.address].
        /// </summary>
        public void CreateTag()
        {
            string finalAddress = "";
            // A fresh dictionary on each call keeps Add from throwing on keys left by an earlier
            // compile.
            CompiledTag = new Dictionary<string, string>();
            resolveTreatAs();
            if (NMtoUse != null)
            {
                // PCCIV tags take the first node's device name, so Nodes needs at least one entry.
                // FSC tags always use FSC.
                sourceDevice = NMtoUse.Nodes[0].DeviceName;
            }
            else
            {
                sourceDevice = "FSC";
            }
            string convAddr = sourceAddress;
            string tagName = DisplayName;
            // Array tags export under ArrayName instead of DisplayName.
            if (Extent > 0)
            {
                tagName = ArrayName;
            }
            if (SystemTagFlag)
            {
                tagName = sourceDevice + "." + tagName;
            }
            // The register-or-bit choice uses valueType from construction. The numeric sub-choices
            // below use valType as set by resolveTreatAs.
            if ((this.valueType == "register") || (this.valueType == "SINT16") || (this.valueType == "SINT32") || (this.valueType == "UINT16") || (this.valueType == "UINT32"))
            {
                
                // FormatType 0 is numeric; any other value takes the multi-state path.
                if (this.FormatType == 0)
                {
                    CompiledTag.Add("Name", tagName);
                    // Register addresses keep their last five digits behind a 4. For example,
                    // 1234567 gives 434567, 12345 gives 412345, and 123 is padded to 00123 and
                    // gives 400123. An empty address pads to 400000.
                    if (convAddr.Length > 5)
                    {
                        convAddr = "4" + convAddr.Remove(0, convAddr.Length - 5);

                    }
                    else if (convAddr.Length == 5)
                    { convAddr = "4" + convAddr; }
                    else if (convAddr.Length < 5)
                    {
                        do
                        {
                            convAddr = "0" + convAddr;
                        }
                        while (convAddr.Length < 5);
                        convAddr = "4" + convAddr;
                    }
                    // 16-bit types keep the plain address and treatAs. FLOAT adds .REAL and
                    // exports Floating Point. The 32-bit types add .LONG, export Extent 0 and
                    // always say Signed Integer.
                    if ((valType != "UINT32") && (valType != "SINT32") && (valType != "FLOAT"))
                    {
                        finalAddress = "[" + sourceDevice + "." + convAddr + "]";
                        CompiledTag.Add("Value", finalAddress);
                        CompiledTag.Add("Extent", Extent.ToString());
                        CompiledTag.Add("Manipulate", "None");
                        CompiledTag.Add("TreatAs", treatAs);
                    }
                    else if (valType == "FLOAT")
                    {
                        finalAddress = "[" + sourceDevice + "." + convAddr + ".REAL]";
                        CompiledTag.Add("Value", finalAddress);
                        CompiledTag.Add("Extent", Extent.ToString());
                        CompiledTag.Add("Manipulate", "None");
                        CompiledTag.Add("TreatAs", "Floating Point");
                    }
                    else
                    {
                        finalAddress = "[" + sourceDevice + "." + convAddr + ".LONG]";
                        CompiledTag.Add("Value", finalAddress);
                        CompiledTag.Add("Extent", 0.ToString());
                        CompiledTag.Add("Manipulate", "None");
                        CompiledTag.Add("TreatAs", "Signed Integer");
                    }
                    CompiledTag.Add("Access", access);
                    CompiledTag.Add("ScaleTo", scaling);
                    CompiledTag.Add("DataMin", dataFrom.ToString());
                    CompiledTag.Add("DataMax", dataTo.ToString());
                    CompiledTag.Add("DispMin", displayFrom.ToString());
                    CompiledTag.Add("DispMax", displayTo.ToString());
                    CompiledTag.Add("Sim", "");
                    CompiledTag.Add("OnWrite", "");
                    CompiledTag.Add("HasSP", "No");
                    CompiledTag.Add("Label", dataLabel);
                    CompiledTag.Add("Desc", dataDescription);
                    CompiledTag.Add("Class", "");
                    CompiledTag.Add("FormType", "Numeric");
                    // minValue and maxValue must be non-null here. The BlockItem constructor sets
                    // them; the value-type constructors do not.
                    CompiledTag.Add("LimitMin", minValue.ToString());
                    CompiledTag.Add("LimitMax", maxValue.ToString());
                    CompiledTag.Add("LimitType", "Automatic");
                    CompiledTag.Add("Format / Radix", this.radix);
                    CompiledTag.Add("Format / Signed", this.signMode);
                    CompiledTag.Add("Format / Before", this.digitsbeforeDP.ToString());
                    CompiledTag.Add("Format / After", this.digitsafterDP.ToString());
                    CompiledTag.Add("Format / Leading", "None");
                    CompiledTag.Add("Format / Group", "No");
                    CompiledTag.Add("Format / Prefix", "");
                    CompiledTag.Add("Format / Units", this.Units);
                    CompiledTag.Add("ColType", "General");
                    CompiledTag.Add("Event1 / Mode", "Disabled");
                    CompiledTag.Add("Event2 / Mode", "Disabled");
                    CompiledTag.Add("Trigger1 / Mode", "Disabled");
                    CompiledTag.Add("Trigger2 / Mode", "Disabled");
                    CompiledTag.Add("QuickPlot / Mode", "Disabled");
                    CompiledTag.Add("Sec / Access", "Default for Object");
                }
                else
                {
                    // Multi-state export uses the same address handling as numeric, but never adds
                    // a .REAL or .LONG suffix.
                    CompiledTag.Add("Name", tagName);


                    if (convAddr.Length > 5)
                    {
                        convAddr = "4" + convAddr.Remove(0, convAddr.Length - 5);

                    }
                    else if (convAddr.Length == 5)
                    { convAddr = "4" + convAddr; }
                    else if (convAddr.Length < 5)
                    {
                        do
                        {
                            convAddr = "0" + convAddr;
                        }
                        while (convAddr.Length < 5);
                        convAddr = "4" + convAddr;
                    }

                    finalAddress = "[" + sourceDevice + "." + convAddr + "]";
                    CompiledTag.Add("Value", finalAddress);
                    CompiledTag.Add("Extent", Extent.ToString());
                    CompiledTag.Add("Manipulate", "None");
                    CompiledTag.Add("TreatAs", treatAs);
                    CompiledTag.Add("Access", access);

                    CompiledTag.Add("ScaleTo", scaling);
                    CompiledTag.Add("DataMin", dataFrom.ToString());
                    CompiledTag.Add("DataMax", dataTo.ToString());
                    CompiledTag.Add("DispMin", displayFrom.ToString());
                    CompiledTag.Add("DispMax", displayTo.ToString());
                    CompiledTag.Add("Sim", "");
                    CompiledTag.Add("OnWrite", "");
                    CompiledTag.Add("HasSP", "No");
                    CompiledTag.Add("Label", dataLabel);
                    CompiledTag.Add("Desc", dataDescription);
                    CompiledTag.Add("Class", "");
                    CompiledTag.Add("FormType", "Multi-State");

                    // Count is the number of states, and each state then adds a Data key and a
                    // Text key. For example, key 2 mapped to {5, Open} adds Format List 2 / Data =
                    // 5 and Format List 2 / Text = Open.
                    CompiledTag.Add("Format / Count", multiStates.Count.ToString());
                    CompiledTag.Add("Format / Limit", Limit);
                    CompiledTag.Add("Format / Default", Multi_State_Default);
                    // MatchType 0 exports Discrete; any other value exports Ranged.
                    if (MatchType == 0)
                    {
                        CompiledTag.Add("Format / Range", "Discrete");
                    }
                    else
                    {
                        CompiledTag.Add("Format / Range", "Ranged");
                    }
                    // Keys follow multiStates' enumeration order. Distinct int keys keep the
                    // generated names unique for Add.
                    foreach (int i in multiStates.Keys)
                    {
                        CompiledTag.Add("Format List " + i + " / Data", multiStates[i][0]);
                        CompiledTag.Add("Format List " + i + " / Text", multiStates[i][1]);
                    }
                    CompiledTag.Add("ColType", "General");
                    CompiledTag.Add("Event1 / Mode", "Disabled");
                    CompiledTag.Add("Event1 / Label", "");
                    CompiledTag.Add("Event1 / Value", "");
                    CompiledTag.Add("Event1 / Enable", "");
                    CompiledTag.Add("Event1 / Trigger", "");
                    CompiledTag.Add("Event1 / Delay", "");
                    CompiledTag.Add("Event1 / OnActive", "");
                    CompiledTag.Add("Event1 / OnAccept", "");
                    CompiledTag.Add("Event2 / Mode", "Disabled");
                    CompiledTag.Add("Trigger1 / Mode", "Disabled");
                    CompiledTag.Add("Trigger2 / Mode", "Disabled");
                    CompiledTag.Add("QuickPlot / Mode", "Disabled");
                    CompiledTag.Add("Sec / Access", "Default for Object");
                }
            }
            else //if its a Bit (1-bit)Tag
            {
                // Bit tags use the same five-digit rule with a 0 prefix, so 12 gives 000012. The
                // export is Two-State with the OnState and OffState texts, and every event and
                // trigger disabled.
                CompiledTag.Add("Name", tagName);
                if (convAddr.Length > 5)
                {
                    convAddr = "0" + convAddr.Remove(0, convAddr.Length - 5);

                }
                else if (convAddr.Length == 5)
                { convAddr = "0" + convAddr; }
                else if (convAddr.Length < 5)
                {
                    do
                    {
                        convAddr = "0" + convAddr;
                    }
                    while (convAddr.Length < 5);
                    convAddr = "0" + convAddr;
                }
                finalAddress = "[" + sourceDevice + "." + convAddr + "]";
                CompiledTag.Add("Value", finalAddress);
                CompiledTag.Add("Extent", Extent.ToString());
                CompiledTag.Add("Manipulate", "None");
                CompiledTag.Add("Access", access);

                CompiledTag.Add("Sim", "");
                CompiledTag.Add("OnWrite", "");
                CompiledTag.Add("HasSP", "No");
                CompiledTag.Add("Label", dataLabel);
                CompiledTag.Add("Desc", dataDescription);
                CompiledTag.Add("Class", "");
                CompiledTag.Add("FormType", "Two-State");

                CompiledTag.Add("Format / On", OnState);
                CompiledTag.Add("Format / Off", OffState);
                CompiledTag.Add("ColType", "Two-State");
                CompiledTag.Add("Color / On", "Lime on Black");
                CompiledTag.Add("Color / Off", "Red on Black");

                CompiledTag.Add("Event1 / Mode", "Disabled");
                CompiledTag.Add("Event1 / Label", "");
                CompiledTag.Add("Event1 / Enable", "");
                CompiledTag.Add("Event1 / Trigger", "");
                CompiledTag.Add("Event1 / Delay", "");
                CompiledTag.Add("Event1 / Accept", "");
                CompiledTag.Add("Event1 / Priority", "");
                CompiledTag.Add("Event1 / Siren", "");
                CompiledTag.Add("Event1 / OnActive", "");
                CompiledTag.Add("Event1 / OnAccept", "");
                CompiledTag.Add("Event1 / OnClear", "");

                CompiledTag.Add("Event2 / Mode", "Disabled");
                CompiledTag.Add("Event2 / Label", "");
                CompiledTag.Add("Event2 / Enable", "");
                CompiledTag.Add("Event2 / Trigger", "");
                CompiledTag.Add("Event2 / Delay", "");
                CompiledTag.Add("Event2 / Accept", "");
                CompiledTag.Add("Event2 / Priority", "");
                CompiledTag.Add("Event2 / Siren", "");
                CompiledTag.Add("Event2 / OnActive", "");
                CompiledTag.Add("Event2 / OnAccept", "");
                CompiledTag.Add("Event2 / OnClear", "");

                CompiledTag.Add("Trigger1 / Mode", "Disabled");
                CompiledTag.Add("Trigger2 / Mode", "Disabled");
                CompiledTag.Add("Sec / Access", "Default for Object");
            }
        }
        public Dictionary<string, string> CompiledTag;
        public Dictionary<string, string> CompiledStringTag;
        /// <summary>
        /// Prepares and compiles an alarm tag. New-style tags (isOldStyle false) get Alm.Set_AH()
        /// and Alm.Rst_AH() as active and clear actions, but only with an FSC manager and a trigger
        /// other than Edge Triggered Event. Old-style tags get empty actions. With FieldEditable,
        /// event 1's label refers to a companion string tag; otherwise both labels come from
        /// eventnamechecks. createCompiledTag runs last on every path.
        /// </summary>
        public void CompileTag()
        {
            if (FieldEditable)
            {
                if (!this.isOldStyle)
                {
                    this.Alarm1Siren = "No";
                    this.Alarm2Siren = "No";
                    // The actions need an FSC manager, so a PCCIV-bound alarm gets empty actions
                    // whatever its trigger.
                    if ((Alarm1Trigger != "Edge Triggered Event")&&(FSCNMtoUse!=null))
                    {
                        this.Alarm1onActive = "Alm.Set_AH()";
                        this.Alarm1onClear = "Alm.Rst_AH()";
                    }
                    else
                    {
                        this.Alarm1onActive = "";
                        this.Alarm1onClear = "";
                    }
                    if ((Alarm2Trigger != "Edge Triggered Event") && (FSCNMtoUse != null))
                    {
                        this.Alarm2onActive = "Alm.Set_AH()";
                        this.Alarm2onClear = "Alm.Rst_AH()";
                    }
                    else
                    {
                        this.Alarm2onActive = "";
                        this.Alarm2onClear = "";
                    }
                }
                else
                {
                    this.Alarm1Siren = "Yes";
                    this.Alarm2Siren = "Yes";
                    this.Alarm1onActive = "";
                    this.Alarm1onClear = "";
                    this.Alarm2onActive = "";
                    this.Alarm2onClear = "";
                }


                // Must run before createCompiledTag. It sets Alarm1EventName to =name_S, which
                // becomes Event1 / Label, so AlarmName HiTemp gives =HiTemp_S. It also replaces
                // CompiledStringTag.
                createCompiledStringTagAlarm1();
                Alarm2EventName = eventnamechecks(2);
                createCompiledTag();
            }
            else
            {
                // Without FieldEditable, no companion string tag is built and both event labels
                // are plain text from eventnamechecks.
                if (this.isOldStyle)
                {
                    this.Alarm1Siren = "Yes";
                    this.Alarm2Siren = "Yes";
                    this.Alarm1onActive = "";
                    this.Alarm1onClear = "";
                    this.Alarm2onActive = "";
                    this.Alarm2onClear = "";
                    Alarm1EventName = eventnamechecks(1);
                    Alarm2EventName = eventnamechecks(2);
                    createCompiledTag();
                }
                else
                {
                    this.Alarm1Siren = "No";
                    this.Alarm2Siren = "No";
                    if ((Alarm1Trigger != "Edge Triggered Event") && (FSCNMtoUse != null))
                    {
                        this.Alarm1onActive = "Alm.Set_AH()";
                        this.Alarm1onClear = "Alm.Rst_AH()";
                    }
                    else
                    {
                        this.Alarm1onActive = "";
                        this.Alarm1onClear = "";
                    }
                    if ((Alarm2Trigger != "Edge Triggered Event") && (FSCNMtoUse != null))
                    {
                        this.Alarm2onActive = "Alm.Set_AH()";
                        this.Alarm2onClear = "Alm.Rst_AH()";
                    }
                    else
                    {
                        this.Alarm2onActive = "";
                        this.Alarm2onClear = "";
                    }
                    Alarm1EventName = eventnamechecks(1);
                    Alarm2EventName = eventnamechecks(2);
                    createCompiledTag();
                }
                
                
            }

        }
        /// <summary>
        /// Builds an event label from dataLabel plus a space and the lowercase onState or offState.
        /// The state is added only when the mode is Active On or Active Off and the trigger is one
        /// of the three listed. For example, Pump with Active Off, Edge Triggered Alarm and
        /// offState Off gives Pump Off. Any other mode or trigger, or a which other than 1 or 2,
        /// returns dataLabel unchanged.
        /// </summary>
        public string eventnamechecks(int which)
        {
            string retVal = dataLabel;

            if (which == 1)
            {
                switch (Alarm1EventMode)
                {
                    case "Active On":
                        switch (Alarm1Trigger)
                        {
                            case "Level Triggered Alarm":
                                retVal += " " + onState;
                                break;
                            case "Edge Triggered Alarm":
                                retVal += " " + onState;
                                break;
                            case "Edge Triggered Event":
                                retVal += " " + onState;
                                break;
                        }
                        break;
                    case "Active Off":
                        switch (Alarm1Trigger)
                        {
                            case "Level Triggered Alarm":
                                retVal += " " + offState;
                                break;
                            case "Edge Triggered Alarm":
                                retVal += " " + offState;
                                break;
                            case "Edge Triggered Event":
                                retVal += " " + offState;
                                break;
                        }
                        break;
                }
            }
            if (which == 2)
            {
                switch (Alarm2EventMode)
                {
                    case "Active On":
                        switch (Alarm2Trigger)
                        {
                            case "Level Triggered Alarm":
                                retVal += " " + onState;
                                break;
                            case "Edge Triggered Alarm":
                                retVal += " " + onState;
                                break;
                            case "Edge Triggered Event":
                                retVal += " " + onState;
                                break;
                        }
                        break;
                    case "Active Off":
                        switch (Alarm2Trigger)
                        {
                            case "Level Triggered Alarm":
                                retVal += " " + offState;
                                break;
                            case "Edge Triggered Alarm":
                                retVal += " " + offState;
                                break;
                            case "Edge Triggered Event":
                                retVal += " " + offState;
                                break;
                        }
                        break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Builds CompiledTag for an alarm tag as a Two-State bit export carrying both events'
        /// settings. The device comes from the canvas TargetController, not from which manager is
        /// set. PCCIV uses the first node's device name and FSC uses FSC; any other target keeps
        /// the earlier sourceDevice.
        /// </summary>
        public void createCompiledTag()
        {

            DesignerCanvas cnvs = (DesignerCanvas)TagBlock.Parent;
            if (cnvs.canVMod.TargetController == ControllerType.PCCIV)
            {
                this.sourceDevice = NMtoUse.Nodes[0].DeviceName;
            }
            if (cnvs.canVMod.TargetController == ControllerType.FSC)
            {
                sourceDevice = "FSC";
            }
            // Recreated on each call so Add does not throw on keys from a previous compile.
            CompiledTag = new Dictionary<string, string>();
            string convAddr = sourceAddress;
            // Same five-digit rule as bit data tags with a 0 prefix, so 7 gives 000007.
            if (convAddr.Length > 5)
            {
                convAddr = "0" + convAddr.Remove(0, convAddr.Length - 5);

            }
            else if (convAddr.Length == 5)
            { convAddr = "0" + convAddr; }
            else if (convAddr.Length < 5)
            {
                do
                {
                    convAddr = "0" + convAddr;
                }
                while (convAddr.Length < 5);
                convAddr = "0" + convAddr;
            }
            // The tag is named by AlarmName, which reads the same field as DisplayName.
            CompiledTag.Add("Name", AlarmName);
            string finalAddress = "[" + sourceDevice + "." + convAddr + "]";
            CompiledTag.Add("Value", finalAddress);
            CompiledTag.Add("Extent", Extent.ToString());

            CompiledTag.Add("Manipulate", "None");
            CompiledTag.Add("Access", access);

            CompiledTag.Add("Sim", "");
            CompiledTag.Add("OnWrite", "");
            CompiledTag.Add("HasSP", "No");
            CompiledTag.Add("Label", dataLabel);
            CompiledTag.Add("Desc", dataDescription);
            CompiledTag.Add("Class", "");
            CompiledTag.Add("FormType", "Two-State");
            CompiledTag.Add("Format / On", this.onState);
            CompiledTag.Add("Format / Off", this.offState);

            CompiledTag.Add("ColType", "Two-State");
            CompiledTag.Add("Color/On", "Lime on Black");
            CompiledTag.Add("Color/Off", "Red on Black");
            // Event settings pass through as set. Only Delay 0, Priority 1 and an empty OnAccept
            // are fixed.
            CompiledTag.Add("Event1 / Mode", Alarm1EventMode);
            CompiledTag.Add("Event1 / Label", Alarm1EventName);
            CompiledTag.Add("Event1 / Enable", Alarm1Enable);
            CompiledTag.Add("Event1 / Trigger", Alarm1Trigger);
            CompiledTag.Add("Event1 / Delay", "0");
            CompiledTag.Add("Event1 / Accept", Alarm1Accept);
            CompiledTag.Add("Event1 / Priority", "1");
            CompiledTag.Add("Event1 / Siren", this.Alarm1Siren);
            CompiledTag.Add("Event1 / OnActive", Alarm1onActive);
            CompiledTag.Add("Event1 / OnAccept", "");
            CompiledTag.Add("Event1 / OnClear", Alarm1onClear);

            CompiledTag.Add("Event2 / Mode", Alarm2EventMode);
            CompiledTag.Add("Event2 / Label", Alarm2EventName);
            CompiledTag.Add("Event2 / Enable", Alarm2Enable);
            CompiledTag.Add("Event2 / Trigger", Alarm2Trigger);
            CompiledTag.Add("Event2 / Delay", "0");
            CompiledTag.Add("Event2 / Accept", Alarm2Accept);
            CompiledTag.Add("Event2 / Priority", "1");
            CompiledTag.Add("Event2 / Siren", this.Alarm2Siren);
            CompiledTag.Add("Event2 / OnActive", Alarm2onActive);
            CompiledTag.Add("Event2 / OnAccept", "");
            CompiledTag.Add("Event2 / OnClear", Alarm2onClear);

            CompiledTag.Add("Trigger1 / Mode", "Disabled");
            CompiledTag.Add("Trigger2 / Mode", "Disabled");
            CompiledTag.Add("Sec / Access", "Default for Object");
        }
        /// <summary>
        /// Builds the non-retentive companion tag named AlarmName plus _S, then sets
        /// Alarm1EventName to that name with a leading =.
        /// </summary>
        public void createCompiledStringTagAlarm1()
        {
            CompiledStringTag = new Dictionary<string, string>();
            CompiledStringTag.Add("Name", AlarmName + "_S");
            CompiledStringTag.Add("Value", "");
            CompiledStringTag.Add("Extent", "0");

            CompiledStringTag.Add("Persist", "Non-Retentive");

            CompiledStringTag.Add("Sim", "");
            CompiledStringTag.Add("OnWrite", "");
            CompiledStringTag.Add("Label", dataLabel + " Alarm");
            CompiledStringTag.Add("Desc", "");
            CompiledStringTag.Add("Class", "");
            CompiledStringTag.Add("FormType", "General");

            CompiledStringTag.Add("ColType", "Fixed");
            CompiledStringTag.Add("Color / Color", "White on Black");
            CompiledStringTag.Add("Sec / Access", "Default for Object");

            Alarm1EventName = "=" + AlarmName + "_S";
        }
        /// <summary>
        /// String-format variant of the companion tag, for event 2, with a length of 40. It shares
        /// the _S name and the CompiledStringTag field with the event 1 version, so whichever runs
        /// last is the one kept.
        /// </summary>
        public void createCompiledStringTagAlarm2()
        {
            CompiledStringTag = new Dictionary<string, string>();
            CompiledStringTag.Add("Name", AlarmName + "_S");
            CompiledStringTag.Add("Value", "actualstring,swapout");
            CompiledStringTag.Add("Extent", "");

            CompiledStringTag.Add("Persist", "");

            CompiledStringTag.Add("Sim", "");
            CompiledStringTag.Add("OnWrite", "");
            CompiledStringTag.Add("Label", dataLabel + " Alarm");
            CompiledStringTag.Add("Desc", "");
            CompiledStringTag.Add("Class", "");
            CompiledStringTag.Add("FormType", "String");
            CompiledStringTag.Add("Format / Template", "");
            CompiledStringTag.Add("Format / Length", "40");

            CompiledStringTag.Add("ColType", "Fixed");
            CompiledStringTag.Add("Sec / Access", "Default for Object");

            Alarm2EventName = "=" + AlarmName + "_S";
        }
    }
}
