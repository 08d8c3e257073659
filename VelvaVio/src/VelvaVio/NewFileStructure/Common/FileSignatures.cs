/*
 * A file signature given as a byte offset plus the expected leading bytes; each read allocates a
 * fresh array.
 */
namespace VelvaVio.NewFileStructure.Common
{
    public static class FileSignatures
    {
        public static (int Offset, byte[] Signature) GZIP
        {
            get { return (0, new byte[] { 0x1f, 0x8b }); }
        }
    }
}
