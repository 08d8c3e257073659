/*
 * Byte codes for the bootloader model in ID responses. Zero is invalid.
 */
namespace VelvaVio.NewFileStructure.Communication.Protocols.FCP
{
    public enum BootloaderModelIDs : byte
    {
        Invalid = 0,
        Bootloader32K = 1,
        Bootloader64K = 2
    }
}
