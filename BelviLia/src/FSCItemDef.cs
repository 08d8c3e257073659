/*
 * Loads one firmware item definition for each XML file in the ItemDefs folder beside the
 * executable, and exposes it as a catalogue of global limits, enumeration groups, block inputs,
 * block outputs, blocks and conversion functions. When the type is initialized, it scans the
 * folder, turns each matching file name into a version number and builds one definition per
 * version. It also loads the firmware compatibility table when that table's file is present. Each
 * constructor opens its file, and IterateA walks the top-level elements in document order, handing
 * each to a Process method that fills inherited limit properties or stores items through the base
 * set. Blocks resolve their input and output names while they are being read, so they can only use
 * items that appear earlier in the document.
 */
using System;
using System.Xml.XPath;
using System.IO;
using System.Xml.Schema;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Markup;
using System.Text.RegularExpressions;


namespace BelviLia
{
	public class FSCItemDef : FSCItemSet
	{
		private XPathDocument m_xmlDocA;
		private XPathNavigator m_navA;
		private Dictionary<String, FSCItemGroup> m_groupMap   = new Dictionary<string, FSCItemGroup>();
        private Dictionary<String, FSCItemGroup> m_hisgroupMap = new Dictionary<string,FSCItemGroup>();
		List<String> groupRoots = new List<String>();
        List<String> hisgroupRoots = new List<String>();
        List<String> histories = new List<String>();
        Common m_common; // To trim whiteSpaces
		private string m_sFileA = "";
		private string FSCPassword;
		private int DefVersion;
		private string VersionString;
		/// <summary>
		/// Maps the version attribute of each Conversion element to its ConversionFunc texts, in
		/// document order; the int version is stored as a double key, so look it up with the same
		/// whole number.
		/// </summary>
		public Dictionary<double, List<string>> ConversionFuncs = new Dictionary<double, List<string>>();
		/// <summary>
		/// Enumeration groups by name, filled only through AddEnumGroup.
		/// </summary>
		private Dictionary<string, FSCEnumGroup> EnumGroupMap = new Dictionary<string, FSCEnumGroup>();
		/// <summary>
		/// Enum entries by identifier across all groups, for lookups that do not know which group
		/// an identifier belongs to.
		/// </summary>
		private Dictionary<string, FSCEnum> EnumIdentifierMap = new Dictionary<string, FSCEnum>();

		private const string _sItemDefPrefix = "fscdef"; //Prefix of file name containing FSCItemDefinition
		private const string _sItemDefFolder = "ItemDefs"; //Folder containing item defs
        /// <summary>
        /// Filled during type initialization by scanning the disk, so a failure there (a missing
        /// folder, non-numeric version text, malformed XML) surfaces as a
        /// TypeInitializationException on first use of the class. The two constants above are
        /// compile-time values, so they are ready when this initializer runs.
        /// </summary>
        public static List<FSCItemDef> AvailableDefs = LoadFSCDefs();

        #region Static Methods
        /// <summary>
        /// Creates a list of available static FSC definitions
        /// </summary>
        /// <returns></returns>
        private static List<FSCItemDef> LoadFSCDefs()
        {
            List<String> Versions = GetAvailableFSCVersions();

            List<FSCItemDef> AvailableDefs = new List<FSCItemDef>();

            foreach (var Version in Versions)
            {
                // Each version string comes from a file name such as fscdef12A, which gives "12".
                // short.Parse throws on non-numeric text, and the result widens to the Int32
                // constructor parameter.
                AvailableDefs.Add(new FSCItemDef(short.Parse(Version)));
            }

            return AvailableDefs;
        }

        /// <summary>
        /// Returns the item definition for a specific FSC version number,
        /// or null if it isn't available
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public static FSCItemDef GetItemDef(int ver)
        {
            // Linear search that returns the first definition whose Version matches, or null after
            // checking every entry.
            foreach(FSCItemDef Def in FSCItemDef.AvailableDefs)
            {
                if (Def.Version == ver)
                    return Def;
            }
            return null;
        }
		
