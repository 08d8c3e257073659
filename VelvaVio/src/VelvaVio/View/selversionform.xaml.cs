using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DraveZa_Library;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for selversionform.xaml
    /// </summary>
    public partial class SelVersionForm : Window
    {


        /// <summary>
        /// Holds the Version value taken from m_verList, not a list box index.
        /// </summary>
        private int selectedVersion; // holds the selected version number from the index of the list box in the form
        private int selectedFirmware; // holds the selected firmware target from the index of the firmware list box in the form
        private List<int> m_verList; // holds the list of firmware releases

        private List<int> firmList;

        // constructor. Version loaded consists of all available versions in the application that have complete configuration descriptions
        // it defaults to the latest release (at the end of the list)

        public SelVersionForm()
        {
            this.Owner = App.Instance.StartWindow as Window;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            InitializeComponent();
            LoadAvailableVersions();
            // Subscribed after the list is filled because the handler indexes m_verList, which
            // must already match the list box entries.
            listBoxVersions.SelectionChanged += listBoxVersions_SelectionChanged;
        }

        // property. identifies the selected firmware release
        public int SelectedVersion { get { return selectedVersion; } }

        public int SelectedFirmware { get { return selectedFirmware; } }

        // loads every available release into the version list
        private void LoadAvailableVersions()
        {
            m_verList = new List<int>();

            // A copy, so sorting below does not reorder the shared AvailableDefs.
            List<DingoItemDef> list = new List<DingoItemDef>(DingoItemDef.AvailableDefs); // of all loaded firmware releases...

            // The list box and m_verList are parallel: entry i in one matches entry i in the
            // other, so both must be filled in this sorted order. "Latest" means last by
            // ReleaseName string order.
            list.Sort((a, b) => a.ReleaseName.CompareTo(b.ReleaseName));

            foreach (DingoItemDef def in list)
            {
                this.listBoxVersions.Items.Add(def.ReleaseName); // adds the name of the release to the listbox
                m_verList.Add(def.Version); // the value added to the list is the version of the release
            }
        }

        // list of firmware targets
        private void LoadAvailableFirmwareTargets()
        {
            // Targets are looked up for selectedVersion as it stands when this is called.
            FirmwareSpecLoader fsl = new FirmwareSpecLoader(DingoItemDef.GetItemDef(selectedVersion));
            firmList = new List<int>();

            List<FirmwareSpecs> list = fsl.getAvailableFirmwareSpecs();

            list.Sort((a, b) => a.ReleaseName.CompareTo(b.ReleaseName));

            foreach (FirmwareSpecs l in list)
            {
                this.memMaplistBox.Items.Add(l.ReleaseName);
                // firmList stays parallel to the list it is built from, in ReleaseName order.
                firmList.Add(l.Version);
            }
        }

        // user response.....
        private void ok_Click(object sender, RoutedEventArgs e)
        {
            int index1, index2;             // holding the index of the version list and the firmware target list
            index1 = listBoxVersions.SelectedIndex;
            index2 = memMaplistBox.SelectedIndex;
                                                                //It IS required to reselect the index due to actions taken with SelectionChanged event handler



            if (index1 == -1)  // default version is the latest 
            {
                // Last entry after sorting. With no loaded releases this is -1 and the next line
                // throws.
                index1 = listBoxVersions.Items.Count - 1;
                selectedVersion = m_verList[index1];
                LoadAvailableFirmwareTargets(); // initialize list
                // Throws ArgumentOutOfRangeException if the release has no firmware specs.
                selectedFirmware = firmList[0];  // must default to the first one because the target may not actually be "selected"
                // This raises SelectionChanged, which stores the same version again.
                listBoxVersions.SelectedIndex = index1;
            }
            else
            {
                LoadAvailableFirmwareTargets();
                selectedVersion = m_verList[index1];    // the version of the selected release
                selectedFirmware = firmList[0];         // must default to the first one for the same reason
            }
            this.DialogResult = true; // form created is true
        }

        // list box action (basically a pre-ok function to allow the form to know what is going on)
        private void listBoxVersions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, and m_verList[-1] throws.
            int reference = this.listBoxVersions.SelectedIndex;
            this.selectedVersion = m_verList[reference];
            this.listBoxVersions.SelectedIndex = reference;
        }


    }
}
