using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;

namespace VelvaVio.Tests.PCC4
{
    // Save and Open (.pcc4): Save writes the drawing's XML from a MemoryStream into a GZipStream
    // with CopyStream; Open reads a file through a GZipStream only when it starts with the GZIP
    // signature, else as plain XML.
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
        public void ASavedDrawingIsGzippedXmlThatOpensAgain()
        {
            XElement root = new XElement("Root", new XElement("DingoItemDef", "1"),
                new XElement("Nodes", new XElement("PCCIV_Node", new XElement("NodeNumber", 0))));
            // Saving leaves the memory stream at its end, as Save leaves it.
            MemoryStream memoryStream = new MemoryStream();
            root.Save(memoryStream);
            using (Stream zip = File.Create(file))
            using (Stream str = new GZipStream(zip, CompressionMode.Compress))
                PCCIV_NodeManager.CopyStream(memoryStream, str);

            Assert.True(ReadAsGzip(file));
            XElement opened;
            using (FileStream tmp = File.OpenRead(file))
                opened = XElement.Load(new GZipStream(tmp, CompressionMode.Decompress));
            Assert.True(XNode.DeepEquals(root, opened));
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
