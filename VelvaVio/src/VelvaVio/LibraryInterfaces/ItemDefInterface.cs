using System;
using DraveZa_Library;
using VelvaVio.View;

namespace VelvaVio.LibraryInterfaces
{
    /// <summary>
    /// Loads a blockware definition (ItemDefs\dingodef{N}A) and the firmware spec of its memory map.
    /// </summary>
    public static class ItemDefInterface
    {
        /// <summary>
        /// The pair last loaded: a cancelled pick hands it back, so the open drawing keeps its
        /// blockware (callers pass their own fields as the out arguments).
        /// </summary>
        private static DingoItemDef lastDef;
        private static FirmwareSpecs lastSpecs;

        /// <summary>
        /// Lets the user pick the blockware and memory map, and records the blockware version in
        /// DrawFileInfo. False when the dialog is cancelled or the pick can't be loaded.
        /// </summary>
        public static bool openBlockwareVersion(out DingoItemDef loadedDef, out FirmwareSpecs loadedSpecs)
        {
            loadedDef = lastDef;
            loadedSpecs = lastSpecs;
            DingoItemDef.clearItemDefs();
            SelVersionForm selectVersionScreen = new SelVersionForm();
            if (selectVersionScreen.ShowDialog() != true)
                return false;
            DrawFileInfo.BlockwareVersion = selectVersionScreen.SelectedVersion.ToString();
            return openBlockwareVersion(out loadedDef, out loadedSpecs, selectVersionScreen.SelectedVersion.ToString(), selectVersionScreen.SelectedFirmware.ToString());
        }

        /// <summary>
        /// Loads the definition of the given version and its firmware spec of the given memory
        /// version. False, with both null, when either is not there.
        /// </summary>
        public static bool openBlockwareVersion(out DingoItemDef loadedDef, out FirmwareSpecs loadedSpecs, string version, string memVersion)
        {
            loadedSpecs = null;
            loadedDef = DingoItemDef.GetItemDef(Convert.ToInt32(version));
            if (loadedDef == null)
                return false;
            foreach (FirmwareSpecs specs in new FirmwareSpecLoader(loadedDef).getAvailableFirmwareSpecs())
            {
                if (specs.Version == Convert.ToInt32(memVersion))
                    loadedSpecs = specs;
            }
            if (loadedSpecs == null)
                loadedDef = null;
            else
            {
                lastDef = loadedDef;
                lastSpecs = loadedSpecs;
            }
            return loadedDef != null;
        }
    }
}
