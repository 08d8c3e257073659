/*
 * Holds application-wide static state: file properties, background-tab text and flags, per-file
 * lists, a pair of numeric IDs, and a set of device limits and version fields. Assigning
 * LoadedItemSet copies every limit and version field of the item definition into the matching
 * static property, so an item definition must be assigned before those properties hold anything
 * but defaults. The two ID properties generate a value lazily on first read, from digits of a
 * random GUID plus parts of today's date. newglobalID falls back to oldglobalID until it is set
 * directly or regenerated by genGlobalID.
 */
using System.Collections.Generic;
using System.Windows;

namespace BelviLia
{
    public static class CompareVariables
    {
        // Easy access to some file properties.
        private static string fileName;
        public static string FileName { get => fileName; set => fileName = value; }

        private static string madewithfscDrawVersion;
        public static string MadeWithFscDrawVersion { get => madewithfscDrawVersion; set => madewithfscDrawVersion = value; }

        private static bool changesMade;
        public static bool ChangesMade { get => changesMade; set => changesMade = value; }

        // Easy access to occupied points
        private static List<Rect> occupiedPoints;
        /// <summary>
        /// Starts null and no list is created here, so a caller must assign a list before adding
        /// rectangles.
        /// </summary>
        public static List<Rect> OccupiedPoints { get => occupiedPoints; set => occupiedPoints = value; }

        // Which item def is currently loaded into FSC Draw.
        private static FSCItemDef itemset;
        /// <summary>
        /// The getter returns the stored definition, while the setter also fans each of its fields
        /// out into the static limit properties below so other code can read them without holding
        /// the definition.
        /// </summary>
        public static FSCItemDef LoadedItemSet
        {
            get => itemset;
            set
            {
                itemset = value;
                // itemset is replaced before the copies run, so a null value leaves itemset null
                // and throws NullReferenceException here, with none of the limit properties
                // changed.
                BLOCKWARE_MAJOR_VERSION = itemset.BLOCKWARE_MAJOR_VERSION;
                BLOCKWARE_MINOR_VERSION = itemset.BLOCKWARE_MINOR_VERSION;
                BROADCAST_ITEM_BYTES = itemset.BROADCAST_ITEM_BYTES;
                COMPATIBLE_FIRMWARE_MAJOR_VERSIONS = itemset.COMPATIBLE_FIRMWARE_MAJOR_VERSIONS;
                COMPATIBLE_FIRMWARE_MINOR_VERSIONS = itemset.COMPATIBLE_FIRMWARE_MINOR_VERSIONS;
                FIRMWARE_MAJOR_VERSION = itemset.FIRMWARE_MAJOR_VERSION;
                FIRMWARE_MINOR_VERSION = itemset.FIRMWARE_MINOR_VERSION;
                INPUT_BYTES = itemset.INPUT_BYTES;
                MAX_ANALOG_BROADCAST_ITEMS_PER_NODE = itemset.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE;
                MAX_ANALOG_OUTPUTS = itemset.MAX_ANALOG_OUTPUTS;
                MAX_ANALOG_RETENTIVE = itemset.MAX_ANALOG_RETENTIVE;
                MAX_ANALOG_RETENTIVE_VOLATILE = itemset.MAX_ANALOG_RETENTIVE_VOLATILE;
                MAX_BLOCK_INPUTS = itemset.MAX_BLOCK_INPUTS;
                MAX_BLOCK_RETENTIVE_STORAGE = itemset.MAX_BLOCK_RETENTIVE_STORAGE;
                MAX_BLOCK_STORAGE = itemset.MAX_BLOCK_STORAGE;
                MAX_CHARS_BLOCKWARE_NAME = itemset.MAX_CHARS_BLOCKWARE_NAME;
                MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE = itemset.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE;
                MAX_DISCRETE_OUTPUTS = itemset.MAX_DISCRETE_OUTPUTS;
                MAX_DISCRETE_RETENTIVE = itemset.MAX_DISCRETE_RETENTIVE;
                MAX_DISCRETE_RETENTIVE_VOLATILE = itemset.MAX_DISCRETE_RETENTIVE_VOLATILE;
                MAX_MODBUS_COILS = itemset.MAX_MODBUS_COILS;
                MAX_MODBUS_REGISTERS = itemset.MAX_MODBUS_REGISTERS;
                MAX_NUM_BLOCKS = itemset.MAX_NUM_BLOCKS;
                MAX_NUM_NODES = itemset.MAX_NUM_NODES;
                PRODUCT_CODE = itemset.PRODUCT_CODE;
                PRODUCT_CODE_HEX = itemset.PRODUCT_CODE_HEX;
                RETENTIVE_ANALOG_BYTES = itemset.RETENTIVE_ANALOG_BYTES;
                RETENTIVE_DISCRETE_BYTES = itemset.RETENTIVE_DISCRETE_BYTES;
                VOLATILE_ANALOG_BYTES = itemset.VOLATILE_ANALOG_BYTES;
                VOLATILE_DISCRETE_BYTES = itemset.VOLATILE_DISCRETE_BYTES;
                COMPATIBLE_HARDWARE_VERSIONS = itemset.COMPATIBLE_HARDWARE_VERSIONS;
                HARDWARE_VERSION = itemset.HARDWARE_VERSION;
                COMPATIBLE_MEMORY_MAP_VERSIONS = itemset.COMPATIBLE_MEMORY_MAP_VERSIONS;
                MEMORY_MAP_VERSION = itemset.MEMORY_MAP_VERSION;
                SYSTEM_PARAMETER_FORMAT = itemset.SYSTEM_PARAMETER_FORMAT;
                CONFIG_INFO_FORMAT = itemset.CONFIG_INFO_FORMAT;
                tERROR = itemset.tERROR;
            }
        }

