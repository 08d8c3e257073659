using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.IO.Ports;
using Fluent;
using ZoomAndPan;
using System.Timers;
using System.Runtime.InteropServices.ComTypes;
using InteropTest;

namespace VelvaVio.ComObjects
{
	/// <summary>
	/// Layouts of the controller configuration record. Field order and sizes define the marshalled
	/// byte layout, so reordering or resizing a field shifts every later one.
	/// </summary>
	public class ConfigStruct
	{
        /// <summary>
        /// Header without block data. Sequential layout gives 80 bytes with no padding: 4 bytes,
        /// the 64-byte name at offset 4, four single bytes at 68 to 71, then four ushorts from 72.
        /// </summary>
        public struct Config
		{
            public byte Updating;			// 0 = no pending update, >0 = update block number 
                                        // This original concept no longer works due to the new nodeNet and the added
                                        // latency needed for multiple nodes to respond.  Will be replace with a re-architecure of the
                                        // file upgrade mechanism.
							
            public byte Error;				        // 0 = NO_ERROR, 1 = CRC_ERROR, 2 = NODE_CRC_ERROR (UNSOLICITED), 3 = UNSUPPPORTED FRAME TYPE

            public ushort CRC;						// 2 BYTES

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Name;			        // 64 BYTES

            /// <summary>
            /// Sits right after the 64 name bytes, so a name using all 64 still ends in a zero
            /// byte.
            /// </summary>
            public byte NullTerminator;

            public byte PLINK_IA_Enabled;     // 0=standard, 1=ia_modbus, 2=ia_modbus_dev

            public byte UserVersion;          // USER DEFINED VERSION NUMBER

			public byte Blockware_Maj_Ver;           // BLOCKWARE VERSION NUMBER 

            public ushort LastBlock;   // One block doesn't require a CRC but since this is otherwise padded we will fill this so that we can determine the length of the buffer

			public ushort TagsLayoutID;            // 2 BYTES.

            public ushort BlockDataCRC;   // Used to in conjuction with the CRC above. BlockConfigCrc + BlockDataCRC + ModbusRegisterCRC = MasterNodeCRC

            public ushort ModbusPanelCRC;
        }
        /// <summary>
        /// The header must match Config field for field so both read the same first 80 bytes. It is
        /// followed by 1000 block records and 1000 ints.
        /// </summary>
        public struct ConfigWithProtectedMemory
        {
            public byte Updating;           // 0 = no pending update, >0 = update block number 
                                            // This original concept no longer works due to the new nodeNet and the added
                                            // latency needed for multiple nodes to respond.  Will be replace with a re-architecure of the
                                            // file upgrade mechanism.

            public byte Error;              // 0 = NO_ERROR, 1 = CRC_ERROR, 2 = NODE_CRC_ERROR (UNSOLICITED), 3 = UNSUPPPORTED FRAME TYPE

            public ushort CRC;              // 2 BYTES

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] Name;             // 64 BYTES

            public byte NullTerminator;

            public byte PLINK_IA_Enabled;     // 0=standard, 1=ia_modbus, 2=ia_modbus_dev

            public byte UserVersion;          // USER DEFINED VERSION NUMBER

            public byte Blockware_Maj_Ver;           // BLOCKWARE VERSION NUMBER 

            public ushort LastBlock;           // One block doesn't require a CRC but since this is otherwise padded we will fill this so that we can determine the length of the buffer

            public ushort TagsLayoutID;            // 2 BYTES.

            public ushort BlockDataCRC;   // Used to in conjuction with the CRC above. BlockConfigCrc + BlockDataCRC + ModbusRegisterCRC = MasterNodeCRC

            public ushort ModbusPanelCRC;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
            public BlockRuntimeWithProtectedMemory[] Blocks;

            /// <summary>
            /// Fixed at 1000 entries, which is 4000 bytes, regardless of how many blocks are in
            /// use.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
            public int[] BlockPointerSpace;                                                   
        }
    }

    
}
