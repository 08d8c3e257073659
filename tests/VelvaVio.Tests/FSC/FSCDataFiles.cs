using System;
using System.IO;
using System.Runtime.CompilerServices;
using BelviLia;

namespace VelvaVio.Tests.FSC
{
    /// <summary>
    /// Puts the FSC definition files the program ships (006_VelvaVio/ItemDefs) where FSCItemDef and
    /// FSCMemoryMap look for them ("&lt;exe folder&gt;\ItemDefs\..."): on Linux both inside a folder
    /// so named (listing) and as files literally so named (opening).
    /// </summary>
    static class FSCDataFiles
    {
        public const int Blockware = 1;

        static FSCDataFiles()
        {
            foreach (string name in new[] { "fscdef1A", "fscdefFirmTable", "fscmap1A" })
                Write(name, File.ReadAllText(RepoFile("006_VelvaVio/ItemDefs/" + name)));
            FSCItemDef.clearItemDefs();
        }

        public static void Ensure() { }

        public static void Write(string name, string text)
        {
            string dir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ItemDefs";
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), text);
            File.WriteAllText(dir + "\\" + name, text);
        }

        static string RepoFile(string path, [CallerFilePath] string here = "")
        {
            return Path.Combine(Path.GetDirectoryName(here), "..", "..", "..", path);
        }
    }
}