        // BackgroundTab variables - Start
        // Easy access to Blockware Id, Version and Description.
        private static string blockwareid = "";
        /// <summary>
        /// The three Blockware text fields start as empty strings rather than null, so they can be
        /// read or concatenated before a file sets them; the job and author properties below have
        /// no initializer and start null.
        /// </summary>
        public static string BlockwareID { get => blockwareid; set => blockwareid = value; }

        private static string blockwareVer = "";
        public static string BlockwareVer { get => blockwareVer; set => blockwareVer = value; }

        private static string blockwareDes = "";
        public static string BlockwareDes { get => blockwareDes; set => blockwareDes = value; }

        // Easy access to other text.
        public static string JobName { get; set; }
        public static string JobNumber { get; set; }
        public static string CustomerName { get; set; }
        public static string OrigAuthor { get; set; }
        public static string RevAuthor { get; set; }

        // Flag for Author and also for Reviewer
        private static bool authf = false;
        public static bool AuthFlag { get => authf; set => authf = value; }

        // Easy access to weight format: Gal or Inch
        private static bool galInch = true;
        public static bool Units { get => galInch; set => galInch = value; }

        // Easy access to Multiplier Dependant Items
        private static bool mulActive = false;
        public static bool Multiplier { get => mulActive; set => mulActive = value; }
        // BackgroundTab variables - End

        // BSP Version for this Blockware
        private static string blockwareVersion;
        public static string BlockwareVersion { get => blockwareVersion; set => blockwareVersion = value; }

        // Determine if upgrade needed
        private static bool upgrade;
        public static bool D3Upgrade { get => upgrade; set => upgrade = value; }

        // Determine if file contains multiplier dependant items
        private static List<string> muldItems;
        /// <summary>
        /// Like OccupiedPoints, these lists start null until assigned; HighestBlockNumber holds
        /// strings, not a single number.
        /// </summary>
        public static List<string> MulDepItems { get => muldItems; set => muldItems = value; }

        // Highest block number
        private static List<string> highestBlockNumber;
        public static List<string> HighestBlockNumber { get => highestBlockNumber; set => highestBlockNumber = value; }

        /// <summary>
        /// Zero means "not generated yet": the oldglobalID getter regenerates whenever GlobalID is
        /// 0, so assigning 0 forces a fresh value on the next read.
        /// </summary>
        private static int GlobalID = 0;
        private static int UpdatedGlobalID = 0;

        /// <summary>
        /// The first read builds the ID and caches it in GlobalID, so later reads return the same
        /// number until it is set again.
        /// </summary>
        public static int oldglobalID
        {
            get
            {
                if (GlobalID == 0)
                {
                    // Format "N" gives 32 hex characters with no hyphens; removing letters leaves
                    // only decimal digits, and the first four become a value from 0 to 9999, so
                    // "0042" yields 42.
                    GlobalID = System.Convert.ToInt16(System.Text.RegularExpressions.Regex.Replace(System.Guid.NewGuid().ToString("N"), "[A-Za-z]", "").Substring(0, 4));
                    var theCurrentDate = new System.DateTime();
                    theCurrentDate = System.DateTime.Now.Date;
                    // Formats the date as month/day/year in the invariant culture and splits it by '/',
                    // giving month first, then day, then a four-digit year.
                    var tempDateArrayCurrentDate = theCurrentDate.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
                    // Only the first character of the month string is used, so months 1 to 9 add
                    // 1000 to 9000 and two-digit months add 1000.
                    int tempMonth = System.Convert.ToInt16(tempDateArrayCurrentDate[0].Substring(0, 1)) * 1000;
                    // Same rule for the day: its first character times 100, adding 100 to 900.
                    int tempDay = System.Convert.ToInt16(tempDateArrayCurrentDate[1].Substring(0, 1)) * 100;
                    // For a four-digit year string this takes the characters at positions 1 and 2,
                    // giving a value from 0 to 99.
                    int tempYear = System.Convert.ToInt16(tempDateArrayCurrentDate[2].Substring(tempDateArrayCurrentDate[2].Length - 3, 2));
                    // Worked example: GUID digits 4821, month digit 1, day digit 3 and year part 2
                    // give 4821 + 1000 + 300 + 2 = 6123; the largest possible sum is 9999 + 9000 +
                    // 900 + 99 = 19998.
                    GlobalID += tempMonth + tempDay + tempYear;
                }
                return GlobalID;
            }
            set => GlobalID = value;
        }

