using System;

namespace VelvaVio.NewFileStructure.Communication.Protocols.FCP
{
    /// <summary>
    /// Enum for binary types
    /// </summary>
    public enum BinaryTypes : byte
    {
        /// <summary>
        /// Zero is Invalid, so a default IDPacket reports no binary type.
        /// </summary>
        Invalid = 0,
        Bootloader = 1,
        FirmwareAppCode = 2,
    }
}