		public static FSCItemDef GetMemAdjustedItemDef(int ver, FSCMemoryMap adjustor)
        {
            // The definition is changed in place rather than duplicated, so every later GetItemDef
            // for this version, and every other holder of the object, sees the adjusted limits.
            var def = GetItemDef(ver);
            // An unknown version returns null before the adjustor is touched; for a known version
            // the adjustor must be non-null.
            if (def == null)
                return null;

            // All the size and count limits that ProcessGlobalLimit reads are overwritten from the
            // memory map, along with its version, the two format fields and tERROR. Firmware,
            // hardware, blockware and product fields keep the values loaded from XML.
            def.MEMORY_MAP_VERSION = adjustor.Version;
            def.RETENTIVE_ANALOG_BYTES = adjustor.RETENTIVE_ANALOG_BYTES;
            def.RETENTIVE_DISCRETE_BYTES = adjustor.RETENTIVE_DISCRETE_BYTES;
            def.VOLATILE_ANALOG_BYTES = adjustor.VOLATILE_ANALOG_BYTES;
            def.VOLATILE_DISCRETE_BYTES = adjustor.VOLATILE_DISCRETE_BYTES;
            def.INPUT_BYTES = adjustor.INPUT_BYTES;
            def.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE = adjustor.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE;
            def.MAX_ANALOG_OUTPUTS = adjustor.MAX_ANALOG_OUTPUTS;
            def.MAX_ANALOG_RETENTIVE = adjustor.MAX_ANALOG_RETENTIVE;
            def.MAX_ANALOG_RETENTIVE_VOLATILE = adjustor.MAX_ANALOG_RETENTIVE_VOLATILE;
            def.MAX_BLOCK_INPUTS = adjustor.MAX_BLOCK_INPUTS;
            def.MAX_BLOCK_RETENTIVE_STORAGE = adjustor.MAX_BLOCK_RETENTIVE_STORAGE;
            def.MAX_BLOCK_STORAGE = adjustor.MAX_BLOCK_STORAGE;
            def.MAX_CHARS_BLOCKWARE_NAME = adjustor.MAX_CHARS_BLOCKWARE_NAME;
            def.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE = adjustor.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE;
            def.MAX_DISCRETE_OUTPUTS = adjustor.MAX_DISCRETE_OUTPUTS;
            def.MAX_DISCRETE_RETENTIVE = adjustor.MAX_DISCRETE_RETENTIVE;
            def.MAX_DISCRETE_RETENTIVE_VOLATILE = adjustor.MAX_DISCRETE_RETENTIVE_VOLATILE;
            def.MAX_MODBUS_COILS = adjustor.MAX_MODBUS_COILS;
            def.MAX_MODBUS_REGISTERS = adjustor.MAX_MODBUS_REGISTERS;
            def.MAX_NUM_BLOCKS = adjustor.MAX_NUM_BLOCKS;
            def.MAX_NUM_NODES = adjustor.MAX_NUM_NODES;
            def.BROADCAST_ITEM_BYTES = adjustor.BROADCAST_ITEM_BYTES;
            def.SYSTEM_PARAMETER_FORMAT = adjustor.SYSTEM_PARAMETER_FORMAT;
            def.CONFIG_INFO_FORMAT = adjustor.CONFIG_INFO_FORMAT;
            def.tERROR = adjustor.tERROR;

            return def;
        }

        public static void clearItemDefs()
        {
            // Rebuilding re-reads every definition file and the firmware table from disk;
            // references obtained before this call still point to the old objects, which are no
            // longer in the list.
            AvailableDefs = new List<FSCItemDef>();
            AvailableDefs = LoadFSCDefs();
        }

        /// <summary>
        /// Returns a list of available FSCItemDef versions found
        /// in the ItemDefs folder
        /// </summary>
        /// <returns></returns>
		private static List<String> GetAvailableFSCVersions()
		{
			// Lists the ItemDefs folder inside the executable's base directory. GetDirectoryName
			// drops the base directory's trailing separator before the backslash is added.
			// Directory.GetFiles throws if the folder is missing, and the order it returns decides
			// the order of AvailableDefs.
			List<String> Versions = new List<string>();
			  // get path of .exe for finding item defs
			string path = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

			//Get each file name in the folder
			string[] Files = Directory.GetFiles(String.Format("{0}\\{1}",path,_sItemDefFolder));

			for (int i = 0; i < Files.Length; i++)
			{
				//Get each item including the directory
				string sFileName = System.IO.Path.GetFileName(Files[i]);

				//If item matches format of item def file we store it
				if (sFileName.StartsWith(_sItemDefPrefix) && sFileName.EndsWith("A"))
				{
					// Strips the prefix and the trailing A. For fscdef12A (length 9), the
					// substring starts at 6 and takes 9 - 1 - 6 = 2 characters, giving "12". Only
					// names ending in an uppercase A are taken, which matches the suffix
					// LoadItemDefFile appends.
					string sVersion = sFileName.Substring(_sItemDefPrefix.Length, sFileName.Length - 1 - _sItemDefPrefix.Length);
					Versions.Add(sVersion);
				}
				// The table's name does not end in A, so it is never taken for a version. It is
				// read as text, and each line becomes a row keyed by its zero-based line index.
				if (sFileName == "fscdefFirmTable")
				{
					Dictionary<int, string[]> firmTable = new Dictionary<int, string[]>();
					// Splitting on '\n' leaves a '\r' on lines from Windows-style files, which the
					// next step removes; a trailing newline produces a final row holding one empty
					// string.
					string[] fw = FileIO.ReadFromTextFile(Files[i]).Split('\n');
					int j = 0;
					foreach (string s in fw)
					{
						string s2 = s;
						if (s.EndsWith("\r")) // for carriage return in windows files
						{s2 = s.Remove(s.Length - 1);}
						// Cells are split on commas without trimming, so the line "3,1,0" becomes
						// row j holding {"3","1","0"}.
						string[] b = s2.Split(',');
						firmTable.Add(j, b);
						j++;
					}
					// The global table is replaced only when this file exists in the folder;
					// otherwise it keeps whatever it held before.
					GlobalVariables.FirmwareCompatibilityTable = firmTable;
				}
			}
			return Versions;
		}
        #endregion

