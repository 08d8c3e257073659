using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using BelviLia;
using System.Text.RegularExpressions;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for selMemMapScreen.xaml
    /// </summary>
    public partial class selMemMapScreen : Window
    {
        #region member declarations
        //variable use to access the selected component definition and MemModifier class
        public FSCMemModifier MemModifier;

        /// <summary>
        /// member variable representing user selected version
        /// </summary>
        private int selectedVersion;

        private int selectedCombo;

        private int CurrentMap = 0;

        private List<int> m_mapList;

        private List<int> firmList;
        #endregion

        /// <summary>
        /// This is the compatibility-table row key of the chosen firmware, not its list position.
        /// It is set only when OK closes the window with a selection.
        /// </summary>
        public int SelectedCombo
        {
            get { return selectedCombo; }
        }

        #region Constructors
        /// <summary>
        /// Fills the firmware list for selectedblockVer at once, before the window is shown.
        /// </summary>
        public selMemMapScreen(Int32 selectedblockVer, int currentMap)
        {
            selectedVersion = selectedblockVer;
            CurrentMap = currentMap;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();


            LoadAvailableFirmwareTargets();

        }
        #endregion

        #region private support
        /// <summary>
        /// this method fills the list box with the firmware versions that match the block version
        /// </summary>
        private void LoadAvailableFirmwareTargets()
        {
            //define all the necessary table indexes
            int IfirmwareIndex = 0;
            // Row 0 of the table is the header. A missing column name leaves index 0, and a
            // repeated one uses the last match.
            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Firmware")
                {
                    IfirmwareIndex = h;
                }
            }
            int IblockIndex = 0;
            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Blockware")
                {
                    IblockIndex = h;
                }
            }
            //delete all items in the list box
            if (listBoxVersions.Items.Count > 0)
            {
                // Items are copied first, because removing them from the collection while walking
                // it would skip entries.
                List<object> removeItems = new List<object>();
                for (int i = 0; i < listBoxVersions.Items.Count; i++)
                {
                    removeItems.Add(listBoxVersions.Items[i]);
                }
                foreach (Object version in removeItems)
                {
                    listBoxVersions.Items.Remove(version);
                }
            }
            //search the firmware compatibility table to find all firmware that matches the block
            FSCItemDef def = FSCItemDef.GetItemDef(selectedVersion);
            FSCMemModifier memMaps = new FSCMemModifier(def);
            MemModifier = memMaps;
            List<FSCMemoryMap> maps = memMaps.getAvailableMaps();
            firmList = new List<int>();
            foreach (int tableLine in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                // Any ASCII letter in the firmware cell skips the row, and this also skips the
                // header row.
                if (Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[tableLine][IfirmwareIndex], @"[a-zA-Z]").Count <= 0)
                {
                    // Throws on a block cell that is not numeric or lies outside the Int16 range.
                    if (Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[tableLine][IblockIndex]) == selectedVersion)
                    {
                        listBoxVersions.Items.Add(GlobalVariables.FirmwareCompatibilityTable[tableLine][IfirmwareIndex]);

                        // firmList stays parallel to the list items, and ok_Click indexes it with
                        // the selected position.
                        firmList.Add(Convert.ToInt16(tableLine));
                    }
                }

            }


        }

        /// <summary>
        /// this method fills Memory map list box with valid memory maps
        /// </summary>
        private void LoadAvailableMaps()
        {
            FSCItemDef def = FSCItemDef.GetItemDef(selectedVersion);
            FSCMemModifier memMaps = new FSCMemModifier(def);
            MemModifier = memMaps;
            //Create a member list with map versions
            m_mapList = new List<int>();
            List<FSCMemoryMap> maps = memMaps.getAvailableMaps();
            maps.Sort((a, b) => a.ReleaseName.CompareTo(b.ReleaseName));
            foreach (FSCMemoryMap map in maps)
            {
                listBoxVersions.Items.Add(map.ReleaseName);
                m_mapList.Add(map.Version);
            }
        }

        /// <summary>
        /// With no selection the window closes with DialogResult false and SelectedCombo is left
        /// unchanged.
        /// </summary>
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            //Get highest selected index, check if items are selected
            int selectedIndex = listBoxVersions.SelectedIndex;
            //Select memory map
            if (selectedIndex != -1)
            {
                selectedCombo = firmList[selectedIndex];
                DialogResult = true;
            }
            //If nothing is selected then return false
            else
            {
                DialogResult = false;
            }
        }
        #endregion
    }
}
