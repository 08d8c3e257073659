using System.IO;
using System.IO.Compression;
using System.Text;
using VelvaVio.NewFileStructure.Common;

namespace VelvaVio.Tests.FSC
{
    /// <summary>
    /// Open FSC drawing (.pfsc/.pfscs): FSCNodeManager reads the file through a GZipStream only when
    /// it starts with the GZIP signature, else as plain XML.
    /// </summary>
    public class DrawingFileSignatureTests
    {
        static bool IsGzip(byte[] content)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, content);
                return FileHandler.HasFileSignature(file, FileSignatures.GZIP.Offset, FileSignatures.GZIP.Signature);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OnlyAGzipDrawingIsReadAsGzip()
        {
            MemoryStream zipped = new MemoryStream();
            using (GZipStream gzip = new GZipStream(zipped, CompressionMode.Compress))
                gzip.Write(Encoding.ASCII.GetBytes("<FSCDrawing/>"));

            Assert.True(IsGzip(zipped.ToArray()));
            Assert.False(IsGzip(Encoding.ASCII.GetBytes("<FSCDrawing/>")));
            Assert.False(IsGzip(new byte[] { 0x1f }));
        }
    }
}
