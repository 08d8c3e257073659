/*
 * Defines the byte-level contract for a packet protocol. PacketBase gives every packet a round
 * trip to and from raw bytes. The byte-backed enums supply one-byte codes for models, binary
 * kinds, hardware, blockware areas and packet types. The two packet interfaces list the fields an
 * implementation must carry. Nothing here holds state or sets a call order, and the wire layout is
 * left to implementing types.
 */
using System.Collections.Generic;

namespace SolreNia
{
    public interface PacketBase
    {
        byte[] ToByteArray();
        /// <summary>
        /// The two FromByteArray overloads accept either a finished array or any byte sequence, so
        /// a caller holding a list or part of a buffer need not build an array itself.
        /// </summary>
        void FromByteArray( byte[] data );
        void FromByteArray( IEnumerable<byte> data );
    }

    /// <summary>
    /// Backed by byte, so each model ID fits in one packet byte. Values between the named ones,
    /// such as 6 to 9, have no member, but casting such a received byte still yields an unnamed
    /// value without error.
    /// </summary>
    public enum teAppCodeModelIDs : byte
    {
        /// <summary>
        /// Zero is the default of any field of this type, so an unset or zero-filled field reads as
        /// invalid.
        /// </summary>
        eAppCodeModelIDInvalid = 0,
        eAppCodeModelIDTest = 1,

        eAppCodeModelIDDBOARD = 2,
        eAppCodeModelIDTBOARD = 3,
        eAppCodeModelIDJCD4B = 4,
        eAppCodeModelIDJCFSC2 = 5,

        eAppCodeModelIDJC10 = 10,
        eAppCodeModelIDJC13 = 13,
        eAppCodeModelIDJC15 = 15,
        eAppCodeModelIDJC22 = 22,
        eAppCodeModelIDJC23 = 23,
        eAppCodeModelIDJC30 = 30,
        eAppCodeModelIDJC33 = 33

    };

    public enum teBinaryTypes : byte
    {
        eBinaryTypeInvalid = 0,
        eBinaryTypeBootloader = 1,
        eBinaryTypeFirmwareAppCode = 2

    };

    public enum teBootloaderModelIDs : byte
    {
        eBootloaderModelIDInvalid = 0,
        eBootloaderModelIDBootloader32K = 1,
        eBootloaderModelIDBootloader64K = 2

    };

    /// <summary>
    /// Unlike the other enums, zero here is a real area, so a default-initialized field names
    /// eAreaConfigInfo rather than an invalid value.
    /// </summary>
    public enum teFSC2BlockwareArea : byte
    {
        eAreaConfigInfo = 0,
        eAreaBlockwareName = 1,
        eAreaBlockList = 2,
        eAreaModbusRegisters = 3,
        eAreaModbusCoils = 4,
        eAreaAnalogRetentive = 5,
        eAreaDiscreteRetentive = 6,
        eAreaBlockInputs = 7,
        eAreaAnalogRetentiveVolatile = 8,
        eAreaDiscreteRetentiveVolatile = 9,
        eAreaAnalogBroadcastList = 10,
        eAreaDiscreteBroadcastList = 11,
        eAreaRemoteAnalogNodeStartOffsets = 12,
        eAreaRemoteDiscreteNodeStartOffsets = 13,
        eAreaSystemParameters = 14
    };

    public enum teHardwareIDs : byte
    {
        eHardwareIDInvalid = 0,
        eHardwareID190872_1M = 1,
        eHardwareID190875 = 2,
        eHardwareID190872_512K = 3,
        eHardwareID190874 = 4
    };

    /// <summary>
    /// Values run from 0 to 32 with no gaps. Many come in pairs, for example 13 eSyreDorWriteItem
    /// with 14 eSyreDorWriteItemResponse, and 17 eSyreDorReadAlarmHistoryHeader with 18
    /// eSyreDorReadAlarmHistory.
    /// </summary>
    public enum teSyreDorPacketTypes : byte
    {
        eSyreDorProtocolVersionPacket = 0,
        eSyreDorIDRequestPacket = 1,
        eSyreDorIDResponsePacket = 2,
        eSyreDorBootloaderRequest = 3,
        eSyreDorReboot = 4,
        eSyreDorWriteAppDef = 5,
        eSyreDorEraseFlashBlock = 6,
        eSyreDorWriteFlashBuf = 7,
        eSyreDorEraseApp = 8,
        eSyreDorVerifyApp = 9,
        eSyreDorWriteBootloaderDef = 10,
        eSyreDorBeginBootloaderUpdate = 11,
        eSyreDorEndBootloaderUpdate = 12,
        eSyreDorWriteItem = 13,
        eSyreDorWriteItemResponse = 14,
        eSyreDorReadItem = 15,
        eSyreDorReadItemResponse = 16,

        eSyreDorReadAlarmHistoryHeader = 17,
        eSyreDorReadAlarmHistory = 18,
        eSyreDorReadCalHistoryHeader = 19,
        eSyreDorReadCalHistory = 20,
        eSyreDorReadDeliveryHistoryHeader = 21,
        eSyreDorReadDeliveryHistory = 22,
        eSyreDorReadDailyConsumptionHistoryHeader = 23,
        eSyreDorReadDailyConsumptionHistory = 24,
        eSyreDorReadWeeklyConsumptionHistoryHeader = 25,
        eSyreDorReadWeeklyConsumptionHistory = 26,
        eSyreDorReadHDA2TestHistoryHeader = 27,
        eSyreDorReadHDA2TestHistory = 28,

        eSyreDorFSC2EnterConfigMode = 29,
        eSyreDorFSC2ExitConfigMode = 30,
        eSyreDorFSC2WriteBlockware = 31,
        eSyreDorFSC2ReadBlockware = 32
    };

    //ID Payload Packet
    public interface tsSyreDorIDPacketBaseV2thru_ : PacketBase
    {
        /// <summary>
        /// Uses the same teBinaryTypes codes as the separate AppFirmwareBinaryType and
        /// BootloaderBinaryType fields below.
        /// </summary>
        teBinaryTypes RunningBinaryType { get; set; }

        teHardwareIDs AppFirmwareHardwareID { get; set; }

        teBinaryTypes AppFirmwareBinaryType { get; set; }
        byte AppFirmwareMajorVer { get; set; }
        byte AppFirmwareMinorVer { get; set; }
        teAppCodeModelIDs AppModelID { get; set; }
        byte AppModelMajorVersion { get; set; }
        byte AppModelMinorVersion { get; set; }
        byte AppModelItemMapVersion { get; set; }
        byte AppMRAMMapVersion { get; set; }

        teHardwareIDs BootloaderHardwareID { get; set; }

        teBinaryTypes BootloaderBinaryType { get; set; }
        byte BootloaderFirmwareMajorVer { get; set; }
        byte BootloaderFirmwareMinorVer { get; set; }
        teBootloaderModelIDs BootloaderModelID { get; set; }
        byte BootloaderModelMajorVer { get; set; }
        byte BootloaderModelMinorVer { get; set; }
        /// <summary>
        /// Kept as raw bytes, so its length and text encoding are up to the implementing type.
        /// </summary>
        byte[] ModelIDString { get; set; }
    };

    //V2 thru latest Packet
    public interface tsSyreDorPacketBaseV2thru_ : PacketBase
    {
        teSyreDorPacketTypes PacketType { get; set; }
        byte ProtocolVersion { get; set; }
        byte[] Data { get; set; }
        /// <summary>
        /// A 16-bit value; which bytes it covers is fixed by the implementing type, not by this
        /// interface.
        /// </summary>
        ushort CRC { get; set; }
    };
}
