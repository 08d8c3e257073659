using System.Collections.Generic;
using BelviLia;

namespace VelvaVio
{
    /// <summary>
    /// Process-wide details of the open drawing. All state is static, so there is exactly one set
    /// of values for the whole process. Most setters raise StaticPropertyChanged so WPF bindings to
    /// these static properties refresh.
    /// </summary>
    public static class DrawFileInfo
    {
        //modified file name, modified file name.
        private static string fileName;
        private static string shortfileName;
        private static string folder;

        //Saves MIRINIA Draw Version used to modify
        private static string madewithfscDrawVersion;

        //Date of Init Build
        private static string madeOnDate;

        //Date of Revision(Save) of File
        private static string revisedOnDate;

        //Triggers Changed Flag on Any Action From Save to Make Copy of Current Revised Backup
        private static bool changesMade;

        //Buffer Start Address for Integrators Configured Registers
        private static int i_modbusMessageStartAddress;

        //Count of Custom Modbus Request in IO Scanner
        private static int i_modbusMessageCount;

        //Count of Analog Downloaded Utlizing Modbus A5 Packet
        private static int i_a5modbusMessageCount;

        //Buffer Start Address for a System Register. Analog are at 101-500, Discrete are at 6001-14000
        private static int i_specialRegisterBufferStart;

        //Blockware ID, Name, Revision
        private static string blockwareid = "";
        private static string blockwareVer = "";
        private static string blockwareDes = "";

        //Job Information
        private static string jobName = "test";
        private static string jobNum = "";
        private static string customerName = "";

        //Author Information
        private static string origAuthor = "";
        private static string revAuthor = "";

        //Is Current User is with Authorized
        private static bool authf = false;

        //Option Boards
        private static int optionboard1 = 0;
        private static int optionboard2 = 0;
        private static int optionboard3 = 0;

        //Blockware Version
        private static string blockwareVersion;

        //ID for Discrete and Analog List for Original
        private static ushort GlobalID;

        //ID for Discrete and Analog List for Modifiied
        private static ushort UpdatedGlobalID;

