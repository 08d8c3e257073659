using DraveZa.ComObjects.ConfigStruct;
using DraveZa.View;
using System;
using System.Collections.Generic;

namespace DraveZa
{
    /// <summary>
    /// Static drawing metadata shared by the whole app. Properties raise StaticPropertyChanged so
    /// WPF can bind to static members.
    /// </summary>
    public static class CompareVariables
    {
        #region Copy to and From objects

        private static string blockwareid = "";
        private static string blockwareVer = "";
        private static string blockwareDes = "";
        private static string jobName = "test";
        private static string jobNum = "";
        private static string customerName = "";
        private static string origAuthor = "";
        private static string revAuthor = "";
        private static bool authf = false;

        public static event EventHandler<System.ComponentModel.PropertyChangedEventArgs> StaticPropertyChanged;

                private static void NotifyStaticPropertyChanged(string propertyName)
        {
             if (StaticPropertyChanged != null)
             {
                 StaticPropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
             }
        }
            
        public static string DrawingNotes { get; set; }

        private static string fileName;
        public static string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                NotifyStaticPropertyChanged("FileName");
            }
        }

        private static string shortfileName;
        public static string ShortFileName
        {
            get
            {
                return shortfileName;
            }
            set
            {
                shortfileName = value;
                NotifyStaticPropertyChanged("ShortFileName");
            }
        }

        private static string folder;
        public static string Folder
        {
            get
            {
                return folder;
            }
            set
            {
                folder = value;
                NotifyStaticPropertyChanged("Folder");
            }
        }

        private static string madewithfscDrawVersion;
        public static string MadeWithFscDrawVersion
        {
            get
            {
                return madewithfscDrawVersion;
            }
            set
            {
                madewithfscDrawVersion = value;
                NotifyStaticPropertyChanged("MadeWithFscDrawVersion");
            }
        }

        private static string madeOnDate;
        public static string MadeOnDate
        {
            get
            {
                return madeOnDate;
            }
            set
            {
                madeOnDate = value;
                NotifyStaticPropertyChanged("MadeOnDate");
            }
        }

        private static string revisedOnDate;
        public static string RevisedOnDate
        {
            get
            {
                return revisedOnDate;
            }
            set
            {
                revisedOnDate = value;
                NotifyStaticPropertyChanged("RevisedOnDate");
            }
        }

        private static bool changesMade;
        public static bool ChangesMade
        {
            get
            {
                return changesMade;
            }
            set
            {
                changesMade = value;
                NotifyStaticPropertyChanged("ChangesMade");
            }
        }

        /// <summary>
        /// Version identifier of blockware in controller
        /// </summary>
        public static string BlockwareID
        {
            get
            {
                return blockwareid;
            }
            set
            {
                blockwareid = value;
                NotifyStaticPropertyChanged("BlockwareID");
            }
        }

        /// <summary>
        /// Version number of blockware in controller
        /// </summary>
        public static string BlockwareVer
        {
            get
            {
                return blockwareVer;
            }
            set
            {
                blockwareVer = value;
                NotifyStaticPropertyChanged("BlockwareVer");
            }
        }

        /// <summary>
        /// Blockware description in controller
        /// </summary>
        public static string BlockwareDes
        {
            get
            {
                return blockwareDes;
            }
            set
            {
                blockwareDes = value;
                NotifyStaticPropertyChanged("BlockwareDes");
            }
        }

        /// <summary>
        /// Name of job, this is set by the user
        /// </summary>
        public static string JobName
        {
            get
            {
                return jobName;
            }
            set
            {
                jobName = value;
                NotifyStaticPropertyChanged("JobName");
            }
        }

        /// <summary>
        /// Job number, this is set by the user
        /// </summary>
        public static string JobNumber
        {
            get
            {
                return jobNum;
            }
            set
            {
                jobNum = value;
                NotifyStaticPropertyChanged("JobNumber");
            }
        }

        /// <summary>
        /// Customer Name, this is set by the user
        /// </summary>
        public static string CustomerName
        {
            get
            {
                return customerName;
            }
            set
            {
                customerName = value;
                NotifyStaticPropertyChanged("CustomerName");
            }
        }

        /// <summary>
        /// Original Author download upload history, if file was loaded from controller then this should store the name of the person who wrote the code
        /// </summary>
        public static string OrigAuthor
        {
            get
            {
                return origAuthor;
            }
            set
            {
                origAuthor = value;
                NotifyStaticPropertyChanged("OrigAuthor");
            }
        }

        /// <summary>
        /// Revised Author download upload history, this will hold the name of the last person to revise the code (gives authorship to the guy who downloaded it)
        /// NOTE: this name will not change unless the file is downloaded to the vehicle (i.e. modifying code without downloading will not change this string)
        /// </summary>
        public static string RevAuthor
        {
            get
            {
                return revAuthor;
            }
            set
            {
                revAuthor = value;
                NotifyStaticPropertyChanged("RevAuthor");
            }
        }

        /// <summary>
        /// Author flag gives the info if changed made by the new user or the original author.
        /// True for the new and false for the previously made author
        /// </summary>
        public static bool AuthFlag
        {
            get
            {
                return authf;
            }
            set
            {
                authf = value;
            }
        }

        #region Modbus Message routing stuff

        private static int i_modbusMessageStartAddress;
        private static int i_modbusMessageCount;
        private static int i_a5modbusMessageCount;
        private static int i_specialRegisterBufferStart;

        /// <summary>
        /// Start Address of route messages
        /// </summary>
        public static int ModbusMessageStartAddress
        {
            get
            {
                var temp = i_modbusMessageStartAddress;
                return i_modbusMessageStartAddress;
            }
            set
            {
                // The Modbus routing setters and AuthFlag raise no change notification, so
                // bindings to them do not refresh.
                if(i_modbusMessageStartAddress != value)
                {
                    i_modbusMessageStartAddress = value;
                }
            }
        }

        /// <summary>
        /// Message byte count
        /// </summary>
        public static int ModbusMessageCount
        {
            get
            {
                var temp = i_modbusMessageCount;
                return i_modbusMessageCount;
            }
            set
            {
                if(i_modbusMessageCount != value)
                {
                    i_modbusMessageCount = value;
                }
            }
        }

        /// <summary>
        /// SB Message byte count
        /// </summary>
        public static int A5ModbusMessageCount
        {
            get
            {
                var temp = i_a5modbusMessageCount;
                return i_a5modbusMessageCount;
            }
            set
            {
                if (i_a5modbusMessageCount != value)
                {
                    i_a5modbusMessageCount = value;
                }
            }
        }

        /// <summary>
        /// Special register buffer start
        /// A5 array - 0x37 (55) integers long
        /// Ping-pong buffer, MaxSize 29, split evenly MessageCount determinds period
        /// Message start with A5, terminated with F6 0A
        /// (A5) (28bytes App Data)
        /// </summary>
        public static int SpecialRegisterBufferStart
        {
            get
            {
                var temp = i_specialRegisterBufferStart;
                return i_specialRegisterBufferStart;
            }
            set
            {
                if(i_specialRegisterBufferStart != value)
                {
                    i_specialRegisterBufferStart = value;
                }
            }
        }
        #endregion

        private static string blockwareVersion;
        public static string BlockwareVersion
        {
            get
            {
                return blockwareVersion;
            }
            set
            {
                blockwareVersion = value;
                NotifyStaticPropertyChanged("BlockwareVersion");
            }
        }
        #endregion

        #region Global ID
        private static ushort GlobalID;
        private static ushort UpdatedGlobalID;
        public static ushort oldglobalID
        {
            get
            {
               return GlobalID;
            }
            set
            {
                GlobalID = value;
            }
        }

        public static ushort newglobalID
        {
            get
            {
                return UpdatedGlobalID;
            }
            set
            {
                UpdatedGlobalID = value;
            }
        }

        /// <summary>
        /// Joins analogs and discretes as comma lists and runs CRC16 over their ASCII bytes. Order
        /// matters, for example analog ["A","B"] and discrete ["C"] hash the bytes of "A,BC". Note
        /// that this same string comes from analog ["A"] and discrete ["B","C"], and it gives the
        /// same ID. Only newglobalID is updated.
        /// </summary>
        public static void genGlobalID(List<string> discreteRemote, List<string> analogRemote)
        {
            CRC16 crc = new CRC16();
            string[] disc = discreteRemote.ToArray();
            string[] analog = analogRemote.ToArray();
            string Analogs = String.Join(",", analog);
            string Discretes = String.Join(",", disc);
            string joint = Analogs + Discretes;
            byte[] joint_bytes = System.Text.Encoding.ASCII.GetBytes(joint);
            UpdatedGlobalID = crc.CRCrev16(joint_bytes);
        }

        #endregion
    }
}
