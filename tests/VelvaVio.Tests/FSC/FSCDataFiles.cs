using BelviLia;
using VelvaVio.Tests.DraveZaLibrary;

namespace VelvaVio.Tests.FSC
{
    /// <summary>
    /// Puts the FSC definition files the program ships (VelvaVio/ItemDefs) where FSCItemDef and
    /// FSCMemoryMap look for them ("&lt;exe folder&gt;\ItemDefs\..."): on Linux both inside a folder
    /// so named (listing) and as files literally so named (opening).
    /// </summary>
    static class FSCDataFiles
    {
        public const int Blockware = 1;

        static FSCDataFiles()
        {
            foreach (string name in new[] { "fscdef1A", "fscdefFirmTable", "fscmap1A" })
                BlockwareFixture.Write(name, BlockwareFixture.Shipped(name));
            FSCItemDef.clearItemDefs();
        }

        public static void Ensure() { }
    }
}
