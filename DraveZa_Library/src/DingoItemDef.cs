/*
 * Loads block definitions from XML files in an ItemDefs folder beside the application, one
 * DingoItemDef per file, into the static AvailableDefs list. Each file is named dingodef, then a
 * version number, then A. Each instance walks the top-level elements of its file and dispatches
 * them: ReleaseName sets the release text, GlobalLimits sets the product code, Enumeration builds
 * enum groups, and Block builds a Block. A Block's BlockItem children become numbered inputs and
 * outputs before the block is stored through PutBlockItem. Enumerations are stored by group name
 * and by identifier, while block items only record enum group names.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace DraveZa_Library
{
    public class DingoItemDef : DingoItemSet
    {
        /// <summary>
        /// Filled by LoadDingoDefs before AvailableDefs is first read. An error there, such as a
        /// missing ItemDefs folder or a non-numeric version in a file name, surfaces as
        /// TypeInitializationException.
        /// </summary>
        public static List<DingoItemDef> AvailableDefs = LoadDingoDefs();

        int DefVersion = 0;
        public int Version
        {
            get
            {
                return DefVersion;
            }
        }
        /// <summary>
        /// Set from the ReleaseName element; stays empty when the file has none.
        /// </summary>
        public string VersionString = "";
        public string ReleaseName
        {
            get
            {
                return VersionString;
            }
        }

        /// <summary>
        /// The file name pattern is this prefix, a version number, then the letter A; the same
        /// parts build the path in the constructor.
        /// </summary>
        const string _sItemDefPrefix = "dingodef";
        const string _sItemDefFolder = "ItemDefs";
        /// <summary>
        /// Creates one definition per version found by GetAvailableDingoVersions, in directory
        /// listing order. Int16.Parse throws for version text that is not a number in the Int16
        /// range.
        /// </summary>
        static List<DingoItemDef> LoadDingoDefs()
        {
            List<DingoItemDef> dlist = new List<DingoItemDef>();

            List<string> vers = GetAvailableDingoVersions();
            foreach (string name in vers)
            {
                dlist.Add(new DingoItemDef(Int16.Parse(name)));
            }

            return dlist;
        }

        /// <summary>
        /// Returns the first loaded definition with that version, or null when none was loaded.
        /// </summary>
        public static DingoItemDef GetItemDef(int ver)
        {
            foreach (DingoItemDef def in AvailableDefs)
            {
                if (def.Version == ver)
                    return def;
            }
            return null;
        }

        /// <summary>
        /// Rescans the ItemDefs folder so files added or changed since startup are picked up.
        /// Instances already handed out keep their old data.
        /// </summary>
        public static void clearItemDefs()
        {
            AvailableDefs = new List<DingoItemDef>();
            AvailableDefs = LoadDingoDefs();
        }

        /// <summary>
        /// Lists the folder and keeps names that start with dingodef and end in A, returning the
        /// text between. For example, dingodef12A gives Substring(8, 11 - 1 - 8), which is 12. Only
        /// the file name is checked, and the order follows Directory.GetFiles, which throws
        /// DirectoryNotFoundException when ItemDefs is missing.
        /// </summary>
        static List<string> GetAvailableDingoVersions()
        {
            List<string> dlist = new List<string>();

            string AppPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string[] filenames = Directory.GetFiles(string.Format("{0}\\{1}", AppPath, _sItemDefFolder));
            foreach (string file in filenames)
            {
                string fileName = Path.GetFileName(file);
                if (fileName.StartsWith(_sItemDefPrefix) && fileName.EndsWith("A"))
                {
                    string versionString = fileName.Substring(_sItemDefPrefix.Length, fileName.Length - 1 - _sItemDefPrefix.Length);
                    dlist.Add(versionString);
                }
            }
            return dlist;

        }

        string m_sFileA = "";
        XPathDocument m_xmlDocA = null;
        XPathNavigator m_navA = null;

        /// <summary>
        /// EnumGroupMap is keyed by group id and EnumIdentifierMap by DingoEnum.Identifier, so
        /// identifier lookups need the e-prefixed form.
        /// </summary>
        Dictionary<string, DingoEnumGroup> EnumGroupMap = new Dictionary<string, DingoEnumGroup>();
        Dictionary<string, DingoEnum> EnumIdentifierMap = new Dictionary<string, DingoEnum>();

        Common m_common = null;
        /// <summary>
        /// Only LoadDingoDefs creates instances. The path is built without the trailing A, which
        /// LoadItemDefFile appends. Version is stored before loading, so it is set even when the
        /// file is absent.
        /// </summary>
        private DingoItemDef(int Version)
        {
            m_common = new Common();
            string sFileNoExt = Path.GetDirectoryName(System.AppDomain.CurrentDomain.BaseDirectory) + $"\\{_sItemDefFolder}\\{_sItemDefPrefix}{Version}";

            DefVersion = Version;
            LoadItemDefFile(sFileNoExt);

        }

        /// <summary>
        /// A missing file is skipped silently, leaving a definition with its version but no blocks,
        /// enums or release name.
        /// </summary>
        void LoadItemDefFile(string ItemDefFileName)
        {
            m_sFileA = ItemDefFileName + "A";
            if (File.Exists(m_sFileA)){
                XmlDocument doc = new XmlDocument();
                doc.Load(m_sFileA);
                m_xmlDocA = new XPathDocument(m_sFileA);
                m_navA = m_xmlDocA.CreateNavigator();
                // Moves from the document root to its first child, normally the top element, whose
                // children IterateA walks.
                m_navA.MoveToFirstChild();
                IterateA();
            }
        }

        /// <summary>
        /// Steps into the current element's children and handles each sibling element by name;
        /// other names and non-element nodes are ignored. Each handler receives a Clone so that its
        /// own moves leave m_navA where MoveToNext expects it.
        /// </summary>
        void IterateA()
        {
            
            m_navA.MoveToFirstChild();
            do
            {
                if (m_navA.NodeType == XPathNodeType.Element)
                {
                    switch (m_navA.LocalName)
                    {
                        case "ReleaseName":
                            ProcessReleaseName(m_navA.Clone());
                            break;
                        case "GlobalLimits":
                            ProcessGlobalLimit(m_navA.Clone());
                            break;
                        case "Enumeration":
                            ProcessEnumeration(m_navA.Clone());
                            break;
                        case "Block":
                            ProcessBlockItem(m_navA.Clone());
                            break;
                    }
                }
            } while (m_navA.MoveToNext());
        }

        /// <summary>
        /// Requires a text child: SelectSingleNode returns null for an empty element, and .Value
        /// then throws NullReferenceException. The text is trimmed of the characters in
        /// m_common.whiteSpace.
        /// </summary>
        void ProcessReleaseName(XPathNavigator InfoNav)
        {
            VersionString = InfoNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
        }

        /// <summary>
        /// Reads the id attribute before moving into the children, since after MoveToFirstChild the
        /// navigator is no longer on the element. The last Value child wins. Only the PRODUCT_CODE
        /// id is acted on, and it needs a Value, because sValue.Length throws on null.
        /// </summary>
        public void ProcessGlobalLimit(XPathNavigator ItemNav)
        {
            string attributeId = ItemNav.GetAttribute("id", "");
            string sValue = null;
            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "Value":
                            sValue = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());
                
            // Values longer than three characters are taken as hex behind a two-character prefix:
            // 0x1A2B becomes 1A2B, which is 6699. Shorter values such as 42 parse as decimal.
            // PRODUCT_CODE_HEX keeps the raw text either way.
            if(attributeId == "PRODUCT_CODE")
            {
                if(sValue.Length > 3)
                {
                    UInt16 code = Convert.ToUInt16(sValue.Remove(0,2), 16);
                    this.PRODUCT_CODE = code;
                    PRODUCT_CODE_HEX = sValue;
                }
                else
                {
                    PRODUCT_CODE = Convert.ToInt16(sValue);
                    PRODUCT_CODE_HEX = sValue;
                }
            }
        }

   
        

        /// <summary>
        /// Builds one group from the element's id and its Enum children in document order, so
        /// values are 0, 1, 2 as they appear. An Enum with no text gets an empty description, which
        /// DisplayName returns as is rather than falling back to the name.
        /// </summary>
        void ProcessEnumeration(XPathNavigator EnumNav)
        {
            string groupName = EnumNav.GetAttribute("id", "");
            DingoEnumGroup group = new DingoEnumGroup(groupName);
            XPathNodeIterator iter = EnumNav.Select("./Enum");
            while (iter.MoveNext())
            {
                string id = iter.Current.GetAttribute("id", "");
                string description;
                try
                {
                    description = iter.Current.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                }
                catch
                {
                    description = "";
                }

                group.AppendEnum(id, description);
            }

            AddEnumGroup(group);
        }

        /// <summary>
        /// A group whose id is already in the map replaces the old one. Identifiers are overwritten
        /// only where they coincide, so the old group's other enums stay reachable by identifier.
        /// </summary>
        public void AddEnumGroup(DingoEnumGroup group)
        {
            EnumGroupMap[group.GroupName] = group;
            foreach (DingoEnum _enum in group.Enums)
            {
                EnumIdentifierMap[_enum.Identifier] = _enum;
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown identifier rather than
        /// returning null.
        /// </summary>
        public DingoEnum GetEnumByIdentifier(string id)
        {
            return EnumIdentifierMap[id];
        }
        public DingoEnumGroup GetEnumGroup(string name)
        {
            return EnumGroupMap[name];
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown group but returns null for an unknown name in
        /// a known group.
        /// </summary>
        public DingoEnum GetEnum(string GroupName, string Name)
        {
            return EnumGroupMap[GroupName].GetEnum(Name);
        }

        /// <summary>
        /// Reads one BlockItem element's children into locals, then builds the BlockItem after the
        /// loop. Child order therefore doesn't matter, and a repeated child keeps its last value,
        /// except EnumType, which accumulates. Most cases need a text child and throw
        /// NullReferenceException without one; DisplayLabel and ShortName fall back to empty.
        /// </summary>
        BlockItem ProcessBlockItemItem(XPathNavigator ItemNav)
        {
            string DisplayName = "";
            string Description = "";
            string ShortName = "";
            string DisplayLabel = "";
            UInt16 itemid = 0;
            string InternalType = "";
            string InOrOut = "";

            string Min = "";
            string Max = "";
            // Default and InternalDecPt start at 0, so those children are optional; Min and Max
            // start empty.
            string Default = "0";
            string InternalDecPt = "0";

            bool ROIfNotInSM = false;
            UInt16 legacyParamID = 0;
            UInt16 legacyInputID = 0;

            // These start empty, and Convert.ToUInt16 throws FormatException on empty text.
            // TagReadDivisor, TagWriteMultiplier, DefaultTagDecPt and DisplayDecPt must therefore
            // be present with numbers; DefaultTagType need not be.
            string DefaultTagType = "";
            string DefaultTagDecPt = "";
            string DisplayDecPt = "";
            string TagReadDivisor = "";
            string TagWriteMultiplier = "";

            bool Retentive = false;
            bool RetentiveOverridable = false;
            bool ReadOnly = false;
            bool Restricted = false;
            bool Private = false;
            string PasswordLevel = "";

            bool Hidden = false;
            bool Tagable = false;
            bool EditableOnline = false;
            bool Forceable = false;

            List<string> EnumTypeName = new List<string>();
            bool DisplayInBlock = false;

            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "DisplayName":
                            DisplayName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "DisplayLabel":
                            if(ItemNav.SelectSingleNode("./text()") != null)
                                DisplayLabel = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            else
                                DisplayLabel = "";
                            break;
                        case "Description":
                            Description = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "ShortName":
                            if(ItemNav.SelectSingleNode("./text()") != null)
                                ShortName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            else
                                ShortName = "";
                            break;
                        // Compared as a number, so 1 or 01 sets it, and non-numeric text throws.
                        // The other flags compare the text to 1 exactly.
                        case "ROIfNotInSM":
                            if (Convert.ToUInt16(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace)) == 1)
                                ROIfNotInSM = true;
                                break;
                        case "ItemID":
                            itemid = Convert.ToUInt16(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "LegacyParameterID":
                            legacyParamID = Convert.ToUInt16(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "LegacyInputID":
                            legacyInputID = Convert.ToUInt16(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "InternalType":
                            InternalType = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "DefaultTagType":
                            DefaultTagType = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "InOrOut":
                            InOrOut = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Min":
                            Min = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Max":
                            Max = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Default":
                            Default = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "InternalDecPt":
                            InternalDecPt = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "DefaultTagDecPt":
                            DefaultTagDecPt = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "DisplayDecPt":
                            DisplayDecPt = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "TagReadDivisor":
                            TagReadDivisor = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "TagWriteMultiplier":
                            TagWriteMultiplier = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Retentive":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                Retentive = true;
                            break;
                        case "RetentiveOverridable":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                RetentiveOverridable = true;
                            break;
                        case "ReadOnly":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                ReadOnly = true;
                            break;
                        case "Restricted":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                Restricted = true;
                            break;
                        case "Private":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                Private = true;
                            break;
                        case "PasswordLevel":
                            PasswordLevel = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Hidden":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                Hidden = true;
                            break;
                        case "Tagable":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                Tagable = true;
                            break;
                        case "EditableOnline":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                EditableOnline = true;
                            break;
                        case "Forceable":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                                Forceable = true;
                            break;
                        // May repeat; each EnumType adds one group name, kept in document order.
                        case "EnumType":
                            EnumTypeName.Add(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        // Only the exact text True sets this; true or 1 leave it false.
                        case "DisplayInBlock":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "True")
                                DisplayInBlock = true;
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());

                BlockItem rval = null;



                // Min and Max are passed both as written and with any limits macro name replaced
                // by its number, such as SHRT_MAX becoming 32767.
                rval = new BlockItem(Default, Min, processMINMax(Min), Max, processMINMax(Max), InternalType);
                // Name joins ItemID and ShortName, so ItemID 5 and ShortName SP give 5:SP; a
                // missing ItemID gives 0. This is the name GetInputItem and GetOutputItem match
                // on.
                rval.Name = itemid.ToString() + ":" + ShortName;

                rval.DisplayName = DisplayName;
                rval.Description = Description;

                rval.shortName = ShortName;
                rval.DisplayLabel = DisplayLabel;
                rval.itemID = itemid;

                rval.LegacyInputID = legacyInputID;
                rval.LegacyParamID = legacyParamID;
                rval.ROIfNotInSM = ROIfNotInSM;

                rval.InternalType = InternalType;
                rval.DefaultTagType = DefaultTagType;
                rval.TagReadDivisor = Convert.ToUInt16(TagReadDivisor);
                rval.TagWriteMultiplier = Convert.ToUInt16(TagWriteMultiplier);

                rval.InorOut = InOrOut;

                rval.InternalDecPt = Convert.ToUInt16(InternalDecPt);
                rval.DefaultTagDecPt = Convert.ToUInt16(DefaultTagDecPt);
                rval.DisplayDecPt = Convert.ToUInt16(DisplayDecPt);

                rval.Retentive = Retentive;
                rval.RetentiveOverridable = RetentiveOverridable;
                rval.ReadOnly = ReadOnly;
                rval.Restricted = Restricted;
                rval.Private = Private;
                rval.PasswordLevel = PasswordLevel;

                rval.Hidden = Hidden;
                rval.Tagable = Tagable;
                rval.EditableOnline = EditableOnline;
                rval.Forceable = Forceable;
                rval.displayInBlock = DisplayInBlock;

            foreach (string enumGroupName in EnumTypeName)
            {
                rval.EnumGroupName.Add(enumGroupName);
            }

                return rval;           
        }

        /// <summary>
        /// Translates a C limits.h macro name into its value as decimal text; any other text,
        /// including plain numbers, comes back unchanged. UINT_MAX and ULONG_MAX both give
        /// 4294967295, and LONG_MIN and LONG_MAX use 32-bit limits.
        /// </summary>
        private string processMINMax(string minMax)
        {
            string rval = minMax;
            switch (rval)
            {
                case "SHRT_MIN":
                    rval = Int16.MinValue.ToString();
                    break;
                case "SHRT_MAX":
                    rval = Int16.MaxValue.ToString();
                    break;
                case "UINT_MAX":
                    rval = UInt32.MaxValue.ToString();
                    break;
                case "LONG_MIN":
                    rval = Int32.MinValue.ToString();
                    break;
                case "LONG_MAX":
                    rval = Int32.MaxValue.ToString();
                    break;
                case "CHAR_BIT":
                    rval = "8";
                    break;
                case "CHAR_MIN":
                    rval = "-128";
                    break;
                case "CHAR_MAX":
                    rval = "127";
                    break;
                case "USHRT_MAX":
                    rval = UInt16.MaxValue.ToString();
                    break;
                case "ULONG_MAX":
                    rval = UInt32.MaxValue.ToString();
                    break;
                case "SCHAR_MIN":
                    rval = "-128";
                    break;
                case "SCHAR_MAX":
                    rval = "127";
                    break;
                case "INT_MIN":
                    rval = Int32.MinValue.ToString();
                    break;
                case "INT_MAX":
                    rval = Int32.MaxValue.ToString();
                    break;
                case "LLONG_MIN":
                    rval = Int64.MinValue.ToString();
                    break;
                case "LLONG_MAX":
                    rval = Int64.MaxValue.ToString();
                    break;
                case "ULLONG_MAX":
                    rval = UInt64.MaxValue.ToString();
                    break;
            }
            return rval;
        }

        /// <summary>
        /// Maps only three numbers back to macro names: -32768 to SHRT_MIN, 32767 to SHRT_MAX and
        /// 65535 to USHRT_MAX. Anything else, such as a value produced from INT_MAX, is returned as
        /// given. Each check sees the result of the one before, and once a value is replaced it is
        /// no longer numeric, so later checks can't match it.
        /// </summary>
        public string revertMINMax(string minMax)
        {
            string rval = minMax;
            if (rval == Int16.MinValue.ToString())
            {
                rval = "SHRT_MIN";
            }

            if (rval == Int16.MaxValue.ToString())
            {
                rval = "SHRT_MAX";
            }
            if (rval == UInt16.MaxValue.ToString())
            { 
                rval = "USHRT_MAX";
            }
            return rval;
        }



            /// <summary>
            /// Builds a Block from one Block element. Scalar children fill locals, and each
            /// BlockItem child is parsed by ProcessBlockItemItem and sorted by its InOrOut text.
            /// After the loop the block's fields are set, its items numbered and added, and the
            /// block stored under its id attribute, replacing any earlier block with that id.
            /// </summary>
            void ProcessBlockItem(XPathNavigator ItemNav)
        {
            string FunctionName = ItemNav.GetAttribute("id", "");
            string LegacyController = "";
            string DisplayName = "";
            string Description = "";
            string SecurityLevel = "";
            UInt16 FunctionNumber = 0;
            UInt16 LegacyNumber = 0;
            byte BlockVersion = 0;
            string VersionConverterFunction = "";
            string RulesFunction = "";
            UInt16 NumItems = 0;
            bool SingleUse = false;
            List<BlockItem> newInputs = new List<BlockItem>();
            List<BlockItem> newOutputs = new List<BlockItem>();

            Block newBlock = new Block();

            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "LegacyController":
                            LegacyController = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "DisplayName":
                            DisplayName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityLevel":
                            SecurityLevel = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Description":
                            Description = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "BlockItem":
                            BlockItem newBlockItem = ProcessBlockItemItem(ItemNav.Clone());
                            // Only the exact text Input makes an input; any other value, including
                            // a missing InOrOut, files the item as an output.
                            if (newBlockItem.InorOut == "Input")
                            {
                                newInputs.Add(newBlockItem);
                            }
                            else
                            {
                                newOutputs.Add(newBlockItem);
                            }
                            break;
                        case "FunctionNumber":
                            FunctionNumber = Convert.ToUInt16(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "LegacyFunctionNumber":
                            LegacyNumber = Convert.ToUInt16(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "Version":
                            // Parsed as a byte, so the version must be from 0 to 255.
                            BlockVersion = Convert.ToByte(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "VersionConverterFunction":
                            VersionConverterFunction = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "RulesFunction":
                            RulesFunction = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "NumItems":
                            NumItems = Convert.ToUInt16(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "SingleUse":
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "1")
                            {
                                SingleUse = true;
                            }
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());

            newBlock.LegacyController = LegacyController;
            newBlock.Name = FunctionName;
            newBlock.FunctionNumber = FunctionNumber;
            newBlock.LegacyFunctionNumber = LegacyNumber;
            newBlock.PasswordLevel = SecurityLevel;
            newBlock.Description = Description;
            newBlock.DisplayName = DisplayName;
            newBlock.BlockVersion = BlockVersion;
            // The & is prepended even when the element is missing, giving just &.
            newBlock.VersionConverterFunction =  "&" + VersionConverterFunction;
            newBlock.RulesFunction = "&" + RulesFunction;
            newBlock.NumItems = NumItems;
            newBlock.SingleUse = SingleUse;

            // Inputs are numbered 0, 1, 2 in document order, and retentive inputs also get a
            // parameterNumber that counts only retentive ones. For inputs that are retentive,
            // plain and retentive, this gives inputNumber 0, 1, 2, with parameterNumber 0 on the
            // first and 1 on the third; the second gets none here.
            int inputNumber = 0;
            int paramNumber = 0;
            int outputNumber = 0;
     
            foreach (BlockItem input in newInputs)
            {
                // Only inputs get newOwner set here; outputs are left without it.
                input.newOwner = newBlock;
                if(input.Retentive == true)
                {
                    input.parameterNumber = paramNumber;
                    paramNumber++;
                    input.inputNumber = inputNumber;
                    inputNumber++;
                }
                else
                {
                    input.inputNumber = inputNumber;
                    inputNumber++;

                }

                newBlock.addInput(input);
            }

            // Outputs are numbered separately from inputs, starting again at 0.
            foreach(BlockItem output in newOutputs)
            {
                output.outputNumber = outputNumber;
                outputNumber++;
                newBlock.addOutput(output);
            }



            PutBlockItem(newBlock);

        }
    }
}
