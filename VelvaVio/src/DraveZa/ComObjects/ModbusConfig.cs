/*
 * Turns the node manager's Modbus register and coil dictionaries into newline-separated text
 * listings for one node, and declares two structs whose field order fixes a marshalled binary
 * layout. Both listing builders scan addresses 1 through 65535 in ascending order. They keep only
 * the entries whose first field matches the node's number and format each kept entry as one
 * comma-separated line. Only the register listing starts with a count header and an IDs line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DraveZa.ComObjects
{
    /// <summary>
    /// A class that contains methods to assist with Modbus configuration.
    /// </summary>
    public static class ModbusConfig
    {
        /// <summary>
        /// This method returns a string configured for Modbus settings.
        /// </summary>
        static public String getModbusSettingString(NodeManager thisNodeManager, Node thisNode)
        {
            return null;
        }

        /// <summary>
        /// This method returns a string containing a Modbus register buffer
        /// </summary>
        static public String modbusRegisterBuffer(NodeManager thisNodeManager, Node thisNode)
        {
            byte[] myBytes = new byte[0];
            string strNumbers = null;
            List<string> lines = new List<string>();
            int buffersize = thisNodeManager.loadedSpecs.MAX_MODBUS_REGISTERS;
            ushort[] VarList = new ushort[65536];
            Dictionary<uint, string[]> tempListing = thisNodeManager.MDBList.modbusRegisters;
            // The count covers every register and coil in both dictionaries, whatever node they
            // belong to, plus one; 10 registers and 5 coils give "<16>".
            lines.Add("<" + (tempListing.Count + thisNodeManager.MDBList.modbusCoils.Count + 1).ToString() + ">");
            // The second separator is a comma plus a space, unlike the first.
            lines.Add("IDs[" + thisNodeManager.loadedSpecs.TAGSPACE_VERSION + "," + thisNodeManager.SystemTagLayoutID + ", " + thisNodeManager.TagsLayoutID.ToString() + "]");
            for (uint i = 1; i <= 65535; i++)
            {
                // Register keys carry a 400000 offset, so i = 1 looks up 400001 and i = 65535
                // looks up 465535. Walking addresses in order, rather than enumerating the
                // dictionary, sorts the output by address.
                uint ArrayLocation = 400000 + i;
                if (tempListing.ContainsKey(ArrayLocation))
                {
                    // Field 0 holds the owning node number as text. Convert.ToInt16 throws
                    // FormatException or OverflowException on text that is not an Int16 number,
                    // which abandons the whole listing.
                    if (Convert.ToInt16(tempListing[ArrayLocation][0]) == thisNode.NodeNumber)
                    {
                        // The line is the address, then fields 5 through 12, then field 4, then
                        // fields 2 and 3 joined by a period. Each entry array therefore needs at
                        // least 13 elements, or the indexer throws.
                        lines.Add(ArrayLocation.ToString() + "," + tempListing[ArrayLocation][5] + "," + tempListing[ArrayLocation][6] + "," + tempListing[ArrayLocation][7] + "," + tempListing[ArrayLocation][8] + "," + tempListing[ArrayLocation][9] + "," + tempListing[ArrayLocation][10] + "," + tempListing[ArrayLocation][11] + "," + tempListing[ArrayLocation][12] + "," + tempListing[ArrayLocation][4] + "," + tempListing[ArrayLocation][2] + "." + tempListing[ArrayLocation][3]);
                    }
                }
                else
                {
                    ushort zero = 0;
                    VarList[i] = zero;
                }
            }
            List<byte> test = new List<byte>();
            for (int i = 0; i < VarList.Length - 1; i++)
            {
                test.Add((byte)(VarList[i + 1] & 0xff));
                test.Add((byte)(VarList[i + 1] >> 8));
            }
            myBytes = test.ToArray();
            // Concatenating onto a null string yields just the joined text, with no trailing
            // newline.
            strNumbers += string.Join("\n", lines.ToArray());
            return (strNumbers);
        }

        /// <summary>
        /// This method returns a string containing a Modbus coil buffer
        /// </summary>
        static public String modbusCoilBuffer(NodeManager thisNodeManager, Node thisNode)
        {
            byte[] myBytes = new byte[0];
            string strNumbers = null;
            List<string> lines = new List<string>();
            int buffersize = thisNodeManager.loadedSpecs.MAX_MODBUS_COILS;
            // Coil keys are the raw addresses 1 to 65535, with no offset.
            Dictionary<uint, string[]> tempListing = thisNodeManager.MDBList.modbusCoils;  
            ushort[] VarList = new ushort[65536];
            for (uint i = 1; i <= 65535; i++)
            {
                uint ArrayLocation = i;
                if (tempListing.ContainsKey(ArrayLocation))
                {
                    if (Convert.ToInt16(tempListing[ArrayLocation][0]) == thisNode.NodeNumber)
                    {
                        lines.Add(ArrayLocation.ToString() + "," + tempListing[ArrayLocation][5] + "," + tempListing[ArrayLocation][6] + "," + tempListing[ArrayLocation][7] + "," + tempListing[ArrayLocation][8] + "," + tempListing[ArrayLocation][9] + "," + tempListing[ArrayLocation][10] + "," + tempListing[ArrayLocation][11] + "," + tempListing[ArrayLocation][12] + "," + tempListing[ArrayLocation][4] + "," + tempListing[ArrayLocation][2] + "." + tempListing[ArrayLocation][3]);
                    }
                }
                else
                {
                    ushort zero = 0;
                    VarList[i] = zero;
                }
            }
            List<byte> test = new List<byte>();
            for (int i = 0; i < VarList.Length - 1; i++)
            {
                test.Add((byte)(VarList[i + 1] & 0xff));
                test.Add((byte)(VarList[i + 1] >> 8));
            }
            myBytes = test.ToArray();
            // With no matching coils the result is an empty string, because this listing has no
            // header lines.
            strNumbers += string.Join("\n", lines.ToArray());
            return (strNumbers);
        }
    }
    /// <summary>
    /// A “package” or container for a group of entities — or eventually one entity that is the “Config” 
    /// </summary>
    public class ConfigStruct
    {
        /// <summary>
        /// Struct fields default to sequential layout, so this declaration order sets the
        /// marshalled byte offsets. Name marshals as an inline 64-byte array, followed by a
        /// separate NullTerminator byte.
        /// </summary>
        public struct Config
        {
            public Byte Updating;
            public Byte Error;
            public UInt16 CRC;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public Byte[] Name;
            public Byte NullTerminator;
            public Byte PLINK_IA_Enabled;
            public Byte UserVersion;
            public Byte Blockware_Maj_Ver;
            public UInt16 LastBlock;
            public UInt16 TagsLayoutID;
            public UInt16 BlockDataCRC;
            public UInt16 ModbusPanelCRC;
        }

        /// <summary>
        /// The Config fields repeat in the same order, so the header offsets match Config. After
        /// them come 1000 inline block entries and 1000 Int32 values.
        /// </summary>
        public struct ConfigWithProtectedMemory
        {
            public Byte Updating;
            public Byte Error;
            public UInt16 CRC;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public Byte[] Name;
            public Byte NullTerminator;
            public Byte PLINK_IA_Enabled;
            public Byte UserVersion;
            public Byte Blockware_Maj_Ver;
            public UInt16 LastBlock;
            public UInt16 TagsLayoutID;
            public UInt16 BlockDataCRC;
            public UInt16 ModbusPanelCRC;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
            public InteropTest.BlockRuntimeWithProtectedMemory[] Blocks;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
            public Int32[] BlockPointerSpace;
        }
    }
}