        /// <summary>
        /// Static events have no instance to send, so handlers always receive null as the sender.
        /// The property name is the only indication of what changed.
        /// </summary>
        public static event System.EventHandler<System.ComponentModel.PropertyChangedEventArgs> StaticPropertyChanged;

        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            // The event is null while nobody has subscribed, so raising is skipped then.
            if (StaticPropertyChanged != null)
            {
                StaticPropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        //No Protections for Major Setters

        //Information that's entered by the user in the Documentation Editor Window
        //Rule set of the drawing's error checks; 0 when the file names none
        public static short RuleSet { get; set; }

        //Program version the open drawing was made with
        public static (int Major, int Minor, int Build, int Revision) DrawVersion { get; set; }

        public static string DrawingNotes { get; set; } //this is notes taken in the designer i.e. a message for documentation purposes or such from the designer
        
        //Information Saved Into MIRINIADraw Settings File
        public static string FileName
        {
            get { return fileName; }
            // Notifies on every assignment, even when the value is unchanged, unlike the Modbus
            // values below.
            set { fileName = value; NotifyStaticPropertyChanged("FileName"); }
        }
        public static string ShortFileName
        {
            get { return shortfileName; }
            set { shortfileName = value; NotifyStaticPropertyChanged("ShortFileName"); }
        }
        public static string Folder
        {
            get { return folder; }
            set { folder = value; NotifyStaticPropertyChanged("Folder");  }
        }
        public static string MadeWithMiriniaDrawVersion
        {
            get { return madewithfscDrawVersion; }
            set
            {
                madewithfscDrawVersion = value;
                NotifyStaticPropertyChanged("MadeWithMiriniaDrawVersion");
            }
        }
        public static string MadeOnDate
        {
            get { return madeOnDate; }
            set
            {
                madeOnDate = value;
                NotifyStaticPropertyChanged("MadeOnDate");
            }
        }
        public static string RevisedOnDate
        {
            get { return revisedOnDate; }
            set
            {
                revisedOnDate = value;
                NotifyStaticPropertyChanged("RevisedOnDate");
            }
        }
        public static bool ChangesMade
        {
            get { return changesMade; }
            set
            {
                changesMade = value;
                NotifyStaticPropertyChanged("ChangesMade");
            }
        }
        
        //Information Stored in BlockwareBase 
        public static string BlockwareID
        {
            get { return DrawFileInfo.blockwareid; }
            set
            {
                blockwareid = value;
                NotifyStaticPropertyChanged("BlockwareID");
            }
        }
        public static string BlockwareVer
        {
            get { return DrawFileInfo.blockwareVer; }
            set
            {
                blockwareVer = value;
                NotifyStaticPropertyChanged("BlockwareVer");
            }
        }
        public static string BlockwareDes
        {
            get { return DrawFileInfo.blockwareDes; }
            set
            {
                blockwareDes = value;
                NotifyStaticPropertyChanged("BlockwareDes");
            }
        }
        
        //User Input Job & Author Parameters
        public static string JobName
        {
            get { return jobName; }
            set
            {
                jobName = value;
                NotifyStaticPropertyChanged("JobName");
            }
        }
        public static string JobNumber
        {
            get { return jobNum; }
            set
            {
                jobNum = value;
                NotifyStaticPropertyChanged("JobNumber");
            }
        }
        public static string CustomerName
        {
            get { return customerName; }
            set
            {
                customerName = value;
                NotifyStaticPropertyChanged("CustomerName");
            }
        }
        public static string OrigAuthor
        {
            get { return origAuthor; }
            set
            {
                origAuthor = value;
                NotifyStaticPropertyChanged("OrigAuthor");
            }
        }
        public static string RevAuthor
        {
            get { return revAuthor; }
            set
            {
                revAuthor = value;
                NotifyStaticPropertyChanged("RevAuthor");
            }
        }
        /// <summary>
        /// AuthFlag raises no notification, so views bound to it do not refresh when it changes.
        /// </summary>
        public static bool AuthFlag
        {
            get { return authf; }
            set
            {
                authf = value;
            }
        }
        
        //OptionBoard variables
        public static int ModbusMessageStartAddress
        {
            // The four Modbus values raise no change notification. The equality test only skips
            // rewriting an identical value.
            get { return i_modbusMessageStartAddress; }
            set
            {
                if (i_modbusMessageStartAddress != value)
                {
                    i_modbusMessageStartAddress = value;
                }
            }
        }
        public static int ModbusMessageCount
        {
            get { return i_modbusMessageCount; }
            set
            {
                if (i_modbusMessageCount != value)
                {
                    i_modbusMessageCount = value;
                }
            }
        }
        public static int A5ModbusMessageCount
        {
            get { return i_a5modbusMessageCount; }
            set
            {
                if (i_a5modbusMessageCount != value)
                {
                    i_a5modbusMessageCount = value;
                }
            }
        }
        public static int SpecialRegisterBufferStart
        {
            get { return i_specialRegisterBufferStart; }
            set
            {
                if (i_specialRegisterBufferStart != value)
                {
                    i_specialRegisterBufferStart = value;
                }
            }
        }

        //Blockware Menus Dynamic Enable Bits
        public static int OptionBoard1
        {
            get { return DrawFileInfo.optionboard1; }
            set
            {
                optionboard1 = value;
                NotifyStaticPropertyChanged("OptionBoard1");
            }
        }
        public static int OptionBoard2
        {
            get { return DrawFileInfo.optionboard2; }
            set
            {
                optionboard2 = value;
                NotifyStaticPropertyChanged("OptionBoard2");
            }
        }
        public static int OptionBoard3
        {
            get { return DrawFileInfo.optionboard3; }
            set
            {
                optionboard3 = value;
                NotifyStaticPropertyChanged("OptionBoard3");
            }
        }
        public static string BlockwareVersion
        {
            get { return blockwareVersion; }
            set
            {
                blockwareVersion = value;
                NotifyStaticPropertyChanged("BlockwareVersion");
            }
        }

        /// <summary>
        /// Get/Set Original GlobalID.
        /// </summary>
        public static ushort oldglobalID
        {
            // genGlobalID never touches this value; it changes only through this setter.
            get { return GlobalID; }
            set { GlobalID = value; }
        }
        /// <summary>
        /// Get/Set Modified GlobalID.
        /// </summary>
        public static ushort newglobalID
        {
            get { return UpdatedGlobalID; }
            set { UpdatedGlobalID = value; }
        }
        /// <summary>
        /// Generates the Global ID from the Selected Connections in the Designer Canvas
        /// </summary>
        /// <param name="discreteRemote">Selected Discrete Input Array</param>
        /// <param name="analogRemote">Selected Analog Output Array</param>
        public static void genGlobalID(List<string> discreteRemote, List<string> analogRemote)
        {
            // Analog names are joined first, then discrete names. The two strings are concatenated
            // with no separator between them, so swapping the lists changes the ID. Example:
            // analog A1,A2 and discrete D1 give the text "A1,A2D1".
            // A null list throws NullReferenceException here before anything is stored. Empty
            // lists give an empty string and so zero input bytes.
            string[] arOut = discreteRemote.ToArray();
            string[] arAnOut = analogRemote.ToArray();
            string joinOut = string.Join(",", arAnOut);
            string joinIn = string.Join(",", arOut);
            string joinTotal = joinOut + joinIn;
            // ASCII encoding turns every non-ASCII character into '?', so names differing only in
            // such characters produce the same ID.
            byte[] ascByteArray = System.Text.Encoding.ASCII.GetBytes(joinTotal);
            // Only the modified ID is updated; the original ID keeps its value.
            DrawFileInfo.UpdatedGlobalID = CRC16.CRCrev16(ascByteArray);
        }
    }
}