        /// <summary>
        /// While UpdatedGlobalID is 0 this returns oldglobalID, generating it first if needed, so
        /// both IDs read the same until genGlobalID or the setter changes this one.
        /// </summary>
        public static int newglobalID
        {
            get
            {
                if (UpdatedGlobalID == 0)
                {
                    UpdatedGlobalID = oldglobalID;
                }
                return UpdatedGlobalID;
            }
            set => UpdatedGlobalID = value;
        }

        /// <summary>
        /// Builds a new ID by the same GUID-and-date recipe as the oldglobalID getter and always
        /// overwrites UpdatedGlobalID, leaving GlobalID untouched.
        /// </summary>
        public static void genGlobalID()
        {
            UpdatedGlobalID = System.Convert.ToInt16(System.Text.RegularExpressions.Regex.Replace(System.Guid.NewGuid().ToString("N"), "[A-Za-z]", "").Substring(0, 4));
            var theCurrentDate = new System.DateTime();
            theCurrentDate = System.DateTime.Now.Date;
            var tempDateArrayCurrentDate = theCurrentDate.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture).Split('/');
            int tempMonth = System.Convert.ToInt16(tempDateArrayCurrentDate[0].Substring(0, 1)) * 1000;
            int tempDay = System.Convert.ToInt16(tempDateArrayCurrentDate[1].Substring(0, 1)) * 100;
            int tempYear = System.Convert.ToInt16(tempDateArrayCurrentDate[2].Substring(tempDateArrayCurrentDate[2].Length - 3, 2));
            UpdatedGlobalID += tempMonth + tempDay + tempYear;
        }

        /// <summary>
        /// These keep their defaults (null arrays, zeros) until LoadedItemSet is assigned; setting
        /// one directly does not change the stored item definition, so the two can disagree.
        /// </summary>
        public static string[] SYSTEM_PARAMETER_FORMAT { get; set; }
        public static string[] CONFIG_INFO_FORMAT { get; set; }
        public static int MAX_CHARS_BLOCKWARE_NAME { get; set; }
        public static int MAX_NUM_BLOCKS { get; set; }
        public static int MAX_ANALOG_OUTPUTS { get; set; }
        public static int MAX_ANALOG_RETENTIVE { get; set; }
        public static int RETENTIVE_ANALOG_BYTES { get; set; }
        public static int MAX_DISCRETE_OUTPUTS { get; set; }
        public static int MAX_DISCRETE_RETENTIVE { get; set; }
        public static double RETENTIVE_DISCRETE_BYTES { get; set; }
        public static int MAX_BLOCK_INPUTS { get; set; }
        public static int INPUT_BYTES { get; set; }
        public static int MAX_BLOCK_STORAGE { get; set; }
        public static int MAX_BLOCK_RETENTIVE_STORAGE { get; set; }
        public static int MAX_MODBUS_REGISTERS { get; set; }
        public static int MAX_MODBUS_COILS { get; set; }
        public static int MAX_ANALOG_RETENTIVE_VOLATILE { get; set; }
        public static int VOLATILE_ANALOG_BYTES { get; set; }
        public static int MAX_DISCRETE_RETENTIVE_VOLATILE { get; set; }
        public static double VOLATILE_DISCRETE_BYTES { get; set; }
        public static int MAX_ANALOG_BROADCAST_ITEMS_PER_NODE { get; set; }
        public static int MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE { get; set; }
        public static int MAX_NUM_NODES { get; set; }
        public static int BROADCAST_ITEM_BYTES { get; set; }
        public static int[] COMPATIBLE_FIRMWARE_MAJOR_VERSIONS { get; set; }
        public static int FIRMWARE_MAJOR_VERSION { get; set; }
        public static int FIRMWARE_MINOR_VERSION { get; set; }
        public static int[] COMPATIBLE_FIRMWARE_MINOR_VERSIONS { get; set; }
        public static int BLOCKWARE_MAJOR_VERSION { get; set; }
        public static int BLOCKWARE_MINOR_VERSION { get; set; }
        public static int[] COMPATIBLE_HARDWARE_VERSIONS { get; set; }
        public static int HARDWARE_VERSION { get; set; }
        public static int[] COMPATIBLE_MEMORY_MAP_VERSIONS { get; set; }
        public static int MEMORY_MAP_VERSION { get; set; }
        public static int PRODUCT_CODE { get; set; }
        public static string PRODUCT_CODE_HEX { get; set; }
        public static string tERROR { get; set; }
    }
}
