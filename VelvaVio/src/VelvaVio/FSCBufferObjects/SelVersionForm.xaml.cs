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
    /// Interaction logic for SelVersionForm.xaml
    /// </summary>
    public partial class SelVersionForm : Window
    {
        #region member declarations
        //variable use to access the selected component definition and MemModifier class
        public FSCMemModifier MemModifier;

        /// <summary>
        /// member variable representing user selected version
        /// </summary>
        private int selectedVersion;

        /// <summary>
        /// member variable representing user selected memory map
        /// </summary>
        private int selectedMemoryMap;

        /// <summary>
        /// member variable representing user selected firmware version
        /// </summary>
        private int selectedFirmware;

        /// <summary>
        /// member list holding all version index numbers
        /// </summary>
        private List<int> m_verList;

        private List<int> m_mapList;

        /// <summary>
        /// Holds table row keys in the same order as the items of memMaplistBox.
        /// </summary>
        private List<int> firmList;
        #endregion

        /// <summary>
        /// allows the user to display the version index
        /// </summary>
        public int SelectedVersion
        {
            get { return selectedVersion; }
        }

        /// <summary>
        /// Stays 0 when no table row matched the version and firmware.
        /// </summary>
        public int SelectedMemoryMap
        {
            get { return selectedMemoryMap; }
        }

        public int SelectedFirmware
        {
            get
            {
                return selectedFirmware;
            }
        }

        #region Constructors
        /// <summary>
        /// The selection handler is attached after the list is filled, so m_verList exists before
        /// the handler indexes it.
        /// </summary>
        public SelVersionForm()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

           
            LoadAvailableVersions();
            listBoxVersions.SelectionChanged += new SelectionChangedEventHandler(listBoxVersions_SelectionChanged);
            

        }
        #endregion

        #region private support
        /// <summary>
        /// This method fills the version listbox with all available versions
        /// </summary>
        private void LoadAvailableVersions()
        {
            // Versions are sorted by release name as strings, so "10" comes before "9". m_verList
            // keeps the same order as the list items.
            m_verList = new List<int>();
            List<FSCItemDef> defs = new List<FSCItemDef>(FSCItemDef.AvailableDefs);
            defs.Sort((a, b) => a.ReleaseName.CompareTo(b.ReleaseName));
            foreach (FSCItemDef def in defs)
            {
                listBoxVersions.Items.Add(def.ReleaseName);
                m_verList.Add(def.Version);
            }
        }

        /// <summary>
        /// this method fills Memory map list box with the firmware versions that match the block version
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
            //delete all items in the memory map list box
            if (memMaplistBox.Items.Count > 0)
            {
                // Items are copied first, because removing them from the collection while walking
                // it would skip entries.
                List<object> removeItems = new List<object>();
                for (int i = 0; i < memMaplistBox.Items.Count; i++)
                {
                    removeItems.Add(memMaplistBox.Items[i]);
                }
                foreach (Object version in removeItems)
                {
                    memMaplistBox.Items.Remove(version);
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
                        memMaplistBox.Items.Add(GlobalVariables.FirmwareCompatibilityTable[tableLine][IfirmwareIndex]);
                        
                        // Row keys above 32767 throw on this conversion.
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
                memMaplistBox.Items.Add(map.ReleaseName);
                m_mapList.Add(map.Version);
            }

        }
        /// <summary>
        /// Find the proper memory map given blockware and firmware requirements from FirmwareCompatibilityTable
        /// </summary>
        /// <param name="selectedBlock">the selected block compatible with the memory map</param>
        /// <param name="selectedFirm">the selected firmware compatible with the memory map</param>
        /// <returns>the matching memory map, or 0 if none matches</returns>
        private int getMemMapfromBlockandFirm(int selectedBlock, int selectedFirm)
        {
            int selectedMemMap = 0;
            //define all the necessary table indexes
            int IfirmwareIndex = 0;
            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Firmware")
                {
                    IfirmwareIndex = h;
                }
            }
            int ImemoryIndex = 0;
            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Memory")
                {
                    ImemoryIndex = h;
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
            //fetch the selected memory map
            foreach (int tableLine in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                if (Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[tableLine][IfirmwareIndex], @"[a-zA-Z]").Count <= 0)
                {
                    if (GlobalVariables.FirmwareCompatibilityTable[tableLine][IfirmwareIndex] == selectedFirm.ToString())
                    {
                        if (GlobalVariables.FirmwareCompatibilityTable[tableLine][IblockIndex] == selectedBlock.ToString())
                        {
                            // Throws if the memory cell is not numeric.
                            selectedMemMap = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[tableLine][ImemoryIndex]);
                            break;
                        }

                    }
                }

            }
            return selectedMemMap;

        }
        /// <summary>
        /// Find the mem map given firmware required by user from the FirmwareCompatibilityTable
        /// </summary>
        /// <param name="selectedFirm">the selected firmware compatible with the memory map</param>
        /// <returns>the matching memory map, or 0 if none matches</returns>
        private int getMemMapfromFirm(int selectedFirm)
        {

            int selectedMemMap = 0;
            //define all the necessary table indexes
            int IfirmwareIndex = 0;
            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Firmware")
                {
                    IfirmwareIndex = h;
                }
            }
            int ImemoryIndex = 0;
            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Memory")
                {
                    ImemoryIndex = h;
                }
            }

            foreach (int tableLine in GlobalVariables.FirmwareCompatibilityTable.Keys)
            {
                if (Regex.Matches(GlobalVariables.FirmwareCompatibilityTable[tableLine][IfirmwareIndex], @"[a-zA-Z]").Count <= 0)
                {
                    if (GlobalVariables.FirmwareCompatibilityTable[tableLine][IfirmwareIndex] == selectedFirm.ToString())
                    {
                        {
                            selectedMemMap = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[tableLine][ImemoryIndex]);
                            break;
                        }

                    }
                }

            }
            return selectedMemMap;
        }

        /// <summary>
        /// With no version chosen, it takes the last version in sorted order and that version's
        /// last compatible firmware. With a version but no firmware, it takes that version's last
        /// firmware. Both paths need at least one version. A version with no compatible row
        /// leaves the dialog open.
        /// </summary>
        private void ok_Click(object sender, RoutedEventArgs e)
        {

            //define all the necessary table indexes
            int IfirmwareIndex = 0;
            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Firmware")
                {
                    IfirmwareIndex = h;
                }
            }

            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Memory")
                {
                }
            }

            for (int h = 0; h < GlobalVariables.FirmwareCompatibilityTable[0].Length; h++)
            {
                if (GlobalVariables.FirmwareCompatibilityTable[0][h] == "Blockware")
                {
                }
            }


            //Get highest selected index, check if items are selected
            int selectedIndex = listBoxVersions.SelectedIndex;
            int lastVersionIndex = listBoxVersions.Items.Count-1;
           
            int memMapIndex = memMaplistBox.SelectedIndex;
            
            //If nothing is selected, select the firmware / blockware compatible memory map
            if (selectedIndex == -1)
            {
                selectedVersion = m_verList[lastVersionIndex];
                // Setting SelectedIndex raises SelectionChanged, and its handler also reloads the
                // firmware list and starts the storyboard.
                listBoxVersions.SelectedIndex = lastVersionIndex;
                LoadAvailableFirmwareTargets();
                int lastFirmwareIndex = firmList.Count - 1;
                if (lastFirmwareIndex < 0)
                {
                    MessageBox.Show(this, "No firmware in the compatibility table matches blockware version " + selectedVersion + ".");
                    return;
                }
                
                    // firmList holds row keys, so the firmware number is read back from that table
                    // row.
                    selectedFirmware = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[firmList[lastFirmwareIndex]][IfirmwareIndex]);
                    selectedMemoryMap = getMemMapfromBlockandFirm(selectedVersion, selectedFirmware);
                
                DialogResult = true;

            }
            //Select memory map
            else
            {
                
                selectedVersion = m_verList[selectedIndex];
                if (memMapIndex == -1)
                {
                    LoadAvailableFirmwareTargets();
                    int lastFirmwareIndex = firmList.Count - 1;
                    if (lastFirmwareIndex < 0)
                    {
                        MessageBox.Show(this, "No firmware in the compatibility table matches blockware version " + selectedVersion + ".");
                        return;
                    }
                    
                        selectedFirmware = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[firmList[lastFirmwareIndex]][IfirmwareIndex]);
                        selectedMemoryMap = getMemMapfromBlockandFirm(selectedVersion, selectedFirmware);
                }
                else
                {
                    // memMapIndex can index firmList because memMaplistBox is only filled
                    // alongside it.
                    selectedFirmware = Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[firmList[memMapIndex]][IfirmwareIndex]);
                    selectedMemoryMap = getMemMapfromBlockandFirm(selectedVersion, selectedFirmware);
                }
                // Setting DialogResult closes the window, but the handler still goes on to open
                // the chosen version below.
                DialogResult = true;
            }
            //Open the selected blockware version with its memory map
            App.Instance.FSCNodeManager.OpenBlockwareVersion(selectedVersion.ToString(), selectedMemoryMap.ToString());
        }

        /// <summary>
        /// Reloads the firmware list for the newly chosen version. It assumes an item is selected,
        /// since an index of -1 would throw on m_verList.
        /// </summary>
        private void listBoxVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int selectedIndex = listBoxVersions.SelectedIndex;
            selectedVersion = m_verList[selectedIndex];
            LoadAvailableFirmwareTargets();
            listBoxVersions.SelectedIndex = selectedIndex;
            // TryFindResource returns null for a missing key, so memMapAnimation must stay in the
            // window resources.
            Storyboard myStoryboard = (Storyboard)this.TryFindResource("memMapAnimation");
            myStoryboard.Begin();
        }
        #endregion
    }
}
