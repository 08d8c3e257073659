/*
 * Holds application-wide static state for the rest of the program: file metadata, background-tab
 * text and flags, device limits copied from the loaded item definition, a firmware compatibility
 * table and a pair of 16-bit IDs. Assigning LoadedItemDef fans every field of the item definition
 * out into the matching static property, so that definition must be assigned before the limits are
 * read. genGlobalID derives newglobalID from the contents of two string lists through
 * CRC16.CRCrev16, so equal lists in the same order give the same ID. oldglobalID holds only what
 * was last assigned to it.
 */
using System.Collections.Generic;
using System.Windows;

namespace BelviLia
{
    public static class GlobalVariables
    {
        public static string DrawingNotes {get; set;}
        public static int RuleSet { get; set; }

        /// <summary>
        /// Stored as a byte rather than a bool and initialised to 2; nothing here limits which
        /// values callers store through IsNewStyleAlarmTags.
        /// </summary>
        private static byte isNewStyleAlarmTags = 2;

        // Easy access to some file properties.
        private static string fileName;
        public static string FileName { get => fileName; set => fileName = value; }

        private static string madewithfscDrawVersion;
        public static string MadeWithFscDrawVersion { get => madewithfscDrawVersion; set => madewithfscDrawVersion = value; }

        private static string madeOnDate;   // This is a string because the format of datetime in .net is too different.
        public static string MadeOnDate { get => madeOnDate; set => madeOnDate = value; }

        private static string revisedOnDate;   // This is a string because the format of datetime in .net is too different.
        public static string RevisedOnDate { get => revisedOnDate; set => revisedOnDate = value; }

        public static byte IsNewStyleAlarmTags { get => isNewStyleAlarmTags; set => isNewStyleAlarmTags = value; }
        
        private static bool changesMade;
        public static bool ChangesMade { get => changesMade; set => changesMade = value; }
        
        // Easy access to occupied points
        private static List<Rect> occupiedPoints;
        /// <summary>
        /// Starts null and no list is created here, so a caller must assign one before adding
        /// rectangles.
        /// </summary>
        public static List<Rect> OccupiedPoints { get => occupiedPoints; set => occupiedPoints = value; }
        
        // Which item def is currently loaded into FSC Draw.
        private static FSCItemDef itemset;
        /// <summary>
        /// The setter stores the definition and copies each of its fields into the static limit
        /// properties; setting one of those properties directly later does not change the stored
        /// definition, so the two can disagree.
        /// </summary>
        public static FSCItemDef LoadedItemDef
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
        /// read before a file sets them; the job and author properties below have no initializer
        /// and start null.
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

        // FSC Firmware compatibility table.
        // This table is populated with an upload response, and should remain empty until
        // such a response is received.
        private static Dictionary<int, string[]> firmCompTable = new Dictionary<int, string[]>();
        /// <summary>
        /// The table starts as an empty dictionary, so readers can enumerate it before any response
        /// arrives. Dictionary has no overloaded !=, so the setter compares references: reassigning
        /// the same instance does nothing, and assigning null makes later reads return null.
        /// </summary>
        public static Dictionary<int, string[]> FirmwareCompatibilityTable
        {
            get => firmCompTable;
            set
            {
                if (firmCompTable != value)
                {
                    firmCompTable = value;
                }
            }
        }

        // BSP Version for this Blockware
        private static string blockwareVersion;
        public static string BlockwareVersion { get => blockwareVersion; set => blockwareVersion = value; }

        private static string lowestCompatibleBlockwareVersion;
        public static string LowestCompatibleBlockwareVersion
        {
            get => lowestCompatibleBlockwareVersion;
            set
            {
                // For strings != compares contents, so assigning equal text leaves the field as it
                // was, which is the same result plain assignment would give.
                if (lowestCompatibleBlockwareVersion != value)
                {
                    lowestCompatibleBlockwareVersion = value;
                }
            }
        }

        // Determine if upgrade needed
        private static bool upgrade;
        public static bool D3Upgrade { get => upgrade; set => upgrade = value; }

        // Determine if file contains multiplier dependant items
        private static List<string> muldItems;
        /// <summary>
        /// Both lists start null until assigned.
        /// </summary>
        public static List<string> MulDepItems { get => muldItems; set => muldItems = value; }

        // Highest block number
        private static List<string> highestBlockNumber;
        public static List<string> HighestBlockNumber { get => highestBlockNumber; set => highestBlockNumber = value; }

        private static ushort calculatedTagCRC;
        public static ushort CalculatedTagCRC { get => calculatedTagCRC; set => calculatedTagCRC = value; }

        // Holders for the GlobalID
        private static ushort GlobalID;
        /// <summary>
        /// Both IDs start at 0 and are plain storage here; only genGlobalID computes a value, and
        /// only for UpdatedGlobalID.
        /// </summary>
        private static ushort UpdatedGlobalID;

        public static ushort oldglobalID
        {
            get => GlobalID;
            set => GlobalID = value;
        }
        public static ushort newglobalID
        {
            get => UpdatedGlobalID;
            set => UpdatedGlobalID = value;
        }

        /// <summary>
        /// Joins the analog list, then the discrete list, each comma-separated, with no separator
        /// between the two groups; for example ["A1","A2"] and ["D1"] give "A1,A2D1". Reordering
        /// entries changes the ID, two empty lists hash an empty byte array, and a null list throws
        /// NullReferenceException at ToArray.
        /// </summary>
        public static void genGlobalID(List<string> discreteRemote, List<string> analogRemote)
        {
            string[] discrete = discreteRemote.ToArray();
            string[] analog = analogRemote.ToArray();

            string analogR = string.Join(",", analog);
            string discreteR = string.Join(",", discrete);
            string GlobalIDRemote = analogR + discreteR;

            // Encoding.ASCII turns each non-ASCII character into '?', so names that differ only in
            // such characters produce the same bytes and the same ID.
            UpdatedGlobalID = CRC16.CRCrev16(System.Text.Encoding.ASCII.GetBytes(GlobalIDRemote));
        }

        // These variables need to be static, because they must be available to any iterations
        // of IOState, which are created whenever the state is getting set.
        // When IOStates are created, we don't have the luxury of specifying the Itemset for
        // the state.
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

        // ID Device settings
        public static bool UsesFSC2SystemTags { get; set; }

        /// <summary>
        /// A public field rather than a property; it starts false and neither genGlobalID nor the
        /// ID properties here read it.
        /// </summary>
        public static bool bypassGlobalID = false;
    }
}
