using System;
using System.IO;

namespace VelvaVio.Tests.PCC4
{
    // Open (.pcc4) reads a file through a GZipStream only when it starts with the GZIP signature,
    // else as plain XML. Save and Open themselves need the node manager, which does not load without WPF.
    public class DrawingFileTests : IDisposable
    {
        readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(file);
        }

        static bool ReadAsGzip(string path)
        {
            return PCCIV_NodeManager.FileChecker.CheckSignature(path, 3, "1F-8B-08");
        }

        [Fact]
        public void APlainOrTooShortFileIsNotReadAsGzip()
        {
            File.WriteAllText(file, "<Root/>");
            Assert.False(ReadAsGzip(file));

            File.WriteAllBytes(file, new byte[] { 0x1f, 0x8b });
            Assert.False(ReadAsGzip(file));
        }
    }
}
