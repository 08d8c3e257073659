/*
 * Defines the fixed byte layouts for protocol version 3: the packet frame, identity and item
 * read/write messages, flash and FSC2 block transfers, bootloader headers, item definitions, and
 * the alarm, calibration, delivery and consumption history records. Each layout class writes its
 * fields into a List<byte> in declaration order and rebuilds them by reading the same fields in
 * the same order from an IEnumerable<byte>. Each Common.Grab call reassigns the input through its
 * out argument, so successive calls walk forward through the bytes. Nested records are parsed by
 * grabbing exactly their byte count and passing that slice to the inner class's
 * CreateFromByteArray, so the size constants must equal the sum of the inner fields. Multi-byte
 * values are decoded with BitConverter in host byte order, and enum bytes are cast without range
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LinqExtensions;

namespace SolreNia
{
    /// <summary>
    /// Static holder for the constants shared by the layouts and for every layout type, which are
    /// nested inside it so that outside code names them as SyreDorStructuresV3.tsSomething. Many of
    /// these constants serve as both an array length and a Grab count in the nested classes, so
    /// changing one changes the size of a wire layout and the position of every field after it.
    /// </summary>
    public static class SyreDorStructuresV3
    {
        /// <summary>
        /// Sent in the ProtocolVersion byte of tsSyreDorPacket.
        /// </summary>
        public const byte SYREDOR_PROTOCOL_VERSION = 3;
        /// <summary>
        /// Sizes the ModelIDString buffer of tsSyreDorIDPacket. The parser reads that field with
        /// STRING_ITEM_DEFAULT_SIZE instead, which is also 16, so both constants have to stay equal
        /// for the 33-byte identity layout to line up.
        /// </summary>
        public const byte MODEL_ID_STRING_LEN = 16;
        /// <summary>
        /// tsSyreDorWriteFlashBufPacket always carries this many data bytes on the wire, whatever
        /// Size says. That makes the packet 4 + 1 + 48 = 53 bytes.
        /// </summary>
        public const int FLASH_WRITE_DATA_MAX_SIZE = 48;
        /// <summary>
        /// Together with the leading WriteFailed byte, the response is 60 bytes, which equals the
        /// Data length of tsSyreDorPacket.
        /// </summary>
        public const int WRITE_ITEM_RESPONSE_MESSAGE_SIZE = 59;
        /// <summary>
        /// Length of the Bytes buffer in tsSyreDorReadAlarmHistory, used both for allocation and as
        /// the read count. That packet therefore always serializes to 2 + 1 + 56 = 59 bytes,
        /// whatever its NumBytes field says.
        /// </summary>
        public const int READ_ALARM_HISTORY_DATA_MAX_SIZE = 56;
        /// <summary>
        /// Plays the same role for tsSyreDorReadCalHistory: 56 buffer bytes, so 59 bytes per packet
        /// with the 2-byte Offset and the 1-byte NumBytes in front.
        /// </summary>
        public const int READ_CAL_HISTORY_DATA_MAX_SIZE = 56;
        /// <summary>
        /// Buffer length for tsSyreDorReadDeliveryHistory, which gives 41-byte packets. The value
        /// equals SIZE_OF_tsDeliveryHistoryEntry, so one buffer holds exactly one 38-byte delivery
        /// entry.
        /// </summary>
        public const int READ_DELIVERY_HISTORY_DATA_MAX_SIZE = 38;
        /// <summary>
        /// Buffer length for tsSyreDorReadDailyConsumptionHistory. Like the delivery value, it
        /// equals the 38-byte entry size, so a packet is 2 + 1 + 38 = 41 bytes.
        /// </summary>
        public const int READ_DAILY_CONSUMPTION_HISTORY_DATA_MAX_SIZE = 38;
        /// <summary>
        /// Buffer length for tsSyreDorReadWeeklyConsumptionHistory, which gives 48-byte packets. It
        /// equals SIZE_OF_tsWeeklyConsumptionHistoryEntry, which is 7 bytes longer than the
        /// delivery entry because that record has a second timestamp.
        /// </summary>
        public const int READ_WEEKLY_CONSUMPTION_HISTORY_DATA_MAX_SIZE = 45;
        /// <summary>
        /// With the 4 leading bytes (Area, NumItems, Offset), an FSC2 blockware packet is 60 bytes,
        /// matching the Data length of tsSyreDorPacket. It is declared as a byte, unlike the
        /// sibling sizes.
        /// </summary>
        public const byte WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE = 56;
        /// <summary>
        /// Message length of tsSyreDorWriteFSC2BlockwareResponse. With the leading WriteFailed
        /// byte, that response is 60 bytes, the same length and shape as
        /// tsSyreDorWriteItemResponse, whose message constant has the same value.
        /// </summary>
        public const int WRITE_FSC2_BlOCKS_RESPONSE_MESSAGE_SIZE = 59;
        /// <summary>
        /// Number of UInt32 words in tsFatalError.Data. The parser reads exactly this many 4-byte
        /// words after the eight single-byte fields, so a fatal error record is 8 + 4 * 4 = 24
        /// bytes.
        /// </summary>
        public const int FATAL_ERRORS_NUM_ERRORS = 4;

        //-------------------------------------------------------------------------------------
        /* Bootloader Definitions */
        public const int BOOTLOADER_REQUEST_HEADER_VERSION = 1;
        public const int BOOTLOADER_DEF_HEADER_VERSION = 1;
        public const int BOOTLOADER_INFO_HEADER_VERSION = 1;
        public const int BOOTLOADER_APP_DEF_HEADER_VERSION = 1;
        public const int BOOTLOADER_APP_INFO_HEADER_VERSION = 1;

        //-------------------------------------------------------------------------------------
        /* MRAM Map Definitions */
        public const int MRAM_MAP_VERSION = 1;
        public const UInt32 MRAM_RETENTIVE_ITEMS_ADDRESS = 0;

        //-------------------------------------------------------------------------------------
        /* Item Defs (ver 1) Definitions */
        public const int ITEM_DESCRIPTION_SIZE = 32;
        /// <summary>
        /// Length of tsHMIItemHandle.Message, used both for allocation and as the read count. It is
        /// the last 64 of that record's 79 bytes.
        /// </summary>
        public const int MAX_HANDLE_MESSAGE_SIZE = 64;
        /// <summary>
        /// Sum of the tsItemDefCommon fields: 2 + 2 + 4 + 2 + 1 + 2 + 2 + 2 + 4 + 4 = 25 bytes of
        /// numbers plus the 32-byte Description. The analog, discrete and string item definitions
        /// grab this many bytes for their Base, so a field added to tsItemDefCommon must be added
        /// here too, or every later field of those definitions shifts.
        /// </summary>
        public const int SIZE_OF_tsItemDefCommon = 57;
        /// <summary>
        /// Sixteen bytes, used for tsItemDefString.Default, for reading
        /// tsSyreDorIDPacket.ModelIDString, and as the slice length for the 16-byte
        /// tsBootloaderDefHeader inside tsSyreDorVerifyBootloaderResponsePacket. Changing it
        /// affects all three layouts at once.
        /// </summary>
        public const int STRING_ITEM_DEFAULT_SIZE = 16;

        //-------------------------------------------------------------------------------------
        /* Alarm History v2 Definitions */
        public const int MAX_NUM_ACTIVE_ALARMS = 20;

        public const byte ALARM_HISTORY_VERSION = 2;
        public const byte ALARM_HEADER_VERSION = 1;
        /// <summary>
        /// Length of the free-text message arrays: tsAlarmHistoryEntry.Message,
        /// tsAlarmData.CustomMessage and tsAlarmSetup.Message. It is the largest single block in
        /// the 137-byte history entry.
        /// </summary>
        public const int ALARM_MESSAGE_SIZE = 64;
        /// <summary>
        /// Used for tsAlarmHistoryEntry.StateMessage and for both TriggerMessage and ClearMessage
        /// in tsAlarmSetup, so the setup record spends 24 bytes on the two.
        /// </summary>
        public const int ALARM_STATE_MESSAGE_SIZE = 12; //Analog 12 characters Opaque, 12 clear (profiling)
        /// <summary>
        /// Length of the units text carried with an alarm value: ValueUnitsString in the history
        /// entry and ValueUnitsStringAtTrigger in tsAlarmData.
        /// </summary>
        public const int ALARM_UNITS_MESSAGE_SIZE = 12;
        /// <summary>
        /// Length of UnitNameString in both tsAlarmHistoryEntry and tsAlarmData.
        /// </summary>
        public const int ALARM_UNIT_NAME_SIZE = 32;
        /// <summary>
        /// Breaks down as 7 (timestamp) + 32 (unit name) + 64 (message) + 12 (state message) + 3
        /// flag bytes + 4 (float value) + 1 (decimal places) + 12 (units) + 2 (CRC) = 137.
        /// tsActiveAlarms slices each entry with this value, so it must follow any change to
        /// tsAlarmHistoryEntry or to the ALARM_* sizes.
        /// </summary>
        public const int SIZE_OF_tsAlarmHistoryEntry = 137;     //add up all members
        /// <summary>
        /// At 137 bytes per entry, 50 entries span 50 * 137 = 6850 bytes.
        /// </summary>
        public const int ALARM_HISTORY_NUM_ALARMS = 50;

        //-------------------------------------------------------------------------------------
        /* Cal History v1 Definitions */
        public const int CAL_HISTORY_NUM_ENTRIES = 50;
        public const int CAL_HISTORY_VERSION = 1;
        public const int CAL_HEADER_VERSION = 1;

        //-------------------------------------------------------------------------------------
        /* Delivery History v1 Definitions */
        public const int DELIVERY_HISTORY_NUM_ENTRIES = 50;
        public const int DELIVERY_HISTORY_VERSION = 1;
        public const int DELIVERY_HEADER_VERSION = 1;


        //-------------------------------------------------------------------------------------
        /* Daily Consumption History v1 Definitions */
        public const int DAILY_CONSUMPTION_HISTORY_NUM_ENTRIES = 70;
        public const int DAILY_CONSUMPTION_HISTORY_VERSION = 1;
        public const int DAILY_CONSUMPTION_HEADER_VERSION = 1;


        //-------------------------------------------------------------------------------------
        /* Weekly Consumption History v1 Definitions */
        public const int WEEKLY_CONSUMPTION_HISTORY_NUM_ENTRIES = 52;
        public const int WEEKLY_CONSUMPTION_HISTORY_VERSION = 1;
        public const int WEEKLY_CONSUMPTION_HEADER_VERSION = 1;



        //-------------------------------------------------------------------------------------
        /* Cal History v1 Structures */
        public const int CAL_UNIT_ID_SIZE = 32;
        public const int CAL_MESSAGE_SIZE = 64;
        /// <summary>
        /// Follows tsCalHistoryEntry field by field: 1 + 32 + 7 + 1 + 1 + 4 + 4 + 1 + 1 + 1 + 4 + 4
        /// + 4 + 2 = 67. Fifty such entries span 3350 bytes.
        /// </summary>
        public const int SIZE_OF_tsCalHistoryEntry = 67;        //add up all members

        //-------------------------------------------------------------------------------------
        /* Delivery History v1 Structures */
        public const int DELIVERY_TANK_ID_STRING_SIZE = 12;
        public const int DELIVERY_TANK_UNITS_SIZE = 12;

        /// <summary>
        /// The fields are the tank byte, the 12-byte tank ID, the 7-byte timestamp, the 4-byte
        /// value, the 12-byte units text and the 2-byte CRC, which sum to 1 + 12 + 7 + 4 + 12 + 2 =
        /// 38.
        /// </summary>
        public const int SIZE_OF_tsDeliveryHistoryEntry = 38;        //add up all members

        //-------------------------------------------------------------------------------------
        /* Daily Consumption History v1 Structures */
        public const int DAILY_CONSUMPTION_TANK_ID_STRING_SIZE = 12;
        public const int DAILY_CONSUMPTION_TANK_UNITS_SIZE = 12;

        /// <summary>
        /// Same six fields and the same sizes as the delivery entry, so 38 bytes as well.
        /// </summary>
        public const int SIZE_OF_tsDailyConsumptionHistoryEntry = 38;        //add up all members

        //-------------------------------------------------------------------------------------
        /* Weekly Consumption History v1 Structures */
        public const int WEEKLY_CONSUMPTION_TANK_ID_STRING_SIZE = 12;
        public const int WEEKLY_CONSUMPTION_TANK_UNITS_SIZE = 12;

        /// <summary>
        /// Like the daily entry but with a start and an end timestamp: 1 + 12 + 7 + 7 + 4 + 12 + 2
        /// = 45.
        /// </summary>
        public const int SIZE_OF_tsWeeklyConsumptionHistoryEntry = 45;        //add up all members

        /// <summary>
        /// Outer frame of 1 + 1 + 60 + 2 = 64 bytes: packet type, protocol version, a raw 60-byte
        /// payload and a 16-bit CRC. The payload is not interpreted here, and several 60-byte
        /// layouts below match its length. PacketBase is listed after a base class, so by C# rules
        /// it is an interface that all layout classes implement.
        /// </summary>
        public class tsSyreDorPacket : tsSyreDorPacketBaseV2thru_, PacketBase
        {
            /// <summary>
            /// Written as its byte value. On read, the cast keeps any byte, including values no
            /// enum member names.
            /// </summary>
            public teSyreDorPacketTypes PacketType { get; set; }
            /// <summary>
            /// A new instance holds 0 here. Nothing in this class assigns SYREDOR_PROTOCOL_VERSION,
            /// so the sender has to set it.
            /// </summary>
            public byte ProtocolVersion { get; set; }
            /// <summary>
            /// Starts as 60 zero bytes. ToByteArray writes whatever array is assigned, while both
            /// parsers always take 60 bytes, so the array must stay 60 long for a written frame to
            /// read back field for field.
            /// </summary>
            public byte[] Data { get; set; } = new byte[60];
            /// <summary>
            /// Occupies the last two bytes. This class only carries it and neither computes nor
            /// checks it against the other bytes.
            /// </summary>
            public UInt16 CRC { get; set; }
            

            /// <summary>
            /// Emits type, version, Data and CRC in that order. That gives 64 bytes when Data has
            /// its 60-byte length.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { (byte)PacketType, ProtocolVersion };

                Common.Add(Result, Data);
                Common.Add(Result, CRC);

                return Result.ToArray();
            }
            /// <summary>
            /// Wraps the array as a sequence and parses in place. Every byte[] overload in this
            /// file follows this pattern.
            /// </summary>
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Overwrites all four properties in place from the start of the sequence. The CRC is
            /// decoded by BitConverter in host byte order: on a little-endian host, the trailing
            /// bytes 0x34, 0x12 become 0x1234.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                // The enum cast does not check the byte, so a value not in teSyreDorPacketTypes
                // is kept as is.
                PacketType = (teSyreDorPacketTypes)Common.Grab(data, out data);
                ProtocolVersion = Common.Grab(data, out data);
                Data = Common.Grab(data, 60, out data);
                CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            /// <summary>
            /// Array entry point for the static parser below.
            /// </summary>
            public static tsSyreDorPacket CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// Builds a new frame with the same reads as FromByteArray. C# runs object-initializer
            /// assignments in the order written, so the order of these lines is the wire order.
            /// Reordering them would read each field from another field's bytes.
            /// </summary>
            public static tsSyreDorPacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorPacket()
                {
                    PacketType = (teSyreDorPacketTypes)Common.Grab(data, out data),
                    ProtocolVersion = Common.Grab(data, out data),
                    Data = Common.Grab(data, 60, out data),
                    CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Identity report of 33 bytes: 17 single bytes describing the running binary, the
        /// application firmware and model, and the bootloader firmware and model, then a 16-byte
        /// model ID string. Enum-typed fields travel as their byte value and come back through
        /// unchecked casts.
        /// </summary>
        public class tsSyreDorIDPacket : tsSyreDorIDPacketBaseV2thru_, PacketBase
        {
            /// <summary>
            /// Byte 0 of the report. Bytes 1 to 9 describe the application and bytes 10 to 16 the
            /// bootloader.
            /// </summary>
            public teBinaryTypes RunningBinaryType { get; set; }
            public teHardwareIDs AppFirmwareHardwareID { get; set; }
            public teBinaryTypes AppFirmwareBinaryType { get; set; }
            public byte AppFirmwareMajorVer { get; set; }
            public byte AppFirmwareMinorVer { get; set; }
            public teAppCodeModelIDs AppModelID { get; set; }
            public byte AppModelMajorVersion { get; set; }
            public byte AppModelMinorVersion { get; set; }
            public byte AppModelItemMapVersion { get; set; }
            public byte AppMRAMMapVersion { get; set; }
            public teHardwareIDs BootloaderHardwareID { get; set; }
            public teBinaryTypes BootloaderBinaryType { get; set; }
            public byte BootloaderFirmwareMajorVer { get; set; }
            public byte BootloaderFirmwareMinorVer { get; set; }
            public teBootloaderModelIDs BootloaderModelID { get; set; }
            public byte BootloaderModelMajorVer { get; set; }
            public byte BootloaderModelMinorVer { get; set; }
            /// <summary>
            /// Raw bytes, not decoded as text here. Both parsers replace the array with a 16-byte
            /// slice.
            /// </summary>
            public byte[] ModelIDString { get; set; } = new byte[MODEL_ID_STRING_LEN];
            

            /// <summary>
            /// The collection-initializer order is the wire order: the 17 one-byte fields from
            /// RunningBinaryType to BootloaderModelMinorVer, followed by ModelIDString at bytes 17
            /// to 32.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result =
                new List<byte>
                {
                    (byte)RunningBinaryType,
                    (byte)AppFirmwareHardwareID,
                    (byte)AppFirmwareBinaryType,
                    AppFirmwareMajorVer,
                    AppFirmwareMinorVer,
                    (byte)AppModelID,
                    AppModelMajorVersion,
                    AppModelMinorVersion,
                    AppModelItemMapVersion,
                    AppMRAMMapVersion,
                    (byte)BootloaderHardwareID,
                    (byte)BootloaderBinaryType,
                    BootloaderFirmwareMajorVer,
                    BootloaderFirmwareMinorVer,
                    (byte)BootloaderModelID,
                    BootloaderModelMajorVer,
                    BootloaderModelMinorVer,
                };

                Common.Add(Result, ModelIDString);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 17 single bytes and then the 16-byte string, overwriting every property, 33
            /// bytes in all.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                RunningBinaryType = (teBinaryTypes)Common.Grab(data, out data);
                AppFirmwareHardwareID = (teHardwareIDs)Common.Grab(data, out data);
                AppFirmwareBinaryType = (teBinaryTypes)Common.Grab(data, out data);
                AppFirmwareMajorVer = Common.Grab(data, out data);
                AppFirmwareMinorVer = Common.Grab(data, out data);
                AppModelID = (teAppCodeModelIDs)Common.Grab(data, out data);
                AppModelMajorVersion = Common.Grab(data, out data);
                AppModelMinorVersion = Common.Grab(data, out data);
                AppModelItemMapVersion = Common.Grab(data, out data);
                AppMRAMMapVersion = Common.Grab(data, out data);
                BootloaderHardwareID = (teHardwareIDs)Common.Grab(data, out data);
                BootloaderBinaryType = (teBinaryTypes)Common.Grab(data, out data);
                BootloaderFirmwareMajorVer = Common.Grab(data, out data);
                BootloaderFirmwareMinorVer = Common.Grab(data, out data);
                BootloaderModelID = (teBootloaderModelIDs)Common.Grab(data, out data);
                BootloaderModelMajorVer = Common.Grab(data, out data);
                BootloaderModelMinorVer = Common.Grab(data, out data);
                // The read count comes from STRING_ITEM_DEFAULT_SIZE, while the buffer is
                // allocated with MODEL_ID_STRING_LEN. Both are 16.
                ModelIDString = Common.Grab(data, SyreDorStructuresV3.STRING_ITEM_DEFAULT_SIZE, out data);
            }

            public static tsSyreDorIDPacket CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// Builds a new identity report; initializer order matches ToByteArray byte for byte.
            /// </summary>
            public static tsSyreDorIDPacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorIDPacket()
                {
                    RunningBinaryType = (teBinaryTypes)Common.Grab(data, out data),
                    AppFirmwareHardwareID = (teHardwareIDs)Common.Grab(data, out data),
                    AppFirmwareBinaryType = (teBinaryTypes)Common.Grab(data, out data),
                    AppFirmwareMajorVer = Common.Grab(data, out data),
                    AppFirmwareMinorVer = Common.Grab(data, out data),
                    AppModelID = (teAppCodeModelIDs)Common.Grab(data, out data),
                    AppModelMajorVersion = Common.Grab(data, out data),
                    AppModelMinorVersion = Common.Grab(data, out data),
                    AppModelItemMapVersion = Common.Grab(data, out data),
                    AppMRAMMapVersion = Common.Grab(data, out data),
                    BootloaderHardwareID = (teHardwareIDs)Common.Grab(data, out data),
                    BootloaderBinaryType = (teBinaryTypes)Common.Grab(data, out data),
                    BootloaderFirmwareMajorVer = Common.Grab(data, out data),
                    BootloaderFirmwareMinorVer = Common.Grab(data, out data),
                    BootloaderModelID = (teBootloaderModelIDs)Common.Grab(data, out data),
                    BootloaderModelMajorVer = Common.Grab(data, out data),
                    BootloaderModelMinorVer = Common.Grab(data, out data),
                    ModelIDString = Common.Grab(data, SyreDorStructuresV3.STRING_ITEM_DEFAULT_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// One flash write chunk: a 4-byte start address, a 1-byte count and a fixed 48-byte data
        /// buffer, 53 bytes in all.
        /// </summary>
        public class tsSyreDorWriteFlashBufPacket : PacketBase
        {
            /// <summary>
            /// Bytes 0 to 3 of the packet, decoded in host byte order.
            /// </summary>
            public UInt32 StartAddress;
            /// <summary>
            /// Independent of Bytes.Length. A 20-byte chunk is sent as Size = 20 together with the
            /// whole 48-byte buffer, so the other 28 buffer bytes are sent as well.
            /// </summary>
            public byte Size;
            /// <summary>
            /// Must keep its 48-byte length. ToByteArray writes whatever array is assigned, but
            /// both parsers always read 48 bytes after Size.
            /// </summary>
            public byte[] Bytes = new byte[SyreDorStructuresV3.FLASH_WRITE_DATA_MAX_SIZE];

            /// <summary>
            /// Writes the address, then Size, then the whole buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Common.Add(Result, StartAddress);
                Result.Add(Size);

                Common.Add(Result, Bytes);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 4 + 1 + 48 bytes. The 48 are taken no matter what value Size holds.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                StartAddress = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                Size = Common.Grab(data, out data);
                Bytes = Common.Grab(data, SyreDorStructuresV3.FLASH_WRITE_DATA_MAX_SIZE, out data);
            }

            public static tsSyreDorWriteFlashBufPacket CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// Builds a new chunk in the same field order as ToByteArray.
            /// </summary>
            public static tsSyreDorWriteFlashBufPacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorWriteFlashBufPacket()
                {
                    StartAddress = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    Size = Common.Grab(data, out data),
                    Bytes = Common.Grab(data, SyreDorStructuresV3.FLASH_WRITE_DATA_MAX_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Reply of 18 bytes: a 16-byte bootloader definition header followed by a 2-byte CRC
        /// value.
        /// </summary>
        public class tsSyreDorVerifyBootloaderResponsePacket : PacketBase
        {
            /// <summary>
            /// A new instance leaves this null, so it must be assigned before ToByteArray, which
            /// calls into it.
            /// </summary>
            public tsBootloaderDefHeader BootloaderDefHeader;
            /// <summary>
            /// Only carried. This class does not compare it with BootloaderDefHeader.BootloaderCRC.
            /// </summary>
            public UInt16 CalcCRC;

            /// <summary>
            /// Serializes the nested header first, then the 2-byte CRC, so the CRC always sits at
            /// bytes 16 and 17 when the header is 16 bytes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Common.Add(Result, BootloaderDefHeader.ToByteArray());
                Common.Add(Result, CalcCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            public void FromByteArray(IEnumerable<byte> data)
            {
                // Hands exactly 16 bytes (the STRING_ITEM_DEFAULT_SIZE count) to the header parser
                // before CalcCRC is read. A different count here would move CalcCRC to the wrong
                // bytes.
                BootloaderDefHeader = tsBootloaderDefHeader.CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.STRING_ITEM_DEFAULT_SIZE, out data));
                CalcCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsSyreDorVerifyBootloaderResponsePacket CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// Same two reads as FromByteArray, building a new object.
            /// </summary>
            public static tsSyreDorVerifyBootloaderResponsePacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorVerifyBootloaderResponsePacket()
                {
                    BootloaderDefHeader = tsBootloaderDefHeader.CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.STRING_ITEM_DEFAULT_SIZE, out data)),
                    CalcCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// A single 4-byte acknowledgement word.
        /// </summary>
        public class tsSyreDorAckResponsePacket : PacketBase
        {
            /// <summary>
            /// Decoded with BitConverter in host byte order. No particular values are interpreted
            /// here.
            /// </summary>
            public UInt32 Ack;

            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Common.Add(Result, Ack);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            public void FromByteArray(IEnumerable<byte> data)
            {
                // Takes the first four bytes. Anything after them is ignored.
                Ack = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
            }

            public static tsSyreDorAckResponsePacket CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            public static tsSyreDorAckResponsePacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorAckResponsePacket()
                {
                    Ack = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                };
            }

        }
        /// <summary>
        /// Layout: 4 single bytes, ItemID, Offset, Value, then two flag bytes, 14 bytes in all. The
        /// first three fields match the identity reported in tsSyreDorIDPacket.
        /// </summary>
        public class tsSyreDorWriteItem : PacketBase
        {
            public teHardwareIDs AppFirmwareHardwareID;
            public teAppCodeModelIDs AppModelID;
            public byte AppModelItemMapVersion;
            /// <summary>
            /// Byte 3 of the request. The enum values run from 0 to 7 and are not range-checked
            /// when read back.
            /// </summary>
            public teItemClass ItemClass;
            /// <summary>
            /// Bytes 4 and 5.
            /// </summary>
            public UInt16 ItemID;
            /// <summary>
            /// Bytes 6 and 7.
            /// </summary>
            public UInt16 Offset;
            /// <summary>
            /// Bytes 8 to 11, carried as a plain UInt32. This class does no conversion based on the
            /// item's type or class.
            /// </summary>
            public UInt32 Value;
            public byte SkipRuleCheck; //probably required only for param record hash calculations
            public byte SkipResponse; //only for speed (no waiting for return packet inside iface code)

            /// <summary>
            /// Produces the 14-byte request: four single bytes (0 to 3), ItemID (4 to 5), Offset (6
            /// to 7), Value (8 to 11), SkipRuleCheck (12) and SkipResponse (13).
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>
                {
                    (byte)AppFirmwareHardwareID,
                    (byte)AppModelID,
                    AppModelItemMapVersion,
                    (byte)ItemClass,
                };

                Common.Add(Result, ItemID);
                Common.Add(Result, Offset);
                Common.Add(Result, Value);

                Result.Add(SkipRuleCheck);
                Result.Add(SkipResponse);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 14 bytes back in the same order, overwriting every field.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                AppFirmwareHardwareID = (teHardwareIDs)Common.Grab(data, out data);
                AppModelID = (teAppCodeModelIDs)Common.Grab(data, out data);
                AppModelItemMapVersion = Common.Grab(data, out data);
                ItemClass = (teItemClass)Common.Grab(data, out data);
                ItemID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                SkipRuleCheck = Common.Grab(data, out data);
                SkipResponse = Common.Grab(data, out data);
            }

            public static tsSyreDorWriteItem CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// Builds a new request from the same 14-byte sequence. The initializer order is the
            /// byte order.
            /// </summary>
            public static tsSyreDorWriteItem CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorWriteItem()
                {
                    AppFirmwareHardwareID = (teHardwareIDs)Common.Grab(data, out data),
                    AppModelID = (teAppCodeModelIDs)Common.Grab(data, out data),
                    AppModelItemMapVersion = Common.Grab(data, out data),
                    ItemClass = (teItemClass)Common.Grab(data, out data),
                    ItemID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    SkipRuleCheck = Common.Grab(data, out data),
                    SkipResponse = Common.Grab(data, out data),
                };
            }

        }
        /// <summary>
        /// Reply of 1 + 59 = 60 bytes to an item write: a status byte, then a fixed message block.
        /// </summary>
        public class tsSyreDorWriteItemResponse : PacketBase
        {
            /// <summary>
            /// Byte 0. It is carried as a raw byte; this class attaches no meaning to particular
            /// values.
            /// </summary>
            public byte WriteFailed;
            /// <summary>
            /// Raw bytes, not decoded as text here. The parsers always replace it with a 59-byte
            /// slice, so an assigned array of another length would make the written reply differ
            /// from 60 bytes.
            /// </summary>
            public byte[] Message = new byte[SyreDorStructuresV3.WRITE_ITEM_RESPONSE_MESSAGE_SIZE];

            /// <summary>
            /// Status byte first, then the whole message array.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { WriteFailed };

                Common.Add(Result, Message);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Takes one byte, then 59 bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                WriteFailed = Common.Grab(data, out data);
                Message = Common.Grab(data, SyreDorStructuresV3.WRITE_ITEM_RESPONSE_MESSAGE_SIZE, out data);
            }

            public static tsSyreDorWriteItemResponse CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// Builds a new reply from the same 60-byte sequence.
            /// </summary>
            public static tsSyreDorWriteItemResponse CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorWriteItemResponse()
                {
                    WriteFailed = Common.Grab(data, out data),
                    Message = Common.Grab(data, SyreDorStructuresV3.WRITE_ITEM_RESPONSE_MESSAGE_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Same first 8 bytes as tsSyreDorWriteItem, without Value or the flags.
        /// </summary>
        public class tsSyreDorReadItem : PacketBase
        {
            public teHardwareIDs AppFirmwareHardwareID;
            public teAppCodeModelIDs AppModelID;
            public byte AppModelItemMapVersion;
            public teItemClass ItemClass;
            public UInt16 ItemID;
            public UInt16 Offset;

            /// <summary>
            /// Produces the 8-byte read request: four single bytes, then ItemID at bytes 4 to 5 and
            /// Offset at bytes 6 to 7.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>
                {
                    (byte)AppFirmwareHardwareID,
                    (byte)AppModelID,
                    AppModelItemMapVersion,
                    (byte)ItemClass,
                };
                Common.Add(Result, ItemID);
                Common.Add(Result, Offset);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 8 bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                AppFirmwareHardwareID = (teHardwareIDs)Common.Grab(data, out data);
                AppModelID = (teAppCodeModelIDs)Common.Grab(data, out data);
                AppModelItemMapVersion = Common.Grab(data, out data);
                ItemClass = (teItemClass)Common.Grab(data, out data);
                ItemID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsSyreDorReadItem CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New read request built from the same 8-byte sequence.
            /// </summary>
            public static tsSyreDorReadItem CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadItem()
                {
                    AppFirmwareHardwareID = (teHardwareIDs)Common.Grab(data, out data),
                    AppModelID = (teAppCodeModelIDs)Common.Grab(data, out data),
                    AppModelItemMapVersion = Common.Grab(data, out data),
                    ItemClass = (teItemClass)Common.Grab(data, out data),
                    ItemID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// tsSyreDorReadItem plus the 4-byte Value, 12 bytes in all.
        /// </summary>
        public class tsSyreDorReadItemResponse : PacketBase
        {
            public teHardwareIDs AppFirmwareHardwareID;
            public teAppCodeModelIDs AppModelID;
            public byte AppModelItemMapVersion;
            public teItemClass ItemClass;
            public UInt16 ItemID;
            public UInt16 Offset;
            /// <summary>
            /// Bytes 8 to 11, the only part that tsSyreDorReadItem does not have.
            /// </summary>
            public UInt32 Value;

            /// <summary>
            /// Writes the 12 bytes: the same first 8 as the read request, then Value.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>
                {
                    (byte)AppFirmwareHardwareID,
                    (byte)AppModelID,
                    AppModelItemMapVersion,
                    (byte)ItemClass,
                };
                Common.Add(Result, ItemID);
                Common.Add(Result, Offset);
                Common.Add(Result, Value);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads all seven fields in wire order. Values of ItemClass and the ID enums outside
            /// their declared members are kept as is.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                AppFirmwareHardwareID = (teHardwareIDs)Common.Grab(data, out data);
                AppModelID = (teAppCodeModelIDs)Common.Grab(data, out data);
                AppModelItemMapVersion = Common.Grab(data, out data);
                ItemClass = (teItemClass)Common.Grab(data, out data);
                ItemID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
            }

            public static tsSyreDorReadItemResponse CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New response built from the same 12-byte sequence.
            /// </summary>
            public static tsSyreDorReadItemResponse CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadItemResponse()
                {
                    AppFirmwareHardwareID = (teHardwareIDs)Common.Grab(data, out data),
                    AppModelID = (teAppCodeModelIDs)Common.Grab(data, out data),
                    AppModelItemMapVersion = Common.Grab(data, out data),
                    ItemClass = (teItemClass)Common.Grab(data, out data),
                    ItemID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                };
            }

        }
        /// <summary>
        /// Alarm history transfer packet of 59 bytes: a 16-bit Offset, a count byte and a fixed
        /// 56-byte buffer.
        /// </summary>
        public class tsSyreDorReadAlarmHistory : PacketBase
        {
            /// <summary>
            /// Bytes 0 and 1. Being 16 bits wide, it can express positions 0 to 65535.
            /// </summary>
            public UInt16 Offset;
            /// <summary>
            /// Carried separately from the buffer. Serialization always moves all 56 Bytes, so a
            /// count of 10 still sends 46 further buffer bytes.
            /// </summary>
            public byte NumBytes;
            /// <summary>
            /// Must keep 56 bytes. The parsers always read READ_ALARM_HISTORY_DATA_MAX_SIZE bytes
            /// after NumBytes.
            /// </summary>
            public byte[] Bytes = new byte[SyreDorStructuresV3.READ_ALARM_HISTORY_DATA_MAX_SIZE];

            /// <summary>
            /// Writes Offset, then NumBytes, then the whole buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();
                Common.Add(Result, Offset);
                Result.Add(NumBytes);
                Common.Add(Result, Bytes);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 2 + 1 + 56 bytes regardless of NumBytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                NumBytes = Common.Grab(data, out data);
                Bytes = Common.Grab(data, SyreDorStructuresV3.READ_ALARM_HISTORY_DATA_MAX_SIZE, out data);
            }

            public static tsSyreDorReadAlarmHistory CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New packet built from the same 59-byte sequence.
            /// </summary>
            public static tsSyreDorReadAlarmHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadAlarmHistory()
                {
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    NumBytes = Common.Grab(data, out data),
                    Bytes = Common.Grab(data, SyreDorStructuresV3.READ_ALARM_HISTORY_DATA_MAX_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Calibration history transfer packet. The layout is identical to the alarm one: 2-byte
        /// Offset, 1-byte count, 56-byte buffer, 59 bytes.
        /// </summary>
        public class tsSyreDorReadCalHistory : PacketBase
        {
            public UInt16 Offset;
            public byte NumBytes;
            /// <summary>
            /// Fixed at READ_CAL_HISTORY_DATA_MAX_SIZE. A 67-byte calibration entry does not fit in
            /// one 56-byte buffer.
            /// </summary>
            public byte[] Bytes = new byte[SyreDorStructuresV3.READ_CAL_HISTORY_DATA_MAX_SIZE];

            /// <summary>
            /// Offset, NumBytes, then the whole buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();
                Common.Add(Result, Offset);
                Result.Add(NumBytes);
                Common.Add(Result, Bytes);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 59 bytes in the same order, whatever NumBytes holds.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                NumBytes = Common.Grab(data, out data);
                Bytes = Common.Grab(data, SyreDorStructuresV3.READ_CAL_HISTORY_DATA_MAX_SIZE, out data);
            }

            public static tsSyreDorReadCalHistory CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New packet built from the same sequence.
            /// </summary>
            public static tsSyreDorReadCalHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadCalHistory()
                {
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    NumBytes = Common.Grab(data, out data),
                    Bytes = Common.Grab(data, SyreDorStructuresV3.READ_CAL_HISTORY_DATA_MAX_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Delivery history transfer packet: 2-byte Offset, 1-byte count and a 38-byte buffer, 41
        /// bytes.
        /// </summary>
        public class tsSyreDorReadDeliveryHistory : PacketBase
        {
            public UInt16 Offset;
            public byte NumBytes;
            /// <summary>
            /// Its 38 bytes equal one tsDeliveryHistoryEntry.
            /// </summary>
            public byte[] Bytes = new byte[SyreDorStructuresV3.READ_DELIVERY_HISTORY_DATA_MAX_SIZE];

            /// <summary>
            /// Offset, NumBytes, then the 38-byte buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();
                Common.Add(Result, Offset);
                Result.Add(NumBytes);
                Common.Add(Result, Bytes);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 2 + 1 + 38 bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                NumBytes = Common.Grab(data, out data);
                Bytes = Common.Grab(data, SyreDorStructuresV3.READ_DELIVERY_HISTORY_DATA_MAX_SIZE, out data);
            }

            public static tsSyreDorReadDeliveryHistory CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New packet built from the same 41-byte sequence.
            /// </summary>
            public static tsSyreDorReadDeliveryHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadDeliveryHistory()
                {
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    NumBytes = Common.Grab(data, out data),
                    Bytes = Common.Grab(data, SyreDorStructuresV3.READ_DELIVERY_HISTORY_DATA_MAX_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Daily consumption transfer packet, laid out like the delivery one: 2 + 1 + 38 = 41
        /// bytes.
        /// </summary>
        public class tsSyreDorReadDailyConsumptionHistory : PacketBase
        {
            public UInt16 Offset;
            public byte NumBytes;
            /// <summary>
            /// Its 38 bytes equal one tsDailyConsumptionHistoryEntry.
            /// </summary>
            public byte[] Bytes = new byte[SyreDorStructuresV3.READ_DAILY_CONSUMPTION_HISTORY_DATA_MAX_SIZE];

            /// <summary>
            /// Offset, NumBytes, then the buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();
                Common.Add(Result, Offset);
                Result.Add(NumBytes);
                Common.Add(Result, Bytes);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 41 bytes in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                NumBytes = Common.Grab(data, out data);
                Bytes = Common.Grab(data, SyreDorStructuresV3.READ_DAILY_CONSUMPTION_HISTORY_DATA_MAX_SIZE, out data);
            }

            public static tsSyreDorReadDailyConsumptionHistory CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New packet built from the same sequence.
            /// </summary>
            public static tsSyreDorReadDailyConsumptionHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadDailyConsumptionHistory()
                {
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    NumBytes = Common.Grab(data, out data),
                    Bytes = Common.Grab(data, SyreDorStructuresV3.READ_DAILY_CONSUMPTION_HISTORY_DATA_MAX_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Weekly consumption transfer packet: 2 + 1 + 45 = 48 bytes.
        /// </summary>
        public class tsSyreDorReadWeeklyConsumptionHistory : PacketBase
        {
            public UInt16 Offset;
            public byte NumBytes;
            /// <summary>
            /// Its 45 bytes equal one tsWeeklyConsumptionHistoryEntry.
            /// </summary>
            public byte[] Bytes = new byte[SyreDorStructuresV3.READ_WEEKLY_CONSUMPTION_HISTORY_DATA_MAX_SIZE];

            /// <summary>
            /// Offset, NumBytes, then the 45-byte buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();
                Common.Add(Result, Offset);
                Result.Add(NumBytes);
                Common.Add(Result, Bytes);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 48 bytes in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                NumBytes = Common.Grab(data, out data);
                Bytes = Common.Grab(data, SyreDorStructuresV3.READ_WEEKLY_CONSUMPTION_HISTORY_DATA_MAX_SIZE, out data);
            }

            public static tsSyreDorReadWeeklyConsumptionHistory CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New packet built from the same sequence.
            /// </summary>
            public static tsSyreDorReadWeeklyConsumptionHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadWeeklyConsumptionHistory()
                {
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    NumBytes = Common.Grab(data, out data),
                    Bytes = Common.Grab(data, SyreDorStructuresV3.READ_WEEKLY_CONSUMPTION_HISTORY_DATA_MAX_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// FSC2 block write request: Area, NumItems, a 16-bit Offset and a 56-byte buffer. Unlike
        /// the history packets, the two single bytes come before Offset, so Offset sits at bytes 2
        /// and 3.
        /// </summary>
        public class tsSyreDorWriteFSC2Blockware : PacketBase
        {
            public byte Area;
            /// <summary>
            /// Carried as a count byte. Serialization always moves the full 56-byte buffer,
            /// whatever this says.
            /// </summary>
            public byte NumItems;
            public UInt16 Offset;
            /// <summary>
            /// Must keep 56 bytes. Both parsers read WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE bytes at
            /// the end.
            /// </summary>
            public byte[] Bytes = new byte[SyreDorStructuresV3.WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE];

            /// <summary>
            /// Area and NumItems, then Offset, then the whole buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { Area, NumItems };
                Common.Add(Result, Offset);
                Common.Add(Result, Bytes);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 1 + 1 + 2 + 56 bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Area = Common.Grab(data, out data);
                NumItems = Common.Grab(data, out data);
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                Bytes = Common.Grab(data, SyreDorStructuresV3.WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE, out data);
            }

            public static tsSyreDorWriteFSC2Blockware CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New request built from the same 60-byte sequence.
            /// </summary>
            public static tsSyreDorWriteFSC2Blockware CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorWriteFSC2Blockware()
                {
                    Area = Common.Grab(data, out data),
                    NumItems = Common.Grab(data, out data),
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    Bytes = Common.Grab(data, SyreDorStructuresV3.WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// 1 status byte and a 59-byte message, 60 bytes in all. The layout is the same as
        /// tsSyreDorWriteItemResponse.
        /// </summary>
        public class tsSyreDorWriteFSC2BlockwareResponse : PacketBase
        {
            /// <summary>
            /// Byte 0 of the 60-byte reply, kept as a raw byte.
            /// </summary>
            public byte WriteFailed;
            /// <summary>
            /// The parsers always read 59 bytes here, replacing the initial array.
            /// </summary>
            public byte[] Message = new byte[SyreDorStructuresV3.WRITE_FSC2_BlOCKS_RESPONSE_MESSAGE_SIZE];

            /// <summary>
            /// Status byte, then the message.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { WriteFailed };
                Common.Add(Result, Message);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads one byte, then 59.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                WriteFailed = Common.Grab(data, out data);
                Message = Common.Grab(data, SyreDorStructuresV3.WRITE_FSC2_BlOCKS_RESPONSE_MESSAGE_SIZE, out data);
            }

            public static tsSyreDorWriteFSC2BlockwareResponse CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New reply built from the same sequence.
            /// </summary>
            public static tsSyreDorWriteFSC2BlockwareResponse CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorWriteFSC2BlockwareResponse()
                {
                    WriteFailed = Common.Grab(data, out data),
                    Message = Common.Grab(data, SyreDorStructuresV3.WRITE_FSC2_BlOCKS_RESPONSE_MESSAGE_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Same 60-byte layout as tsSyreDorWriteFSC2Blockware, including the buffer size constant.
        /// </summary>
        public class tsSyreDorReadFSC2Blockware : PacketBase
        {
            public byte Area;
            public byte NumItems;
            public UInt16 Offset;
            /// <summary>
            /// Allocated and read with the write packet's constant, so a change to
            /// WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE resizes both FSC2 packets together.
            /// </summary>
            public byte[] Bytes = new byte[SyreDorStructuresV3.WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE];

            /// <summary>
            /// Area, NumItems, Offset, then the buffer.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { Area, NumItems };
                Common.Add(Result, Offset);
                Common.Add(Result, Bytes);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 60 bytes in the same order as the write packet.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Area = Common.Grab(data, out data);
                NumItems = Common.Grab(data, out data);
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                Bytes = Common.Grab(data, SyreDorStructuresV3.WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE, out data);
            }

            public static tsSyreDorReadFSC2Blockware CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New packet built from the same sequence.
            /// </summary>
            public static tsSyreDorReadFSC2Blockware CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadFSC2Blockware()
                {
                    Area = Common.Grab(data, out data),
                    NumItems = Common.Grab(data, out data),
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    Bytes = Common.Grab(data, SyreDorStructuresV3.WRITE_FSC2_BLOCKWARE_DATA_MAX_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Three bytes of retentive system data: MRAM map version, machine and machine item
        /// version, in that order.
        /// </summary>
        public class tsSystemRetentive : PacketBase
        {
            public byte MRAMMapVersion;
            public byte Machine;
            public byte MachineItemVersion;

            /// <summary>
            /// Emits the three bytes in field order.
            /// </summary>
            public byte[] ToByteArray()
            {
                return new List<byte> { MRAMMapVersion, Machine, MachineItemVersion }.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the three bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                MRAMMapVersion = Common.Grab(data, out data);
                Machine = Common.Grab(data, out data);
                MachineItemVersion = Common.Grab(data, out data);
            }

            public static tsSystemRetentive CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New record built from the first three bytes.
            /// </summary>
            public static tsSystemRetentive CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSystemRetentive()
                {
                    MRAMMapVersion = Common.Grab(data, out data),
                    Machine = Common.Grab(data, out data),
                    MachineItemVersion = Common.Grab(data, out data),
                };
            }

        }
        /// <summary>
        /// Fatal error record of 24 bytes: an error code byte, seven single-byte date and time
        /// fields, then FATAL_ERRORS_NUM_ERRORS 32-bit words.
        /// </summary>
        public class tsFatalError : PacketBase
        {
            /// <summary>
            /// Byte 0, from teFatalErrors. Values from 0 (eNoError) to 13 are named, and other
            /// bytes pass through the cast unchanged.
            /// </summary>
            public teFatalErrors Error;
            public byte Month;
            public byte Day;
            /// <summary>
            /// One byte, so it holds 0 to 255. No century or offset is applied here.
            /// </summary>
            public byte Year;
            public byte Hour;
            public byte Minute;
            public byte Second;
            public byte DayOfWeek;
            /// <summary>
            /// Must hold exactly four words when written. The parsers always read back four words,
            /// 16 bytes.
            /// </summary>
            public UInt32[] Data = new UInt32[SyreDorStructuresV3.FATAL_ERRORS_NUM_ERRORS];

            /// <summary>
            /// Writes the code and the seven time bytes (bytes 0 to 7), then the words at bytes 8
            /// to 23.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> temp = new List<byte>();

                temp.Add((byte)Error);
                temp.Add(Month);
                temp.Add(Day);
                temp.Add(Year);
                temp.Add(Hour);
                temp.Add(Minute);
                temp.Add(Second);
                temp.Add(DayOfWeek);

                // Passes the words to Common.Add one at a time in index order, so Data[0] lands at
                // bytes 8 to 11 and Data[3] at bytes 20 to 23.
                Data.Each
                (
                    d =>
                        {
                            Common.Add(temp, d);
                        }
                );

                return temp.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the eight single bytes, then the four words.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Error = (teFatalErrors)Common.Grab(data, out data);
                Month = Common.Grab(data, out data);
                Day = Common.Grab(data, out data);
                Year = Common.Grab(data, out data);
                Hour = Common.Grab(data, out data);
                Minute = Common.Grab(data, out data);
                Second = Common.Grab(data, out data);
                DayOfWeek = Common.Grab(data, out data);

                // The zeros in the new array are never used. Select only supplies four iterations,
                // each grabbing 4 bytes, and ToArray runs them immediately, so data has moved past
                // all 16 bytes when this returns.
                Data =
                    new uint[SyreDorStructuresV3.FATAL_ERRORS_NUM_ERRORS]
                        .Select(x => { x = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0); return x; })
                        .ToArray();
            }

            public static tsFatalError CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// Builds a new record with the same reads. The Data initializer relies on the same
            /// eager ToArray to consume its 16 bytes in order.
            /// </summary>
            public static tsFatalError CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsFatalError()
                {
                    Error = (teFatalErrors)Common.Grab(data, out data),
                    Month = Common.Grab(data, out data),
                    Day = Common.Grab(data, out data),
                    Year = Common.Grab(data, out data),
                    Hour = Common.Grab(data, out data),
                    Minute = Common.Grab(data, out data),
                    Second = Common.Grab(data, out data),
                    DayOfWeek = Common.Grab(data, out data),

                    Data =
                        new uint[SyreDorStructuresV3.FATAL_ERRORS_NUM_ERRORS]
                            .Select(x => { x = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0); return x; })
                            .ToArray(),
                };
            }

        }
        /// <summary>
        /// Four-byte bootloader request header: version byte, request byte, then a 16-bit CRC.
        /// </summary>
        public class tsBootloaderRequestHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte BootloadRequest;
            /// <summary>
            /// Bytes 2 and 3. It is carried, not computed or checked here.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Version, request, then the CRC.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { HeaderVersion, BootloadRequest };

                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 1 + 1 + 2 bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                BootloadRequest = Common.Grab(data, out data);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsBootloaderRequestHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the first four bytes.
            /// </summary>
            public static tsBootloaderRequestHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderRequestHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    BootloadRequest = Common.Grab(data, out data),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// 4 single bytes, two UInt32 and two UInt16, 16 bytes in all.
        /// tsSyreDorVerifyBootloaderResponsePacket depends on that size.
        /// </summary>
        public class tsBootloaderDefHeader : PacketBase
        {
            public byte HeaderVersion;
            /// <summary>
            /// Future1 to Future3 fill bytes 1 to 3, which puts BootloaderFlashAddress at byte 4.
            /// They are carried through unchanged.
            /// </summary>
            public byte Future1;
            public byte Future2;
            public byte Future3;
            /// <summary>
            /// Bytes 4 to 7.
            /// </summary>
            public UInt32 BootloaderFlashAddress;
            /// <summary>
            /// Bytes 8 to 11.
            /// </summary>
            public UInt32 BootloaderSize;
            /// <summary>
            /// Bytes 12 and 13, carried as read. This class computes no checksum.
            /// </summary>
            public UInt16 BootloaderCRC;
            /// <summary>
            /// Bytes 14 and 15, the last of the 16.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Writes the four single bytes, the two 32-bit values and then the two 16-bit CRCs.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result =
                    new List<byte>
                    {
                        HeaderVersion,
                        Future1,
                        Future2,
                        Future3,
                    };

                Common.Add(Result, BootloaderFlashAddress);
                Common.Add(Result, BootloaderSize);

                Common.Add(Result, BootloaderCRC);
                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 4 + 4 + 4 + 2 + 2 = 16 bytes in wire order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                Future1 = Common.Grab(data, out data);
                Future2 = Common.Grab(data, out data);
                Future3 = Common.Grab(data, out data);
                BootloaderFlashAddress = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                BootloaderSize = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                BootloaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsBootloaderDefHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 16 bytes. tsSyreDorVerifyBootloaderResponsePacket
            /// calls this on its 16-byte slice.
            /// </summary>
            public static tsBootloaderDefHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderDefHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    Future1 = Common.Grab(data, out data),
                    Future2 = Common.Grab(data, out data),
                    Future3 = Common.Grab(data, out data),
                    BootloaderFlashAddress = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    BootloaderSize = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    BootloaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// 8 single bytes and a 2-byte CRC, 10 bytes in all. The IDs are plain bytes here rather
        /// than the enums used in tsSyreDorIDPacket.
        /// </summary>
        public class tsBootloaderInfoHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte BootloaderHardwareID;
            public byte BootloaderBinaryType;
            public byte BootloaderFirmwareMajorVersion;
            public byte BootloaderFirmwareMinorVersion;
            public byte BootloaderModelID;
            public byte BootloaderModelMajorVersion;
            public byte BootloaderModelMinorVersion;
            /// <summary>
            /// Bytes 8 and 9, after the eight single bytes.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Writes the eight bytes, then the CRC.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result =
                   new List<byte>()
                   {
                        HeaderVersion,
                        BootloaderHardwareID,
                        BootloaderBinaryType,
                        BootloaderFirmwareMajorVersion,
                        BootloaderFirmwareMinorVersion,
                        BootloaderModelID,
                        BootloaderModelMajorVersion,
                        BootloaderModelMinorVersion,
                   };

                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 8 + 2 bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                BootloaderHardwareID = Common.Grab(data, out data);
                BootloaderBinaryType = Common.Grab(data, out data);
                BootloaderFirmwareMajorVersion = Common.Grab(data, out data);
                BootloaderFirmwareMinorVersion = Common.Grab(data, out data);
                BootloaderModelID = Common.Grab(data, out data);
                BootloaderModelMajorVersion = Common.Grab(data, out data);
                BootloaderModelMinorVersion = Common.Grab(data, out data);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsBootloaderInfoHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 10 bytes.
            /// </summary>
            public static tsBootloaderInfoHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderInfoHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    BootloaderHardwareID = Common.Grab(data, out data),
                    BootloaderBinaryType = Common.Grab(data, out data),
                    BootloaderFirmwareMajorVersion = Common.Grab(data, out data),
                    BootloaderFirmwareMinorVersion = Common.Grab(data, out data),
                    BootloaderModelID = Common.Grab(data, out data),
                    BootloaderModelMajorVersion = Common.Grab(data, out data),
                    BootloaderModelMinorVersion = Common.Grab(data, out data),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Sixteen-byte header with the same shape as tsBootloaderDefHeader: a version byte, three
        /// Future bytes, a 32-bit address, a 32-bit size and two 16-bit CRCs.
        /// </summary>
        public class tsBootloaderAppDefHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte Future1;
            public byte Future2;
            public byte Future3;
            /// <summary>
            /// Bytes 4 to 7, after the three filler bytes.
            /// </summary>
            public UInt32 AppFirmwareFlashAddress;
            /// <summary>
            /// Bytes 8 to 11.
            /// </summary>
            public UInt32 AppFirmwareSize;
            /// <summary>
            /// Bytes 12 and 13, carried as read.
            /// </summary>
            public UInt16 AppFirmwareCRC;
            /// <summary>
            /// Bytes 14 and 15.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Single bytes, then the address and size, then both CRCs.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result =
                    new List<byte>()
                    {
                        HeaderVersion,
                        Future1,
                        Future2,
                        Future3,
                    };

                Common.Add(Result, AppFirmwareFlashAddress);
                Common.Add(Result, AppFirmwareSize);

                Common.Add(Result, AppFirmwareCRC);
                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 16 bytes in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                Future1 = Common.Grab(data, out data);
                Future2 = Common.Grab(data, out data);
                Future3 = Common.Grab(data, out data);
                AppFirmwareFlashAddress = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                AppFirmwareSize = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                AppFirmwareCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsBootloaderAppDefHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 16 bytes.
            /// </summary>
            public static tsBootloaderAppDefHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderAppDefHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    Future1 = Common.Grab(data, out data),
                    Future2 = Common.Grab(data, out data),
                    Future3 = Common.Grab(data, out data),
                    AppFirmwareFlashAddress = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    AppFirmwareSize = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    AppFirmwareCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// 10 single bytes and a 2-byte CRC, 12 bytes in all. The fields mirror the App* bytes of
        /// tsSyreDorIDPacket.
        /// </summary>
        public class tsBootloaderAppInfoHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte AppFirmwareHardwareID;
            public byte AppFirmwareBinaryType;
            public byte AppFirmwareMajorVersion;
            public byte AppFirmwareMinorVersion;
            public byte AppModelID;
            public byte AppModelMajorVersion;
            public byte AppModelMinorVersion;
            public byte AppModelItemMapVersion;
            public byte AppMRAMMapVersion;
            /// <summary>
            /// Bytes 10 and 11, after the ten single bytes.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Writes the ten bytes, then the CRC.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result =
                   new List<byte>()
                   {
                        HeaderVersion,
                        AppFirmwareHardwareID,
                        AppFirmwareBinaryType,
                        AppFirmwareMajorVersion,
                        AppFirmwareMinorVersion,
                        AppModelID,
                        AppModelMajorVersion,
                        AppModelMinorVersion,
                        AppModelItemMapVersion,
                        AppMRAMMapVersion,
                   };

                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 10 + 2 bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                AppFirmwareHardwareID = Common.Grab(data, out data);
                AppFirmwareBinaryType = Common.Grab(data, out data);
                AppFirmwareMajorVersion = Common.Grab(data, out data);
                AppFirmwareMinorVersion = Common.Grab(data, out data);
                AppModelID = Common.Grab(data, out data);
                AppModelMajorVersion = Common.Grab(data, out data);
                AppModelMinorVersion = Common.Grab(data, out data);
                AppModelItemMapVersion = Common.Grab(data, out data);
                AppMRAMMapVersion = Common.Grab(data, out data);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsBootloaderAppInfoHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 12 bytes.
            /// </summary>
            public static tsBootloaderAppInfoHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderAppInfoHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    AppFirmwareHardwareID = Common.Grab(data, out data),
                    AppFirmwareBinaryType = Common.Grab(data, out data),
                    AppFirmwareMajorVersion = Common.Grab(data, out data),
                    AppFirmwareMinorVersion = Common.Grab(data, out data),
                    AppModelID = Common.Grab(data, out data),
                    AppModelMajorVersion = Common.Grab(data, out data),
                    AppModelMinorVersion = Common.Grab(data, out data),
                    AppModelItemMapVersion = Common.Grab(data, out data),
                    AppMRAMMapVersion = Common.Grab(data, out data),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }
        }
        /// <summary>
        /// Byte-sized enum whose values run from 0 for eInterfacePC to 4 for eInterfaceEthernet, in
        /// declaration order.
        /// </summary>
        public enum teWriteInterfaces : byte
        {
            eInterfacePC = 0,
            eInterfaceModbus,
            eInterfaceBacNet,
            eInterfaceTouchscreen,
            eInterfaceEthernet,
        }
        /// <summary>
        /// Eight-byte record of four UInt16 values: StartIndex, EndIndex, StartAddress and
        /// EndAddress, at bytes 0 to 1, 2 to 3, 4 to 5 and 6 to 7.
        /// </summary>
        public class tsModbusWaypoint : PacketBase
        {
            public UInt16 StartIndex;
            public UInt16 EndIndex;
            public UInt16 StartAddress;
            public UInt16 EndAddress;

            /// <summary>
            /// Writes the four values in field order.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();
                Common.Add(Result, StartIndex);
                Common.Add(Result, EndIndex);
                Common.Add(Result, StartAddress);
                Common.Add(Result, EndAddress);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads four 2-byte values in host byte order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                StartIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                EndIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                StartAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                EndAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsModbusWaypoint CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New record built from the same 8 bytes.
            /// </summary>
            public static tsModbusWaypoint CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsModbusWaypoint()
                {
                    StartIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    EndIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    StartAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    EndAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Seventy-nine-byte item handle: type and class bytes, 16-bit ID and Offset, a UseHighWord
        /// byte, two 4-byte value arrays and a 64-byte message.
        /// </summary>
        public class tsHMIItemHandle : PacketBase
        {
            /// <summary>
            /// Byte 0, from teItemTypes (values 0 to 7). It is not range-checked on read.
            /// </summary>
            public teItemTypes Type;
            /// <summary>
            /// Byte 1, from teItemClass.
            /// </summary>
            public teItemClass Class;
            public UInt16 ID;
            public UInt16 Offset;
            /// <summary>
            /// Byte 6, carried as a raw byte.
            /// </summary>
            public Byte UseHighWord;
            /// <summary>
            /// Has no initializer, so it is null on a new handle. Set it to 4 bytes before
            /// ToByteArray to match the parsers, which read 4 bytes at offset 7.
            /// </summary>
            public Byte[] CurrentValue;
            /// <summary>
            /// Also null on a new handle. The parsers read 4 bytes at offset 11, so it should hold
            /// 4 bytes when written.
            /// </summary>
            public Byte[] NewValue;
            /// <summary>
            /// Bytes 15 to 78.
            /// </summary>
            public Byte[] Message = new Byte[MAX_HANDLE_MESSAGE_SIZE];

            /// <summary>
            /// Writes type and class, ID, Offset, UseHighWord, then the two value arrays and the
            /// message as they stand. Array lengths other than 4, 4 and 64 change the output size.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>
                {
                    (byte)Type,
                    (byte)Class,
                };
                Common.Add(Result, ID);
                Common.Add(Result, Offset);
                Result.Add(UseHighWord);
                Common.Add(Result, CurrentValue);
                Common.Add(Result, NewValue);
                Common.Add(Result, Message);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 1 + 1 + 2 + 2 + 1 + 4 + 4 + 64 = 79 bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Type = (teItemTypes)Common.Grab(data, out data);
                Class = (teItemClass)Common.Grab(data, out data);
                ID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                UseHighWord = Common.Grab(data, out data);
                CurrentValue = Common.Grab(data, 4, out data);
                NewValue = Common.Grab(data, 4, out data);
                Message = Common.Grab(data, MAX_HANDLE_MESSAGE_SIZE, out data);
            }

            public static tsHMIItemHandle CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New handle built from the same 79-byte sequence.
            /// </summary>
            public static tsHMIItemHandle CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsHMIItemHandle()
                {
                    Type = (teItemTypes)Common.Grab(data, out data),
                    Class = (teItemClass)Common.Grab(data, out data),
                    ID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    Offset = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    UseHighWord = Common.Grab(data, out data),
                    CurrentValue = Common.Grab(data, 4, out data),
                    NewValue = Common.Grab(data, 4, out data),
                    Message = Common.Grab(data, MAX_HANDLE_MESSAGE_SIZE, out data),
                };
            }
        }
        /// <summary>
        /// Common part of every item definition, 57 bytes. The fields are packed with no alignment
        /// gaps, so after the single PWLevel byte at 10, MBAddress starts at odd byte 11.
        /// </summary>
        public class tsItemDefCommon : PacketBase
        {
            /// <summary>
            /// Bytes 0 and 1.
            /// </summary>
            public UInt16 ID;
            public UInt16 DocumentNumber;
            /// <summary>
            /// Bytes 4 to 7, a 32-bit value between two 16-bit ones.
            /// </summary>
            public UInt32 StartIndex;
            /// <summary>
            /// Bytes 8 and 9.
            /// </summary>
            public UInt16 NumItems;

            /// <summary>
            /// Byte 10.
            /// </summary>
            public byte PWLevel;
            public UInt16 MBAddress;
            public UInt16 BacNetAddress;
            /// <summary>
            /// Bytes 15 and 16.
            /// </summary>
            public UInt16 ROFlags;
            /// <summary>
            /// Bytes 17 to 20, carried as a plain 32-bit number.
            /// </summary>
            public UInt32 RuleFunc;
            /// <summary>
            /// Bytes 21 to 24, carried as a plain 32-bit number.
            /// </summary>
            public UInt32 WriteHookFunc;
            /// <summary>
            /// Bytes 25 to 56, raw bytes not decoded as text here.
            /// </summary>
            public byte[] Description = new byte[ITEM_DESCRIPTION_SIZE];

            /// <summary>
            /// Writes the eleven fields in declaration order, 57 bytes when Description has its 32
            /// bytes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();
                Common.Add(Result, ID);
                Common.Add(Result, DocumentNumber);
                Common.Add(Result, StartIndex);
                Common.Add(Result, NumItems);
                Result.Add(PWLevel);
                Common.Add(Result, MBAddress);
                Common.Add(Result, BacNetAddress);
                Common.Add(Result, ROFlags);
                Common.Add(Result, RuleFunc);
                Common.Add(Result, WriteHookFunc);
                Common.Add(Result, Description);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 57 bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                ID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                DocumentNumber = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                StartIndex = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                NumItems = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);

                PWLevel = Common.Grab(data, out data);
                MBAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                BacNetAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                ROFlags = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                RuleFunc = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                WriteHookFunc = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                Description = Common.Grab(data, ITEM_DESCRIPTION_SIZE, out data);
            }

            public static tsItemDefCommon CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New common definition built from the same sequence. The analog, discrete and string
            /// definitions call it on their 57-byte slice.
            /// </summary>
            public static tsItemDefCommon CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsItemDefCommon()
                {
                    ID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    DocumentNumber = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    StartIndex = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    NumItems = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),

                    PWLevel = Common.Grab(data, out data),
                    MBAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    BacNetAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    ROFlags = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    RuleFunc = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    WriteHookFunc = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    Description = Common.Grab(data, ITEM_DESCRIPTION_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Analog item definition of 75 bytes: the 57-byte common part, a type byte, three 4-byte
        /// raw values and five bytes of decimal-point data.
        /// </summary>
        public class tsItemDefAnalog : PacketBase
        {
            /// <summary>
            /// Bytes 0 to 56. It is null on a new instance and must be assigned before ToByteArray.
            /// </summary>
            public tsItemDefCommon Base;
            /// <summary>
            /// Byte 57.
            /// </summary>
            public teItemTypes Type;

            /// <summary>
            /// Bytes 58 to 61, kept as a raw 4-byte array. Nothing here converts it according to
            /// Type. Like Max and Default, it is null until assigned.
            /// </summary>
            public byte[] Min;
            /// <summary>
            /// Bytes 62 to 65.
            /// </summary>
            public byte[] Max;
            /// <summary>
            /// Bytes 66 to 69.
            /// </summary>
            public byte[] Default;

            /// <summary>
            /// Byte 70.
            /// </summary>
            public byte DecPtIndirectFlag;
            /// <summary>
            /// Byte 71, from teDecPt (values 0 to 4), unchecked on read.
            /// </summary>
            public teDecPt DecPtVal;
            /// <summary>
            /// Byte 72.
            /// </summary>
            public byte DecPtParamOrVar;
            /// <summary>
            /// Bytes 73 and 74, the last of the 75.
            /// </summary>
            public UInt16 DecPtParamOrVarID;

            /// <summary>
            /// Writes Base's 57 bytes, then Type, the three raw arrays, and the decimal-point
            /// fields.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Common.Add(Result, Base.ToByteArray());
                Result.Add((byte)Type);
                Common.Add(Result, Min);
                Common.Add(Result, Max);
                Common.Add(Result, Default);
                Result.Add(DecPtIndirectFlag);
                Result.Add((byte)DecPtVal);
                Result.Add(DecPtParamOrVar);
                Common.Add(Result, DecPtParamOrVarID);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the common part first, then the 18 analog-only bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                // Gives tsItemDefCommon exactly SIZE_OF_tsItemDefCommon bytes, so the analog
                // fields start at byte 57 no matter what the common parser does with its slice.
                Base = tsItemDefCommon.CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.SIZE_OF_tsItemDefCommon, out data));
                Type = (teItemTypes)Common.Grab(data, out data);

                Min = Common.Grab(data, 4, out data);
                Max = Common.Grab(data, 4, out data);
                Default = Common.Grab(data, 4, out data);

                DecPtIndirectFlag = Common.Grab(data, out data);
                DecPtVal = (teDecPt)Common.Grab(data, out data);
                DecPtParamOrVar = Common.Grab(data, out data);
                DecPtParamOrVarID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsItemDefAnalog CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New analog definition built from the same 75-byte sequence.
            /// </summary>
            public static tsItemDefAnalog CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsItemDefAnalog()
                {
                    Base = tsItemDefCommon.CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.SIZE_OF_tsItemDefCommon, out data)),
                    Type = (teItemTypes)Common.Grab(data, out data),

                    Min = Common.Grab(data, 4, out data),
                    Max = Common.Grab(data, 4, out data),
                    Default = Common.Grab(data, 4, out data),

                    DecPtIndirectFlag = Common.Grab(data, out data),
                    DecPtVal = (teDecPt)Common.Grab(data, out data),
                    DecPtParamOrVar = Common.Grab(data, out data),
                    DecPtParamOrVarID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Discrete item definition: the 57-byte common part plus one default byte, 58 bytes.
        /// </summary>
        public class tsItemDefDiscrete : PacketBase
        {
            /// <summary>
            /// Must be assigned before ToByteArray; a new instance holds null.
            /// </summary>
            public tsItemDefCommon Base;
            /// <summary>
            /// Byte 57.
            /// </summary>
            public byte Default;

            /// <summary>
            /// Writes Base, then the default byte.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Common.Add(Result, Base.ToByteArray());
                Result.Add(Default);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Slices the common part by SIZE_OF_tsItemDefCommon, then reads one byte.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Base = tsItemDefCommon.CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.SIZE_OF_tsItemDefCommon, out data));
                Default = Common.Grab(data, out data);
            }

            public static tsItemDefDiscrete CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New discrete definition built from the same 58 bytes.
            /// </summary>
            public static tsItemDefDiscrete CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsItemDefDiscrete()
                {
                    Base = tsItemDefCommon.CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.SIZE_OF_tsItemDefCommon, out data)),
                    Default = Common.Grab(data, out data),
                };
            }

        }
        /// <summary>
        /// String item definition: the 57-byte common part plus a 16-byte default, 73 bytes.
        /// </summary>
        public class tsItemDefString : PacketBase
        {
            /// <summary>
            /// Must be assigned before ToByteArray; a new instance holds null.
            /// </summary>
            public tsItemDefCommon Base;
            /// <summary>
            /// Bytes 57 to 72, raw bytes not decoded as text.
            /// </summary>
            public byte[] Default = new byte[STRING_ITEM_DEFAULT_SIZE];

            /// <summary>
            /// Writes Base, then the default array as it stands.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Common.Add(Result, Base.ToByteArray());
                Common.Add(Result, Default);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Slices the common part, then reads STRING_ITEM_DEFAULT_SIZE bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Base = tsItemDefCommon.CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.SIZE_OF_tsItemDefCommon, out data));
                Default = Common.Grab(data, STRING_ITEM_DEFAULT_SIZE, out data);
            }

            public static tsItemDefString CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New string definition built from the same 73 bytes.
            /// </summary>
            public static tsItemDefString CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsItemDefString()
                {
                    Base = tsItemDefCommon.CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.SIZE_OF_tsItemDefCommon, out data)),
                    Default = Common.Grab(data, STRING_ITEM_DEFAULT_SIZE, out data),
                };
            }

        }
        /// <summary>
        /// Byte-sized enum with values 0 to 4 in declaration order, stored in
        /// tsItemDefAnalog.DecPtVal.
        /// </summary>
        public enum teDecPt : byte
        {
            eDecPt0 = 0,
            eDecPt1,
            eDecPt2,
            eDecPt3,
            eDecPt4,

        }
        /// <summary>
        /// Six-byte lookup record: StartAddress at bytes 0 and 1, NumAddresses at byte 2, Class at
        /// byte 3 and ItemID at bytes 4 and 5.
        /// </summary>
        public class tsModbusItemLookup : PacketBase
        {
            public UInt16 StartAddress;
            public byte NumAddresses;
            public teItemClass Class;
            public UInt16 ItemID;

            /// <summary>
            /// Writes the 16-bit start, the two single bytes, then the 16-bit ID.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();
                Common.Add(Result, StartAddress);

                Result.Add(NumAddresses);
                Result.Add((byte)Class);

                Common.Add(Result, ItemID);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads 2 + 1 + 1 + 2 bytes. Class is cast without a range check.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                StartAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                NumAddresses = Common.Grab(data, out data);
                Class = (teItemClass)Common.Grab(data, out data);
                ItemID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsModbusItemLookup CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            public static tsModbusItemLookup CreateFromByteArray(IEnumerable<byte> data)
            {
                // New lookup built from the same six bytes.
                return new tsModbusItemLookup()
                {
                    StartAddress = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    NumAddresses = Common.Grab(data, out data),
                    Class = (teItemClass)Common.Grab(data, out data),
                    ItemID = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }
        }
        /// <summary>
        /// Sixteen-byte alarm history header: two version bytes, 16-bit entry count and entry size,
        /// a 32-bit total size, 16-bit AlarmIndex and AlarmCount, then a 16-bit CRC.
        /// </summary>
        public class tsAlarmHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public UInt16 HistoryTotalNumEntries;
            public UInt16 HistoryEntrySizeBytes;
            /// <summary>
            /// Bytes 6 to 9, the only 32-bit field of the header.
            /// </summary>
            public UInt32 HistoryTotalSizeBytes;
            /// <summary>
            /// Bytes 10 and 11.
            /// </summary>
            public UInt16 AlarmIndex;
            /// <summary>
            /// Bytes 12 and 13.
            /// </summary>
            public UInt16 AlarmCount;
            /// <summary>
            /// Bytes 14 and 15, carried as read; this class does not compute it.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Writes the fields in declaration order, 16 bytes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { HeaderVersion, HistoryVersion };

                Common.Add(Result, HistoryTotalNumEntries);
                Common.Add(Result, HistoryEntrySizeBytes);
                Common.Add(Result, HistoryTotalSizeBytes);
                Common.Add(Result, AlarmIndex);
                Common.Add(Result, AlarmCount);
                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 16 bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                HistoryVersion = Common.Grab(data, out data);

                HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                AlarmIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                AlarmCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsAlarmHistoryHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 16 bytes.
            /// </summary>
            public static tsAlarmHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsAlarmHistoryHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    HistoryVersion = Common.Grab(data, out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    AlarmIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    AlarmCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }
        }
        /// <summary>
        /// Seven one-byte time fields in the order month, day, year, hour, minute, second,
        /// hundredths. The layout is the same as tsTimestamp, but the two are separate types.
        /// </summary>
        public class tsAlarmTime : PacketBase
        {
            public byte Month;
            public byte Day;
            public byte Year;
            public byte Hour;
            public byte Minute;
            public byte Second;
            public byte Hundredths;

            /// <summary>
            /// Emits the seven bytes in field order.
            /// </summary>
            public byte[] ToByteArray()
            {
                return new List<byte> { Month, Day, Year, Hour, Minute, Second, Hundredths }.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the seven bytes in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Month = Common.Grab(data, out data);
                Day = Common.Grab(data, out data);
                Year = Common.Grab(data, out data);
                Hour = Common.Grab(data, out data);
                Minute = Common.Grab(data, out data);
                Second = Common.Grab(data, out data);
                Hundredths = Common.Grab(data, out data);
            }

            public static tsAlarmTime CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New time built from the first seven bytes. The history entry and tsAlarmData call it
            /// on 7-byte slices.
            /// </summary>
            public static tsAlarmTime CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsAlarmTime()
                {
                    Month = Common.Grab(data, out data),
                    Day = Common.Grab(data, out data),
                    Year = Common.Grab(data, out data),
                    Hour = Common.Grab(data, out data),
                    Minute = Common.Grab(data, out data),
                    Second = Common.Grab(data, out data),
                    Hundredths = Common.Grab(data, out data),
                };
            }

        }
        /// <summary>
        /// One alarm history record of SIZE_OF_tsAlarmHistoryEntry (137) bytes: a 7-byte time,
        /// three text blocks, three flag bytes, a float value with its decimal places and units,
        /// then a 16-bit CRC.
        /// </summary>
        public class tsAlarmHistoryEntry : PacketBase
        {
            /// <summary>
            /// Bytes 0 to 6. It is null on a new entry and must be assigned before ToByteArray.
            /// </summary>
            public tsAlarmTime TimeStamp;
            /// <summary>
            /// Bytes 7 to 38.
            /// </summary>
            public byte[] UnitNameString = new byte[ALARM_UNIT_NAME_SIZE];
            /// <summary>
            /// Bytes 39 to 102.
            /// </summary>
            public byte[] Message = new byte[ALARM_MESSAGE_SIZE];
            /// <summary>
            /// Bytes 103 to 114.
            /// </summary>
            public byte[] StateMessage = new byte[ALARM_STATE_MESSAGE_SIZE];
            /// <summary>
            /// Byte 115.
            /// </summary>
            public byte IsAlarm;
            public byte ID;         //0 => 49
            /// <summary>
            /// Byte 117. Value is written and read whatever this flag holds.
            /// </summary>
            public byte ValueExists;
            /// <summary>
            /// Bytes 118 to 121, an IEEE single-precision float decoded by BitConverter.ToSingle in
            /// host byte order.
            /// </summary>
            public float Value;
            /// <summary>
            /// Byte 122.
            /// </summary>
            public byte ValueDP;
            /// <summary>
            /// Bytes 123 to 134.
            /// </summary>
            public byte[] ValueUnitsString = new byte[ALARM_UNITS_MESSAGE_SIZE];

            /// <summary>
            /// Bytes 135 and 136, carried as read; this class does not compute it.
            /// </summary>
            public UInt16 CRC;



            /// <summary>
            /// Writes the nested time, then the fields in declaration order, 137 bytes when the
            /// arrays keep their sizes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Common.Add(Result, TimeStamp.ToByteArray());
                Common.Add(Result, UnitNameString);
                Common.Add(Result, Message);
                Common.Add(Result, StateMessage);
                Result.Add(IsAlarm);
                Result.Add(ID);
                Result.Add(ValueExists);
                Common.Add(Result, Value);
                Result.Add(ValueDP);
                Common.Add(Result, ValueUnitsString);
                Common.Add(Result, CRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the same 137 bytes. The time is parsed from a 7-byte slice so the text blocks
            /// start at byte 7.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                // The literal 7 must match the length of tsAlarmTime.
                TimeStamp = tsAlarmTime.CreateFromByteArray(Common.Grab(data, 7, out data));
                UnitNameString = Common.Grab(data, ALARM_UNIT_NAME_SIZE, out data);
                Message = Common.Grab(data, ALARM_MESSAGE_SIZE, out data);
                StateMessage = Common.Grab(data, ALARM_STATE_MESSAGE_SIZE, out data);

                IsAlarm = Common.Grab(data, out data);
                ID = Common.Grab(data, out data);
                ValueExists = Common.Grab(data, out data);
                Value = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0);
                ValueDP = Common.Grab(data, out data);
                ValueUnitsString = Common.Grab(data, ALARM_UNITS_MESSAGE_SIZE, out data);

                CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsAlarmHistoryEntry CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New entry built from the same sequence. tsActiveAlarms calls this once for each
            /// 137-byte slot.
            /// </summary>
            public static tsAlarmHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsAlarmHistoryEntry()
                {
                    TimeStamp = tsAlarmTime.CreateFromByteArray(Common.Grab(data, 7, out data)),
                    UnitNameString = Common.Grab(data, ALARM_UNIT_NAME_SIZE, out data),
                    Message = Common.Grab(data, ALARM_MESSAGE_SIZE, out data),
                    StateMessage = Common.Grab(data, ALARM_STATE_MESSAGE_SIZE, out data),

                    IsAlarm = Common.Grab(data, out data),
                    ID = Common.Grab(data, out data),
                    ValueExists = Common.Grab(data, out data),
                    Value = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0),
                    ValueDP = Common.Grab(data, out data),
                    ValueUnitsString = Common.Grab(data, ALARM_UNITS_MESSAGE_SIZE, out data),

                    CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// A fixed 145-byte part, then 10 rows of UInt32 words whose row length is given by rowLength
        /// when reading.
        /// </summary>
        public class tsAlarmData
        {
            public byte FirstRun;   //internal use only
            public byte ID;
            public byte RisingEdgeOfSilence;
            public byte RisingEdgeOfAck;
            public byte RisingEdgeOfReset;
            /// <summary>
            /// TriggerTime and ClearTime are null on a new instance and must both be set before
            /// ToByteArray. Each takes 7 bytes, at offsets 5 and 12.
            /// </summary>
            public tsAlarmTime TriggerTime;
            public tsAlarmTime ClearTime;
            public UInt32 Timer1;    //does Ack timer if alarm,
            public UInt32 Timer2;    //does go timer if event
            public Byte AlarmActive;
            public Byte AckRequired;
            public Byte AckRequested;
            public Byte ResetRequired;
            public Byte SilenceRequired;
            public Byte[] CustomMessage = new Byte[SyreDorStructuresV3.ALARM_MESSAGE_SIZE];
            public Byte[] UnitNameString = new Byte[ALARM_UNIT_NAME_SIZE];         //now stored directly with alarm not in setup
            /// <summary>
            /// Bytes 133 to 136, decoded as a single-precision float.
            /// </summary>
            public float ValueAtTrigger;
            public byte ValueDPAtTrigger;
            public Byte[] ValueUnitsStringAtTrigger = new Byte[SyreDorStructuresV3.ALARM_UNITS_MESSAGE_SIZE];
            /// <summary>
            /// Starts as 10 null rows. Every row has to be assigned before ToByteArray, and the
            /// parsers rebuild all 10 rows with rowLength words each.
            /// </summary>
            public UInt32[][] Data = new UInt32[10][];

            /// <summary>
            /// Writes the 145-byte fixed part in declaration order, then the rows of Data.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result =
                    new List<byte>
                    {
                        FirstRun,
                        ID,
                        RisingEdgeOfSilence,
                        RisingEdgeOfAck,
                        RisingEdgeOfReset,
                    };

                Common.Add(Result, TriggerTime.ToByteArray());
                Common.Add(Result, ClearTime.ToByteArray());
                Common.Add(Result, Timer1);
                Common.Add(Result, Timer2);
                Result.Add(AlarmActive);
                Result.Add(AckRequired);
                Result.Add(AckRequested);
                Result.Add(ResetRequired);
                Result.Add(SilenceRequired);
                Common.Add(Result, CustomMessage);
                Common.Add(Result, UnitNameString);
                Common.Add(Result, ValueAtTrigger);
                Result.Add(ValueDPAtTrigger);
                Common.Add(Result, ValueUnitsStringAtTrigger);
                // Data is written as it stands. FromByteArray expects 10 rows of rowLength words
                // each, so every row must have the same length as the rowLength passed when reading
                // back.
                Common.Add(Result, Data);

                return Result.ToArray();
            }
            /// <summary>
            /// Parsing needs rowLength because the row width is not stored in the bytes.
            /// </summary>
            public void FromByteArray(byte[] data, int rowLength)
            {
                FromByteArray(data.AsEnumerable(), rowLength);
            }
            /// <summary>
            /// Reads the 145-byte fixed part, then 10 rows of rowLength words. With rowLength = 0,
            /// the rows are empty and nothing is read after the fixed part. A negative value makes
            /// the row array creation throw.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data, int rowLength)
            {
                FirstRun = Common.Grab(data, out data);
                ID = Common.Grab(data, out data);
                RisingEdgeOfSilence = Common.Grab(data, out data);
                RisingEdgeOfAck = Common.Grab(data, out data);
                RisingEdgeOfReset = Common.Grab(data, out data);
                TriggerTime = tsAlarmTime.CreateFromByteArray(Common.Grab(data, 7, out data));
                ClearTime = tsAlarmTime.CreateFromByteArray(Common.Grab(data, 7, out data));
                Timer1 = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                Timer2 = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                AlarmActive = Common.Grab(data, out data);
                AckRequired = Common.Grab(data, out data);
                AckRequested = Common.Grab(data, out data);
                ResetRequired = Common.Grab(data, out data);
                SilenceRequired = Common.Grab(data, out data);
                CustomMessage = Common.Grab(data, SyreDorStructuresV3.ALARM_MESSAGE_SIZE, out data);
                UnitNameString = Common.Grab(data, ALARM_UNIT_NAME_SIZE, out data);
                ValueAtTrigger = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0);
                ValueDPAtTrigger = Common.Grab(data, out data);
                ValueUnitsStringAtTrigger = Common.Grab(data, SyreDorStructuresV3.ALARM_UNITS_MESSAGE_SIZE, out data);
                // Each of the 10 rows reads rowLength UInt32 words in turn, so this block takes 10 *
                // rowLength * 4 bytes. With rowLength = 3 that is 120 bytes after the fixed 145-byte
                // prefix. The lambdas assign the captured data through out, and ToArray forces the
                // reads in order. Removing either ToArray leaves the reads lazy, so later fields
                // would be read from the wrong place.
                Data =
                        new UInt32[10][]
                            .Select
                            (
                                x =>
                                    x = new UInt32[rowLength]
                                            .Select(y => y = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0))
                                            .ToArray()
                            )
                        .ToArray();
            }

            public static tsAlarmData CreateFromByteArray(byte[] data, int rowLength)
            {
                return CreateFromByteArray(data.AsEnumerable(), rowLength);
            }

            /// <summary>
            /// Builds a new record with the same reads. It takes the same rowLength argument, and
            /// its Data initializer relies on the same eager ToArray calls to read the rows in
            /// order.
            /// </summary>
            public static tsAlarmData CreateFromByteArray(IEnumerable<byte> data, int rowLength)
            {
                return new tsAlarmData()
                {
                    FirstRun = Common.Grab(data, out data),
                    ID = Common.Grab(data, out data),
                    RisingEdgeOfSilence = Common.Grab(data, out data),
                    RisingEdgeOfAck = Common.Grab(data, out data),
                    RisingEdgeOfReset = Common.Grab(data, out data),
                    TriggerTime = tsAlarmTime.CreateFromByteArray(Common.Grab(data, 7, out data)),
                    ClearTime = tsAlarmTime.CreateFromByteArray(Common.Grab(data, 7, out data)),
                    Timer1 = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    Timer2 = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    AlarmActive = Common.Grab(data, out data),
                    AckRequired = Common.Grab(data, out data),
                    AckRequested = Common.Grab(data, out data),
                    ResetRequired = Common.Grab(data, out data),
                    SilenceRequired = Common.Grab(data, out data),
                    CustomMessage = Common.Grab(data, SyreDorStructuresV3.ALARM_MESSAGE_SIZE, out data),
                    UnitNameString = Common.Grab(data, ALARM_UNIT_NAME_SIZE, out data),
                    ValueAtTrigger = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0),
                    ValueDPAtTrigger = Common.Grab(data, out data),
                    ValueUnitsStringAtTrigger = Common.Grab(data, SyreDorStructuresV3.ALARM_UNITS_MESSAGE_SIZE, out data),
                    Data =
                        new UInt32[10][]
                            .Select
                            (
                                x =>
                                    x = new UInt32[rowLength]
                                            .Select(y => y = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0))
                                            .ToArray()
                            )
                        .ToArray()
                };
            }

        }
        /// <summary>
        /// Alarm setup record of 139 bytes: two flag bytes, the 64-byte message, 12-byte trigger
        /// and clear texts, two 32-bit values, a flag byte and ten 32-bit parameters.
        /// </summary>
        public class tsAlarmSetup : PacketBase
        {
            public Byte IsAlarm;
            /// <summary>
            /// Byte 1. The layout does not change with its value; all 64 Message bytes are written
            /// and read either way.
            /// </summary>
            public Byte CustomMessage;
            /// <summary>
            /// Bytes 2 to 65.
            /// </summary>
            public Byte[] Message = new Byte[ALARM_MESSAGE_SIZE];                    //only exists if custom message = 1
            public Byte[] TriggerMessage = new Byte[ALARM_STATE_MESSAGE_SIZE];  //Analog 12 characters
            public Byte[] ClearMessage = new Byte[ALARM_STATE_MESSAGE_SIZE];    //Analog 12 characters
            /// <summary>
            /// Bytes 90 to 93, after the two 12-byte texts.
            /// </summary>
            public UInt32 OutVar;
            public UInt32 UnitIDParam;           //deprecated but stays to preserver all future var numbers
            /// <summary>
            /// Byte 98.
            /// </summary>
            public byte ValueExists;
            /// <summary>
            /// Bytes 99 to 138. The parsers always read back ten words, so exactly ten should be
            /// written.
            /// </summary>
            public UInt32[] Parameters = new UInt32[10];

            /// <summary>
            /// Offsets: IsAlarm 0, CustomMessage 1, Message 2 to 65, TriggerMessage 66 to 77,
            /// ClearMessage 78 to 89, OutVar 90 to 93, UnitIDParam 94 to 97, ValueExists 98,
            /// Parameters 99 to 138.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result =
                    new List<byte>()
                    {
                        IsAlarm,
                        CustomMessage,
                    };

                Common.Add(Result, Message);
                Common.Add(Result, TriggerMessage);
                Common.Add(Result, ClearMessage);
                Common.Add(Result, OutVar);

                Common.Add(Result, UnitIDParam);
                Result.Add(ValueExists);

                // Passes the whole word array to Common.Add. Reading it back expects 10 * 4 = 40
                // bytes, so each word must come out as 4 bytes in the order FromByteArray decodes
                // it.
                Common.Add(Result, Parameters);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 139 bytes in the order ToByteArray writes them.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                IsAlarm = Common.Grab(data, out data);
                CustomMessage = Common.Grab(data, out data);
                Message = Common.Grab(data, ALARM_MESSAGE_SIZE, out data);    //only exists if custom message = 1
                TriggerMessage = Common.Grab(data, ALARM_STATE_MESSAGE_SIZE, out data);  //Analog 12 characters
                ClearMessage = Common.Grab(data, ALARM_STATE_MESSAGE_SIZE, out data);    //Analog 12 characters
                OutVar = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                UnitIDParam = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                ValueExists = Common.Grab(data, out data);
                // The ten zero elements only set the number of iterations. Each one grabs 4 bytes,
                // and ToArray runs all ten at once, so data has moved 40 bytes when the line
                // finishes.
                Parameters = new UInt32[10].Select(x => x = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0)).ToArray();
            }

            public static tsAlarmSetup CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New setup built from the same 139-byte sequence.
            /// </summary>
            public static tsAlarmSetup CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsAlarmSetup()
                {
                    IsAlarm = Common.Grab(data, out data),
                    CustomMessage = Common.Grab(data, out data),
                    Message = Common.Grab(data, ALARM_MESSAGE_SIZE, out data),    //only exists if custom message = 1
                    TriggerMessage = Common.Grab(data, ALARM_STATE_MESSAGE_SIZE, out data),  //Analog 12 characters
                    ClearMessage = Common.Grab(data, ALARM_STATE_MESSAGE_SIZE, out data),    //Analog 12 characters
                    OutVar = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    UnitIDParam = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    ValueExists = Common.Grab(data, out data),
                    Parameters = new UInt32[10].Select(x => x = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0)).ToArray(),
                };
            }

        }
        /// <summary>
        /// Active alarm snapshot: a 6-byte prefix of four count and flag bytes and a 16-bit CRC,
        /// then MAX_NUM_ACTIVE_ALARMS rows of 137-byte alarm history entries. It does not implement
        /// PacketBase, because parsing needs the extra rowLength argument.
        /// </summary>
        public class tsActiveAlarms
        {
            /// <summary>
            /// Byte 0 of the prefix.
            /// </summary>
            public byte Count;
            public byte AckRequired;
            public byte ResetRequired;

            /// <summary>
            /// Byte 3, between ResetRequired and LastCRC.
            /// </summary>
            public byte LastCount;
            public UInt16 LastCRC; //used by modbus interface - not persistent

            /// <summary>
            /// Starts as 20 null rows. Each row and each entry in it must be assigned before
            /// ToByteArray, which serializes every entry.
            /// </summary>
            public SyreDorStructuresV3.tsAlarmHistoryEntry[][] ActiveAlarms = new tsAlarmHistoryEntry[SyreDorStructuresV3.MAX_NUM_ACTIVE_ALARMS][];

            /// <summary>
            /// Writes the four bytes and LastCRC, then every entry row by row. With rowLength 2,
            /// the result is 6 + 20 * 2 * 137 = 5486 bytes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result =
                    new List<byte>()
                    {
                        Count,
                        AckRequired,
                        ResetRequired,
                        LastCount,
                    };

                Common.Add(Result, LastCRC);

                // SelectMany keeps row order, then entry order within a row, which is the order
                // the parsers read the entries back.
                Common.Add(Result,
                    this.ActiveAlarms.SelectMany(x => x.SelectMany(y => y.ToByteArray())).ToArray());

                return Result.ToArray();
            }
            /// <summary>
            /// rowLength must be the number of entries per row used when the bytes were written,
            /// because it is not stored in the data.
            /// </summary>
            public void FromByteArray(byte[] data, int rowLength)
            {
                FromByteArray(data.AsEnumerable(), rowLength);
            }
            /// <summary>
            /// Reads the 6-byte prefix and then 20 rows of rowLength entries, overwriting every
            /// field.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data, int rowLength)
            {
                Count = Common.Grab(data, out data);
                AckRequired = Common.Grab(data, out data);
                ResetRequired = Common.Grab(data, out data);
                LastCount = Common.Grab(data, out data);
                LastCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);

                // Reads MAX_NUM_ACTIVE_ALARMS rows of rowLength entries, each
                // SIZE_OF_tsAlarmHistoryEntry bytes long. That is 20 * rowLength * 137 bytes after
                // the 6-byte prefix; with rowLength = 2 it is 5480 bytes. The order of the reads
                // comes only from ToArray enumerating the captured data in sequence.
                ActiveAlarms =
                    new SyreDorStructuresV3
                    .tsAlarmHistoryEntry[SyreDorStructuresV3.MAX_NUM_ACTIVE_ALARMS][]
                        .Select
                        (
                            x =>
                                x = new SyreDorStructuresV3
                                    .tsAlarmHistoryEntry[rowLength]
                                        .Select
                                        (
                                            y =>
                                                y = SyreDorStructuresV3
                                                    .tsAlarmHistoryEntry
                                                    .CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.SIZE_OF_tsAlarmHistoryEntry, out data))
                                        )
                                    .ToArray()
                        )
                        .ToArray()
                ;
            }

            public static tsActiveAlarms CreateFromByteArray(byte[] data, int rowLength)
            {
                return CreateFromByteArray(data.AsEnumerable(), rowLength);
            }

            /// <summary>
            /// Builds a new snapshot with the same reads. Its nested ToArray calls consume the
            /// entries in row order, just as FromByteArray does.
            /// </summary>
            public static tsActiveAlarms CreateFromByteArray(IEnumerable<byte> data, int rowLength)
            {
                return new tsActiveAlarms()
                {
                    Count = Common.Grab(data, out data),
                    AckRequired = Common.Grab(data, out data),
                    ResetRequired = Common.Grab(data, out data),
                    LastCount = Common.Grab(data, out data),
                    LastCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    ActiveAlarms =
                        new SyreDorStructuresV3
                        .tsAlarmHistoryEntry[SyreDorStructuresV3.MAX_NUM_ACTIVE_ALARMS][]
                            .Select
                            (
                                x =>
                                    x = new SyreDorStructuresV3
                                        .tsAlarmHistoryEntry[rowLength]
                                            .Select
                                            (
                                                y =>
                                                    y = SyreDorStructuresV3
                                                        .tsAlarmHistoryEntry
                                                        .CreateFromByteArray(Common.Grab(data, SyreDorStructuresV3.SIZE_OF_tsAlarmHistoryEntry, out data))
                                            )
                                        .ToArray()
                            )
                            .ToArray()
                    ,
                };
            }


        }
        /// <summary>
        /// Sixteen-byte calibration history header with the same byte positions as the alarm
        /// header: CalIndex at bytes 10 and 11, CalCount at 12 and 13, and the CRC at 14 and 15.
        /// </summary>
        public class tsCalHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public UInt16 HistoryTotalNumEntries;
            public UInt16 HistoryEntrySizeBytes;
            /// <summary>
            /// Bytes 6 to 9, the only 32-bit field.
            /// </summary>
            public UInt32 HistoryTotalSizeBytes;
            public UInt16 CalIndex;    //start index of calibrations (will be next one to store)
            public UInt16 CalCount;     //count of calibrations stored
            /// <summary>
            /// Bytes 14 and 15, carried as read.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Writes the fields in declaration order, 16 bytes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { HeaderVersion, HistoryVersion };

                Common.Add(Result, HistoryTotalNumEntries);
                Common.Add(Result, HistoryEntrySizeBytes);
                Common.Add(Result, HistoryTotalSizeBytes);
                Common.Add(Result, CalIndex);
                Common.Add(Result, CalCount);
                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 16 bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                HistoryVersion = Common.Grab(data, out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                CalIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                CalCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsCalHistoryHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 16 bytes.
            /// </summary>
            public static tsCalHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsCalHistoryHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    HistoryVersion = Common.Grab(data, out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    CalIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    CalCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Sixteen-byte delivery history header, identical in layout to the calibration header,
        /// including the CalIndex and CalCount field names.
        /// </summary>
        public class tsDeliveryHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public UInt16 HistoryTotalNumEntries;
            public UInt16 HistoryEntrySizeBytes;
            /// <summary>
            /// Bytes 6 to 9.
            /// </summary>
            public UInt32 HistoryTotalSizeBytes;
            public UInt16 CalIndex;    //start index of calibrations (will be next one to store)
            public UInt16 CalCount;    //count of calibrations stored
            /// <summary>
            /// Bytes 14 and 15, carried as read.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Writes the fields in declaration order, 16 bytes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { HeaderVersion, HistoryVersion };

                Common.Add(Result, HistoryTotalNumEntries);
                Common.Add(Result, HistoryEntrySizeBytes);
                Common.Add(Result, HistoryTotalSizeBytes);
                Common.Add(Result, CalIndex);
                Common.Add(Result, CalCount);
                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 16 bytes in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                HistoryVersion = Common.Grab(data, out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                CalIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                CalCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsDeliveryHistoryHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 16 bytes.
            /// </summary>
            public static tsDeliveryHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsDeliveryHistoryHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    HistoryVersion = Common.Grab(data, out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    CalIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    CalCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Sixteen-byte daily consumption history header with the same layout as the calibration
        /// and delivery headers.
        /// </summary>
        public class tsDailyConsumptionHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public UInt16 HistoryTotalNumEntries;
            public UInt16 HistoryEntrySizeBytes;
            /// <summary>
            /// Bytes 6 to 9.
            /// </summary>
            public UInt32 HistoryTotalSizeBytes;
            public UInt16 CalIndex;    //start index of calibrations (will be next one to store)
            public UInt16 CalCount;    //count of calibrations stored
            /// <summary>
            /// Bytes 14 and 15, carried as read.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Writes the fields in declaration order, 16 bytes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { HeaderVersion, HistoryVersion };

                Common.Add(Result, HistoryTotalNumEntries);
                Common.Add(Result, HistoryEntrySizeBytes);
                Common.Add(Result, HistoryTotalSizeBytes);
                Common.Add(Result, CalIndex);
                Common.Add(Result, CalCount);
                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 16 bytes in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                HistoryVersion = Common.Grab(data, out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                CalIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                CalCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsDailyConsumptionHistoryHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 16 bytes.
            /// </summary>
            public static tsDailyConsumptionHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsDailyConsumptionHistoryHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    HistoryVersion = Common.Grab(data, out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    CalIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    CalCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Sixteen-byte weekly consumption history header with the same layout as the other history
        /// headers.
        /// </summary>
        public class tsWeeklyConsumptionHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public UInt16 HistoryTotalNumEntries;
            public UInt16 HistoryEntrySizeBytes;
            /// <summary>
            /// Bytes 6 to 9.
            /// </summary>
            public UInt32 HistoryTotalSizeBytes;
            public UInt16 CalIndex;    //start index of calibrations (will be next one to store)
            public UInt16 CalCount;    //count of calibrations stored
            /// <summary>
            /// Bytes 14 and 15, carried as read.
            /// </summary>
            public UInt16 HeaderCRC;

            /// <summary>
            /// Writes the fields in declaration order, 16 bytes.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte> { HeaderVersion, HistoryVersion };

                Common.Add(Result, HistoryTotalNumEntries);
                Common.Add(Result, HistoryEntrySizeBytes);
                Common.Add(Result, HistoryTotalSizeBytes);
                Common.Add(Result, CalIndex);
                Common.Add(Result, CalCount);
                Common.Add(Result, HeaderCRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 16 bytes in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = Common.Grab(data, out data);
                HistoryVersion = Common.Grab(data, out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                CalIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                CalCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsWeeklyConsumptionHistoryHeader CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New header built from the same 16 bytes.
            /// </summary>
            public static tsWeeklyConsumptionHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsWeeklyConsumptionHistoryHeader()
                {
                    HeaderVersion = Common.Grab(data, out data),
                    HistoryVersion = Common.Grab(data, out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    CalIndex = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    CalCount = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Seven-byte timestamp used by the calibration, delivery and consumption entries. The byte
        /// order matches tsAlarmTime, but this code does not convert between the two types.
        /// </summary>
        public class tsTimestamp : PacketBase
        {
            public byte Month;
            public byte Day;
            public byte Year;
            public byte Hour;
            public byte Minute;
            public byte Second;
            public byte Hundredths;

             /// <summary>
             /// Emits the seven bytes in field order.
             /// </summary>
             public byte[] ToByteArray()
            {
                return new List<byte> { Month, Day, Year, Hour, Minute, Second, Hundredths }.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the seven bytes in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                Month = Common.Grab(data, out data);
                Day = Common.Grab(data, out data);
                Year = Common.Grab(data, out data);
                Hour = Common.Grab(data, out data);
                Minute = Common.Grab(data, out data);
                Second = Common.Grab(data, out data);
                Hundredths = Common.Grab(data, out data);
            }

            public static tsTimestamp CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New timestamp built from the first seven bytes. The history entries call it on
            /// 7-byte slices.
            /// </summary>
            public static tsTimestamp CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsTimestamp()
                {
                    Month = Common.Grab(data, out data),
                    Day = Common.Grab(data, out data),
                    Year = Common.Grab(data, out data),
                    Hour = Common.Grab(data, out data),
                    Minute = Common.Grab(data, out data),
                    Second = Common.Grab(data, out data),
                    Hundredths = Common.Grab(data, out data),
                };
            }

        }
        /// <summary>
        /// One calibration history record of 67 bytes, matching SIZE_OF_tsCalHistoryEntry.
        /// </summary>
        public class tsCalHistoryEntry : PacketBase
        {
            /// <summary>
            /// Byte 0.
            /// </summary>
            public Byte UnitID;
            /// <summary>
            /// Bytes 1 to 32.
            /// </summary>
            public Byte[] UnitIDString = new Byte[CAL_UNIT_ID_SIZE];
            /// <summary>
            /// Bytes 33 to 39. It is null on a new entry and must be set before ToByteArray.
            /// </summary>
            public tsTimestamp TimeStamp;
            public Byte AutoRangeResultMessageCode;     //Enum
            public Byte CalResultMessageCode;           //Enum
            /// <summary>
            /// Bytes 42 to 45. This float and OpacityAfterCal (46 to 49) are decoded by
            /// BitConverter.ToSingle in host byte order.
            /// </summary>
            public float OpacityBeforeCal;
            public float OpacityAfterCal;
            /// <summary>
            /// Bytes 50 to 52 hold NewSourceDetected, NewSourceStep and NewSourceGain.
            /// </summary>
            public Byte NewSourceDetected;
            public Byte NewSourceStep;
            public Byte NewSourceGain;
            /// <summary>
            /// Bytes 53 to 56. CalOpaqueStackmA follows at 57 to 60.
            /// </summary>
            public float CalClearStackmA;
            public float CalOpaqueStackmA;
            /// <summary>
            /// Bytes 61 to 64.
            /// </summary>
            public UInt32 FanStartsSinceLastCal;

            /// <summary>
            /// Bytes 65 and 66, carried as read.
            /// </summary>
            public UInt16 CRC;

            /// <summary>
            /// Writes the fields in declaration order, with the nested timestamp after the 32-byte
            /// ID string.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Result.Add(UnitID);
                Common.Add(Result, UnitIDString);
                Common.Add(Result, TimeStamp.ToByteArray());
                Result.Add(AutoRangeResultMessageCode);
                Result.Add(CalResultMessageCode);

                Common.Add(Result, OpacityBeforeCal);
                Common.Add(Result, OpacityAfterCal);
                Result.Add(NewSourceDetected);
                Result.Add(NewSourceStep);
                Result.Add(NewSourceGain);
                Common.Add(Result, CalClearStackmA);
                Common.Add(Result, CalOpaqueStackmA);
                Common.Add(Result, FanStartsSinceLastCal);

                Common.Add(Result, CRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 67 bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                UnitID = Common.Grab(data, out data);
                UnitIDString = Common.Grab(data, CAL_UNIT_ID_SIZE, out data);
                // The literal 7 must match the length of tsTimestamp.
                TimeStamp = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data));
                AutoRangeResultMessageCode = Common.Grab(data, out data);
                CalResultMessageCode = Common.Grab(data, out data);
                OpacityBeforeCal = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0);
                OpacityAfterCal = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0);
                NewSourceDetected = Common.Grab(data, out data);
                NewSourceStep = Common.Grab(data, out data);
                NewSourceGain = Common.Grab(data, out data);
                CalClearStackmA = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0);
                CalOpaqueStackmA = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0);
                FanStartsSinceLastCal = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsCalHistoryEntry CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New entry built from the same 67-byte sequence.
            /// </summary>
            public static tsCalHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsCalHistoryEntry()
                {
                    UnitID = Common.Grab(data, out data),
                    UnitIDString = Common.Grab(data, CAL_UNIT_ID_SIZE, out data),
                    TimeStamp = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data)),
                    AutoRangeResultMessageCode = Common.Grab(data, out data),
                    CalResultMessageCode = Common.Grab(data, out data),
                    OpacityBeforeCal = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0),
                    OpacityAfterCal = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0),
                    NewSourceDetected = Common.Grab(data, out data),
                    NewSourceStep = Common.Grab(data, out data),
                    NewSourceGain = Common.Grab(data, out data),
                    CalClearStackmA = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0),
                    CalOpaqueStackmA = BitConverter.ToSingle(Common.Grab(data, 4, out data), 0),
                    FanStartsSinceLastCal = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// One delivery history record of 38 bytes: TankID at byte 0, TankIDString at 1 to 12,
        /// TimeStamp at 13 to 19, Value at 20 to 23, TankUnitsString at 24 to 35, and the CRC at 36
        /// and 37.
        /// </summary>
        public class tsDeliveryHistoryEntry : PacketBase
        {
            public Byte TankID;
            public Byte[] TankIDString = new Byte[DELIVERY_TANK_ID_STRING_SIZE];
            /// <summary>
            /// Null on a new entry; it must be set before ToByteArray.
            /// </summary>
            public tsTimestamp TimeStamp;
            /// <summary>
            /// Carried as a plain UInt32 in host byte order; no scaling is applied here.
            /// </summary>
            public UInt32 Value;
            public Byte[] TankUnitsString = new Byte[DELIVERY_TANK_UNITS_SIZE];
            public UInt16 CRC;

            /// <summary>
            /// Writes the six fields in declaration order.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Result.Add(TankID);
                Common.Add(Result, TankIDString);
                Common.Add(Result, TimeStamp.ToByteArray());
                Common.Add(Result, Value);
                Common.Add(Result, TankUnitsString);

                Common.Add(Result, CRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 38 bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                TankID = Common.Grab(data, out data);
                TankIDString = Common.Grab(data, DELIVERY_TANK_ID_STRING_SIZE, out data);
                TimeStamp = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data));
                Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                TankUnitsString = Common.Grab(data, DELIVERY_TANK_UNITS_SIZE, out data);
                CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsDeliveryHistoryEntry CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New entry built from the same 38 bytes.
            /// </summary>
            public static tsDeliveryHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsDeliveryHistoryEntry()
                {
                    TankID = Common.Grab(data, out data),
                    TankIDString = Common.Grab(data, DELIVERY_TANK_ID_STRING_SIZE, out data),
                    TimeStamp = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data)),
                    Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    TankUnitsString = Common.Grab(data, DELIVERY_TANK_UNITS_SIZE, out data),
                    CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// One daily consumption record with the same 38-byte layout as the delivery entry.
        /// </summary>
        public class tsDailyConsumptionHistoryEntry : PacketBase
        {
            public Byte TankID;
            public Byte[] TankIDString = new Byte[DAILY_CONSUMPTION_TANK_ID_STRING_SIZE];
            /// <summary>
            /// Null on a new entry; it must be set before ToByteArray.
            /// </summary>
            public tsTimestamp TimeStamp;
            public UInt32 Value;
            public Byte[] TankUnitsString = new Byte[DAILY_CONSUMPTION_TANK_UNITS_SIZE];
            public UInt16 CRC;

            /// <summary>
            /// Writes the six fields in declaration order.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Result.Add(TankID);
                Common.Add(Result, TankIDString);
                Common.Add(Result, TimeStamp.ToByteArray());
                Common.Add(Result, Value);
                Common.Add(Result, TankUnitsString);

                Common.Add(Result, CRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 38 bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                TankID = Common.Grab(data, out data);
                TankIDString = Common.Grab(data, DAILY_CONSUMPTION_TANK_ID_STRING_SIZE, out data);
                TimeStamp = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data));
                Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                TankUnitsString = Common.Grab(data, DAILY_CONSUMPTION_TANK_UNITS_SIZE, out data);
                CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsDailyConsumptionHistoryEntry CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New entry built from the same 38 bytes.
            /// </summary>
            public static tsDailyConsumptionHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsDailyConsumptionHistoryEntry()
                {
                    TankID = Common.Grab(data, out data),
                    TankIDString = Common.Grab(data, DAILY_CONSUMPTION_TANK_ID_STRING_SIZE, out data),
                    TimeStamp = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data)),
                    Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    TankUnitsString = Common.Grab(data, DAILY_CONSUMPTION_TANK_UNITS_SIZE, out data),
                    CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// One weekly consumption record of 45 bytes: TankID at 0, TankIDString at 1 to 12,
        /// StartTime at 13 to 19, EndTime at 20 to 26, Value at 27 to 30, TankUnitsString at 31 to
        /// 42, and the CRC at 43 and 44.
        /// </summary>
        public class tsWeeklyConsumptionHistoryEntry : PacketBase
        {
            public Byte TankID;
            public Byte[] TankIDString = new Byte[WEEKLY_CONSUMPTION_TANK_ID_STRING_SIZE];
            /// <summary>
            /// StartTime and EndTime are both null on a new entry and must be set before
            /// ToByteArray.
            /// </summary>
            public tsTimestamp StartTime;
            public tsTimestamp EndTime;
            public UInt32 Value;
            public Byte[] TankUnitsString = new Byte[WEEKLY_CONSUMPTION_TANK_UNITS_SIZE];
            public UInt16 CRC;

            /// <summary>
            /// Writes the seven fields in declaration order.
            /// </summary>
            public byte[] ToByteArray()
            {
                List<byte> Result = new List<byte>();

                Result.Add(TankID);
                Common.Add(Result, TankIDString);
                Common.Add(Result, StartTime.ToByteArray());
                Common.Add(Result, EndTime.ToByteArray());
                Common.Add(Result, Value);
                Common.Add(Result, TankUnitsString);

                Common.Add(Result, CRC);

                return Result.ToArray();
            }
            public void FromByteArray(byte[] data)
            {
                FromByteArray(data.AsEnumerable());
            }
            /// <summary>
            /// Reads the 45 bytes back in the same order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                TankID = Common.Grab(data, out data);
                TankIDString = Common.Grab(data, WEEKLY_CONSUMPTION_TANK_ID_STRING_SIZE, out data);
                StartTime = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data));
                EndTime = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data));
                Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0);
                TankUnitsString = Common.Grab(data, WEEKLY_CONSUMPTION_TANK_UNITS_SIZE, out data);
                CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0);
            }

            public static tsWeeklyConsumptionHistoryEntry CreateFromByteArray(byte[] data)
            {
                return CreateFromByteArray(data.AsEnumerable());
            }

            /// <summary>
            /// New entry built from the same 45 bytes.
            /// </summary>
            public static tsWeeklyConsumptionHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsWeeklyConsumptionHistoryEntry()
                {
                    TankID = Common.Grab(data, out data),
                    TankIDString = Common.Grab(data, WEEKLY_CONSUMPTION_TANK_ID_STRING_SIZE, out data),
                    StartTime = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data)),
                    EndTime = tsTimestamp.CreateFromByteArray(Common.Grab(data, 7, out data)),
                    Value = BitConverter.ToUInt32(Common.Grab(data, 4, out data), 0),
                    TankUnitsString = Common.Grab(data, WEEKLY_CONSUMPTION_TANK_UNITS_SIZE, out data),
                    CRC = BitConverter.ToUInt16(Common.Grab(data, 2, out data), 0),
                };
            }

        }
        /// <summary>
        /// Byte-sized error codes stored in tsFatalError.Error, from 0 for eNoError to 13 for
        /// eRequestQueueOverflow, in declaration order.
        /// </summary>
        public enum teFatalErrors : byte
        {
            eNoError = 0,
            eBrownout,
            eBootloaderRequest,
            eRebootRequest,
            eAnalogParameterCorrupted,
            eDiscreteParameterCorrupted,
            eStringParameterCorrupted,
            eAlarmHistoryHeaderCorrupted,
            eAlarmHistoryCorrupted,
            eCalHistoryHeaderCorrupted,
            eCalHistoryCorrupted,
            eBreadcrumbFailure,
            eTaskTookTooLong,
            eRequestQueueOverflow,
        }
        /// <summary>
        /// Byte-sized item types, from 0 for eItemTypeBit to 7 for eItemTypeFLOAT.
        /// tsHMIItemHandle.Type and tsItemDefAnalog.Type hold one of these as a byte.
        /// </summary>
        public enum teItemTypes : byte
        {
            eItemTypeBit = 0,
            eItemTypeU8,
            eItemTypeU16,
            eItemTypeU32,
            eItemTypeS8,
            eItemTypeS16,
            eItemTypeS32,
            eItemTypeFLOAT,
        }
        /// <summary>
        /// Byte-sized item classes, from 0 to 7. eItemClassNumClasses has the value 7, which equals
        /// the number of members declared before it.
        /// </summary>
        public enum teItemClass : byte
        {
            eItemClassNone = 0,
            eItemClassAnalogParam,
            eItemClassDiscreteParam,
            eItemClassStringParam,
            eItemClassAnalogVar,
            eItemClassDiscreteVar,
            eItemClassStringVar,
            eItemClassNumClasses,
        }
    }
}
