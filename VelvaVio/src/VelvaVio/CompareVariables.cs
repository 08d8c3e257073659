/*
 * Holds shared static state for the comparison and drawing code: file details, title-block text,
 * Modbus counters and global IDs. Most setters store the value and then raise
 * StaticPropertyChanged with the property name, the static event form that WPF bindings use for
 * static properties. DrawingNotes, AuthFlag, the Modbus integers and the two global ID properties
 * raise nothing, so bound views do not see their changes. genGlobalID computes a checksum over the
 * remote signal lists and stores it as newglobalID; oldglobalID is set only through its property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using BelviLia;

namespace VelvaVio
{
    public static class CompareVariables
    {
        /// <summary>
        /// The sender is null because the properties belong to no instance; handlers tell
        /// properties apart by PropertyName.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private static void NotifyStaticPropertyChanged(string propertyName)
        {
            if (StaticPropertyChanged != null)
            {
                StaticPropertyChanged(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static string DrawingNotes { get; set; }

        #region FileProperties
        private static string fileName;
        /// <summary>
        /// Compare puts FileName and RevisedOnDate into the header of its block table; both start
        /// as null, which prints as nothing there.
        /// </summary>
        public static string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                // The event is raised on every assignment, even when the value is unchanged.
                NotifyStaticPropertyChanged("FileName");
            }
        }

        private static string shortfileName;
        public static string ShortFileName
        {
            get { return shortfileName; }
            set
            {
                shortfileName = value;
                NotifyStaticPropertyChanged("ShortFileName");
            }
        }

        private static string folder;
        public static string Folder
        {
            get { return folder; }
            set
            {
                folder = value;
                NotifyStaticPropertyChanged("Folder");
            }
        }
        #endregion

        private static string madewithfscDrawVersion;
        public static string MadeWithFscDrawVersion
        {
            get { return madewithfscDrawVersion; }
            set
            {
                madewithfscDrawVersion = value;
                NotifyStaticPropertyChanged("MadeWithFscDrawVersion");
            }
        }

        private static string madeOnDate;
        public static string MadeOnDate
        {
            get { return madeOnDate; }
            set
            {
                madeOnDate = value;
                NotifyStaticPropertyChanged("MadeOnDate");
            }
        }

        private static string revisedOnDate;
        public static string RevisedOnDate
        {
            get { return revisedOnDate; }
            set
            {
                revisedOnDate = value;
                NotifyStaticPropertyChanged("RevisedOnDate");
            }
        }

        private static bool changesMade;
        public static bool ChangesMade
        {
            get { return changesMade; }
            set
            {
                changesMade = value;
                NotifyStaticPropertyChanged("ChangesMade");
            }
        }

        
        #region TitleBlockProperties
        /// <summary>
        /// Title-block strings start empty rather than null, except JobName, which starts as test.
        /// </summary>
        private static string blockwareid = "";
        public static string BlockwareID
        {
            get { return blockwareid; }
            set
            {
                blockwareid = value;
                NotifyStaticPropertyChanged("BlockwareID");
            }
        }

        private static string blockwareVer = "";
        public static string BlockwareVer
        {
            get { return blockwareVer; }
            set
            {
                blockwareVer = value;
                NotifyStaticPropertyChanged("BlockwareVer");
            }
        }

        private static string blockwareDes = "";
        public static string BlockwareDes
        {
            get { return blockwareDes; }
            set
            {
                blockwareDes = value;
                NotifyStaticPropertyChanged("BlockwareDes");
            }
        }

        private static string jobName = "test";
        public static string JobName
        {
            get { return jobName; }
            set
            {
                jobName = value;
                NotifyStaticPropertyChanged("JobName");
            }
        }

        private static string jobNum = "";
        public static string JobNumber
        {
            get { return jobNum; }
            set
            {
                jobNum = value;
                NotifyStaticPropertyChanged("JobNumber");
            }
        }

        private static string customerName = "";
        public static string CustomerName
        {
            get { return customerName; }
            set
            {
                customerName = value;
                NotifyStaticPropertyChanged("CustomerName");
            }
        }

        private static string origAuthor = "";
        public static string OrigAuthor
        {
            get { return origAuthor; }
            set
            {
                origAuthor = value;
                NotifyStaticPropertyChanged("OrigAuthor");
            }
        }

        private static string revAuthor = "";
        public static string RevAuthor
        {
            get { return revAuthor; }
            set
            {
                revAuthor = value;
                NotifyStaticPropertyChanged("RevAuthor");
            }
        }

        private static bool authf = false;
        public static bool AuthFlag
        {
            get { return authf; }
            set
            {
                authf = value;
            }
        }

        #endregion

        #region Modbus

        /// <summary>
        /// Backing fields for the Modbus properties below; they start at 0.
        /// </summary>
        static int i_modbusMessageStartAddress;
       
        static int i_modbusMessageCount;
      
        static int i_a5modbusMessageCount;
       
        static int i_specialRegisterBufferStart;
        public static int ModbusMessageStartAddress
        {
            get { return i_modbusMessageStartAddress; }
            set
            {
                // The equality check only skips a redundant store; no event is raised either way.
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



        #endregion

        private static string blockwareVersion;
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
        /// oldglobalID and newglobalID are plain get/set wrappers; within this class only
        /// genGlobalID writes the new one.
        /// </summary>
        private static UInt16 GlobalID;
        public static UInt16 oldglobalID
        {
            get { return GlobalID; }
            set { GlobalID = value; }
        }

        private static UInt16 UpdatedGlobalID;
        public static UInt16 newglobalID
        {
            get { return UpdatedGlobalID; }
            set { UpdatedGlobalID = value; }
        }

        /// <summary>
        /// Joins the analog list with commas, then the discrete list with commas, and concatenates
        /// the two with no separator between them; analog A1, A2 and discrete D1 give A1,A2D1. The
        /// ASCII bytes of that text go through CRC16.CRCrev16, so the order within and between the
        /// lists changes the result. Characters outside ASCII encode as ? before hashing.
        /// </summary>
        public static void genGlobalID(List<string> discreteRemote, List<string> analogRemote)
        {

            string[] d = discreteRemote.ToArray();
            string[] a = analogRemote.ToArray();

            string a2 = string.Join(",", a);
            string d2 = string.Join(",", d);

            string comblist = a2 + d2;

            UpdatedGlobalID = CRC16.CRCrev16(Encoding.ASCII.GetBytes(comblist));
        }
    }
}
