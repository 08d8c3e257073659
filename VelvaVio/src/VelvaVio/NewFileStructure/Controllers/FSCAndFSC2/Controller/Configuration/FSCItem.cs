/*
 * Holds a byte array alongside a 16-bit CRC value that the caller supplies.
 */
namespace VelvaVio.NewFileStructure.Controllers.FSCAndFSC2.Controller.Configuration
{
    public class FSCItem
    {
        public byte[] Data { get; set; }
        public ushort CRC { get; set; }
        public FSCItem(byte[] data, ushort dataCRC)
        {
            // Keeps the caller's array reference without copying it.
            Data = data;
            CRC = dataCRC;
        }
    }
}