        #region Construction
        /// <summary>
        /// Initializes an ItemDefinition based on firmware version
        /// </summary>
        /// <param name="Version">Firmware version</param>
		private FSCItemDef(Int32 Version)
		{
			// m_common must be set before LoadItemDefFile, because every Process method trims
			// element text with its whiteSpace characters while the file is loading.
			m_common = new Common();
			// get path of .exe for finding item defs
			string path = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            
            // Builds the path without the A suffix, for example ...\ItemDefs\fscdef12 for version
            // 12; LoadItemDefFile appends the A.
            string fn = path + String.Format("\\{0}\\{1}{2}", _sItemDefFolder, _sItemDefPrefix, Version);
			DefVersion = Version;
            LoadItemDefFile(fn);
		}

        #endregion
		
        /// <summary>
        /// Creates a new item with the given name
        /// 
        /// Item names are based on the _ITEM_... enumeration in 
        /// fsc_item.h
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
		public FSCItem GetNewItem(string name)
		{
			try
			{
				// A KeyNotFoundException from the name lookup is rethrown as
				// ItemNotFoundException, carrying the requested name and the original as the inner
				// exception; other exceptions pass through unchanged.
				return GetItem(name).Copy();
			}
			catch(KeyNotFoundException e)
			{
				throw new ItemNotFoundException(name, e);
			}
		}
	
		public Block GetNewBlockItem(string name)
		{
			try
			{
				// Same exception conversion as GetNewItem, applied to block templates.
				return GetBlockItem(name).Copy();
			}
			catch(KeyNotFoundException e)
			{
				throw new ItemNotFoundException(name, e);
			}
		}
		/// <summary>
		/// Creates a new environment item with all the default persistent items
		/// 
		/// This is only used when a node is initialized!!!
		/// </summary>
		/// <returns></returns>
		public FSCItemEnvironment NewDefaultPersistentEnvironment()
		{
			// The environment is tied to this definition. Each item name yields a fresh item from
			// GetNewItem, and only items flagged Persistent are put in, so non-persistent items
			// are created and then discarded.
			FSCItemEnvironment Env = new FSCItemEnvironment(this);
			
			foreach(string ItemName in GetItemNames())
			{
                FSCItem item = GetNewItem(ItemName);
                if (item.Persistent)
                    Env.PutItem(item);
			}

			return Env;
		}
		
		public FSCItemEnvironment NewBlockLibrary()
		{
			// Works like NewDefaultPersistentEnvironment but for blocks: blocks read with
			// persistent="false" are left out of the library.
			FSCItemEnvironment Lib = new FSCItemEnvironment(this);
			
			foreach(string ItemName in GetBlockNames())
			{
                Block b = GetNewBlockItem(ItemName);
                if (b.Persistent)
                    Lib.PutBlockItem(b);
			}

			return Lib;
		}
		

        #region XML Reading
        /// <summary>
        /// Reads a firmware item definition file
        /// </summary>
        /// <param name="ItemDefFileName"></param>
		private void LoadItemDefFile(string ItemDefFileName)
		{
			// The A suffix matches the file-name filter in GetAvailableFSCVersions.
			m_sFileA = ItemDefFileName + "A";
			
			m_xmlDocA = new XPathDocument(m_sFileA);
			m_navA    = m_xmlDocA.CreateNavigator();
			
			// Moves from the document root to its first child, normally the root element; IterateA
			// then steps one level deeper to the top-level definition elements.
			m_navA.MoveToFirstChild();
		
			IterateA();
		}

