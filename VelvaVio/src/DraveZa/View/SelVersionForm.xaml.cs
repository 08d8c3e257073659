/*
 * Lets the user pick a release and exposes its version and a firmware target through read-only
 * properties. Release names fill listBoxVersions, while m_verList holds the versions at the same
 * indices. On OK, the firmware targets for the chosen version are loaded and the first one is
 * taken. With no selection, the last release in the list is used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using DraveZa_Library;
using System.Windows.Controls;

namespace DraveZa.View
{
    public partial class SelVersionForm : Window
    {
        private int selectedVersion;
        private int selectedFirmware;
        /// <summary>
        /// Parallel to listBoxVersions.Items, so a list index maps directly to a version.
        /// </summary>
        private List<int> m_verList;
        private List<int> firmList;

        public SelVersionForm()
        {
            this.Owner = App.Instance.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

            this.LoadAvailableVersions();
            listBoxVersions.SelectionChanged += listBoxVersions_SelectionChanged;
            
        }

        public int SelectedVersion
        { 
            get
            {
                return this.selectedVersion;
            }
        }
        public int SelectedFirmware
        {
            get
            {
                return this.selectedFirmware;
            }
        }

        private void LoadAvailableVersions()
        {
            m_verList = new List<int>();
            List<DingoItemDef> items = new List<DingoItemDef>(DingoItemDef.AvailableDefs);
            // Sorting by name before filling keeps the list items and m_verList in the same order.
            items.Sort((a, b) => a.ReleaseName.CompareTo(b.ReleaseName));
            
            foreach (var item in items)
            {
                

                listBoxVersions.Items.Add(item.ReleaseName);
                this.m_verList.Add(item.Version);
            }
        }

        /// <summary>
        /// Reads selectedVersion, so that field must be set before the call. firmList is parallel
        /// to memMaplistBox.Items.
        /// </summary>
        private void LoadAvailableFirmwareTargets()
        {
            FirmwareSpecLoader fwl = new FirmwareSpecLoader(DingoItemDef.GetItemDef(this.selectedVersion));
            firmList = new List<int>();
            List<FirmwareSpecs> items = fwl.getAvailableFirmwareSpecs();
            items.Sort((a, b) => a.ReleaseName.CompareTo(b.ReleaseName));

            foreach (var item in items)
            {


                memMaplistBox.Items.Add(item.ReleaseName);
                this.firmList.Add(item.Version);
            }
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            int tempVer = listBoxVersions.SelectedIndex;
            // The last index is the final name in sorted order.
            int tempInd = listBoxVersions.Items.Count - 1;
           
            if (tempVer == -1)//when nothing is selected defaults to latest version
            {
                this.selectedVersion = this.m_verList[tempInd];
                this.LoadAvailableFirmwareTargets();//must populate the combo box to get all possible values
                this.selectedFirmware = this.firmList[0];
                listBoxVersions.SelectedIndex = tempInd;
            }
            else
            {
                // selectedVersion was already set by listBoxVersions_SelectionChanged when the
                // user made a selection, so the targets load for that version.
                this.LoadAvailableFirmwareTargets();
                this.selectedVersion = this.m_verList[tempVer];
                this.selectedFirmware = this.firmList[0];
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Keeps selectedVersion in step with the list, so the firmware lookup on OK uses the
        /// current choice.
        /// </summary>
        private void listBoxVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int nextver;

            int tempVerInd = listBoxVersions.SelectedIndex;

            nextver = this.m_verList[tempVerInd];

            this.selectedVersion = nextver;
            listBoxVersions.SelectedIndex = tempVerInd;
        }

    }
}
