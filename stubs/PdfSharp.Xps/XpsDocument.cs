// Stand-in for the outside PdfSharp.Xps library (not served by NuGet): the XPS file that PrintClass's PDF
// export opens to hand to XpsConverter. WPF's own XPS reader does the reading.
using System;
using System.IO;

namespace PdfSharp.Xps.XpsModel
{
    public class XpsDocument : IDisposable
    {
        private XpsDocument(string path)
        {
            Package = new System.Windows.Xps.Packaging.XpsDocument(path, FileAccess.Read);
        }

        internal System.Windows.Xps.Packaging.XpsDocument Package { get; private set; }

        public static XpsDocument Open(string path)
        {
            return new XpsDocument(path);
        }

        public void Dispose()
        {
            Package.Close();
        }
    }
}
