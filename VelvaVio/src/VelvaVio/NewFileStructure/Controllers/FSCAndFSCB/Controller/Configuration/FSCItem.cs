/*
 * Pairs a byte array with a 16-bit CRC; the constructor stores both as given and checks neither.
 */
namespace VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration
{
    public class FSCItem
    {
        public byte[] Data { get; set; }
        public ushort CRC { get; set; }

        public FSCItem(byte[] data, ushort dataCRC)
        {
            Data = data;
            CRC = dataCRC;
        }
    }
}
