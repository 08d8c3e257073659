/*
 * Defines the fixed byte layouts for a device protocol and for the records it carries. These cover
 * the packet envelope, identity and flash-write packets, item read and write requests, history
 * read chunks, bootloader and application headers, item definitions, and alarm, calibration,
 * delivery and consumption history records. Every class follows one pattern: ToByteArray appends
 * its fields in declaration order to a List<byte>, while FromByteArray (filling the current
 * instance) and the static CreateFromByteArray (building a new one) read the same fields in the
 * same order through repeated Grab calls, each passing the unread remainder back through its out
 * argument. Nested records are cut to a fixed length first and given to the nested type's
 * CreateFromByteArray, so the SIZE_OF constants and literal lengths must match the nested layouts.
 * Multi-byte fields are decoded with BitConverter in the host byte order, and CRC and version
 * fields are only carried, never computed or compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LinqExtensions;

namespace SolreNia
{
    /// <summary>
    /// Nested types and constants resolve by name regardless of where they appear in the class.
    /// That is why classes near the top can use STRING_ITEM_DEFAULT_SIZE, MAX_HANDLE_MESSAGE_SIZE
    /// and the tank string widths declared further down. Moving a constant within the class changes
    /// no layout; changing its value does.
    /// </summary>
    public static class SyreDorStructuresV2
    {
        /// <summary>
        /// Value sent in tsSyreDorPacket.ProtocolVersion for this structure set.
        /// </summary>
        public const byte SYREDOR_PROTOCOL_VERSION = 2;
        /// <summary>
        /// Fixed width of tsSyreDorIDPacket.ModelIDString. The ID record is seventeen single-byte
        /// fields followed by these bytes, so 17 + 16 = 33 bytes are read in total; changing this
        /// value moves only the end of the record.
        /// </summary>
        public const byte MODEL_ID_STRING_LEN = 16;

        /// <summary>
        /// Payload capacity of a flash write. It also keeps tsSyreDorWriteFlashBufPacket at 4 + 1
        /// + 48 = 53 bytes, within the 60-byte packet Data.
        /// </summary>
        public const int FLASH_WRITE_DATA_MAX_SIZE = 48;
        /// <summary>
        /// Width of tsSyreDorWriteItemResponse.Message. With the one WriteFailed byte in front, the
        /// reply is 1 + 59 = 60 bytes, the same length as tsSyreDorPacket.Data; a larger value
        /// would make the reply longer than that field.
        /// </summary>
        public const int WRITE_ITEM_RESPONSE_MESSAGE_SIZE = 59;
        /// <summary>
        /// Buffer width of tsSyreDorReadAlarmHistory. The record puts a 2-byte Offset and a 1-byte
        /// NumBytes in front, so it totals 2 + 1 + 56 = 59 bytes, one below the 60 bytes of
        /// tsSyreDorPacket.Data.
        /// </summary>
        public const int READ_ALARM_HISTORY_DATA_MAX_SIZE = 56;
        /// <summary>
        /// Buffer width of tsSyreDorReadCalHistory. Like the alarm chunk it gives 2 + 1 + 56 = 59
        /// bytes with its prefix, and it is smaller than one 67-byte tsCalHistoryEntry.
        /// </summary>
        public const int READ_CAL_HISTORY_DATA_MAX_SIZE = 56;
        /// <summary>
        /// Buffer width of tsSyreDorReadDeliveryHistory. It equals SIZE_OF_tsDeliveryHistoryEntry
        /// (38), and with the 3-byte Offset and NumBytes prefix the record is 41 bytes.
        /// </summary>
        public const int READ_DELIVERY_HISTORY_DATA_MAX_SIZE = 38;
        /// <summary>
        /// Buffer width of tsSyreDorReadDailyConsumptionHistory, equal to
        /// SIZE_OF_tsDailyConsumptionHistoryEntry (38); the record is 3 + 38 = 41 bytes.
        /// </summary>
        public const int READ_DAILY_CONSUMPTION_HISTORY_DATA_MAX_SIZE = 38;
        /// <summary>
        /// Buffer width of tsSyreDorReadWeeklyConsumptionHistory, equal to
        /// SIZE_OF_tsWeeklyConsumptionHistoryEntry (45). The weekly entry is seven bytes longer
        /// than the daily one because it holds a second tsTimestamp. The record is 3 + 45 = 48
        /// bytes.
        /// </summary>
        public const int READ_WEEKLY_CONSUMPTION_HISTORY_DATA_MAX_SIZE = 45;

        /// <summary>
        /// Element count of tsFatalError.Data. At four bytes per uint the array fills 4 × 4 = 16
        /// bytes after the eight leading bytes, so a fatal error record is 24 bytes. The readers
        /// use this count, not the length of any existing array.
        /// </summary>
        public const int FATAL_ERRORS_NUM_ERRORS = 4;

        /// <summary>
        /// Byte-backed enum numbered by position, from eInterfacePC = 0 up to eInterfaceEthernet =
        /// 4. Inserting a member anywhere but the end renumbers every later one and changes which
        /// byte each name stands for.
        /// </summary>
        public enum teWriteInterfaces : byte 
        { 
            eInterfacePC,
            eInterfaceModbus,
            eInterfaceBacNet,
            eInterfaceTouchscreen,
            eInterfaceEthernet,
        };


        /// <summary>
        /// Fixed 64-byte envelope: a type byte, a protocol version byte, a 60-byte Data block and a
        /// 2-byte CRC. Data is kept as raw bytes and is not parsed into any of the typed records
        /// here, though several of them are sized to at most 60 bytes.
        /// </summary>
        public class tsSyreDorPacket : tsSyreDorPacketBaseV2thru_, PacketBase
        {
            /// <summary>
            /// Read by casting the first byte. C# enum casts do not range-check, so a byte with no
            /// named teSyreDorPacketTypes member still yields a value rather than an error.
            /// </summary>
            public teSyreDorPacketTypes PacketType { get; set; }
            public byte ProtocolVersion { get; set; }
            /// <summary>
            /// Copied in and out as a plain number. No method here computes it or compares it with
            /// the other 62 bytes, so whoever builds a packet must set it.
            /// </summary>
            public ushort CRC { get; set; }


            /// <summary>
            /// Produces type, version, Data and CRC in that order. The result is 64 bytes only
            /// while Data holds exactly 60 bytes. The readers always take 60, so a Data array of
            /// any other length shifts where they look for the CRC.
            /// </summary>
            public byte[] ToByteArray()
            {
                var ret = new List<byte>() { (byte)PacketType, ProtocolVersion };
                ret.Add(Data);
                // The CRC goes after all of Data, so in a 64-byte packet it sits at offsets 62 and
                // 63.
                ret.Add(CRC);
                return ret.ToArray();
            }

            /// <summary>
            /// The array overloads in every class only wrap the input with AsEnumerable and forward
            /// it; all parsing happens in the IEnumerable&lt;byte&gt; overload.
            /// </summary>
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            /// <summary>
            /// Overwrites all four properties of this instance. Each read starts where the previous
            /// one ended, because every Grab replaces data with the unread remainder. Bytes past
            /// offset 64 are left unread and nothing reports them.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                // Statement order here is the wire order. Swapping two lines would swap which
                // bytes land in which property, and no error would be raised.
                PacketType = (teSyreDorPacketTypes)data.Grab(out data);
                ProtocolVersion = data.Grab(out data);
                // Takes exactly 60 bytes whatever Data held before, so the old array is replaced
                // rather than filled.
                Data = data.Grab(60, out data);
                // BitConverter decodes in the host's byte order, so the sender must have used that
                // same order for the two CRC bytes.
                CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsSyreDorPacket CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            /// <summary>
            /// Builds a new packet using the same sequence as FromByteArray. Object initializer
            /// assignments run in the order written, which keeps the Grab calls consuming bytes in
            /// sequence, so the initializer lines must stay in wire order.
            /// </summary>
            public static tsSyreDorPacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorPacket()
                {
                    PacketType = (teSyreDorPacketTypes)data.Grab(out data),
                    ProtocolVersion = data.Grab(out data),
                    Data = data.Grab(60, out data),
                    CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }

            /// <summary>
            /// Starts as 60 zero bytes, so a packet built with only its header set still serializes
            /// to the full 64 bytes.
            /// </summary>
            public byte[] Data { get; set; } = new byte[60];
        };



        /// <summary>
        /// 33-byte identity record, all single bytes except the last field. Offsets:
        /// RunningBinaryType 0, the nine application firmware and model fields 1–9, the seven
        /// bootloader fields 10–16, and the model ID string 17–32.
        /// </summary>
        public class tsSyreDorIDPacket : tsSyreDorIDPacketBaseV2thru_, PacketBase
        {
            /// <summary>
            /// ToByteArray narrows every enum property with a (byte) cast, so only enum values from
            /// 0 to 255 come back unchanged after a round trip.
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
            /// Writes the 17 single-byte fields as one list initializer, then appends ModelIDString
            /// unchanged. The output is 33 bytes only while ModelIDString holds MODEL_ID_STRING_LEN
            /// bytes, since the readers take exactly that many.
            /// </summary>
            public byte[] ToByteArray()
            {
                var ret = new List<byte>() 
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
                // The model ID is raw bytes, with no text encoding, terminator or length prefix
                // applied, so any padding inside the 16 bytes travels as it is.
                ret.Add(ModelIDString);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            /// <summary>
            /// Replaces every property of this instance in the order ToByteArray wrote them. The
            /// string is read last, as a fixed 16-byte slice, and keeps any trailing padding bytes
            /// because no trimming happens.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                RunningBinaryType = (teBinaryTypes)data.Grab(out data);
                AppFirmwareHardwareID = (teHardwareIDs)data.Grab(out data);
                AppFirmwareBinaryType = (teBinaryTypes)data.Grab(out data);
                AppFirmwareMajorVer = data.Grab(out data);
                AppFirmwareMinorVer = data.Grab(out data);
                AppModelID = (teAppCodeModelIDs)data.Grab(out data);
                AppModelMajorVersion = data.Grab(out data);
                AppModelMinorVersion = data.Grab(out data);
                AppModelItemMapVersion = data.Grab(out data);
                AppMRAMMapVersion = data.Grab(out data);
                BootloaderHardwareID = (teHardwareIDs)data.Grab(out data);
                BootloaderBinaryType = (teBinaryTypes)data.Grab(out data);
                BootloaderFirmwareMajorVer = data.Grab(out data);
                BootloaderFirmwareMinorVer = data.Grab(out data);
                BootloaderModelID = (teBootloaderModelIDs)data.Grab(out data);
                BootloaderModelMajorVer = data.Grab(out data);
                BootloaderModelMinorVer = data.Grab(out data);
                ModelIDString = data.Grab(MODEL_ID_STRING_LEN, out data);
            }
            public static tsSyreDorIDPacket CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            /// <summary>
            /// Same byte sequence as FromByteArray, written out a second time. Any field added,
            /// removed or reordered in one of the three methods must be changed the same way in the
            /// other two.
            /// </summary>
            public static tsSyreDorIDPacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorIDPacket()
                { 
                    RunningBinaryType = (teBinaryTypes)data.Grab(out data),
                    AppFirmwareHardwareID = (teHardwareIDs)data.Grab(out data),
                    AppFirmwareBinaryType = (teBinaryTypes)data.Grab(out data),
                    AppFirmwareMajorVer = data.Grab(out data),
                    AppFirmwareMinorVer = data.Grab(out data),
                    AppModelID = (teAppCodeModelIDs)data.Grab(out data),
                    AppModelMajorVersion = data.Grab(out data),
                    AppModelMinorVersion = data.Grab(out data),
                    AppModelItemMapVersion = data.Grab(out data),
                    AppMRAMMapVersion = data.Grab(out data),
                    BootloaderHardwareID = (teHardwareIDs)data.Grab(out data),
                    BootloaderBinaryType = (teBinaryTypes)data.Grab(out data),
                    BootloaderFirmwareMajorVer = data.Grab(out data),
                    BootloaderFirmwareMinorVer = data.Grab(out data),
                    BootloaderModelID = (teBootloaderModelIDs)data.Grab(out data),
                    BootloaderModelMajorVer = data.Grab(out data),
                    BootloaderModelMinorVer = data.Grab(out data),
                    ModelIDString = data.Grab(MODEL_ID_STRING_LEN, out data),
                };
            }

            public byte[] ModelIDString { get; set; } = new byte[MODEL_ID_STRING_LEN];
        };




        /// <summary>
        /// Flash write request: a 4-byte StartAddress, a 1-byte Size and the fixed payload buffer.
        /// The full buffer is always written and always read back, whatever Size says, so bytes
        /// beyond Size are sent too.
        /// </summary>
        public class tsSyreDorWriteFlashBufPacket : PacketBase
        {
            /// <summary>
            /// Written first, and decoded on read with BitConverter.ToUInt32 in host byte order
            /// from the first four bytes.
            /// </summary>
            public uint StartAddress;
            /// <summary>
            /// One byte, so its range is 0 to 255, while the buffer holds 48; no method here
            /// relates Size to Bytes.Length.
            /// </summary>
            public byte Size;
            /// <summary>
            /// Starts as 48 zero bytes. ToByteArray writes the array as it stands, while the
            /// readers always take 48 bytes after Size, so an array assigned by a caller must keep
            /// that length for the layout to round-trip.
            /// </summary>
            public byte[] Bytes = new byte[FLASH_WRITE_DATA_MAX_SIZE];


            public byte[] ToByteArray()
            {
                var ret = new List<byte>();
                ret.Add(StartAddress);
                ret.Add(Size);
                ret.Add(Bytes);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                StartAddress = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                Size = data.Grab(out data);
                // Takes all 48 buffer bytes even when Size is smaller. For example, Size = 10
                // still consumes bytes 5 to 52.
                Bytes = data.Grab(FLASH_WRITE_DATA_MAX_SIZE, out data);
            }
            public static tsSyreDorWriteFlashBufPacket CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorWriteFlashBufPacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorWriteFlashBufPacket()
                {
                    StartAddress = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    Size = data.Grab(out data),
                    Bytes = data.Grab(FLASH_WRITE_DATA_MAX_SIZE, out data),
                };
            }
        };


        /// <summary>
        /// 18-byte reply: a nested tsBootloaderDefHeader and a 2-byte CalcCRC. The header's fields
        /// add up to 1 + 1 + 1 + 1 + 4 + 4 + 2 + 2 = 16 bytes, which is why the
        /// STRING_ITEM_DEFAULT_SIZE slice lines up with it; CalcCRC sits at offsets 16 and 17.
        /// </summary>
        public class tsSyreDorVerifyBootloaderResponsePacket : PacketBase
        {
            /// <summary>
            /// Has no default instance. ToByteArray calls its ToByteArray directly, so it must be
            /// assigned before serializing.
            /// </summary>
            public tsBootloaderDefHeader BootloaderDefHeader;
            /// <summary>
            /// A separate 2-byte value next to the header's own BootloaderCRC and HeaderCRC; this
            /// class carries it without computing or comparing it.
            /// </summary>
            public ushort CalcCRC;

            public byte[] ToByteArray()
            {
                var ret = new List<byte>();
                ret.Add(BootloaderDefHeader.ToByteArray());
                ret.Add(CalcCRC);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                // The header is cut out as its own 16-byte slice and parsed from that copy. As a
                // result, data moves past exactly 16 bytes whatever the nested parser consumes,
                // and CalcCRC is always read from offset 16.
                BootloaderDefHeader = tsBootloaderDefHeader.CreateFromByteArray(data.Grab(STRING_ITEM_DEFAULT_SIZE, out data));
                CalcCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsSyreDorVerifyBootloaderResponsePacket CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorVerifyBootloaderResponsePacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorVerifyBootloaderResponsePacket()
                {
                    BootloaderDefHeader = tsBootloaderDefHeader.CreateFromByteArray(data.Grab(STRING_ITEM_DEFAULT_SIZE, out data)),
                    CalcCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        };




        /// <summary>
        /// 4-byte reply holding a single uint. The record gives no meaning to particular Ack
        /// values; it only moves the four bytes.
        /// </summary>
        public class tsSyreDorAckResponsePacket : PacketBase
        {
            public uint Ack;

            public byte[] ToByteArray()
            {
                var ret = new List<byte>();
                ret.Add(Ack);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                // Decoded with BitConverter.ToUInt32 in host byte order.
                Ack = BitConverter.ToUInt32(data.Grab(4, out data), 0);
            }
            public static tsSyreDorAckResponsePacket CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorAckResponsePacket CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorAckResponsePacket()
                {
                    Ack = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                };
            }
        };



        /// <summary>
        /// 14-byte write request. Offsets: four selector bytes 0–3 (hardware ID, model ID, item map
        /// version, item class), ItemID 4–5, Offset 6–7, Value 8–11, SkipRuleCheck 12 and
        /// SkipResponse 13. The first eight bytes match tsSyreDorReadItem, and the first twelve
        /// match tsSyreDorReadItemResponse.
        /// </summary>
        public class tsSyreDorWriteItem : PacketBase
        {
            /// <summary>
            /// Uses the same enum types as the fields of the same names in tsSyreDorIDPacket,
            /// narrowed to one byte each on write.
            /// </summary>
            public teHardwareIDs AppFirmwareHardwareID;   
            public teAppCodeModelIDs AppModelID;          
            public byte AppModelItemMapVersion;
            /// <summary>
            /// The cast on read accepts any byte, including values past eItemClassNumClasses (7).
            /// </summary>
            public teItemClass ItemClass;
            public ushort ItemID;
            public ushort Offset;
            /// <summary>
            /// Always four bytes. The record carries no teItemTypes, so nothing here ties these
            /// bytes to a signed, unsigned or float interpretation.
            /// </summary>
            public uint Value;
            /// <summary>
            /// The flags are whole bytes rather than bool, so any nonzero value passes through
            /// unchanged.
            /// </summary>
            public byte SkipRuleCheck;
            public byte SkipResponse;


            /// <summary>
            /// The selectors go in through the list initializer, then ItemID, Offset and Value
            /// through the multi-byte Add overloads, and the two flags last. Those overloads must
            /// write 2, 2 and 4 bytes for the output to match the 14 bytes the readers take.
            /// </summary>
            public byte[] ToByteArray()
            {
                var ret = new List<byte>() 
                {
                    (byte)AppFirmwareHardwareID,                
                    (byte)AppModelID,                           
                    AppModelItemMapVersion,
                    (byte)ItemClass,
                };
                ret.Add(ItemID);
                ret.Add(Offset);
                ret.Add(Value);
                ret.Add(SkipRuleCheck);
                ret.Add(SkipResponse);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            /// <summary>
            /// Reads the same fourteen bytes in the same order, decoding the two ushorts and the
            /// uint in host byte order.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data)
            {
                AppFirmwareHardwareID = (teHardwareIDs)data.Grab(out data);
                AppModelID = (teAppCodeModelIDs)data.Grab(out data);
                AppModelItemMapVersion = data.Grab(out data);
                ItemClass = (teItemClass)data.Grab(out data);
                ItemID = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                Value = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                SkipRuleCheck = data.Grab(out data);
                SkipResponse = data.Grab(out data);
            }
            public static tsSyreDorWriteItem CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorWriteItem CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorWriteItem()
                { 
                    AppFirmwareHardwareID = (teHardwareIDs)data.Grab(out data),
                    AppModelID = (teAppCodeModelIDs)data.Grab(out data),
                    AppModelItemMapVersion = data.Grab(out data),
                    ItemClass = (teItemClass)data.Grab(out data),
                    ItemID = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    Value = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    SkipRuleCheck = data.Grab(out data),
                    SkipResponse = data.Grab(out data),
                };
            }
        };




        /// <summary>
        /// 60-byte reply to a write: a WriteFailed byte and a fixed Message buffer. Message stays
        /// as raw bytes; nothing here decodes it as text or looks for a terminator, and the readers
        /// always take all 59 bytes.
        /// </summary>
        public class tsSyreDorWriteItemResponse : PacketBase
        {
            public byte WriteFailed;
            /// <summary>
            /// Starts as 59 zero bytes, so a default reply still serializes to full length.
            /// </summary>
            public byte[] Message = new byte[WRITE_ITEM_RESPONSE_MESSAGE_SIZE];

            public byte[] ToByteArray()
            {
                var ret = new List<byte>() { WriteFailed };
                ret.Add(Message);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                WriteFailed = data.Grab(out data);
                Message = data.Grab(WRITE_ITEM_RESPONSE_MESSAGE_SIZE, out data);
            }
            public static tsSyreDorWriteItemResponse CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorWriteItemResponse CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorWriteItemResponse()
                {
                    WriteFailed = data.Grab(out data),
                    Message = data.Grab(WRITE_ITEM_RESPONSE_MESSAGE_SIZE, out data),
                };
            }
        };



        /// <summary>
        /// Read request, 8 bytes. It has the same leading fields as tsSyreDorWriteItem, without
        /// the value or the flags.
        /// </summary>
        public class tsSyreDorReadItem : PacketBase
        {
            /// <summary>
            /// Offsets: hardware ID 0, model ID 1, item map version 2, item class 3, ItemID 4–5,
            /// Offset 6–7.
            /// </summary>
            public teHardwareIDs AppFirmwareHardwareID;
            public teAppCodeModelIDs AppModelID;
            public byte AppModelItemMapVersion;
            public teItemClass ItemClass;
            public ushort ItemID;
            public ushort Offset;

            /// <summary>
            /// Writes the four selector bytes from the list initializer, then ItemID and Offset
            /// through the ushort Add overload. That overload must write two bytes each to give the
            /// eight bytes the readers expect.
            /// </summary>
            public byte[] ToByteArray()
            {
                var ret = new List<byte>() 
                {
                    (byte)AppFirmwareHardwareID,
                    (byte)AppModelID,
                    AppModelItemMapVersion,
                    (byte)ItemClass,
                };
                ret.Add(ItemID);
                ret.Add(Offset);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                AppFirmwareHardwareID = (teHardwareIDs)data.Grab(out data);
                AppModelID = (teAppCodeModelIDs)data.Grab(out data);
                AppModelItemMapVersion = data.Grab(out data);
                ItemClass = (teItemClass)data.Grab(out data);
                ItemID = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsSyreDorReadItem CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorReadItem CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadItem()
                {
                    AppFirmwareHardwareID = (teHardwareIDs)data.Grab(out data),
                    AppModelID = (teAppCodeModelIDs)data.Grab(out data),
                    AppModelItemMapVersion = data.Grab(out data),
                    ItemClass = (teItemClass)data.Grab(out data),
                    ItemID = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        };






        /// <summary>
        /// 12-byte reply: the eight bytes of the tsSyreDorReadItem layout followed by a 4-byte
        /// Value at offsets 8–11. It matches tsSyreDorWriteItem byte for byte except that it ends
        /// before the two flag bytes.
        /// </summary>
        public class tsSyreDorReadItemResponse : PacketBase
        {
            public teHardwareIDs AppFirmwareHardwareID;
            public teAppCodeModelIDs AppModelID;
            public byte AppModelItemMapVersion;
            public teItemClass ItemClass;
            public ushort ItemID;
            public ushort Offset;
            /// <summary>
            /// Four raw bytes decoded as a uint in host byte order; the item's type is not part of
            /// this record.
            /// </summary>
            public uint Value;

            public byte[] ToByteArray()
            {
                var ret = new List<byte>() 
                {
                    (byte)AppFirmwareHardwareID,
                    (byte)AppModelID,
                    AppModelItemMapVersion,
                    (byte)ItemClass,
                };
                ret.Add(ItemID);
                ret.Add(Offset);
                ret.Add(Value);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                AppFirmwareHardwareID = (teHardwareIDs)data.Grab(out data);
                AppModelID = (teAppCodeModelIDs)data.Grab(out data);
                AppModelItemMapVersion = data.Grab(out data);
                ItemClass = (teItemClass)data.Grab(out data);
                ItemID = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                Value = BitConverter.ToUInt32(data.Grab(4, out data), 0);
            }
            public static tsSyreDorReadItemResponse CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorReadItemResponse CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadItemResponse()
                {
                    AppFirmwareHardwareID = (teHardwareIDs)data.Grab(out data),
                    AppModelID = (teAppCodeModelIDs)data.Grab(out data),
                    AppModelItemMapVersion = data.Grab(out data),
                    ItemClass = (teItemClass)data.Grab(out data),
                    ItemID = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    Value = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                };
            }
        };




        /// <summary>
        /// Alarm history chunk: a 2-byte Offset, a 1-byte NumBytes and a fixed 56-byte buffer. The
        /// whole buffer is written and read whatever NumBytes says; NumBytes only travels beside
        /// it.
        /// </summary>
        public class tsSyreDorReadAlarmHistory : PacketBase
        {
            /// <summary>
            /// A ushort covering 0 to 65535, read from the first two bytes in host byte order.
            /// </summary>
            public ushort Offset;
            /// <summary>
            /// A byte, so at most 255, while the buffer is 56 bytes; nothing here compares the two.
            /// </summary>
            public byte NumBytes;
            public byte[] Bytes = new byte[READ_ALARM_HISTORY_DATA_MAX_SIZE];

            public byte[] ToByteArray()
            {
                var ret = new List<byte>();
                ret.Add(Offset);
                ret.Add(NumBytes);
                ret.Add(Bytes);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                NumBytes = data.Grab(out data);
                // Always takes all 56 buffer bytes, from offset 3 to offset 58.
                Bytes = data.Grab(READ_ALARM_HISTORY_DATA_MAX_SIZE, out data);
            }
            public static tsSyreDorReadAlarmHistory CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorReadAlarmHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadAlarmHistory()
                {
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    NumBytes = data.Grab(out data),
                    Bytes = data.Grab(READ_ALARM_HISTORY_DATA_MAX_SIZE, out data),
                };
            }
        };




        /// <summary>
        /// Same 59-byte shape as tsSyreDorReadAlarmHistory but with its own buffer constant. The
        /// two stay alike only while READ_CAL_HISTORY_DATA_MAX_SIZE and
        /// READ_ALARM_HISTORY_DATA_MAX_SIZE are equal.
        /// </summary>
        public class tsSyreDorReadCalHistory : PacketBase
        {
            public ushort Offset;
            public byte NumBytes;
            public byte[] Bytes = new byte[READ_CAL_HISTORY_DATA_MAX_SIZE];

            public byte[] ToByteArray()
            {
                var ret = new List<byte>();
                ret.Add(Offset);
                ret.Add(NumBytes);
                ret.Add(Bytes);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                NumBytes = data.Grab(out data);
                // Reads offsets 3 to 58; NumBytes does not shorten the read.
                Bytes = data.Grab(READ_CAL_HISTORY_DATA_MAX_SIZE, out data);
            }
            public static tsSyreDorReadCalHistory CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorReadCalHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadCalHistory()
                {
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    NumBytes = data.Grab(out data),
                    Bytes = data.Grab(READ_CAL_HISTORY_DATA_MAX_SIZE, out data),
                };
            }
        };



        /// <summary>
        /// 41-byte chunk: the same Offset and NumBytes prefix followed by 38 buffer bytes, the size
        /// of one tsDeliveryHistoryEntry.
        /// </summary>
        public class tsSyreDorReadDeliveryHistory : PacketBase
        {
            public ushort Offset;
            public byte NumBytes;
            public byte[] Bytes = new byte[READ_DELIVERY_HISTORY_DATA_MAX_SIZE];

            public byte[] ToByteArray()
            {
                var ret = new List<byte>();
                ret.Add(Offset);
                ret.Add(NumBytes);
                ret.Add(Bytes);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                NumBytes = data.Grab(out data);
                // Reads offsets 3 to 40, whatever NumBytes holds.
                Bytes = data.Grab(READ_DELIVERY_HISTORY_DATA_MAX_SIZE, out data);
            }
            public static tsSyreDorReadDeliveryHistory CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorReadDeliveryHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadDeliveryHistory()
                {
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    NumBytes = data.Grab(out data),
                    Bytes = data.Grab(READ_DELIVERY_HISTORY_DATA_MAX_SIZE, out data),
                };
            }
        };


        /// <summary>
        /// Daily consumption chunk with the same shape as the delivery chunk: 3 prefix bytes and 38
        /// buffer bytes, 41 in all.
        /// </summary>
        public class tsSyreDorReadDailyConsumptionHistory : PacketBase
        {
            public ushort Offset;
            public byte NumBytes;
            public byte[] Bytes = new byte[READ_DAILY_CONSUMPTION_HISTORY_DATA_MAX_SIZE];

            public byte[] ToByteArray()
            {
                var ret = new List<byte>();
                ret.Add(Offset);
                ret.Add(NumBytes);
                ret.Add(Bytes);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                NumBytes = data.Grab(out data);
                // Reads offsets 3 to 40, whatever NumBytes holds.
                Bytes = data.Grab(READ_DAILY_CONSUMPTION_HISTORY_DATA_MAX_SIZE, out data);
            }
            public static tsSyreDorReadDailyConsumptionHistory CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorReadDailyConsumptionHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadDailyConsumptionHistory()
                {
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    NumBytes = data.Grab(out data),
                    Bytes = data.Grab(READ_DAILY_CONSUMPTION_HISTORY_DATA_MAX_SIZE, out data),
                };
            }
        };

        /// <summary>
        /// Weekly consumption chunk: 3 prefix bytes and a 45-byte buffer, 48 bytes in all. That is
        /// smaller than the 59-byte alarm and cal chunks but larger than the 41-byte delivery and
        /// daily ones.
        /// </summary>
        public class tsSyreDorReadWeeklyConsumptionHistory : PacketBase
        {
            public ushort Offset;
            public byte NumBytes;
            public byte[] Bytes = new byte[READ_WEEKLY_CONSUMPTION_HISTORY_DATA_MAX_SIZE];

            public byte[] ToByteArray()
            {
                var ret = new List<byte>();
                ret.Add(Offset);
                ret.Add(NumBytes);
                ret.Add(Bytes);
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                NumBytes = data.Grab(out data);
                // Reads offsets 3 to 47.
                Bytes = data.Grab(READ_WEEKLY_CONSUMPTION_HISTORY_DATA_MAX_SIZE, out data);
            }
            public static tsSyreDorReadWeeklyConsumptionHistory CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSyreDorReadWeeklyConsumptionHistory CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSyreDorReadWeeklyConsumptionHistory()
                {
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    NumBytes = data.Grab(out data),
                    Bytes = data.Grab(READ_WEEKLY_CONSUMPTION_HISTORY_DATA_MAX_SIZE, out data),
                };
            }
        };





        /// <summary>
        /// 3-byte record: MRAMMapVersion, Machine and MachineItemVersion, one byte each, at offsets
        /// 0, 1 and 2.
        /// </summary>
        public class tsSystemRetentive : PacketBase
        {
            public byte MRAMMapVersion;
            public byte Machine;
            public byte MachineItemVersion;

            public byte[] ToByteArray()
            {
                var ret = new List<byte>()
                {
                    MRAMMapVersion,
                    Machine,
                    MachineItemVersion,
                };
                return ret.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                MRAMMapVersion = data.Grab(out data);
                Machine = data.Grab(out data);
                MachineItemVersion = data.Grab(out data);
            }
            public static tsSystemRetentive CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsSystemRetentive CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsSystemRetentive()
                {
                    MRAMMapVersion = data.Grab(out data),
                    Machine = data.Grab(out data),
                    MachineItemVersion = data.Grab(out data),
                };
            }
        };




        /// <summary>
        /// Byte-backed and numbered by position from eNoError = 0 to eRequestQueueOverflow = 13, as
        /// the trailing comments record. A new member added anywhere but the end would renumber the
        /// members after it and leave those comments wrong.
        /// </summary>
        public enum teFatalErrors : byte 
        {
            eNoError,
            eBrownout,            //1
            eBootloaderRequest,         //2
            eRebootRequest,         //3
            eAnalogParameterCorrupted,          //4
            eDiscreteParameterCorrupted,       //5
            eStringParameterCorrupted,          //6
            eAlarmHistoryHeaderCorrupted,       //7
            eAlarmHistoryCorrupted,             //8
            eCalHistoryHeaderCorrupted,         //9
            eCalHistoryCorrupted,               //10
            eBreadcrumbFailure,                 //11
            eTaskTookTooLong,                   //12
            eRequestQueueOverflow,              //13
        };
        /// <summary>
        /// 24-byte record: an error code, seven date and time bytes, and four uint Data words at
        /// offsets 8–23. Its seventh time byte is DayOfWeek, where tsAlarmTime and tsTimestamp put
        /// Hundredths, so parsing these bytes with either type would put the day of week into
        /// Hundredths.
        /// </summary>
        public class tsFatalError : PacketBase
        {
            /// <summary>
            /// Cast from the first byte; values 14 to 255 have no named member but still parse.
            /// </summary>
            public teFatalErrors Error;
            public byte Month;
            public byte Day;
            /// <summary>
            /// A single byte, so the stored value is limited to 0 to 255.
            /// </summary>
            public byte Year;
            public byte Hour;
            public byte Minute;
            public byte Second;
            public byte DayOfWeek;
            /// <summary>
            /// Four slots by default. ToByteArray writes every element the array has, but the
            /// readers always produce exactly four, so an array of another length does not
            /// round-trip.
            /// </summary>
            public uint[] Data = new uint[FATAL_ERRORS_NUM_ERRORS];


            
            public byte[] ToByteArray()
            {
                var temp = new List<byte>();
                temp.Add((byte)Error);
                temp.Add(Month);
                temp.Add(Day);
                temp.Add(Year);
                temp.Add(Hour);
                temp.Add(Minute);
                temp.Add(Second);
                temp.Add(DayOfWeek);
                // Each element goes through the uint Add overload in index order; the readers
                // expect four bytes per element.
                Data.Each(d => temp.Add(d));
                return temp.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Error = (teFatalErrors)data.Grab(out data);
                Month = data.Grab(out data);
                Day = data.Grab(out data);
                Year = data.Grab(out data);
                Hour = data.Grab(out data);
                Minute = data.Grab(out data);
                Second = data.Grab(out data);
                DayOfWeek = data.Grab(out data);
                // new uint[4] only sets the count: the lambda ignores each element and reads the
                // next four bytes instead, so Data[0] comes from bytes 8–11 and Data[3] from bytes
                // 20–23. ToArray runs the four reads at once, in order, while data still points
                // just past the date and time bytes.
                Data = new uint[FATAL_ERRORS_NUM_ERRORS].Select(x => x = BitConverter.ToUInt32(data.Grab(4, out data), 0)).ToArray();
            }
            public static tsFatalError CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsFatalError CreateFromByteArray(IEnumerable<byte> data) 
            {
                // Data is the last initializer entry, so its lambda sees data already advanced
                // past the eight leading bytes, exactly as in FromByteArray.
                return new tsFatalError()
                {
                    Error = (teFatalErrors)data.Grab(out data),
                    Month = data.Grab(out data),
                    Day = data.Grab(out data),
                    Year = data.Grab(out data),
                    Hour = data.Grab(out data),
                    Minute = data.Grab(out data),
                    Second = data.Grab(out data),
                    DayOfWeek = data.Grab(out data),
                    Data = new uint[FATAL_ERRORS_NUM_ERRORS].Select(x => x = BitConverter.ToUInt32(data.Grab(4, out data), 0)).ToArray()
                }; 
            }
        }


        /// <summary>
        /// The HeaderVersion value defined for this layout. No method here sets or checks it, so a
        /// caller building a header must assign it.
        /// </summary>
        public const int BOOTLOADER_REQUEST_HEADER_VERSION = 1;
        /// <summary>
        /// 4-byte header: HeaderVersion at 0, BootloadRequest at 1 and HeaderCRC at 2–3.
        /// </summary>
        public class tsBootloaderRequestHeader : PacketBase
        {
            public byte HeaderVersion;  //1
            public byte BootloadRequest;
            /// <summary>
            /// Placed last and only carried; it is neither computed nor verified here.
            /// </summary>
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { HeaderVersion, BootloadRequest };
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                BootloadRequest= data.Grab(out data);
                // Decoded in host byte order from the last two of the four bytes.
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsBootloaderRequestHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsBootloaderRequestHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderRequestHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    BootloadRequest = data.Grab(out data),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }




        public const int BOOTLOADER_DEF_HEADER_VERSION = 1;
        /// <summary>
        /// 16-byte header. Offsets: HeaderVersion 0, three Future bytes 1–3, BootloaderFlashAddress
        /// 4–7, BootloaderSize 8–11, BootloaderCRC 12–13 and HeaderCRC 14–15.
        /// tsSyreDorVerifyBootloaderResponsePacket depends on this exact length.
        /// </summary>
        public class tsBootloaderDefHeader : PacketBase
        {
            public byte HeaderVersion;  //1
            /// <summary>
            /// Written and read like any other byte, so their contents round-trip. Removing them
            /// would move every later field three bytes earlier and change the 16-byte length that
            /// the verify reply relies on.
            /// </summary>
            public byte Future1;
            public byte Future2;
            public byte Future3;
            public uint BootloaderFlashAddress;
            public uint BootloaderSize;
            public ushort BootloaderCRC;
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                // The four single bytes go in through the initializer, then the two uints and two
                // ushorts through the Add overloads. Those overloads must write 4, 4, 2 and 2
                // bytes to keep the readers' offsets.
                var d = new List<byte>() { HeaderVersion, Future1, Future2, Future3 };
                d.Add(BootloaderFlashAddress);
                d.Add(BootloaderSize);
                d.Add(BootloaderCRC);
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                Future1 = data.Grab(out data);
                Future2= data.Grab(out data);
                Future3 = data.Grab(out data);
                BootloaderFlashAddress = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                BootloaderSize = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                BootloaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsBootloaderDefHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsBootloaderDefHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderDefHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    Future1 = data.Grab(out data),
                    Future2 = data.Grab(out data),
                    Future3 = data.Grab(out data),
                    BootloaderFlashAddress = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    BootloaderSize = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    BootloaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }



        /// <summary>
        /// The HeaderVersion value for tsBootloaderInfoHeader; it is only carried and never checked
        /// here.
        /// </summary>
        public const int BOOTLOADER_INFO_HEADER_VERSION = 1;
        /// <summary>
        /// Ten bytes. The ID and type fields are plain bytes here, while tsSyreDorIDPacket holds
        /// the same values as enums.
        /// </summary>
        public class tsBootloaderInfoHeader : PacketBase
        {
            /// <summary>
            /// Offsets: HeaderVersion 0, the seven bootloader descriptor bytes 1–7 in the same
            /// order as the bootloader fields of tsSyreDorIDPacket, and HeaderCRC 8–9.
            /// </summary>
            public byte HeaderVersion;   //1
            public byte BootloaderHardwareID;
            public byte BootloaderBinaryType;
            public byte BootloaderFirmwareMajorVersion;
            public byte BootloaderFirmwareMinorVersion;
            public byte BootloaderModelID;
            public byte BootloaderModelMajorVersion;
            public byte BootloaderModelMinorVersion;
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() 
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
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                BootloaderHardwareID = data.Grab(out data);
                BootloaderBinaryType = data.Grab(out data);
                BootloaderFirmwareMajorVersion = data.Grab(out data);
                BootloaderFirmwareMinorVersion = data.Grab(out data);
                BootloaderModelID = data.Grab(out data);
                BootloaderModelMajorVersion = data.Grab(out data);
                BootloaderModelMinorVersion = data.Grab(out data);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsBootloaderInfoHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsBootloaderInfoHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderInfoHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    BootloaderHardwareID = data.Grab(out data),
                    BootloaderBinaryType = data.Grab(out data),
                    BootloaderFirmwareMajorVersion = data.Grab(out data),
                    BootloaderFirmwareMinorVersion = data.Grab(out data),
                    BootloaderModelID = data.Grab(out data),
                    BootloaderModelMajorVersion = data.Grab(out data),
                    BootloaderModelMinorVersion = data.Grab(out data),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }


        /// <summary>
        /// The HeaderVersion value for tsBootloaderAppDefHeader; it is only carried and never
        /// checked here.
        /// </summary>
        public const int BOOTLOADER_APP_DEF_HEADER_VERSION = 1;
        /// <summary>
        /// Same 16-byte shape as tsBootloaderDefHeader, with App-named fields. Offsets: version 0,
        /// three Future bytes 1–3, AppFirmwareFlashAddress 4–7, AppFirmwareSize 8–11,
        /// AppFirmwareCRC 12–13 and HeaderCRC 14–15. Because the layouts coincide, either type can
        /// read the other's bytes without shifting any field.
        /// </summary>
        public class tsBootloaderAppDefHeader : PacketBase
        {
            public byte HeaderVersion;  //1
            public byte Future1;
            public byte Future2;
            public byte Future3;
            public uint AppFirmwareFlashAddress;
            public uint AppFirmwareSize;
            public ushort AppFirmwareCRC;
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { HeaderVersion, Future1, Future2, Future3 };
                d.Add(AppFirmwareFlashAddress);
                d.Add(AppFirmwareSize);
                d.Add(AppFirmwareCRC);
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                Future1 = data.Grab(out data);
                Future2 = data.Grab(out data);
                Future3 = data.Grab(out data);
                AppFirmwareFlashAddress = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                AppFirmwareSize = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                AppFirmwareCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsBootloaderAppDefHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsBootloaderAppDefHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderAppDefHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    Future1 = data.Grab(out data),
                    Future2 = data.Grab(out data),
                    Future3 = data.Grab(out data),
                    AppFirmwareFlashAddress = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    AppFirmwareSize = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    AppFirmwareCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }


        /// <summary>
        /// The HeaderVersion value for tsBootloaderAppInfoHeader; it is only carried and never
        /// checked here.
        /// </summary>
        public const int BOOTLOADER_APP_INFO_HEADER_VERSION = 1;
        /// <summary>
        /// 12-byte header: HeaderVersion, nine application descriptor bytes in the same order as
        /// the application fields of tsSyreDorIDPacket, and HeaderCRC at offsets 10–11. The
        /// descriptors are plain bytes here, where tsSyreDorIDPacket types several of them as
        /// enums.
        /// </summary>
        public class tsBootloaderAppInfoHeader : PacketBase
        {
            public byte HeaderVersion;  //1
            public byte AppFirmwareHardwareID;
            public byte AppFirmwareBinaryType;
            public byte AppFirmwareMajorVersion;
            public byte AppFirmwareMinorVersion;
            public byte AppModelID;
            public byte AppModelMajorVersion;
            public byte AppModelMinorVersion;
            public byte AppModelItemMapVersion;
            public byte AppMRAMMapVersion;
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() 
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
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                AppFirmwareHardwareID = data.Grab(out data);
                AppFirmwareBinaryType = data.Grab(out data);
                AppFirmwareMajorVersion = data.Grab(out data);
                AppFirmwareMinorVersion = data.Grab(out data);
                AppModelID = data.Grab(out data);
                AppModelMajorVersion = data.Grab(out data);
                AppModelMinorVersion = data.Grab(out data);
                AppModelItemMapVersion = data.Grab(out data);
                AppMRAMMapVersion = data.Grab(out data);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsBootloaderAppInfoHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsBootloaderAppInfoHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsBootloaderAppInfoHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    AppFirmwareHardwareID = data.Grab(out data),
                    AppFirmwareBinaryType = data.Grab(out data),
                    AppFirmwareMajorVersion = data.Grab(out data),
                    AppFirmwareMinorVersion = data.Grab(out data),
                    AppModelID = data.Grab(out data),
                    AppModelMajorVersion = data.Grab(out data),
                    AppModelMinorVersion = data.Grab(out data),
                    AppModelItemMapVersion = data.Grab(out data),
                    AppMRAMMapVersion = data.Grab(out data),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }




        // Modbus mapping struct.  Defines a linear chunk of modbus addresses correlated 
        // to a chunk of zero-based array index values
        public class tsModbusWaypoint : PacketBase
        {
            /// <summary>
            /// 8 bytes of four ushorts. Offsets: StartIndex 0–1, EndIndex 2–3, StartAddress 4–5 and
            /// EndAddress 6–7. The index and address ranges are stored independently; no method
            /// here checks that they span the same count or that a start does not exceed its end.
            /// </summary>
            public ushort StartIndex;
            public ushort EndIndex;
            public ushort StartAddress;
            public ushort EndAddress;

            /// <summary>
            /// Each ushort goes through the Add overload, which must write two bytes to keep the
            /// readers' fixed offsets.
            /// </summary>
            public byte[] ToByteArray()
            {
                var d = new List<byte>();
                d.Add(StartIndex);
                d.Add(EndIndex);
                d.Add(StartAddress);
                d.Add(EndAddress);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                StartIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                EndIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                StartAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                EndAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsModbusWaypoint CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsModbusWaypoint CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsModbusWaypoint()
                {
                    StartIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    EndIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    StartAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    EndAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }



        /// <summary>
        /// Item handle record: Type, Class, ID, Offset, UseHighWord, two 4-byte value buffers and a
        /// 64-byte Message. With both value buffers at four bytes it totals 1 + 1 + 2 + 2 + 1 + 4 +
        /// 4 + 64 = 79 bytes, and Message starts at offset 15.
        /// </summary>
        public class tsHMIItemHandle : PacketBase
        {
            /// <summary>
            /// teItemTypes runs from eItemTypeBit = 0 to eItemTypeFLOAT = 7; the cast on read
            /// accepts any byte.
            /// </summary>
            public teItemTypes Type;
            public teItemClass Class;
            public ushort ID;
            public ushort Offset;
            /// <summary>
            /// Kept as a byte, so any nonzero value passes through unchanged.
            /// </summary>
            public byte UseHighWord;
            /// <summary>
            /// Unlike Message, CurrentValue and NewValue start as null. A caller must assign both,
            /// four bytes each, before ToByteArray, because the readers always take exactly four
            /// bytes for each.
            /// </summary>
            public byte[] CurrentValue;
            public byte[] NewValue;
            /// <summary>
            /// MAX_HANDLE_MESSAGE_SIZE is declared further down; the buffer starts as 64 zero
            /// bytes.
            /// </summary>
            public byte[] Message = new byte[MAX_HANDLE_MESSAGE_SIZE];

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { (byte)Type, (byte)Class };
                d.Add(ID);
                d.Add(Offset);
                d.Add(UseHighWord);
                d.Add(CurrentValue);
                d.Add(NewValue);
                d.Add(Message);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Type = (teItemTypes)data.Grab(out data);
                Class = (teItemClass)data.Grab(out data);
                ID = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                UseHighWord = data.Grab(out data);
                // Both value buffers are raw byte slices; their meaning depends on Type, and
                // nothing here decodes them.
                CurrentValue = data.Grab(4, out data);
                NewValue = data.Grab(4, out data);
                Message = data.Grab(MAX_HANDLE_MESSAGE_SIZE, out data);
            }
            public static tsHMIItemHandle CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsHMIItemHandle CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsHMIItemHandle()
                {
                    Type = (teItemTypes)data.Grab(out data),
                    Class = (teItemClass)data.Grab(out data),
                    ID = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    Offset = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    UseHighWord = data.Grab(out data),
                    CurrentValue = data.Grab(4, out data),
                    NewValue = data.Grab(4, out data),
                    Message = data.Grab(MAX_HANDLE_MESSAGE_SIZE, out data),
                };
            }
        }




        /// <summary>
        /// Width of tsItemDefCommon.Description, the last 32 of its 57 bytes, at offsets 25 to 56.
        /// </summary>
        public const int ITEM_DESCRIPTION_SIZE = 32;
        /// <summary>
        /// Width of tsHMIItemHandle.Message, which is 64 of that record's 79 bytes.
        /// </summary>
        public const int MAX_HANDLE_MESSAGE_SIZE = 64;
        /// <summary>
        /// Must equal what tsItemDefCommon reads: 2 + 2 + 4 + 2 + 1 + 2 + 2 + 2 + 4 + 4 + 32 = 57.
        /// The analog, discrete and string definitions cut exactly this many bytes for their Base,
        /// so any field change in tsItemDefCommon needs this value updated too.
        /// </summary>
        public const int SIZE_OF_tsItemDefCommon = 57;
        /// <summary>
        /// Also used as the byte length of tsBootloaderDefHeader in
        /// tsSyreDorVerifyBootloaderResponsePacket.
        /// </summary>
        public const int STRING_ITEM_DEFAULT_SIZE = 16;

        public const uint MRAM_RETENTIVE_ITEMS_ADDRESS = 0;


        // Bootloader MRAM Map Version Numbers
        public const int MRAM_MAP_VERSION = 1;


        // Item Definition Structure.  One of these per item class.
        public class tsItemDefCommon : PacketBase
        {
            /// <summary>
            /// Offsets: ID 0–1, DocumentNumber 2–3, StartIndex 4–7, NumItems 8–9, PWLevel 10,
            /// MBAddress 11–12, BacNetAddress 13–14, ROFlags 15–16, RuleFunc 17–20, WriteHookFunc
            /// 21–24 and Description 25–56. The single PWLevel byte puts every later multi-byte
            /// field at an odd offset; reads go through copied slices, so no alignment is involved.
            /// </summary>
            public ushort ID;
            public ushort DocumentNumber;
            public uint StartIndex;
            public ushort NumItems;
            public byte PWLevel;
            public ushort MBAddress;
            public ushort BacNetAddress;
            public ushort ROFlags;
            /// <summary>
            /// RuleFunc and WriteHookFunc are plain 32-bit numbers here; this code does not
            /// interpret them.
            /// </summary>
            public uint RuleFunc;
            public uint WriteHookFunc;
            public byte[] Description = new byte[ITEM_DESCRIPTION_SIZE];

            /// <summary>
            /// Description is appended as it stands. It must hold 32 bytes for the output to be 57
            /// bytes and for the enclosing definitions' fixed slice to line up.
            /// </summary>
            public byte[] ToByteArray()
            {
                var d = new List<byte>();
                d.Add(ID);
                d.Add(DocumentNumber);
                d.Add(StartIndex);
                d.Add(NumItems);
                d.Add(PWLevel);
                d.Add(MBAddress);
                d.Add(BacNetAddress);
                d.Add(ROFlags);
                d.Add(RuleFunc);
                d.Add(WriteHookFunc);
                d.Add(Description);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                ID = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                DocumentNumber = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                StartIndex = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                NumItems = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                PWLevel = data.Grab(out data);
                MBAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                BacNetAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                ROFlags = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                RuleFunc = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                WriteHookFunc = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                Description = data.Grab(ITEM_DESCRIPTION_SIZE, out data);
            }
            public static tsItemDefCommon CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsItemDefCommon CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsItemDefCommon()
                {
                    ID = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    DocumentNumber = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    StartIndex = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    NumItems = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    PWLevel = data.Grab(out data),
                    MBAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    BacNetAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    ROFlags = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    RuleFunc = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    WriteHookFunc = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    Description = data.Grab(ITEM_DESCRIPTION_SIZE, out data),
                };
            }
        }


        /// <summary>
        /// Numbered eDecPt0 = 0 to eDecPt4 = 4, so each value's number matches the digit in its
        /// name.
        /// </summary>
        public enum teDecPt : byte { eDecPt0, eDecPt1, eDecPt2, eDecPt3, eDecPt4 };
        /// <summary>
        /// Byte-backed and numbered by position, from eItemTypeBit = 0 through eItemTypeFLOAT = 7.
        /// </summary>
        public enum teItemTypes : byte { eItemTypeBit, eItemTypeU8, eItemTypeU16, eItemTypeU32, eItemTypeS8, eItemTypeS16, eItemTypeS32, eItemTypeFLOAT, };

        /// <summary>
        /// 75-byte definition: a 57-byte tsItemDefCommon Base, then Type at 57, Min at 58–61, Max
        /// at 62–65, Default at 66–69, DecPtIndirectFlag at 70, DecPtVal at 71, DecPtParamOrVar at
        /// 72 and DecPtParamOrVarID at 73–74.
        /// </summary>
        public class tsItemDefAnalog : PacketBase
        {
            /// <summary>
            /// Has no default instance. ToByteArray calls Base.ToByteArray, so Base must be
            /// assigned first and must serialize to exactly 57 bytes.
            /// </summary>
            public tsItemDefCommon Base;
            public teItemTypes Type;
            /// <summary>
            /// Min, Max and Default are raw 4-byte arrays, so one layout covers every teItemTypes.
            /// They start as null and must each be set to four bytes before ToByteArray to match
            /// what the readers take.
            /// </summary>
            public byte[] Min;
            public byte[] Max;
            public byte[] Default;
            public byte DecPtIndirectFlag;
            /// <summary>
            /// Cast from one byte on read; values above 4 have no named member but are kept.
            /// </summary>
            public teDecPt DecPtVal;
            public byte DecPtParamOrVar;
            public ushort DecPtParamOrVarID;
            public byte[] ToByteArray()
            {
                var d = new List<byte>();
                d.Add(Base.ToByteArray());
                d.Add((byte)Type);
                d.Add(Min);
                d.Add(Max);
                d.Add(Default);
                d.Add(DecPtIndirectFlag);
                d.Add((byte)DecPtVal);
                d.Add(DecPtParamOrVar);
                d.Add(DecPtParamOrVarID);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                // Base is parsed from its own 57-byte slice, so data advances by exactly 57 bytes
                // and Type is always read at offset 57, whatever tsItemDefCommon consumes.
                Base = tsItemDefCommon.CreateFromByteArray(data.Grab(SIZE_OF_tsItemDefCommon, out data));
                Type = (teItemTypes) data.Grab(out data);
                Min = data.Grab(4, out data);
                Max = data.Grab(4, out data);
                Default = data.Grab(4, out data);
                DecPtIndirectFlag = data.Grab(out data);
                DecPtVal = (teDecPt)data.Grab(out data);
                DecPtParamOrVar = data.Grab(out data);
                DecPtParamOrVarID = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsItemDefAnalog CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsItemDefAnalog CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsItemDefAnalog()
                {
                    Base = tsItemDefCommon.CreateFromByteArray(data.Grab(SIZE_OF_tsItemDefCommon, out data)),
                    Type = (teItemTypes)data.Grab(out data),
                    Min = data.Grab(4, out data),
                    Max = data.Grab(4, out data),
                    Default = data.Grab(4, out data),
                    DecPtIndirectFlag = data.Grab(out data),
                    DecPtVal = (teDecPt) data.Grab(out data),
                    DecPtParamOrVar = data.Grab(out data),
                    DecPtParamOrVarID = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }



        /// <summary>
        /// 58-byte definition: the 57-byte common base with a single Default byte at offset 57.
        /// </summary>
        public class tsItemDefDiscrete : PacketBase
        {
            public tsItemDefCommon Base;
            public byte Default;
            public byte[] ToByteArray()
            {
                var d = new List<byte>();
                d.Add(Base.ToByteArray());
                d.Add(Default);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                // Slicing the base separately keeps Default at offset 57, whatever
                // tsItemDefCommon's reader consumes.
                Base = tsItemDefCommon.CreateFromByteArray(data.Grab(SIZE_OF_tsItemDefCommon, out data));
                Default = data.Grab(out data);
            }
            public static tsItemDefDiscrete CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsItemDefDiscrete CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsItemDefDiscrete()
                {
                    Base = tsItemDefCommon.CreateFromByteArray(data.Grab(SIZE_OF_tsItemDefCommon, out data)),
                    Default = data.Grab(out data),
                };
            }
        }




        /// <summary>
        /// 73-byte definition: the 57-byte common base and a 16-byte Default at offsets 57–72.
        /// </summary>
        public class tsItemDefString : PacketBase
        {
            public tsItemDefCommon Base;
            /// <summary>
            /// Starts as 16 zero bytes; the readers always take exactly 16 and keep any trailing
            /// padding.
            /// </summary>
            public byte[] Default = new byte[STRING_ITEM_DEFAULT_SIZE];
            public byte[] ToByteArray()
            {
                var d = new List<byte>();
                d.Add(Base.ToByteArray());
                d.Add(Default);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Base = tsItemDefCommon.CreateFromByteArray(data.Grab(SIZE_OF_tsItemDefCommon, out data));
                Default = data.Grab(STRING_ITEM_DEFAULT_SIZE, out data);
            }
            public static tsItemDefString CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsItemDefString CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsItemDefString()
                {
                    Base = tsItemDefCommon.CreateFromByteArray(data.Grab(SIZE_OF_tsItemDefCommon, out data)),
                    Default = data.Grab(STRING_ITEM_DEFAULT_SIZE, out data),
                };
            }
        }


        // tsModbusItemLookup structure.  One of these per item class.

        public class tsModbusItemLookup : PacketBase
        {
            /// <summary>
            /// 6 bytes. Offsets: StartAddress 0–1, NumAddresses 2, Class 3 and ItemID 4–5.
            /// NumAddresses is one byte, so a single lookup covers at most 255 addresses.
            /// </summary>
            public ushort StartAddress;
            public byte NumAddresses;
            public teItemClass Class;
            public ushort ItemID;

            public byte[] ToByteArray()
            {
                var d = new List<byte>();
                d.Add(StartAddress);
                d.Add(NumAddresses);
                d.Add((byte)Class);
                d.Add(ItemID);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                StartAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                NumAddresses = data.Grab(out data);
                Class = (teItemClass) data.Grab(out data);
                ItemID = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsModbusItemLookup CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsModbusItemLookup CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsModbusItemLookup()
                {
                    StartAddress = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    NumAddresses = data.Grab(out data),
                    Class = (teItemClass)data.Grab(out data),
                    ItemID = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }



        /// <summary>
        /// Byte-backed and numbered by position: eItemClassNone = 0, the six parameter and variable
        /// classes 1–6, and eItemClassNumClasses = 7, the count of the members before it.
        /// Reordering would change the byte that every ItemClass and Class field carries.
        /// </summary>
        public enum teItemClass : byte 
        { 
            eItemClassNone,
            eItemClassAnalogParam, 
            eItemClassDiscreteParam, 
            eItemClassStringParam, 
            eItemClassAnalogVar, 
            eItemClassDiscreteVar, 
            eItemClassStringVar, 
            eItemClassNumClasses 
        };


        // Alarm history structures
        public const int MAX_NUM_ACTIVE_ALARMS = 20;
        /// <summary>
        /// Declared as byte, matching the byte HistoryVersion field of tsAlarmHistoryHeader,
        /// whereas the cal, delivery and consumption version constants are int.
        /// </summary>
        public const byte ALARM_HISTORY_VERSION = 2;
        /// <summary>
        /// Also a byte, matching the byte HeaderVersion field; no method here assigns or checks it.
        /// </summary>
        public const byte ALARM_HEADER_VERSION = 1;

        /// <summary>
        /// Shared by tsAlarmHistoryEntry.Message, tsAlarmData.CustomMessage and
        /// tsAlarmSetup.Message. Changing it resizes all three records, and
        /// SIZE_OF_tsAlarmHistoryEntry must follow.
        /// </summary>
        public const int ALARM_MESSAGE_SIZE = 64;
        /// <summary>
        /// Width of tsAlarmHistoryEntry.StateMessage and of both TriggerMessage and ClearMessage in
        /// tsAlarmSetup.
        /// </summary>
        public const int ALARM_STATE_MESSAGE_SIZE = 12;
        /// <summary>
        /// Width of tsAlarmHistoryEntry.ValueUnitsString and tsAlarmData.ValueUnitsStringAtTrigger.
        /// </summary>
        public const int ALARM_UNITS_MESSAGE_SIZE = 6;
        /// <summary>
        /// Width of the UnitIDString fields in tsAlarmHistoryEntry and tsAlarmData; the cal entry
        /// uses the separate CAL_UNIT_ID_SIZE of 32.
        /// </summary>
        public const int ALARM_UNIT_ID_SIZE = 6;


        /// <summary>
        /// Must equal what tsAlarmHistoryEntry reads: 7 + 6 + 64 + 12 + 1 + 1 + 1 + 4 + 1 + 6 + 2 =
        /// 105. tsActiveAlarms cuts each entry to exactly this length, so a field change in the
        /// entry needs this value changed too.
        /// </summary>
        public const int SIZE_OF_tsAlarmHistoryEntry = 105;
        /// <summary>
        /// At 105 bytes per entry, 50 entries take 50 × 105 = 5250 bytes.
        /// </summary>
        public const int ALARM_HISTORY_NUM_ALARMS = 50;




        /// <summary>
        /// 16-byte header. Offsets: HeaderVersion 0, HistoryVersion 1, HistoryTotalNumEntries 2–3,
        /// HistoryEntrySizeBytes 4–5, HistoryTotalSizeBytes 6–9, AlarmIndex 10–11, AlarmCount 12–13
        /// and HeaderCRC 14–15. The cal, delivery and consumption headers use the identical layout.
        /// </summary>
        public class tsAlarmHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public ushort HistoryTotalNumEntries;
            public ushort HistoryEntrySizeBytes;
            /// <summary>
            /// A uint in four bytes at offsets 6–9, so it can exceed the 65535 limit of the ushort
            /// count and size fields beside it.
            /// </summary>
            public uint HistoryTotalSizeBytes;
            public ushort AlarmIndex;
            public ushort AlarmCount;
            /// <summary>
            /// Only carried; it is neither computed nor checked here.
            /// </summary>
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { HeaderVersion, HistoryVersion };
                d.Add(HistoryTotalNumEntries);
                d.Add(HistoryEntrySizeBytes);
                d.Add(HistoryTotalSizeBytes);
                d.Add(AlarmIndex);
                d.Add(AlarmCount);
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                HistoryVersion = data.Grab(out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                AlarmIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                AlarmCount = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsAlarmHistoryHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsAlarmHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsAlarmHistoryHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    HistoryVersion = data.Grab(out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    AlarmIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    AlarmCount = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }

        /// <summary>
        /// 7 bytes: Month, Day, Year, Hour, Minute, Second and Hundredths, one byte each.
        /// tsTimestamp has the same fields in the same order, but the two are distinct types, and
        /// one cannot be assigned where the other is expected.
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
            public byte[] ToByteArray()
            {
                var d = new List<byte>(){Month, Day, Year, Hour, Minute, Second, Hundredths};
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Month = data.Grab(out data);
                Day = data.Grab(out data);
                Year = data.Grab(out data);
                Hour = data.Grab(out data);
                Minute = data.Grab(out data);
                Second= data.Grab(out data);
                Hundredths = data.Grab(out data);
            }
            public static tsAlarmTime CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsAlarmTime CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsAlarmTime()
                {
                    Month = data.Grab(out data),
                    Day = data.Grab(out data),
                    Year = data.Grab(out data),
                    Hour = data.Grab(out data),
                    Minute = data.Grab(out data),
                    Second = data.Grab(out data),
                    Hundredths = data.Grab(out data),
                };
            }
        }

        /// <summary>
        /// 105-byte entry. Offsets: TimeStamp 0–6, UnitIDString 7–12, Message 13–76, StateMessage
        /// 77–88, IsAlarm 89, ID 90, ValueExists 91, Value 92–95, ValueDP 96, ValueUnitsString
        /// 97–102 and CRC 103–104.
        /// </summary>
        public class tsAlarmHistoryEntry : PacketBase
        {
            /// <summary>
            /// Has no default instance. ToByteArray calls TimeStamp.ToByteArray, so it must be
            /// assigned first.
            /// </summary>
            public tsAlarmTime TimeStamp;
            public byte[] UnitIDString = new byte[ALARM_UNIT_ID_SIZE];
            public byte[] Message = new byte[ALARM_MESSAGE_SIZE];
            public byte[] StateMessage = new byte[ALARM_STATE_MESSAGE_SIZE];
            public byte IsAlarm;
            public byte ID;
            public byte ValueExists;
            /// <summary>
            /// A 4-byte float decoded with BitConverter.ToSingle in host byte order; ValueExists
            /// and ValueDP travel as separate bytes beside it.
            /// </summary>
            public float Value;
            public byte ValueDP;
            public byte[] ValueUnitsString = new byte[ALARM_UNITS_MESSAGE_SIZE];
            /// <summary>
            /// Only carried, like the other CRC fields; nothing here computes it over the preceding
            /// 103 bytes.
            /// </summary>
            public ushort CRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() {};
                d.Add(TimeStamp.ToByteArray());
                d.Add(UnitIDString);
                d.Add(Message);
                d.Add(StateMessage);
                d.Add(IsAlarm);
                d.Add(ID);
                d.Add(ValueExists);
                d.Add(Value);
                d.Add(ValueDP);
                d.Add(ValueUnitsString);
                d.Add(CRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                // The literal 7 is the length of tsAlarmTime. The slice is parsed on its own, so
                // data moves on by exactly seven bytes.
                TimeStamp = tsAlarmTime.CreateFromByteArray(data.Grab(7, out data));
                UnitIDString = data.Grab(ALARM_UNIT_ID_SIZE, out data);
                Message = data.Grab(ALARM_MESSAGE_SIZE, out data);
                StateMessage = data.Grab(ALARM_STATE_MESSAGE_SIZE, out data);
                IsAlarm = data.Grab(out data);
                ID = data.Grab(out data);
                ValueExists= data.Grab(out data);
                Value = BitConverter.ToSingle(data.Grab(4, out data), 0);
                ValueDP = data.Grab(out data);
                ValueUnitsString = data.Grab(ALARM_UNITS_MESSAGE_SIZE, out data);
                CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsAlarmHistoryEntry CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsAlarmHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsAlarmHistoryEntry()
                {
                    TimeStamp = tsAlarmTime.CreateFromByteArray(data.Grab(7, out data)),
                    UnitIDString = data.Grab(ALARM_UNIT_ID_SIZE, out data),
                    Message = data.Grab(ALARM_MESSAGE_SIZE, out data),
                    StateMessage = data.Grab(ALARM_STATE_MESSAGE_SIZE, out data),
                    IsAlarm = data.Grab(out data),
                    ID = data.Grab(out data),
                    ValueExists = data.Grab(out data),
                    Value = BitConverter.ToSingle(data.Grab(4, out data), 0),
                    ValueDP = data.Grab(out data),
                    ValueUnitsString = data.Grab(ALARM_UNITS_MESSAGE_SIZE, out data),
                    CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }










        // Alarm setup/data structures
        public class tsAlarmData
        {
            /// <summary>
            /// The fixed part, in order: five flag bytes, TriggerTime and ClearTime at 7 bytes
            /// each, Timer1 and Timer2 at 4 each, five more flag bytes, CustomMessage 64,
            /// UnitIDString 6, ValueAtTrigger 4, ValueDPAtTrigger 1 and ValueUnitsStringAtTrigger
            /// 6. The rows of Data follow it.
            /// </summary>
            public byte FirstRun;
            public byte ID;
            public byte RisingEdgeOfSilence;
            public byte RisingEdgeOfAck;
            public byte RisingEdgeOfReset;
            /// <summary>
            /// TriggerTime and ClearTime have no default instances. ToByteArray calls their
            /// ToByteArray, so both must be assigned first.
            /// </summary>
            public tsAlarmTime TriggerTime;
            public tsAlarmTime ClearTime;
            public uint Timer1;
            public uint Timer2;
            public byte AlarmActive;
            public byte AckRequired;
            public byte AckRequested;
            public byte ResetRequired;
            public byte SilenceRequired;
            /// <summary>
            /// A 64-byte array here, while tsAlarmSetup has a one-byte field of the same name; the
            /// two layouts differ despite the shared name.
            /// </summary>
            public byte[] CustomMessage = new byte[ALARM_MESSAGE_SIZE];
            public byte[] UnitIDString = new byte[ALARM_UNIT_ID_SIZE];
            /// <summary>
            /// A 4-byte float read with BitConverter.ToSingle in host byte order.
            /// </summary>
            public float ValueAtTrigger;
            public byte ValueDPAtTrigger;
            public byte[] ValueUnitsStringAtTrigger = new byte[ALARM_UNITS_MESSAGE_SIZE];
            /// <summary>
            /// Only the 10 row slots exist here. Each row's length comes from the rowLength argument
            /// when parsing.
            /// </summary>
            public uint[][] Data = new uint[10][];


            /// <summary>
            /// Writes the fixed part, then Data through an Add overload for the jagged array. For
            /// the bytes to read back, Data must hold ten rows, and every row must have the
            /// rowLength the reader will be given.
            /// </summary>
            public byte[] ToByteArray()
            {
                var d = new List<byte>() {FirstRun, ID, RisingEdgeOfSilence, RisingEdgeOfAck, RisingEdgeOfReset};
                d.Add(TriggerTime.ToByteArray());
                d.Add(ClearTime.ToByteArray());
                d.Add(Timer1);
                d.Add(Timer2);
                d.Add(AlarmActive);
                d.Add(AckRequired);
                d.Add(AckRequested);
                d.Add(ResetRequired);
                d.Add(SilenceRequired);
                d.Add(CustomMessage);
                d.Add(UnitIDString);
                d.Add(ValueAtTrigger);
                d.Add(ValueDPAtTrigger);
                d.Add(ValueUnitsStringAtTrigger);
                d.Add(Data);
                return d.ToArray();
            }
            /// <summary>
            /// Unlike the PacketBase types, this class's readers take rowLength as a second
            /// argument; the array overload forwards it unchanged.
            /// </summary>
            public void FromByteArray(byte[] data, int rowLength) { FromByteArray(data.AsEnumerable(), rowLength); }
            /// <summary>
            /// rowLength is the length of each row of Data. The record does not carry it, so the
            /// caller must supply the same value that produced the bytes.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data, int rowLength)
            {
                FirstRun = data.Grab(out data);
                ID = data.Grab(out data);
                RisingEdgeOfSilence = data.Grab(out data);
                RisingEdgeOfAck = data.Grab(out data);
                RisingEdgeOfReset = data.Grab(out data);
                // Each tsAlarmTime is cut as its own 7-byte slice, so data advances exactly seven
                // bytes per timestamp.
                TriggerTime = tsAlarmTime.CreateFromByteArray(data.Grab(7, out data));
                ClearTime = tsAlarmTime.CreateFromByteArray(data.Grab(7, out data));
                Timer1 = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                Timer2 = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                AlarmActive = data.Grab(out data);
                AckRequired = data.Grab(out data);
                AckRequested = data.Grab(out data);
                ResetRequired = data.Grab(out data);
                SilenceRequired = data.Grab(out data);
                CustomMessage = data.Grab(ALARM_MESSAGE_SIZE, out data);
                UnitIDString = data.Grab(ALARM_UNIT_ID_SIZE, out data);
                ValueAtTrigger = BitConverter.ToSingle(data.Grab(4, out data), 0);
                ValueDPAtTrigger = data.Grab(out data);
                ValueUnitsStringAtTrigger = data.Grab(ALARM_UNITS_MESSAGE_SIZE, out data);
                // Reads 10 rows of rowLength uints, row by row, 4 bytes each: 40 * rowLength bytes after
                // the 113-byte fixed part. For example, rowLength = 3 gives 113 + 120 = 233 bytes in
                // total. The captured data is advanced inside the lambdas, so the eager ToArray
                // calls are what keep the reads in order.
                Data = new uint[10][].Select(x => x = new uint[rowLength].Select(y => y = BitConverter.ToUInt32(data.Grab(4, out data), 0)).ToArray()).ToArray();
            }
            public static tsAlarmData CreateFromByteArray(byte[] data, int rowLength) { return CreateFromByteArray(data.AsEnumerable(), rowLength); }
            /// <summary>
            /// Same sequence as FromByteArray, with Data as the last initializer entry. rowLength =
            /// 0 produces ten empty rows and reads nothing after the fixed part, and a negative
            /// rowLength makes the array creation throw OverflowException.
            /// </summary>
            public static tsAlarmData CreateFromByteArray(IEnumerable<byte> data, int rowLength)
            {
                return new tsAlarmData()
                {
                    FirstRun = data.Grab(out data),
                    ID = data.Grab(out data),
                    RisingEdgeOfSilence = data.Grab(out data),
                    RisingEdgeOfAck = data.Grab(out data),
                    RisingEdgeOfReset = data.Grab(out data),
                    TriggerTime = tsAlarmTime.CreateFromByteArray(data.Grab(7, out data)),
                    ClearTime = tsAlarmTime.CreateFromByteArray(data.Grab(7, out data)),
                    Timer1 = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    Timer2 = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    AlarmActive = data.Grab(out data),
                    AckRequired = data.Grab(out data),
                    AckRequested = data.Grab(out data),
                    ResetRequired = data.Grab(out data),
                    SilenceRequired = data.Grab(out data),
                    CustomMessage = data.Grab(ALARM_MESSAGE_SIZE, out data),
                    UnitIDString = data.Grab(ALARM_UNIT_ID_SIZE, out data),
                    ValueAtTrigger = BitConverter.ToSingle(data.Grab(4, out data), 0),
                    ValueDPAtTrigger = data.Grab(out data),
                    ValueUnitsStringAtTrigger = data.Grab(ALARM_UNITS_MESSAGE_SIZE, out data),
                    Data = new uint[10][].Select(x => x = new uint[rowLength].Select(y => y = BitConverter.ToUInt32(data.Grab(4, out data), 0)).ToArray()).ToArray(),
                };
            }
        }

        /// <summary>
        /// 139-byte record. Offsets: IsAlarm 0, CustomMessage 1, Message 2–65, TriggerMessage
        /// 66–77, ClearMessage 78–89, OutVar 90–93, UnitIDParam 94–97, ValueExists 98, and ten uint
        /// Parameters at 99–138.
        /// </summary>
        public class tsAlarmSetup : PacketBase
        {
            public byte IsAlarm;
            /// <summary>
            /// A single byte here, whereas tsAlarmData.CustomMessage is a 64-byte array.
            /// </summary>
            public byte CustomMessage;
            public byte[] Message = new byte[ALARM_MESSAGE_SIZE];
            public byte[] TriggerMessage = new byte[ALARM_STATE_MESSAGE_SIZE];
            public byte[] ClearMessage = new byte[ALARM_STATE_MESSAGE_SIZE];
            public uint OutVar;
            public uint UnitIDParam;
            public byte ValueExists;
            /// <summary>
            /// Ten slots. ToByteArray writes every element present, while the readers always
            /// rebuild exactly ten, so any other length will not round-trip.
            /// </summary>
            public uint[] Parameters = new uint[10];

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { IsAlarm, CustomMessage };
                d.Add(Message);
                d.Add(TriggerMessage);
                d.Add(ClearMessage);
                d.Add(OutVar);
                d.Add(UnitIDParam);
                d.Add(ValueExists);
                d.Add(Parameters);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                IsAlarm = data.Grab(out data);
                CustomMessage = data.Grab(out data);
                Message = data.Grab(ALARM_MESSAGE_SIZE, out data);
                TriggerMessage = data.Grab(ALARM_STATE_MESSAGE_SIZE, out data);
                ClearMessage = data.Grab(ALARM_STATE_MESSAGE_SIZE, out data);
                OutVar = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                UnitIDParam = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                ValueExists= data.Grab(out data);
                // new uint[10] only fixes the count; each lambda call ignores its element and
                // reads the next four bytes, so Parameters[0] comes from bytes 99–102 and
                // Parameters[9] from 135–138. ToArray performs the ten reads at once, in index
                // order.
                Parameters = new uint[10].Select(x => x = BitConverter.ToUInt32(data.Grab(4, out data), 0)).ToArray();
            }
            public static tsAlarmSetup CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsAlarmSetup CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsAlarmSetup()
                {
                    IsAlarm = data.Grab(out data),
                    CustomMessage = data.Grab(out data),
                    Message = data.Grab(ALARM_MESSAGE_SIZE, out data),
                    TriggerMessage = data.Grab(ALARM_STATE_MESSAGE_SIZE, out data),
                    ClearMessage = data.Grab(ALARM_STATE_MESSAGE_SIZE, out data),
                    OutVar = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    UnitIDParam = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    ValueExists= data.Grab(out data),
                    Parameters = new uint[10].Select(x => x = BitConverter.ToUInt32(data.Grab(4, out data), 0)).ToArray(),
                };
            }
        }

        /// <summary>
        /// Live alarm table. Its size is not fixed: the caller passes rowLength, the number of entries
        /// per row, to the readers, and it must match what the sender wrote.
        /// </summary>
        public class tsActiveAlarms
        {
            /// <summary>
            /// Twenty row slots with no rows yet; rows exist only after a reader runs or a caller
            /// assigns them.
            /// </summary>
            public tsAlarmHistoryEntry[][] ActiveAlarms = new tsAlarmHistoryEntry[MAX_NUM_ACTIVE_ALARMS][];
            /// <summary>
            /// Count, AckRequired, ResetRequired, LastCount and the 2-byte LastCRC at offsets 4–5
            /// come before every entry. Count is stored apart from the table, and the readers
            /// always build all 20 rows whatever Count holds.
            /// </summary>
            public byte Count;
            public byte AckRequired;
            public byte ResetRequired;
            public byte LastCount;
            public ushort LastCRC;


            public byte[] ToByteArray()
            {
                var d = new List<byte>() { Count, AckRequired, ResetRequired, LastCount };
                d.Add(LastCRC);
                // Flattens the rows in the same row-major order FromByteArray reads them. Every
                // row must be non-null, and every row must hold the same rowLength count the reader
                // will use, or the layout will not round-trip.
                d.Add(ActiveAlarms.SelectMany(x => x.SelectMany(y => y.ToByteArray())).ToArray()); //SELECTMANY FLATTENS OUT THE RESULT
                return d.ToArray();
            }
            public void FromByteArray(byte[] data, int rowLength) { FromByteArray(data.AsEnumerable(), rowLength); }
            /// <summary>
            /// With rowLength = 0 the twenty rows come back empty, and only the header bytes are
            /// read.
            /// </summary>
            public void FromByteArray(IEnumerable<byte> data, int rowLength)
            {
                Count = data.Grab(out data);
                AckRequired = data.Grab(out data);
                ResetRequired = data.Grab(out data);
                LastCount = data.Grab(out data);
                LastCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                // Builds MAX_NUM_ACTIVE_ALARMS (20) rows of rowLength entries each, and each entry is
                // exactly SIZE_OF_tsAlarmHistoryEntry (105) bytes. The full record is 6 + 20 *
                // rowLength * 105 bytes. For example, rowLength = 2 gives 6 + 4200 = 4206. The lambdas
                // capture and reassign data, so the entries are consumed in row-major order. That
                // only works because each ToArray forces the reads to happen right away, in
                // sequence; a lazy query would read in the wrong order or more than once.
                ActiveAlarms = new tsAlarmHistoryEntry[MAX_NUM_ACTIVE_ALARMS][].Select(x => x = new tsAlarmHistoryEntry[rowLength].Select(y => (y = tsAlarmHistoryEntry.CreateFromByteArray(data.Grab(SIZE_OF_tsAlarmHistoryEntry, out data)))).ToArray()).ToArray();
            }
            public static tsActiveAlarms CreateFromByteArray(byte[] data, int rowLength) { return CreateFromByteArray(data.AsEnumerable(), rowLength); }
            /// <summary>
            /// Same sequence as FromByteArray. ActiveAlarms is the last initializer entry, so its
            /// lambdas start right after the header bytes.
            /// </summary>
            public static tsActiveAlarms CreateFromByteArray(IEnumerable<byte> data, int rowLength)
            {
                return new tsActiveAlarms()
                {
                    Count = data.Grab(out data),
                    AckRequired = data.Grab(out data),
                    ResetRequired = data.Grab(out data),
                    LastCount = data.Grab(out data),
                    LastCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    ActiveAlarms = new tsAlarmHistoryEntry[MAX_NUM_ACTIVE_ALARMS][].Select(x => x = new tsAlarmHistoryEntry[rowLength].Select(y => (y = tsAlarmHistoryEntry.CreateFromByteArray(data.Grab(SIZE_OF_tsAlarmHistoryEntry, out data)))).ToArray()).ToArray(),
                };
            }
        }
        









        // Cal history structures

        public const int CAL_HISTORY_NUM_ENTRIES = 50;
        /// <summary>
        /// An int constant. Because it is a constant within byte range, it can still be assigned to
        /// the byte HistoryVersion field without a cast.
        /// </summary>
        public const int CAL_HISTORY_VERSION = 1;
        /// <summary>
        /// The HeaderVersion value for tsCalHistoryHeader; it is only carried and never checked
        /// here.
        /// </summary>
        public const int CAL_HEADER_VERSION = 1;
        /// <summary>
        /// Same 16-byte layout as tsAlarmHistoryHeader, with CalIndex at 10–11 and CalCount at
        /// 12–13 in place of AlarmIndex and AlarmCount.
        /// </summary>
        public class tsCalHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public ushort HistoryTotalNumEntries;
            public ushort HistoryEntrySizeBytes;
            public uint HistoryTotalSizeBytes;
            public ushort CalIndex;
            public ushort CalCount;
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { HeaderVersion, HistoryVersion };
                d.Add(HistoryTotalNumEntries);
                d.Add(HistoryEntrySizeBytes);
                d.Add(HistoryTotalSizeBytes);
                d.Add(CalIndex);
                d.Add(CalCount);
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                HistoryVersion = data.Grab(out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                CalIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                CalCount = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsCalHistoryHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsCalHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsCalHistoryHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    HistoryVersion = data.Grab(out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    CalIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    CalCount = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }


        // Delivery history structures
        public const int DELIVERY_HISTORY_NUM_ENTRIES = 50;
        /// <summary>
        /// Delivery history version, an int constant like the other non-alarm history versions.
        /// </summary>
        public const int DELIVERY_HISTORY_VERSION = 1;
        public const int DELIVERY_HEADER_VERSION = 1;
        /// <summary>
        /// Same 16-byte layout as tsCalHistoryHeader, down to the CalIndex and CalCount names; only
        /// the type differs, so bytes from either header parse to the same field values with the
        /// other.
        /// </summary>
        public class tsDeliveryHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public ushort HistoryTotalNumEntries;
            public ushort HistoryEntrySizeBytes;
            public uint HistoryTotalSizeBytes;
            public ushort CalIndex;
            public ushort CalCount;
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { HeaderVersion, HistoryVersion };
                d.Add(HistoryTotalNumEntries);
                d.Add(HistoryEntrySizeBytes);
                d.Add(HistoryTotalSizeBytes);
                d.Add(CalIndex);
                d.Add(CalCount);
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                HistoryVersion = data.Grab(out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                CalIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                CalCount = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsDeliveryHistoryHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsDeliveryHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsDeliveryHistoryHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    HistoryVersion = data.Grab(out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    CalIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    CalCount = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }


        // Daily consumption history structures
        public const int DAILY_CONSUMPTION_HISTORY_NUM_ENTRIES = 70;
        /// <summary>
        /// Daily consumption history version, an int constant like the cal and delivery ones.
        /// </summary>
        public const int DAILY_CONSUMPTION_HISTORY_VERSION = 1;
        public const int DAILY_CONSUMPTION_HEADER_VERSION = 1;
        /// <summary>
        /// Another copy of the shared 16-byte history header layout, again with the CalIndex and
        /// CalCount names.
        /// </summary>
        public class tsDailyConsumptionHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public ushort HistoryTotalNumEntries;
            public ushort HistoryEntrySizeBytes;
            public uint HistoryTotalSizeBytes;
            public ushort CalIndex;
            public ushort CalCount;
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { HeaderVersion, HistoryVersion };
                d.Add(HistoryTotalNumEntries);
                d.Add(HistoryEntrySizeBytes);
                d.Add(HistoryTotalSizeBytes);
                d.Add(CalIndex);
                d.Add(CalCount);
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                HistoryVersion = data.Grab(out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                CalIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                CalCount = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsDailyConsumptionHistoryHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsDailyConsumptionHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsDailyConsumptionHistoryHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    HistoryVersion = data.Grab(out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    CalIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    CalCount = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }

        // Weekly consumption history structures
        public const int WEEKLY_CONSUMPTION_HISTORY_NUM_ENTRIES = 52;
        /// <summary>
        /// Weekly consumption history version, an int constant.
        /// </summary>
        public const int WEEKLY_CONSUMPTION_HISTORY_VERSION = 1;
        public const int WEEKLY_CONSUMPTION_HEADER_VERSION = 1;
        /// <summary>
        /// The fifth copy of the 16-byte history header layout. A field change in one header must
        /// be repeated in the others for them to stay alike.
        /// </summary>
        public class tsWeeklyConsumptionHistoryHeader : PacketBase
        {
            public byte HeaderVersion;
            public byte HistoryVersion;
            public ushort HistoryTotalNumEntries;
            public ushort HistoryEntrySizeBytes;
            public uint HistoryTotalSizeBytes;
            public ushort CalIndex;
            public ushort CalCount;
            public ushort HeaderCRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { HeaderVersion, HistoryVersion };
                d.Add(HistoryTotalNumEntries);
                d.Add(HistoryEntrySizeBytes);
                d.Add(HistoryTotalSizeBytes);
                d.Add(CalIndex);
                d.Add(CalCount);
                d.Add(HeaderCRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                HeaderVersion = data.Grab(out data);
                HistoryVersion = data.Grab(out data);
                HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                CalIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                CalCount = BitConverter.ToUInt16(data.Grab(2, out data), 0);
                HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsWeeklyConsumptionHistoryHeader CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsWeeklyConsumptionHistoryHeader CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsWeeklyConsumptionHistoryHeader()
                {
                    HeaderVersion = data.Grab(out data),
                    HistoryVersion = data.Grab(out data),
                    HistoryTotalNumEntries = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryEntrySizeBytes = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HistoryTotalSizeBytes = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    CalIndex = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    CalCount = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                    HeaderCRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }








        // Need general Time/Date structure
        public class tsTimestamp : PacketBase
        {
            /// <summary>
            /// 7 bytes in the same order as tsAlarmTime: Month, Day, Year, Hour, Minute, Second and
            /// Hundredths. The cal, delivery and consumption entries embed this type and always cut
            /// it as a 7-byte slice.
            /// </summary>
            public byte Month;
            public byte Day;
            public byte Year;
            public byte Hour;
            public byte Minute;
            public byte Second;
            public byte Hundredths;
            public byte[] ToByteArray()
            {
                var d = new List<byte>(){Month, Day, Year, Hour, Minute, Second, Hundredths};
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                Month = data.Grab(out data);
                Day = data.Grab(out data);
                Year = data.Grab(out data);
                Hour = data.Grab(out data);
                Minute = data.Grab(out data);
                Second= data.Grab(out data);
                Hundredths = data.Grab(out data);
            }
            public static tsTimestamp CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsTimestamp CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsTimestamp()
                {
                    Month = data.Grab(out data),
                    Day = data.Grab(out data),
                    Year = data.Grab(out data),
                    Hour = data.Grab(out data),
                    Minute = data.Grab(out data),
                    Second = data.Grab(out data),
                    Hundredths = data.Grab(out data),
                };
            }
        }




        /// <summary>
        /// Width of tsCalHistoryEntry.UnitIDString: 32 bytes, unlike the 6-byte ALARM_UNIT_ID_SIZE.
        /// </summary>
        public const int CAL_UNIT_ID_SIZE = 32;
        public const int CAL_MESSAGE_SIZE = 64;
        /// <summary>
        /// Must equal what tsCalHistoryEntry reads: 1 + 32 + 7 + 1 + 1 + 4 + 4 + 1 + 1 + 1 + 4 + 4
        /// + 4 + 2 = 67.
        /// </summary>
        public const int SIZE_OF_tsCalHistoryEntry = 67;
        /// <summary>
        /// 67-byte entry. Offsets: UnitID 0, UnitIDString 1–32, TimeStamp 33–39,
        /// AutoRangeResultMessageCode 40, CalResultMessageCode 41, OpacityBeforeCal 42–45,
        /// OpacityAfterCal 46–49, NewSourceDetected 50, NewSourceStep 51, NewSourceGain 52,
        /// CalClearStackmA 53–56, CalOpaqueStackmA 57–60, FanStartsSinceLastCal 61–64 and CRC
        /// 65–66.
        /// </summary>
        public class tsCalHistoryEntry : PacketBase
        {
            public byte UnitID;
            public byte[] UnitIDString = new byte[CAL_UNIT_ID_SIZE];
            /// <summary>
            /// Has no default instance. ToByteArray calls TimeStamp.ToByteArray, so it must be
            /// assigned first.
            /// </summary>
            public tsTimestamp TimeStamp;
            public byte AutoRangeResultMessageCode;
            public byte CalResultMessageCode;
            /// <summary>
            /// The four float fields are 4 bytes each, decoded with BitConverter.ToSingle in host
            /// byte order.
            /// </summary>
            public float OpacityBeforeCal;
            public float OpacityAfterCal;
            public byte NewSourceDetected;
            public byte NewSourceStep;
            public byte NewSourceGain;
            public float CalClearStackmA;
            public float CalOpaqueStackmA;
            public uint FanStartsSinceLastCal;
            public ushort CRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { UnitID };
                d.Add(UnitIDString);
                d.Add(TimeStamp.ToByteArray());
                d.Add(AutoRangeResultMessageCode);
                d.Add(CalResultMessageCode);
                d.Add(OpacityBeforeCal);
                d.Add(OpacityAfterCal);
                d.Add(NewSourceDetected);
                d.Add(NewSourceStep);
                d.Add(NewSourceGain);
                d.Add(CalClearStackmA);
                d.Add(CalOpaqueStackmA);
                d.Add(FanStartsSinceLastCal);
                d.Add(CRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                UnitID = data.Grab(out data);
                UnitIDString = data.Grab(CAL_UNIT_ID_SIZE, out data);
                // The timestamp is parsed from its own 7-byte slice, so data moves on exactly
                // seven bytes before the message codes.
                TimeStamp = tsTimestamp.CreateFromByteArray(data.Grab(7, out data));
                AutoRangeResultMessageCode = data.Grab(out data);
                CalResultMessageCode = data.Grab(out data);
                OpacityBeforeCal = BitConverter.ToSingle(data.Grab(4, out data), 0);
                OpacityAfterCal = BitConverter.ToSingle(data.Grab(4, out data), 0);
                NewSourceDetected = data.Grab(out data);
                NewSourceStep = data.Grab(out data);
                NewSourceGain = data.Grab(out data);
                CalClearStackmA = BitConverter.ToSingle(data.Grab(4, out data), 0);
                CalOpaqueStackmA = BitConverter.ToSingle(data.Grab(4, out data), 0);
                FanStartsSinceLastCal= BitConverter.ToUInt32(data.Grab(4, out data), 0);
                CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsCalHistoryEntry CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsCalHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsCalHistoryEntry()
                {
                    UnitID = data.Grab(out data),
                    UnitIDString = data.Grab(CAL_UNIT_ID_SIZE, out data),
                    TimeStamp = tsTimestamp.CreateFromByteArray(data.Grab(7, out data)),
                    AutoRangeResultMessageCode = data.Grab(out data),
                    CalResultMessageCode =  data.Grab(out data),
                    OpacityBeforeCal =  BitConverter.ToSingle(data.Grab(4, out data), 0),
                    OpacityAfterCal = BitConverter.ToSingle(data.Grab(4, out data), 0),
                    NewSourceDetected = data.Grab(out data),
                    NewSourceStep = data.Grab(out data),
                    NewSourceGain = data.Grab(out data),
                    CalClearStackmA = BitConverter.ToSingle(data.Grab(4, out data), 0),
                    CalOpaqueStackmA = BitConverter.ToSingle(data.Grab(4, out data), 0),
                    FanStartsSinceLastCal= BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }


        // Delivery History types
        public class tsDeliveryHistoryEntry : PacketBase
        {
            /// <summary>
            /// 38-byte entry. Offsets: TankID 0, TankIDString 1–12, TimeStamp 13–19, Value 20–23,
            /// TankUnitsString 24–35 and CRC 36–37. The string widths come from constants declared
            /// after these classes.
            /// </summary>
            public byte TankID;
            public byte[] TankIDString = new byte[DELIVERY_TANK_ID_STRING_SIZE];
            /// <summary>
            /// Has no default instance and must be assigned before ToByteArray.
            /// </summary>
            public tsTimestamp TimeStamp;
            /// <summary>
            /// A 4-byte uint in host byte order. No units are applied here; TankUnitsString travels
            /// beside it as raw bytes.
            /// </summary>
            public uint Value;
            public byte[] TankUnitsString = new byte[DELIVERY_TANK_UNITS_SIZE];
            public ushort CRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { TankID };
                d.Add(TankIDString);
                d.Add(TimeStamp.ToByteArray());
                d.Add(Value);
                d.Add(TankUnitsString);
                d.Add(CRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                TankID = data.Grab(out data);
                TankIDString = data.Grab(DELIVERY_TANK_ID_STRING_SIZE, out data);
                TimeStamp = tsTimestamp.CreateFromByteArray(data.Grab(7, out data));
                Value = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                TankUnitsString = data.Grab(DELIVERY_TANK_UNITS_SIZE, out data);
                CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsDeliveryHistoryEntry CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsDeliveryHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsDeliveryHistoryEntry()
                {
                    TankID = data.Grab(out data),
                    TankIDString = data.Grab(DELIVERY_TANK_ID_STRING_SIZE, out data),
                    TimeStamp = tsTimestamp.CreateFromByteArray(data.Grab(7, out data)),
                    Value = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    TankUnitsString = data.Grab(DELIVERY_TANK_UNITS_SIZE, out data),
                    CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }


        // Daily Consumption History types
        public class tsDailyConsumptionHistoryEntry : PacketBase
        {
            /// <summary>
            /// Byte for byte the same 38-byte layout as tsDeliveryHistoryEntry, but with its own
            /// width constants; the two stay alike only while those constants are equal.
            /// </summary>
            public byte TankID;
            public byte[] TankIDString = new byte[DAILY_CONSUMPTION_TANK_ID_STRING_SIZE];
            public tsTimestamp TimeStamp;
            public uint Value;
            public byte[] TankUnitsString = new byte[DAILY_CONSUMPTION_TANK_UNITS_SIZE];
            public ushort CRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { TankID };
                d.Add(TankIDString);
                d.Add(TimeStamp.ToByteArray());
                d.Add(Value);
                d.Add(TankUnitsString);
                d.Add(CRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable()); }
            public void FromByteArray(IEnumerable<byte> data)
            {
                TankID = data.Grab(out data);
                TankIDString = data.Grab(DAILY_CONSUMPTION_TANK_ID_STRING_SIZE, out data);
                TimeStamp = tsTimestamp.CreateFromByteArray(data.Grab(7, out data));
                Value = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                TankUnitsString = data.Grab(DAILY_CONSUMPTION_TANK_UNITS_SIZE, out data);
                CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsDailyConsumptionHistoryEntry CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsDailyConsumptionHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsDailyConsumptionHistoryEntry()
                {
                    TankID = data.Grab(out data),
                    TankIDString = data.Grab(DAILY_CONSUMPTION_TANK_ID_STRING_SIZE, out data),
                    TimeStamp = tsTimestamp.CreateFromByteArray(data.Grab(7, out data)),
                    Value = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    TankUnitsString = data.Grab(DAILY_CONSUMPTION_TANK_UNITS_SIZE, out data),
                    CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }

        /// <summary>
        /// 45-byte entry. Offsets: TankID 0, TankIDString 1–12, StartTime 13–19, EndTime 20–26,
        /// Value 27–30, TankUnitsString 31–42 and CRC 43–44.
        /// </summary>
        public class tsWeeklyConsumptionHistoryEntry : PacketBase
        {
            public byte TankID;
            public byte[] TankIDString = new byte[WEEKLY_CONSUMPTION_TANK_ID_STRING_SIZE];
            /// <summary>
            /// Neither timestamp has a default instance, so both must be assigned before
            /// ToByteArray.
            /// </summary>
            public tsTimestamp StartTime;
            public tsTimestamp EndTime;
            public uint Value;
            public byte[] TankUnitsString = new byte[WEEKLY_CONSUMPTION_TANK_UNITS_SIZE];
            public ushort CRC;

            public byte[] ToByteArray()
            {
                var d = new List<byte>() { TankID };
                d.Add(TankIDString);
                d.Add(StartTime.ToByteArray());
                d.Add(EndTime.ToByteArray());
                d.Add(Value);
                d.Add(TankUnitsString);
                d.Add(CRC);
                return d.ToArray();
            }
            public void FromByteArray(byte[] data) { FromByteArray(data.AsEnumerable());  }
            public void FromByteArray(IEnumerable<byte> data)
            {
                TankID = data.Grab(out data);
                TankIDString = data.Grab(WEEKLY_CONSUMPTION_TANK_ID_STRING_SIZE, out data);
                // StartTime is read before EndTime, each from its own 7-byte slice.
                StartTime = tsTimestamp.CreateFromByteArray(data.Grab(7, out data));
                EndTime = tsTimestamp.CreateFromByteArray(data.Grab(7, out data));
                Value = BitConverter.ToUInt32(data.Grab(4, out data), 0);
                TankUnitsString = data.Grab(WEEKLY_CONSUMPTION_TANK_UNITS_SIZE, out data);
                CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0);
            }
            public static tsWeeklyConsumptionHistoryEntry CreateFromByteArray(byte[] data) { return CreateFromByteArray(data.AsEnumerable()); }
            public static tsWeeklyConsumptionHistoryEntry CreateFromByteArray(IEnumerable<byte> data)
            {
                return new tsWeeklyConsumptionHistoryEntry()
                {
                    TankID = data.Grab(out data),
                    TankIDString = data.Grab(WEEKLY_CONSUMPTION_TANK_ID_STRING_SIZE, out data),
                    StartTime = tsTimestamp.CreateFromByteArray(data.Grab(7, out data)),
                    EndTime = tsTimestamp.CreateFromByteArray(data.Grab(7, out data)),
                    Value = BitConverter.ToUInt32(data.Grab(4, out data), 0),
                    TankUnitsString = data.Grab(WEEKLY_CONSUMPTION_TANK_UNITS_SIZE, out data),
                    CRC = BitConverter.ToUInt16(data.Grab(2, out data), 0),
                };
            }
        }


        /// <summary>
        /// Width of tsDeliveryHistoryEntry.TankIDString. It is counted in
        /// SIZE_OF_tsDeliveryHistoryEntry, so the two must change together.
        /// </summary>
        public const int DELIVERY_TANK_ID_STRING_SIZE = 12;
        public const int DELIVERY_TANK_UNITS_SIZE = 12;
        /// <summary>
        /// 1 + 12 + 7 + 4 + 12 + 2 = 38, the bytes tsDeliveryHistoryEntry reads; it must be updated
        /// along with the two width constants above.
        /// </summary>
        public const int SIZE_OF_tsDeliveryHistoryEntry = 38;
        public const int DAILY_CONSUMPTION_TANK_ID_STRING_SIZE = 12;
        public const int DAILY_CONSUMPTION_TANK_UNITS_SIZE = 12;
        /// <summary>
        /// The same 1 + 12 + 7 + 4 + 12 + 2 = 38 total, for tsDailyConsumptionHistoryEntry.
        /// </summary>
        public const int SIZE_OF_tsDailyConsumptionHistoryEntry = 38;
        public const int WEEKLY_CONSUMPTION_TANK_ID_STRING_SIZE = 12;
        public const int WEEKLY_CONSUMPTION_TANK_UNITS_SIZE = 12;
        /// <summary>
        /// 1 + 12 + 7 + 7 + 4 + 12 + 2 = 45; the second 7 is the weekly entry's extra timestamp.
        /// </summary>
        public const int SIZE_OF_tsWeeklyConsumptionHistoryEntry = 45;
    }
}