        /// <summary>
        /// Loops through the ItemDef.xmlA to get the FSCItemDef
        /// global variables, enumerations and items.
        /// </summary>
        private void IterateA()
        {
            // Each handler gets a clone, so its own MoveToFirstChild and MoveToNext calls do not
            // move m_navA and the sibling walk continues where it left off.
            m_navA.MoveToFirstChild();
            do
            {
                // Non-element nodes such as comments and whitespace are skipped, and elements with
                // names not listed below are ignored.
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
                        case "BlockInput":
                            ProcessInputItem(m_navA.Clone());
                            break;
                        case "BlockOutput":
                            ProcessOutputItem(m_navA.Clone());
                            break;
                        case "Block":
                            // Block elements look up inputs and outputs that earlier siblings have
                            // already processed, so the order of elements in the document matters
                            // here.
                            ProcessBlockItem(m_navA.Clone());
                            break;
                        case "Conversion":
                            ProcessConversion(m_navA.Clone());
                            break;
                    }
                }
            } while (m_navA.MoveToNext());
        }

        /// <summary>
        /// Process a global limit element of FSCItemDef.xmlA
        /// </summary>
        /// <param name="ItemNav"></param>
        public void ProcessGlobalLimit(XPathNavigator ItemNav)
        {
            //GET ATTRIBUTES
            string name = ItemNav.GetAttribute("id", "");

            string val = null;

            // Only Value children are read, and if there are several the last one wins. Each Value
            // needs text, because SelectSingleNode returns null for an empty element.
            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element && ItemNav.LocalName == "Value")
                {
                    val = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                }
            } while (ItemNav.MoveToNext());

            // The id selects one property. The ids compared are all distinct, so at most one
            // branch runs, and unknown ids are ignored. Convert.ToInt16 accepts -32768 to 32767
            // and throws OverflowException beyond that range.
            if (name == "MAX_CHARS_BLOCKWARE_NAME")
            {
                MAX_CHARS_BLOCKWARE_NAME = Convert.ToInt16(val);
            }
            if (name == "MAX_NUM_BLOCKS")
            {
                MAX_NUM_BLOCKS = Convert.ToInt16(val);
            }
            if (name == "MAX_ANALOG_OUTPUTS")
            {
                MAX_ANALOG_OUTPUTS = Convert.ToInt16(val);
            }
            if (name == "MAX_ANALOG_RETENTIVE")
            {
                MAX_ANALOG_RETENTIVE = Convert.ToInt16(val);
            }
            if (name == "MAX_DISCRETE_OUTPUTS")
            {
                MAX_DISCRETE_OUTPUTS = Convert.ToInt16(val);
            }
            if (name == "MAX_DISCRETE_RETENTIVE")
            {
                MAX_DISCRETE_RETENTIVE = Convert.ToInt16(val);
            }
           
            if (name == "MAX_BLOCK_INPUTS")
            {
                MAX_BLOCK_INPUTS = Convert.ToInt16(val);
            }
            if (name == "MAX_BLOCK_STORAGE")
            {
                MAX_BLOCK_STORAGE = Convert.ToInt16(val);
            }
            if (name == "MAX_BLOCK_RETENTIVE_STORAGE")
            {
                MAX_BLOCK_RETENTIVE_STORAGE = Convert.ToInt16(val);
            }
            if (name == "MAX_MODBUS_REGISTERS")
            {
                MAX_MODBUS_REGISTERS = Convert.ToInt16(val);
            }
            if (name == "MAX_MODBUS_COILS")
            {
                MAX_MODBUS_COILS = Convert.ToInt16(val);
            }
            if(name == "MAX_ANALOG_RETENTIVE_VOLATILE")
            {
                MAX_ANALOG_RETENTIVE_VOLATILE = Convert.ToInt16(val);
            }
            if (name == "MAX_DISCRETE_RETENTIVE_VOLATILE")
            {
                MAX_DISCRETE_RETENTIVE_VOLATILE = Convert.ToInt16(val);
            }
            if (name == "RETENTIVE_ANALOG_BYTES")
            {
                RETENTIVE_ANALOG_BYTES = Convert.ToInt16(val);
            }
            if (name == "RETENTIVE_DISCRETE_BYTES")
            {
                // This limit and VOLATILE_DISCRETE_BYTES are parsed as doubles with the invariant
                // culture, so fractional byte counts such as 0.5 read the same on any system
                // locale.
                RETENTIVE_DISCRETE_BYTES = Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (name == "VOLATILE_ANALOG_BYTES")
            {
                VOLATILE_ANALOG_BYTES = Convert.ToInt16(val);
            }
            if (name == "VOLATILE_DISCRETE_BYTES")
            {
                VOLATILE_DISCRETE_BYTES = Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (name == "INPUT_BYTES")
            {
                INPUT_BYTES = Convert.ToInt16(val);
            }
            if (name == "MAX_ANALOG_BROADCAST_ITEMS_PER_NODE")
            {
                MAX_ANALOG_BROADCAST_ITEMS_PER_NODE = Convert.ToInt16(val);
            }
            if (name == "MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE")
            {
                MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE = Convert.ToInt16(val);
            }
            if (name == "MAX_NUM_NODES")
            {
                MAX_NUM_NODES = Convert.ToInt16(val);
            }
            if (name == "BROADCAST_ITEM_BYTES")
            {
                BROADCAST_ITEM_BYTES = Convert.ToInt16(val);
            }

            if (name == "COMPATIBLE_FIRMWARE_MAJOR_VERSIONS")
            {
                // A list such as "3, 4" gives {3, 4}, since Convert.ToInt16 tolerates the space
                // after a comma. The first entry becomes the current major version, so the list
                // must not be empty.
                string[] v = val.Split(',');
                int[] v1 = new int[v.Length];
                for (int i = 0; i < v.Length; i++)
                {
                    v1[i] = Convert.ToInt16(v[i]);
                }
                COMPATIBLE_FIRMWARE_MAJOR_VERSIONS = v1;
                FIRMWARE_MAJOR_VERSION = COMPATIBLE_FIRMWARE_MAJOR_VERSIONS[0];
            }

            if (name == "COMPATIBLE_FIRMWARE_MINOR_VERSIONS")
            {
                string[] v = val.Split(',');
                int[] v1 = new int[v.Length];
                for (int i = 0; i < v.Length; i++)
                {
                    v1[i] = Convert.ToInt16(v[i]);
                }
                COMPATIBLE_FIRMWARE_MINOR_VERSIONS = v1;
                // As with the major list, the first entry is taken as the current minor version.
                FIRMWARE_MINOR_VERSION = COMPATIBLE_FIRMWARE_MINOR_VERSIONS[0];
            }

            if (name == "BLOCKWARE_MAJOR_VERSION")
            {
                BLOCKWARE_MAJOR_VERSION = Convert.ToInt16(val);
            }
            if (name == "BLOCKWARE_MINOR_VERSION")
            {
                BLOCKWARE_MINOR_VERSION = Convert.ToInt16(val);
            }

            if (name == "COMPATIBLE_HARDWARE_VERSIONS")
            {
                string[] v = val.Split(',');
                int[] v1 = new int[v.Length];
                for (int i = 0; i < v.Length; i++)
                {
                    v1[i] = Convert.ToInt16(v[i]);
                }
                COMPATIBLE_HARDWARE_VERSIONS = v1;
                // The first listed hardware version is taken as the current one.
                HARDWARE_VERSION = COMPATIBLE_HARDWARE_VERSIONS[0];
            }

            if (name == "COMPATIBLE_MEMORY_MAP_VERSIONS")
            {
                string[] v = val.Split(',');
                int[] v1 = new int[v.Length];
                for (int i = 0; i < v.Length; i++)
                {
                    v1[i] = Convert.ToInt16(v[i]);
                }
                // Unlike the other lists, this one does not pick a current memory map version.
                COMPATIBLE_MEMORY_MAP_VERSIONS = v1;
            }

            if (name == "PRODUCT_CODE")
            {
				// Values longer than three characters are taken as hexadecimal with a
				// two-character prefix: "0x1A" drops "0x" and parses "1A" to 26. Shorter values
				// are read as decimal, so "160" gives 160. PRODUCT_CODE_HEX keeps the raw text in
				// both cases.
				if (val.Length > 3) // caters for 0x and any src
				{
					PRODUCT_CODE = Convert.ToUInt16(val.Remove(0, 2), 16); //ignore preceeding 0x
					PRODUCT_CODE_HEX = val;
				}
				else // caters for PC160 and the src variety
				{
					PRODUCT_CODE = Convert.ToInt16(val);
					PRODUCT_CODE_HEX = val;
				}
            }
        }

        /// <summary>
        /// Processes an enumeration node of FSCItemDef.xmlA
        /// </summary>
        /// <param name="EnumNav"></param>
		private void ProcessEnumeration(XPathNavigator EnumNav)
		{
			string EnumGroupName = EnumNav.GetAttribute("id", "");
			
			// Each Enum child becomes one entry in document order, with its id attribute as the
			// identifier and its trimmed text as the description.
			FSCEnumGroup EnumGroup = new FSCEnumGroup(EnumGroupName);

			XPathNodeIterator EnumIter = EnumNav.Select("./Enum");

			while(EnumIter.MoveNext())
			{
				string EnumName = EnumIter.Current.GetAttribute("id", "");
                string EnumDescription;
                // An Enum element without text has no text node, so the lookup fails and the catch
                // substitutes an empty description; any other exception in this step is swallowed
                // the same way.
                try
                {
                    EnumDescription = EnumIter.Current.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                }
                catch
                {
                    EnumDescription = "";
                }
				
				EnumGroup.AppendEnum(EnumName, EnumDescription);
			}

			// Registers the group under its name and indexes each identifier globally; see
			// AddEnumGroup.
			AddEnumGroup(EnumGroup);
		}

        /// <summary>
        /// Process a block input item of FSCItemDef.xmlA
        /// </summary>
        /// <param name="ItemNav"></param>
		private void ProcessInputItem(XPathNavigator ItemNav)
		{

            //GET ATTRIBUTES


            string name = ItemNav.GetAttribute("id", "");
            // An input is persistent unless persistent="false", and non-volatile unless
            // volatile="true", both compared case-insensitively. A missing attribute reads as an
            // empty string and keeps the default.
            bool persistent = true;
            bool Volatile = false;
            string persFinder = ItemNav.GetAttribute("persistent", "");
            string volatileFinder = ItemNav.GetAttribute("volatile", "");

            if (persFinder.ToLower() == "false")
            {
                persistent = false;
            }

            if (volatileFinder.ToLower() == "true")
            {
                Volatile = true;
            }
			
            string status = "";
			
			// A missing status attribute leaves an empty status item name.
			status = ItemNav.GetAttribute("status","");

			string displayName   = "";
            string description = "";
            string shortName = "";

            int switchSetting = 0;
            int secLvl = 0;
			string MAXA = "";
			string MINA = "";
            // These defaults apply when the matching child element is absent: the value "0", zero
            // decimals, and empty limits that processMINMax passes through unchanged.
            string defaults = "0";
            List<string> enumtypes = new List<string>();
            int wdelay = 0;
            bool displayInBlock = false;
            int count = 1;
            string decpt = "0";
            bool safeStart = false;
            bool switched = false;

            string valType = "";
            string valueType = "";

            //Iterate through the child nodes
            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "DisplayName":
                            displayName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Description":
                            description = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "ShortName":
                            shortName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityLevel":
                            secLvl = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "ValueType":
                            valType = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            // Only the exact text Bit maps to the Bit value type; any other text,
                            // such as Float, maps to register, while valType keeps the raw text.
                            // Without a ValueType element both stay empty.
                            if (valType == "Bit")
                            {
                                valueType = "Bit";
                            }
                            else
                            {
                                valueType = "register";
                            }
                            break;
                        case "EnumType":
                            // Repeated EnumType elements accumulate in document order.
                            enumtypes.Add(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "WriteDelay":
                            wdelay = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "DisplayInBlock":
                            // Only the exact text True enables display in the block; true or TRUE
                            // leave it false.
                            if (ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace) == "True")
                            {
                                displayInBlock = true;
                            }
                            break;
                        case "Count":
                            count = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "Limits":
                            // Min and max come from attributes of the Limits element, not from
                            // child text.
                            MINA = ItemNav.GetAttribute("min", "");
                            MAXA = ItemNav.GetAttribute("max", "");
                            break;
                        case "Default":
                            defaults = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Decimals":
                            decpt = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityFlags":
                            if (ItemNav.HasAttributes)
                            {
                                // The safestart flag is case-sensitive: only lowercase true sets
                                // it.
                                if (ItemNav.GetAttribute("safestart", "") == "true")
                                {
                                    safeStart = true;
                                }
                            }
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());

            Input newInput = null;
            
            
            
                // Symbolic bounds are turned into numeric text before construction, so a min of
                // INT_MIN reaches the constructor as "-32768".
                newInput = new Input(defaults, processMINMax(MINA), processMINMax(MAXA), valueType);
            newInput.Name = name;
            newInput.shortName = shortName;
            newInput.SecurityLevel = secLvl;
            newInput.Persistent = persistent;
            newInput.Volatile = Volatile;
            newInput.Switched = switched;
            newInput.SwitchSetting = switchSetting;
            newInput.StatusItemName = status;
            newInput.Description = description;
            newInput.DisplayName = displayName;
            newInput.SafeStart = safeStart;
            newInput.decptpos = decpt;
            newInput.valType = valType;
            newInput.ValueType = valueType;
            newInput.displayInBlock = displayInBlock;

            foreach(string enumtype in enumtypes)
            {
                newInput.EnumGroupName.Add(enumtype);
            }

            // Stored through the base set; ProcessBlockItem later fetches it by name with
            // GetInputItem and clones it.
            PutInputItem(newInput);
		}

        /// <summary>
        /// Processes a block output item of FSCItemDef.xmlA
        /// </summary>
        /// <param name="ItemNav"></param>
        private void ProcessOutputItem(XPathNavigator ItemNav)
        {
            //GET ATTRIBUTES


            string name = ItemNav.GetAttribute("id", "");
            bool persistent = true;
            // Outputs default to volatile, the opposite of inputs, and only volatile="false"
            // clears the flag; persistence follows the same rule as for inputs.
            bool Volatile = true;
            string persFinder = ItemNav.GetAttribute("persistent", "");
            string volatileFinder = ItemNav.GetAttribute("volatile", "");

            if (persFinder.ToLower() == "false")
            {
                persistent = false;
            }

            if (volatileFinder.ToLower() == "false")
            {
                Volatile = false;
            }

            string status = "";

            status = ItemNav.GetAttribute("status", "");

            string displayName = "";
            string description = "";
            string shortName = "";

            int switchSetting = 0;
            int secLvl = 0;
            string MAXA = "";
            string MINA = "";
            string defaults = "0";
            List<string> enumtypes = new List<string>();
            int wdelay = 0;
            int count = 1;
            string decpt = "0";
            bool safeStart = false;
            bool switched = false;

            string valType = "";
            string valueType = "";

            //Iterate through the child nodes
            ItemNav.MoveToFirstChild();
            do
            {
                if (ItemNav.NodeType == XPathNodeType.Element)
                {
                    switch (ItemNav.LocalName)
                    {
                        case "DisplayName":
                            displayName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Description":
                            description = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "ShortName":
                            shortName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityLevel":
                            secLvl = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "ValueType":
                            valType = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            // Same mapping as for inputs. ProcessBlockItem counts an output as
                            // discrete only when this raw text is exactly Bit.
                            if (valType == "Bit")
                            {
                                valueType = "Bit";
                            }
                            else
                            {
                                valueType = "register";
                            }
                            break;
                        case "EnumType":
                            enumtypes.Add(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "WriteDelay":
                            wdelay = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "Count":
                            count = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                            break;
                        case "Limits":
                            MINA = ItemNav.GetAttribute("min", "");
                            MAXA = ItemNav.GetAttribute("max", "");
                            break;
                        case "Default":
                            defaults = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "Decimals":
                            decpt = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
                            break;
                        case "SecurityFlags":
                            if (ItemNav.HasAttributes)
                            {
                                if (ItemNav.GetAttribute("safestart", "") == "true")
                                {
                                    safeStart = true;
                                }
                            }
                            break;
                    }
                }
            } while (ItemNav.MoveToNext());


            Output newOutput = null;
            
          
            
                // Unlike Input, the constructor takes no value type; the value type is set through
                // the property below.
                newOutput = new Output(defaults, processMINMax(MINA), processMINMax(MAXA));
            newOutput.shortName = shortName;
            newOutput.Name = name;
            newOutput.SecurityLevel = secLvl;
            newOutput.Persistent = persistent;
            newOutput.Volatile = Volatile;
            newOutput.Switched = switched;
            newOutput.SwitchSetting = switchSetting;
            newOutput.StatusItemName = status;
            newOutput.Description = description;
            newOutput.DisplayName = displayName;
            newOutput.SafeStart = safeStart;
            newOutput.decptpos = decpt;
            newOutput.valType = valType;
            newOutput.ValueType = valueType;

            foreach (string enumtype in enumtypes)
            {
                newOutput.EnumGroupName.Add(enumtype);
            }
       

            // Stored through the base set, for ProcessBlockItem to look up by name with
            // GetOutputItem.
            PutOutputItem(newOutput);
        }

        /// <summary>
        /// Process a node that represents a block item from FSCItemDef.xmlA
        /// </summary>
        /// <param name="ItemNav"></param>
		private void ProcessBlockItem(XPathNavigator ItemNav)
		{
            //GET ATTRIBUTES


            string name = ItemNav.GetAttribute("id", "");
            bool persistent = true;
            string persFinder = ItemNav.GetAttribute("persistent", "");

            // Blocks read only the persistent flag, not a volatile one; persistence decides
            // whether NewBlockLibrary includes the block.
            if(persFinder.ToLower()  == "false")
            {
                persistent = false;
            }

            string status = "";

            status = ItemNav.GetAttribute("status", "");

            string displayName = "";
            string description = "";

            int switchSetting = 0;
            int secLvl = 0;
            int blockStorage = 0;
            int blockRetStorage = 0;
            int funcnumber = 0;
            int wdelay = 0;
            int count = 0;
            string rule = null;
            List<string> bInput = new List<string>();
            List<string> bOutput = new List<string>();
            bool safeStart = false;
            bool switched = false;

            //Iterate through child nodes
            ItemNav.MoveToFirstChild();
			do
			{
				if(ItemNav.NodeType == XPathNodeType.Element)
				{
					switch(ItemNav.LocalName)
					{
					case "DisplayName":
						displayName = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
						break;
                    case "SecurityLevel":
                        secLvl = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                        break;
					case "Description":
						description = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
						break;
					case "ValueType":
						ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
						break;

					case "BlockInputs":
						// Names are taken as runs of word characters, so any separators work:
						// "IN_A, IN_B\n IN_C" gives IN_A, IN_B and IN_C in that order, and that
						// order drives the numbering below.
						string binput = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
						Regex inputregex = new Regex(@"\w+");
						MatchCollection inputmatches = inputregex.Matches(binput);
						foreach(Match m in inputmatches)
						{
							bInput.Add(m.ToString());
						}
						break;

					case "BlockOutputs":
						// Output names are extracted the same way, and their order sets the output
						// numbers.
						string boutput = ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
						Regex outputregex = new Regex(@"\w+");
						MatchCollection outputmatches = outputregex.Matches(boutput);
						foreach (Match m in outputmatches)
						{
							bOutput.Add(m.ToString());
						}
						break;

                    case "WriteDelay":
                        wdelay = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                        break;
                    case "FunctionNumber":
                        funcnumber = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                        break;
                    case "Count":
                        count = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                        break;
                    case "SecurityFlags":
                        if (ItemNav.HasAttributes)
                        {
                            if (ItemNav.GetAttribute("safestart", "") == "true")
                            {
                                safeStart = true;
                            }
                        }
                        break;
                    case "BlockStorage":
                        blockStorage= Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                        break;
                    case "BlockRetentiveStorage":
                        blockRetStorage = Convert.ToInt32(ItemNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                        break;
					}
				}
			} while(ItemNav.MoveToNext());

			// The block is filled from the collected values first; its inputs and outputs are
			// attached afterwards.
			Block newBlock = new Block();

            newBlock.Name = name;
            newBlock.BlockStorage = blockStorage;
            newBlock.BlockRetStorage = blockRetStorage;
            newBlock.FunctionNum = funcnumber;
            newBlock.SecurityLevel = secLvl;
            newBlock.Persistent = persistent;
            newBlock.Switched = switched;
            newBlock.SwitchSetting = switchSetting;
            newBlock.StatusItemName = status;
            newBlock.Description = description;
            newBlock.DisplayName = displayName;
            newBlock.SafeStart = safeStart;
            newBlock.Rule = Rule.Parse(rule);

            //To order inputs we create two eunumeration variables for normal inputs and Persistant inputs
			//We then iterate through the inputs and if they are persistant, use the persistant enumeration, else use the normal enumeration
			//For outputs we only have Analog and Digital outputs, so we use their counter variables and increment
			int blockInputsNum = 1;
			int blockParametersNum = 1;
			int blockOutputsNum = 1;
			int blockVolatilesNum = 1;
			// Every input gets the next input number. Persistent inputs also get the next
			// parameter number, and persistent volatile inputs also get the next volatile number.
			// For inputs P (persistent), V (persistent, volatile) and N (not persistent): P is
			// input 1, parameter 1; V is input 2, parameter 2, volatile 1; N is input 3 only. A
			// non-persistent volatile input falls to the last branch.
			foreach (string item in bInput)
			{
				// The name must resolve to an input read earlier in the document; the numbers and
				// the owning block are set on the clone.
				Input tmpItem = (Input)GetInputItem(item).Clone();

				tmpItem.newOwner = newBlock;

                if (tmpItem.Persistent && !tmpItem.Volatile)
                {
                    tmpItem.parameterNumber = blockParametersNum;
                    blockParametersNum++;
                    tmpItem.inputNumber = blockInputsNum;
                    blockInputsNum++;
                }
                else if (tmpItem.Persistent && tmpItem.Volatile)
                {
                    tmpItem.volatileNumber = blockVolatilesNum;
                    blockVolatilesNum++;
                    tmpItem.parameterNumber = blockParametersNum;
                    blockParametersNum++;
                    tmpItem.inputNumber = blockInputsNum;
                    blockInputsNum++;
                }
                else
                {
                    tmpItem.inputNumber = blockInputsNum;
                    blockInputsNum++;
                }
                newBlock.addInput(tmpItem);
			}

			// Outputs are numbered 1, 2, 3 in listed order and counted by their raw value type:
			// outputs with the types Bit, Int and Bit add 2 to NumberDouts and 1 to NumberAouts.
			foreach (string item in bOutput)
			{
				Output tmpItem = (Output)GetOutputItem(item).Clone();

                tmpItem.outputNumber = blockOutputsNum;
				blockOutputsNum ++;
                if (tmpItem.valType == "Bit")
                {
                    newBlock.NumberDouts += 1;
                }
                else 
                {
                    newBlock.NumberAouts += 1;
                }
                

                newBlock.addOutput(tmpItem);
			}

            PutBlockItem(newBlock);
		}



        #endregion

        #region XMLProcessMethods

        /// <summary>
        /// Maps C-style symbolic bounds to 16-bit numbers as text: INT_MIN gives "-32768", INT_MAX
        /// "32767" and UINT_MAX "65535". Anything else, including the empty string from a missing
        /// Limits element, is returned unchanged.
        /// </summary>
        private string processMINMax(string minMax)
        {
            string val = minMax;

            if (val == "INT_MIN")
            {
                Int16 i = Int16.MinValue;
                val = i.ToString();
            }
            if (val == "INT_MAX")
            {
                Int16 i = Int16.MaxValue;
                val = i.ToString();
            }
            if (val == "UINT_MAX")
            {
                UInt16 i = UInt16.MaxValue;
                val = i.ToString();
            }

            return val;
        }
        /// <summary>
        /// Replaces a numeric MIN or MAX value with its symbolic name
        /// </summary>
        /// <param name="minMax"></param>
        /// <returns></returns>
        public string revertMINMax(string minMax)
        {
            // Reverses processMINMax, so "32767" becomes INT_MAX. Once a branch replaces val with
            // a symbol, the later numeric comparisons cannot match, so at most one replacement
            // happens. Any other text, including "+32767", is returned as given.
            string val = minMax;
            if (val == Int16.MinValue.ToString())
            {
                val = "INT_MIN";
            }
            if (val == Int16.MaxValue.ToString())
            {
                val = "INT_MAX";
            }
            if (val == UInt16.MaxValue.ToString())
            {
                val = "UINT_MAX";
            }


            return val;
        }

        /// <summary>
        /// Process a conversion element from FSCItemDef.xmlA
        /// </summary>
        /// <param name="ConvNav"></param>
        private void ProcessConversion(XPathNavigator ConvNav)
        {
            // The version attribute is required: int.Parse throws on a missing or non-integer
            // value.
            int version = int.Parse(ConvNav.GetAttribute("version", ""));
            var funcs = new List<string>();
            ConvNav.MoveToFirstChild();
            do
            {
                if (ConvNav.NodeType == XPathNodeType.Element && ConvNav.LocalName == "ConversionFunc")
                {
                    funcs.Add(ConvNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace));
                }
            } while (ConvNav.MoveToNext());

            // A later Conversion with the same version replaces the earlier function list instead
            // of adding to it.
            ConversionFuncs[version] = funcs;
        }

        private void ProcessReleaseName(XPathNavigator InfoNav)
        {
            // The element's trimmed text becomes ReleaseName; if there are several ReleaseName
            // elements, the last one wins.
            VersionString = InfoNav.SelectSingleNode("./text()").Value.Trim(m_common.whiteSpace);
        }

        #endregion

        #region Get Methods
        /// <summary>
        /// The number this definition was built for, taken from its file name; GetItemDef matches
        /// against it.
        /// </summary>
        public int Version
		{
			get { return DefVersion; }
		}

		/// <summary>
		/// Returns the password for the specific version of firmware
		/// </summary>
		public string Password
		{
			get { return FSCPassword; }
		}

		/// <summary>
		/// Returns the release name for the specific version of firmware
		/// </summary>
		public string ReleaseName
		{
			get { return VersionString; }
		}

		/// <summary>
		/// Adds a new enumeration group to the item definition
		/// </summary>
		/// <param name="group"></param>
		public void AddEnumGroup(FSCEnumGroup group)
		{
			// Both maps overwrite on duplicate keys rather than throwing: a second group with the
			// same name replaces the first, and an identifier shared by two groups resolves to the
			// group added last.
			EnumGroupMap[group.GroupName] = group;
			foreach (FSCEnum e in group.Enums)
			{
				EnumIdentifierMap[e.Identifier] = e;
			}
		}

		/// <summary>
		/// Returns the FSCEnum object associated with an enumeration identifier
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public FSCEnum GetEnumByIdentifier(String id)
		{
			// The dictionary indexer throws KeyNotFoundException for an unknown identifier instead
			// of returning null.
			return EnumIdentifierMap[id];
		}

		/// <summary>
		/// Returns an enumeration group
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public FSCEnumGroup GetEnumGroup(String name)
		{
			// Throws KeyNotFoundException when no group with this name was added.
			return EnumGroupMap[name];
		}

		/// <summary>
		/// Gets the enumeration based on group name and enumeration name
		/// which are specified in the fscItemdef
		/// </summary>
		/// <param name="GroupName"></param>
		/// <param name="Name"></param>
		/// <returns></returns>
		public FSCEnum GetEnum(String GroupName, String Name)
		{
			// An unknown group name throws KeyNotFoundException here; a missing enum name within
			// the group is handled by FSCEnumGroup.GetEnum.
			return EnumGroupMap[GroupName].GetEnum(Name);
		}
        #endregion
    }
}
