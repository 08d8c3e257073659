#pragma warning disable 1591

namespace VelvaVio.View
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Xps;
    using System.Windows.Xps.Serialization;
    using System.Xml;

    using Xceed.Wpf.AvalonDock.Layout;
    using View;
    using DesignerCanvas;
    using ViewModel;

    using ZoomAndPan;

    /// <summary>
    /// Interaction logic for FindandReplace.xaml
    /// </summary>
    public partial class FindandReplace : Window
    {
        #region FindandReplace Variables

        /// <summary>
        /// A value indicating whether to match whole word
        /// </summary>
        private bool? isMatchWholeWord;

        /// <summary>
        /// A value indicating whether to match the case
        /// </summary>
        private bool? isMatchCase;

        /// <summary>
        /// A value indicating whether it a wild card search
        /// </summary>
        private bool? isWildcard;

        private bool justSearch;

        private bool replaceAll;

        private List<DesignerItem> blockResults;
        private List<DesignerItem> multiTagResults;
        private List<DesignerItem> datatagResults;
        private List<DesignerItem> alarmtagResults;
        private List<DesignerItem> OffpageResults;

        /// <summary>
        /// A pointer to the treeview
        /// </summary>
        private PCCIV_NodeManager NodestoSearch;
        private FSCNodeManager FSCNodestoSearch;

        /// <summary>
        /// Storage of the string to search for 
        /// </summary>
        private string findstring;

        /// <summary>
        /// Storage of the string to replace with
        /// </summary>
        private string replacestring;

        private bool? thisPage;
        private bool? thisNode;
        private bool? allNodes;
        private bool? selection;
        private bool? searchMT;
        private bool? searchDT;
        private bool? searchAT;
        private bool? dtNames;
        private bool? dtLabels;
        private bool? dtSourceAdd;
        private bool? dtDisplayFrom;
        private bool? dtDisplayTo;
        private bool? dtMinVal;
        private bool? dtMaxVal;
        private bool? dtDigBef;
        private bool? dtDigAft;
        private bool? dtSignMode;
        private bool? dtUnits;
        private bool? atNames;
        private bool? atLabels;
        private bool? atSourceAdd;
        private bool? searchBl;
        private bool? searchOP;

        private DesignerCanvas.DesignerCanvas currentPage;

        private List<DesignerItem> currentpagelist;

        #endregion

        #region Constructor and Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="FindandReplace"/> class.
        /// </summary>
        /// <param name="thisnodemanager">the node manager</param>
        public FindandReplace(PCCIV_NodeManager thisnodemanager)
        {
            App thisApp = App.Instance;
            this.Owner = thisApp.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.InitializeComponent();

            this.NodestoSearch = thisnodemanager;

            this.nodeRB.IsChecked = true;
            currentPage = NodestoSearch.CurrentlyViewedPage;

            this.blReGrid.SelectedCellsChanged += this.selectedChangeBL;
            this.muTaGrid.SelectedCellsChanged += this.selectedChangeMT;
            this.daTaGrid.SelectedCellsChanged += this.selectedChangeDT; 
            this.alTaGrid.SelectedCellsChanged += this.selectedChangeAT;
            this.offGrid.SelectedCellsChanged += this.selectedChangeOFF;

            if (currentPage.SelectionService.CurrentSelection.Count == 1)
            {
                this.RunInitialSearch(currentPage.SelectionService.CurrentSelection[0] as DesignerItem);
            }
        }

        public FindandReplace(FSCNodeManager thisnodemanager)
        {
            App thisApp = App.Instance;
            this.Owner = thisApp.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.InitializeComponent();

            this.FSCNodestoSearch = thisnodemanager;

            this.nodeRB.IsChecked = true;
            currentPage = FSCNodestoSearch.CurrentlyViewedPage;

            this.blReGrid.SelectedCellsChanged += this.selectedChangeBL;
            this.muTaGrid.SelectedCellsChanged += this.selectedChangeMT;
            this.daTaGrid.SelectedCellsChanged += this.selectedChangeDT;
            this.alTaGrid.SelectedCellsChanged += this.selectedChangeAT;
            this.offGrid.SelectedCellsChanged += this.selectedChangeOFF;

            if (currentPage.SelectionService.CurrentSelection.Count == 1)
            {
                this.RunInitialSearch(currentPage.SelectionService.CurrentSelection[0] as DesignerItem);
            }
        }

        /// <summary>
        /// Runs initial search 
        /// </summary>
        /// <param name="designerItem">the item to search for</param>
        private void RunInitialSearch(DesignerItem designerItem)
        {
            switch (designerItem.itemType)
            {
                case "Block":
                    BlockVM blockOnPage = designerItem.Content as BlockVM;
                    if (blockOnPage != null)
                    { 
                        this.findTeBo.Text = blockOnPage.blockNumber.ToString();
                        this.blockCheck.IsChecked = true;
                        this.allRB.IsChecked = true;
                    }

                    break;

                case "MultiTagFlag":
                    if (designerItem.MultiTag != null)
                    {
                        this.findTeBo.Text = designerItem.MultiTag.Name;
                        this.mtCheck.IsChecked = true;
                        this.allRB.IsChecked = true;
                    }

                    break;

                case "DataTagFlag":
                    if (designerItem.dt != null)
                    {
                        this.findTeBo.Text = designerItem.dt.DisplayName;
                        this.dataTagcheck.IsChecked = true;
                        this.allRB.IsChecked = true;
                    }

                    break;

                case "AlarmTagFlag":
                    if (designerItem.at != null)
                    {
                        this.findTeBo.Text = designerItem.at.DisplayName;
                        this.alarmTagcheck.IsChecked = true;
                        this.allRB.IsChecked = true;
                    }

                    break;

                case "OffPageConnector":
                    if (designerItem.offscreenBlock != null)
                    {
                        this.findTeBo.Text = designerItem.offscreenBlock.Name;
                        this.offpageCheck.IsChecked = true;
                        this.allRB.IsChecked = true;
                    }

                    break;
                case "AdjoinerDot":
                    break;
                case "Comment":
                case "ImComment":
                case "TitleBlock":
                    break;

                default:
                    throw new NotImplementedException("Item type is unsupported");
            }

            this.Find();
        }

        #endregion

        /// <summary>
        /// Gets the Find string
        /// </summary>
        public string findWhatString
        {
            get
            {
                return this.findstring;
            }

            set
            {
                this.findstring = value;

                if (string.IsNullOrEmpty(value))
                {
                    MessageBox.Show(this, "Search string is mandatory.", "No Search String", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Gets the replace string
        /// </summary>
        public string replaceWithText
        {
            get
            {
                return this.replacestring;
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (MessageBox.Show(this, "Warning \"Replace\" text is Empty, \"Find\" text will be DELETED\"", "Warning! No Replace String", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        this.replacestring = string.Empty;
                    }
                    else
                    {
                        this.replacestring = "cancel";
                    }

                    return;
                }

                this.replacestring = value;
            }
        }

        /// <summary>
        /// The Find click event 
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the event arguments</param>
        private void FindClicked(object sender, EventArgs e)
        {
           try
           {
                this.Find();
           }
           catch (Exception)
           {
                System.Windows.MessageBox.Show("An error occurred finding", "Find Error");
           } 
        }

        /// <summary>
        /// The find all blocks click event
        /// </summary>
        public void FindAllBlocksClicked()
        {
           
            this.FindAllBlocks();
        }

        public void FindAllTagsClicked()
        {

            this.FindAllTags();
        }

        private void FindAllTags()
        {
            this.justSearch = true;
            this.replaceAll = false;
            this.findTeBo.Text = "*";
            this.findWhatString = this.findTeBo.Text;
            this.wildcardCheck.IsChecked = true;
            this.isWildcard = this.wildcardCheck.IsChecked;
            this.matchcaseCheck.IsChecked = false;
            this.isMatchCase = this.matchcaseCheck.IsChecked;
            this.wholewordCheck.IsChecked = false;
            this.isMatchWholeWord = this.wholewordCheck.IsChecked;

            this.pageRB.IsChecked = false;
            this.thisPage = this.pageRB.IsChecked;
            this.nodeRB.IsChecked = true;
            this.thisNode = this.nodeRB.IsChecked;
            this.allNodes = this.allRB.IsChecked;
            this.selecRB.IsChecked = false;
            this.selection = this.selecRB.IsChecked;

            this.blockCheck.IsChecked = false;
            this.searchBl = this.blockCheck.IsChecked;
            this.dataTagcheck.IsChecked = true;
            this.searchDT = this.dataTagcheck.IsChecked;
            this.mtCheck.IsChecked = false;
            this.searchMT = this.mtCheck.IsChecked;
            this.alarmTagcheck.IsChecked = true;
            this.searchAT = this.alarmTagcheck.IsChecked;
            this.dTLabelscheck.IsChecked = false;
            this.dtLabels = this.dTLabelscheck.IsChecked;
            this.dTNamescheck.IsChecked = false;
            this.dtNames = this.dTNamescheck.IsChecked;
            this.dTsourceAddrcheck.IsChecked = false;
            this.dtSourceAdd = this.dTsourceAddrcheck.IsChecked;
            this.dTdisplayFromcheck.IsChecked = false;
            this.dtDisplayFrom = this.dTdisplayFromcheck.IsChecked;
            this.dTdisplayTocheck.IsChecked = false;
            this.dtDisplayTo = this.dTdisplayTocheck.IsChecked;
            this.minvalCheck.IsChecked = false;
            this.dtMinVal = this.minvalCheck.IsChecked;
            this.maxvalCheck.IsChecked = false;
            this.dtMaxVal = this.maxvalCheck.IsChecked;
            this.digbefCheck.IsChecked = false;
            this.dtDigBef = this.digbefCheck.IsChecked;
            this.digafterCheck.IsChecked = false;
            this.dtDigAft = this.digafterCheck.IsChecked;
            this.signmodeCheck.IsChecked = false;
            this.dtSignMode = this.signmodeCheck.IsChecked;
            this.unitsCheck.IsChecked = false;
            this.dtUnits = this.unitsCheck.IsChecked;
            this.aTLabelscheck.IsChecked = false;
            this.atLabels = this.aTLabelscheck.IsChecked;
            this.aTNamescheck.IsChecked = false;
            this.atNames = this.aTNamescheck.IsChecked;
            this.aTsourceAddrcheck.IsChecked = false;
            this.atSourceAdd = this.aTsourceAddrcheck.IsChecked;
            this.offpageCheck.IsChecked = false;
            this.searchOP = this.offpageCheck.IsChecked;

            this.blockResults = new List<DesignerItem>();
            this.multiTagResults = new List<DesignerItem>();
            this.datatagResults = new List<DesignerItem>();
            this.alarmtagResults = new List<DesignerItem>();
            this.OffpageResults = new List<DesignerItem>();

            // just a final check
            if (!string.IsNullOrEmpty(this.findWhatString))
            {
                this.DoFind();
            }
        }


        private void FindAllBlocks()
        {
            this.justSearch = true;
            this.replaceAll = false;
            this.findTeBo.Text = "*";
            this.findWhatString = this.findTeBo.Text;
            this.wildcardCheck.IsChecked = true;
            this.isWildcard = this.wildcardCheck.IsChecked;
            this.matchcaseCheck.IsChecked = false;
            this.isMatchCase = this.matchcaseCheck.IsChecked;
            this.wholewordCheck.IsChecked = false;
            this.isMatchWholeWord = this.wholewordCheck.IsChecked;

            this.pageRB.IsChecked = false;
            this.thisPage = this.pageRB.IsChecked;
            this.nodeRB.IsChecked = true;
            this.thisNode = this.nodeRB.IsChecked;
            this.allNodes = this.allRB.IsChecked;
            this.selecRB.IsChecked = false;
            this.selection = this.selecRB.IsChecked;

            this.blockCheck.IsChecked = true;
            this.searchBl = this.blockCheck.IsChecked;
            this.dataTagcheck.IsChecked = false;
            this.searchDT = this.dataTagcheck.IsChecked;
            this.mtCheck.IsChecked = false;
            this.searchMT = this.mtCheck.IsChecked;
            this.alarmTagcheck.IsChecked = false;
            this.searchAT = this.alarmTagcheck.IsChecked;
            this.dTLabelscheck.IsChecked = false;
            this.dtLabels = this.dTLabelscheck.IsChecked;
            this.dTNamescheck.IsChecked = false;
            this.dtNames = this.dTNamescheck.IsChecked;
            this.dTsourceAddrcheck.IsChecked = false;
            this.dtSourceAdd = this.dTsourceAddrcheck.IsChecked;
            this.dTdisplayFromcheck.IsChecked = false;
            this.dtDisplayFrom = this.dTdisplayFromcheck.IsChecked;
            this.dTdisplayTocheck.IsChecked = false;
            this.dtDisplayTo = this.dTdisplayTocheck.IsChecked;
            this.minvalCheck.IsChecked = false;
            this.dtMinVal = this.minvalCheck.IsChecked;
            this.maxvalCheck.IsChecked = false;
            this.dtMaxVal = this.maxvalCheck.IsChecked;
            this.digbefCheck.IsChecked = false;
            this.dtDigBef = this.digbefCheck.IsChecked;
            this.digafterCheck.IsChecked = false;
            this.dtDigAft = this.digafterCheck.IsChecked;
            this.signmodeCheck.IsChecked = false;
            this.dtSignMode = this.signmodeCheck.IsChecked;
            this.unitsCheck.IsChecked = false;
            this.dtUnits = this.unitsCheck.IsChecked;
            this.aTLabelscheck.IsChecked = false;
            this.atLabels = this.aTLabelscheck.IsChecked;
            this.aTNamescheck.IsChecked = false;
            this.atNames = this.aTNamescheck.IsChecked;
            this.aTsourceAddrcheck.IsChecked = false;
            this.atSourceAdd = this.aTsourceAddrcheck.IsChecked;
            this.offpageCheck.IsChecked = false;
            this.searchOP = this.offpageCheck.IsChecked;

            this.blockResults = new List<DesignerItem>();
            this.multiTagResults = new List<DesignerItem>();
            this.datatagResults = new List<DesignerItem>();
            this.alarmtagResults = new List<DesignerItem>();
            this.OffpageResults = new List<DesignerItem>();

            // just a final check
            if (!string.IsNullOrEmpty(this.findWhatString))
            {
                this.DoFind();
            }
        }

        /// <summary>
        /// Will find 
        /// </summary>
        private void Find()
        {
            this.justSearch = true;
            this.replaceAll = false;
            this.findWhatString = this.findTeBo.Text;
            this.isWildcard = this.wildcardCheck.IsChecked;
            this.isMatchCase = this.matchcaseCheck.IsChecked;
            this.isMatchWholeWord = this.wholewordCheck.IsChecked;
            this.thisPage = this.pageRB.IsChecked;
            this.thisNode = this.nodeRB.IsChecked;
            this.allNodes = this.allRB.IsChecked;
            this.selection = this.selecRB.IsChecked;
            this.searchBl = this.blockCheck.IsChecked;
            this.searchDT = this.dataTagcheck.IsChecked;
            this.searchMT = this.mtCheck.IsChecked;
            this.searchAT = this.alarmTagcheck.IsChecked;
            this.dtLabels = this.dTLabelscheck.IsChecked;
            this.dtNames = this.dTNamescheck.IsChecked;
            this.dtSourceAdd = this.dTsourceAddrcheck.IsChecked;
            this.dtDisplayFrom = this.dTdisplayFromcheck.IsChecked;
            this.dtDisplayTo = this.dTdisplayTocheck.IsChecked;
            this.dtMinVal = this.minvalCheck.IsChecked;
            this.dtMaxVal = this.maxvalCheck.IsChecked;
            this.dtDigBef = this.digbefCheck.IsChecked;
            this.dtDigAft = this.digafterCheck.IsChecked;
            this.dtSignMode = this.signmodeCheck.IsChecked;
            this.dtUnits = this.unitsCheck.IsChecked;
            this.atLabels = this.aTLabelscheck.IsChecked;
            this.atNames = this.aTNamescheck.IsChecked;
            this.atSourceAdd = this.aTsourceAddrcheck.IsChecked;
            this.searchOP = this.offpageCheck.IsChecked;

            this.blockResults = new List<DesignerItem>();
            this.multiTagResults = new List<DesignerItem>();
            this.datatagResults = new List<DesignerItem>();
            this.alarmtagResults = new List<DesignerItem>();
            this.OffpageResults = new List<DesignerItem>();

            // just a final check
            if (!string.IsNullOrEmpty(this.findWhatString))
            {
                this.DoFind();
            }
        }

        private int DoFind()
        {
            string actualSearchText = this.GetSearchText(this.findWhatString);
           
            int foundItemCount = 0;

            App thisApp = App.Instance;
            this.Owner = thisApp.MainWindow;

            if(NodestoSearch != null)
            {
                NodestoSearch.resolveOffpages();

                if (this.thisPage.GetValueOrDefault())
                {
                    if (this.currentPage != null)
                    {
                        currentpagelist = new List<DesignerItem>();
                        foreach (DesignerItem item in currentPage.Children.OfType<DesignerItem>())
                        {
                            currentpagelist.Add(item);
                        }
                        
                        foreach (DesignerItem item in currentpagelist)
                        {
                            if (this.searchMT.GetValueOrDefault()) 
                            {
                                if (item.itemType == "MultiTagFlag")
                                {
                                    if (item.MultiTag != null)
                                    {
                                        if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!multiTagResults.Contains(item))
                                            {
                                                multiTagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                        
                                        if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.dataFrom, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.dataTo, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtSourceAdd.GetValueOrDefault()) // if check all tags source address checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                            {
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    if (item.at != null)
                                    {
                                        if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.dataDescription, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.Alarm1EventName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.Alarm2EventName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault() || this.atSourceAdd.GetValueOrDefault()) // if check all tag names or add
                            {
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    if (item.at != null)
                                    {
                                        if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (this.atSourceAdd.GetValueOrDefault() && Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.searchBl.GetValueOrDefault())
                            {
                                if (item.itemType == "Block")
                                {
                                    BlockVM blockOnPage = (BlockVM)item.Content;
                                    if (Regex.IsMatch(blockOnPage.blockNumber.ToString(), actualSearchText, this.GetRegExOptions()))
                                    {
                                        if (!blockResults.Contains(item))
                                        {
                                            blockResults.Add(item);
                                        }
                                    }

                                    if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                    {
                                        if (!blockResults.Contains(item))
                                        {
                                            blockResults.Add(item);
                                        }
                                    }

                                    if (Regex.IsMatch(blockOnPage.Description, actualSearchText, this.GetRegExOptions()))
                                    {
                                        if (!blockResults.Contains(item))
                                        {
                                            blockResults.Add(item);
                                        }
                                    }

                                    if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                    {
                                        if (!blockResults.Contains(item))
                                        {
                                            blockResults.Add(item);
                                        }
                                    }
                                }
                            }

                            if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                            {
                                if (item.itemType == "OffPageConnector" || item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag")
                                {
                                    if (item.offscreenBlock != null)
                                    {
                                        if (Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!OffpageResults.Contains(item))
                                            {
                                                OffpageResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.thisNode.GetValueOrDefault())
                {
                    PCCIV_Node thisnode = NodestoSearch.CurrentlyviewedNode;

                    if (thisnode != null)
                    {
                        foreach (int pageKey in thisnode.NodePages.Keys)
                        {
                            foreach (DesignerItem item in thisnode.NodePages[pageKey].Children.OfType<DesignerItem>())
                            {
                                if (this.searchMT.GetValueOrDefault())
                                {
                                    if (item.itemType == "MultiTagFlag")
                                    {
                                        if (item.MultiTag != null)
                                        {
                                            if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!multiTagResults.Contains(item))
                                                {
                                                    multiTagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtSourceAdd.GetValueOrDefault()) // if check all tags source address checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }
                                if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                                {
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.at != null)
                                        {
                                            if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.dataDescription, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Alarm1EventName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Alarm2EventName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault() || this.atSourceAdd.GetValueOrDefault()) // if check all tags names or adds
                                {
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.at != null)
                                        {
                                            if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (this.atSourceAdd.GetValueOrDefault() && Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchBl.GetValueOrDefault())
                                {
                                    if (item.itemType == "Block")
                                    {
                                        BlockVM blockOnPage = (BlockVM)item.Content;
                                        if (Regex.IsMatch(blockOnPage.blockNumber.ToString(), actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.Description, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }
                                    }
                                }

                                if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                                {
                                    if (item.itemType == "OffPageConnector" || item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.offscreenBlock != null)
                                        {
                                            if (Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!OffpageResults.Contains(item))
                                                {
                                                    OffpageResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.allNodes.GetValueOrDefault())
                {
                    foreach (int nodeKey in NodestoSearch.Nodes.Keys)
                    {
                        foreach (int pageKey in NodestoSearch.Nodes[nodeKey].NodePages.Keys)
                        {
                            foreach (DesignerItem item in NodestoSearch.Nodes[nodeKey].NodePages[pageKey].Children.OfType<DesignerItem>())
                            {
                                if (this.searchMT.GetValueOrDefault())
                                {
                                    if (item.itemType == "MultiTagFlag")
                                    {
                                        if (item.MultiTag != null)
                                        {
                                            if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!multiTagResults.Contains(item))
                                                {
                                                    multiTagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtSourceAdd.GetValueOrDefault()) // if check all tags source address checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                                {
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.at != null)
                                        {
                                            if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.dataDescription, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Alarm1EventName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Alarm2EventName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault() || this.atSourceAdd.GetValueOrDefault()) // if check all tags names or add
                                {
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.at != null)
                                        {
                                            if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (this.atSourceAdd.GetValueOrDefault() && Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchBl.GetValueOrDefault())
                                {
                                    if (item.itemType == "Block")
                                    {
                                        BlockVM blockOnPage = (BlockVM)item.Content;
                                        if (Regex.IsMatch(blockOnPage.blockNumber.ToString(), actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.Description, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }
                                    }
                                }

                                if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                                {
                                    if (item.itemType == "OffPageConnector" || item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.offscreenBlock != null)
                                        {
                                            if (Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!OffpageResults.Contains(item))
                                                {
                                                    OffpageResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.selection.GetValueOrDefault())
                {
                    foreach (int nodeKey in NodestoSearch.Nodes.Keys)
                    {
                        foreach (int pageKey in NodestoSearch.Nodes[nodeKey].NodePages.Keys)
                        {
                            foreach (DesignerItem item in NodestoSearch.Nodes[nodeKey].NodePages[pageKey].Children.OfType<DesignerItem>())
                            {
                                if (item.IsSelected == true)
                                {
                                    if (this.searchMT.GetValueOrDefault())
                                    {
                                        if (item.itemType == "MultiTagFlag")
                                        {
                                            if (item.MultiTag != null)
                                            {
                                                if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!multiTagResults.Contains(item))
                                                    {
                                                        multiTagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.dataFrom, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.dataTo, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtSourceAdd.GetValueOrDefault()) // if check all tags source address checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                                    {
                                        if (item.itemType == "AlarmTagFlag")
                                        {
                                            if (item.at != null)
                                            {
                                                if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.dataDescription, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.Alarm1EventName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.Alarm2EventName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault() || this.atSourceAdd.GetValueOrDefault()) // if check all tags names or adds
                                    {
                                        if (item.itemType == "AlarmTagFlag")
                                        {
                                            if (item.at != null)
                                            {
                                                if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (this.atSourceAdd.GetValueOrDefault() && Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.searchBl.GetValueOrDefault())
                                    {
                                        if (item.itemType == "Block")
                                        {
                                            BlockVM blockOnPage = (BlockVM)item.Content;
                                            if (Regex.IsMatch(blockOnPage.blockNumber.ToString(), actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!blockResults.Contains(item))
                                                {
                                                    blockResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!blockResults.Contains(item))
                                                {
                                                    blockResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(blockOnPage.Description, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!blockResults.Contains(item))
                                                {
                                                    blockResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!blockResults.Contains(item))
                                                {
                                                    blockResults.Add(item);
                                                }
                                            }
                                        }
                                    }

                                    if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                                    {
                                        if (item.itemType == "OffPageConnector" || item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag")
                                        {
                                            if (item.offscreenBlock != null)
                                            {
                                                if (Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!OffpageResults.Contains(item))
                                                    {
                                                        OffpageResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (FSCNodestoSearch != null)
            {
                FSCNodestoSearch.ResolveOffpages();

                if (this.thisPage.GetValueOrDefault())
                {
                    if (this.currentPage != null)
                    {
                        currentpagelist = new List<DesignerItem>();
                        foreach (DesignerItem item in currentPage.Children.OfType<DesignerItem>())
                        {
                            currentpagelist.Add(item);
                        }

                        foreach (DesignerItem item in currentpagelist)
                        {
                            if (this.searchMT.GetValueOrDefault())
                            {
                                if (item.itemType == "MultiTagFlag")
                                {
                                    if (item.MultiTag != null)
                                    {
                                        if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!multiTagResults.Contains(item))
                                            {
                                                multiTagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.dataFrom, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.dataTo, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtSourceAdd.GetValueOrDefault()) // if check all tags source address checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                            {
                                if (item.itemType == "DataTagFlag")
                                {
                                    if (item.dt != null)
                                    {
                                        if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(item))
                                            {
                                                datatagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                            {
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    if (item.at != null)
                                    {
                                        if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.dataDescription, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.Alarm1EventName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.at.Alarm2EventName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault() || this.atSourceAdd.GetValueOrDefault()) // if check all tags names or add
                            {
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    if (item.at != null)
                                    {
                                        if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }

                                        if (this.atSourceAdd.GetValueOrDefault() && Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(item))
                                            {
                                                alarmtagResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }

                            if (this.searchBl.GetValueOrDefault())
                            {
                                if (item.itemType == "Block")
                                {
                                    BlockVM blockOnPage = (BlockVM)item.Content;
                                    if (Regex.IsMatch(blockOnPage.blockNumber.ToString(), actualSearchText, this.GetRegExOptions()))
                                    {
                                        if (!blockResults.Contains(item))
                                        {
                                            blockResults.Add(item);
                                        }
                                    }

                                    if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                    {
                                        if (!blockResults.Contains(item))
                                        {
                                            blockResults.Add(item);
                                        }
                                    }

                                    if (Regex.IsMatch(blockOnPage.Description, actualSearchText, this.GetRegExOptions()))
                                    {
                                        if (!blockResults.Contains(item))
                                        {
                                            blockResults.Add(item);
                                        }
                                    }

                                    if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                    {
                                        if (!blockResults.Contains(item))
                                        {
                                            blockResults.Add(item);
                                        }
                                    }
                                }
                            }

                            if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                            {
                                if (item.itemType == "OffPageConnector" || item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag")
                                {
                                    if (item.offscreenBlock != null)
                                    {
                                        if (Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!OffpageResults.Contains(item))
                                            {
                                                OffpageResults.Add(item);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.thisNode.GetValueOrDefault())
                {
                    FSCNode thisnode = FSCNodestoSearch.CurrentlyViewedNode;

                    if (thisnode != null)
                    {
                        foreach (int pageKey in thisnode.NodePages.Keys)
                        {
                            foreach (DesignerItem item in thisnode.NodePages[pageKey].Children.OfType<DesignerItem>())
                            {
                                if (this.searchMT.GetValueOrDefault())
                                {
                                    if (item.itemType == "MultiTagFlag")
                                    {
                                        if (item.MultiTag != null)
                                        {
                                            if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!multiTagResults.Contains(item))
                                                {
                                                    multiTagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtSourceAdd.GetValueOrDefault()) // if check all tags source address checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                                {
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.at != null)
                                        {
                                            if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.dataDescription, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Alarm1EventName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Alarm2EventName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault() || this.atSourceAdd.GetValueOrDefault()) // if check all tags names or add
                                {
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.at != null)
                                        {
                                            if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (this.atSourceAdd.GetValueOrDefault() && Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchBl.GetValueOrDefault())
                                {
                                    if (item.itemType == "Block")
                                    {
                                        BlockVM blockOnPage = (BlockVM)item.Content;
                                        if (Regex.IsMatch(blockOnPage.blockNumber.ToString(), actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.Description, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }
                                    }
                                }

                                if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                                {
                                    if (item.itemType == "OffPageConnector" || item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.offscreenBlock != null)
                                        {
                                            if (Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!OffpageResults.Contains(item))
                                                {
                                                    OffpageResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.allNodes.GetValueOrDefault())
                {
                    foreach (int nodeKey in FSCNodestoSearch.Nodes.Keys)
                    {
                        foreach (int pageKey in FSCNodestoSearch.Nodes[nodeKey].NodePages.Keys)
                        {
                            foreach (DesignerItem item in FSCNodestoSearch.Nodes[nodeKey].NodePages[pageKey].Children.OfType<DesignerItem>())
                            {
                                if (this.searchMT.GetValueOrDefault())
                                {
                                    if (item.itemType == "MultiTagFlag")
                                    {
                                        if (item.MultiTag != null)
                                        {
                                            if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!multiTagResults.Contains(item))
                                                {
                                                    multiTagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }


                                            if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.dataTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtSourceAdd.GetValueOrDefault()) // if check all tags source address checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                                {
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (item.dt != null)
                                        {
                                            if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(item))
                                                {
                                                    datatagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                                {
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.at != null)
                                        {
                                            if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.dataDescription, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Alarm1EventName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.at.Alarm2EventName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault() || this.atSourceAdd.GetValueOrDefault()) // if check all tags names or add
                                {
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.at != null)
                                        {
                                            if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }

                                            if (this.atSourceAdd.GetValueOrDefault() && Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(item))
                                                {
                                                    alarmtagResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (this.searchBl.GetValueOrDefault())
                                {
                                    if (item.itemType == "Block")
                                    {
                                        BlockVM blockOnPage = (BlockVM)item.Content;
                                        if (Regex.IsMatch(blockOnPage.blockNumber.ToString(), actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.Description, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }

                                        if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                        {
                                            if (!blockResults.Contains(item))
                                            {
                                                blockResults.Add(item);
                                            }
                                        }
                                    }
                                }

                                if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                                {
                                    if (item.itemType == "OffPageConnector" || item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag")
                                    {
                                        if (item.offscreenBlock != null)
                                        {
                                            if (Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!OffpageResults.Contains(item))
                                                {
                                                    OffpageResults.Add(item);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.selection.GetValueOrDefault())
                {
                    foreach (int nodeKey in FSCNodestoSearch.Nodes.Keys)
                    {
                        foreach (int pageKey in FSCNodestoSearch.Nodes[nodeKey].NodePages.Keys)
                        {
                            foreach (DesignerItem item in FSCNodestoSearch.Nodes[nodeKey].NodePages[pageKey].Children.OfType<DesignerItem>())
                            {
                                if (item.IsSelected == true)
                                {
                                    if (this.searchMT.GetValueOrDefault())
                                    {
                                        if (item.itemType == "MultiTagFlag")
                                        {
                                            if (item.MultiTag != null)
                                            {
                                                if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!multiTagResults.Contains(item))
                                                    {
                                                        multiTagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.dataFrom, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.dataTo, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }


                                                if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtSourceAdd.GetValueOrDefault()) // if check all tags source address checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                                    {
                                        if (item.itemType == "DataTagFlag")
                                        {
                                            if (item.dt != null)
                                            {
                                                if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!datatagResults.Contains(item))
                                                    {
                                                        datatagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                                    {
                                        if (item.itemType == "AlarmTagFlag")
                                        {
                                            if (item.at != null)
                                            {
                                                if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.dataDescription, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.Alarm1EventName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.at.Alarm2EventName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault() || this.atSourceAdd.GetValueOrDefault()) // if check all tags names or add
                                    {
                                        if (item.itemType == "AlarmTagFlag")
                                        {
                                            if (item.at != null)
                                            {
                                                if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }

                                                if (this.atSourceAdd.GetValueOrDefault() && Regex.IsMatch(item.at.sourceAddress, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(item))
                                                    {
                                                        alarmtagResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (this.searchBl.GetValueOrDefault())
                                    {
                                        if (item.itemType == "Block")
                                        {
                                            BlockVM blockOnPage = (BlockVM)item.Content;
                                            if (Regex.IsMatch(blockOnPage.blockNumber.ToString(), actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!blockResults.Contains(item))
                                                {
                                                    blockResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!blockResults.Contains(item))
                                                {
                                                    blockResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(blockOnPage.Description, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!blockResults.Contains(item))
                                                {
                                                    blockResults.Add(item);
                                                }
                                            }

                                            if (Regex.IsMatch(blockOnPage.DisplayName, actualSearchText, this.GetRegExOptions()))
                                            {
                                                if (!blockResults.Contains(item))
                                                {
                                                    blockResults.Add(item);
                                                }
                                            }
                                        }
                                    }

                                    if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                                    {
                                        if (item.itemType == "OffPageConnector" || item.itemType == "DataTagFlag" || item.itemType == "AlarmTagFlag")
                                        {
                                            if (item.offscreenBlock != null)
                                            {
                                                if (Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                                                {
                                                    if (!OffpageResults.Contains(item))
                                                    {
                                                        OffpageResults.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            this.blReGrid.ItemsSource = blockResults;
            if (blockResults.Count > 0)
            {
                ((Expander)this.blReGrid.Parent).IsExpanded = true;
            }

            this.muTaGrid.ItemsSource = multiTagResults;
            if (multiTagResults.Count > 0)
            {
                ((Expander)this.muTaGrid.Parent).IsExpanded = true;
            }

            this.daTaGrid.ItemsSource = datatagResults;
            if (datatagResults.Count > 0)
            {
                ((Expander)this.daTaGrid.Parent).IsExpanded = true;
            }

            this.alTaGrid.ItemsSource = alarmtagResults;
            if (alarmtagResults.Count > 0)
            {
                ((Expander)this.alTaGrid.Parent).IsExpanded = true;
            }

            this.offGrid.ItemsSource = OffpageResults; 
            if (OffpageResults.Count > 0)
            {
                ((Expander)this.offGrid.Parent).IsExpanded = true;
            }

            return foundItemCount;
        }

        /// <summary>
        /// The replace click event 
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the event arguments</param>
        private void btnReplace_Click(object sender, EventArgs e)
        {
           try
           {
                this.Replace();
           }
           catch (Exception)
           {
                System.Windows.MessageBox.Show("An error occurred replacing", "Replace Error");
           } 
        }

        /// <summary>
        /// Will replace 
        /// </summary>
        private void Replace()
        {
            this.justSearch = false;
            this.replaceAll = false;
            this.findWhatString = this.findTeBo.Text;
            this.replaceWithText = this.replaceTeBo.Text;

            if (this.replaceWithText == this.replaceTeBo.Text)
            {
                this.isWildcard = this.wildcardCheck.IsChecked;
                this.isMatchCase = this.matchcaseCheck.IsChecked;
                this.isMatchWholeWord = this.wholewordCheck.IsChecked;
                this.thisPage = this.pageRB.IsChecked;
                this.thisNode = this.nodeRB.IsChecked;
                this.allNodes = this.allRB.IsChecked;
                this.selection = this.selecRB.IsChecked;
                this.searchBl = this.blockCheck.IsChecked;
                this.searchDT = this.dataTagcheck.IsChecked;
                this.searchMT = this.mtCheck.IsChecked;
                this.searchAT = this.alarmTagcheck.IsChecked;
                this.dtLabels = this.dTLabelscheck.IsChecked;
                this.dtNames = this.dTNamescheck.IsChecked;
                this.dtDisplayFrom = this.dTdisplayFromcheck.IsChecked;
                this.dtDisplayTo = this.dTdisplayTocheck.IsChecked;
                this.dtMinVal = this.minvalCheck.IsChecked;
                this.dtMaxVal = this.maxvalCheck.IsChecked;
                this.dtDigBef = this.digbefCheck.IsChecked;
                this.dtDigAft = this.digafterCheck.IsChecked;
                this.dtSignMode = this.signmodeCheck.IsChecked;
                this.dtUnits = this.unitsCheck.IsChecked;
                this.atLabels = this.aTLabelscheck.IsChecked;
                this.atNames = this.aTNamescheck.IsChecked;
                this.searchOP = this.offpageCheck.IsChecked;

                // just a final check
                if (!string.IsNullOrEmpty(this.findWhatString))
                {
                    this.DoFindReplace();
                }
            }
        }

        /// <summary>
        /// Performs a Find an Replace 
        /// </summary>
        private void DoFindReplace()
        {
            if (daTaGrid.SelectedItem != null)
            {
                DesignerItem selectedItem = (DesignerItem)daTaGrid.SelectedItem;
                findAndReplace(selectedItem);
                datatagResults.Remove(selectedItem);
            }
            if (alTaGrid.SelectedItem != null)
            {
                DesignerItem selectedItem = (DesignerItem)alTaGrid.SelectedItem;
                findAndReplace(selectedItem);
                alarmtagResults.Remove(selectedItem);
            }
            if (muTaGrid.SelectedItem != null)
            {
                DesignerItem selectedItem = (DesignerItem)muTaGrid.SelectedItem;
                findAndReplace(selectedItem);
                multiTagResults.Remove(selectedItem);
            }
            if (offGrid.SelectedItem != null)
            {
                DesignerItem selectedItem = (DesignerItem)offGrid.SelectedItem;
                findAndReplace(selectedItem);
                OffpageResults.Remove(selectedItem);
            }
        }

        private void findAndReplace(DesignerItem item)
        {
            App thisApp = App.Instance;

            DrawFileInfo.ChangesMade = true;
            if (thisApp != null)
            {
                thisApp.StartWindow.ChangeStatus("");
            }

            string actualSearchText = this.GetSearchText(this.findWhatString);

            if (!string.IsNullOrEmpty(this.findWhatString))
            {
                    if (this.searchDT.GetValueOrDefault()) // if check all tags checked
                    {
                        if (item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null)
                            {
                                if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.DisplayName = System.Text.RegularExpressions.Regex.Replace(item.dt.DisplayName, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }

                                if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.dataLabel = System.Text.RegularExpressions.Regex.Replace(item.dt.dataLabel, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }

                                if (Regex.IsMatch(item.dt.dataDescription, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.dataDescription = System.Text.RegularExpressions.Regex.Replace(item.dt.dataDescription, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }

                                if (Regex.IsMatch(item.dt.OnState, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.OnState = System.Text.RegularExpressions.Regex.Replace(item.dt.OnState, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }

                                if (Regex.IsMatch(item.dt.OffState, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.OffState = System.Text.RegularExpressions.Regex.Replace(item.dt.OffState, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }

                                if (Regex.IsMatch(item.dt.Units, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.Units = System.Text.RegularExpressions.Regex.Replace(item.dt.Units, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }

                                if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.Comments = System.Text.RegularExpressions.Regex.Replace(item.Comments, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }

                                if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.ShortComments = System.Text.RegularExpressions.Regex.Replace(item.ShortComments, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtNames.GetValueOrDefault()) // if check all tags names checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtNames == true)
                            {
                                if (Regex.IsMatch(item.dt.DisplayName, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.DisplayName = System.Text.RegularExpressions.Regex.Replace(item.dt.DisplayName, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtLabels.GetValueOrDefault()) // if check all tags labels checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtLabels == true)
                            {
                                if (Regex.IsMatch(item.dt.dataLabel, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.dataLabel = System.Text.RegularExpressions.Regex.Replace(item.dt.dataLabel, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtDisplayFrom.GetValueOrDefault()) // if check all tags display from checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtDisplayFrom == true)
                            {
                                if (Regex.IsMatch(item.dt.displayFrom, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.displayFrom = System.Text.RegularExpressions.Regex.Replace(item.dt.displayFrom, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtDisplayTo.GetValueOrDefault()) // if check all tags display to checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtDisplayTo == true)
                            {
                                if (Regex.IsMatch(item.dt.displayTo, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.displayTo = System.Text.RegularExpressions.Regex.Replace(item.dt.displayTo, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtMinVal.GetValueOrDefault()) // if check all tags min val checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtMinVal == true)
                            {
                                if (Regex.IsMatch(item.dt.minValue, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.minValue = System.Text.RegularExpressions.Regex.Replace(item.dt.minValue, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtMaxVal.GetValueOrDefault()) // if check all tags max val checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtMaxVal == true)
                            {
                                if (Regex.IsMatch(item.dt.maxValue, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.maxValue = System.Text.RegularExpressions.Regex.Replace(item.dt.maxValue, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtDigBef.GetValueOrDefault()) // if check all tags temporary dps before checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtDigBef == true)
                            {
                                if (Regex.IsMatch(item.dt.digitsbeforeDP, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.digitsbeforeDP = System.Text.RegularExpressions.Regex.Replace(item.dt.digitsbeforeDP, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtDigAft.GetValueOrDefault()) // if check all tags temporary dps after checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtDigAft == true)
                            {
                                if (Regex.IsMatch(item.dt.digitsafterDP, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.digitsafterDP = System.Text.RegularExpressions.Regex.Replace(item.dt.digitsafterDP, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtSignMode.GetValueOrDefault()) // if check all tags sign mode checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtSignMode == true)
                            {
                                if (Regex.IsMatch(item.dt.signMode, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.signMode = System.Text.RegularExpressions.Regex.Replace(item.dt.signMode, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    if (this.dtUnits.GetValueOrDefault()) // if check all tags units checked
                    {
                        if (this.searchDT == false && item.itemType == "DataTagFlag")
                        {
                            if (item.dt != null && this.dtUnits == true)
                            {
                                if (Regex.IsMatch(item.dt.units, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.dt.units = System.Text.RegularExpressions.Regex.Replace(item.dt.units, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }
                    if (this.searchAT.GetValueOrDefault()) // if check all tags checked
                    {
                        if (item.itemType == "AlarmTagFlag")
                        {
                            if (item.at != null)
                            {
                                if (Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.at.DisplayName = System.Text.RegularExpressions.Regex.Replace(item.at.DisplayName, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }

                                if (Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.at.dataLabel = System.Text.RegularExpressions.Regex.Replace(item.at.dataLabel, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }

                                if (Regex.IsMatch(item.at.OnState, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.at.OnState = System.Text.RegularExpressions.Regex.Replace(item.at.OnState, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }

                                if (Regex.IsMatch(item.at.OffState, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.at.OffState = System.Text.RegularExpressions.Regex.Replace(item.at.OffState, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }

                                if (Regex.IsMatch(item.at.Units, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.at.Units = System.Text.RegularExpressions.Regex.Replace(item.at.Units, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }

                                if (Regex.IsMatch(item.Comments, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.Comments = System.Text.RegularExpressions.Regex.Replace(item.Comments, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }

                                if (Regex.IsMatch(item.ShortComments, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.ShortComments = System.Text.RegularExpressions.Regex.Replace(item.ShortComments, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }
                            }
                        }
                    }

                    if ((this.atNames.GetValueOrDefault() || this.atLabels.GetValueOrDefault()) && this.searchAT != true) // if check all tags names or labels
                    {
                        if (item.itemType == "AlarmTagFlag")
                        {
                            if (item.at != null)
                            {
                                if (this.atNames.GetValueOrDefault() && Regex.IsMatch(item.at.DisplayName, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.at.DisplayName = System.Text.RegularExpressions.Regex.Replace(item.at.DisplayName, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }

                                if (this.atLabels.GetValueOrDefault() && Regex.IsMatch(item.at.dataLabel, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.at.dataLabel = System.Text.RegularExpressions.Regex.Replace(item.at.dataLabel, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                    item.at.CompileTag();
                                }
                            }
                        }
                    }


                    if (this.searchMT.GetValueOrDefault()) // if check all tags checked
                    {
                        if (item.itemType == "MultiTagFlag")
                        {
                            if (item.MultiTag != null)
                            {
                                if (Regex.IsMatch(item.MultiTag.Name, actualSearchText, this.GetRegExOptions()))
                                {
                                    item.MultiTag.Name = System.Text.RegularExpressions.Regex.Replace(item.MultiTag.Name, actualSearchText, this.replaceWithText, this.GetRegExOptions());
                                }
                            }
                        }
                    }

                    #region offpage stuff
                    if (this.searchOP.GetValueOrDefault()) // if check off-page connectors checked
                    {
                        if (item.itemType == "OffPageConnector" && Regex.IsMatch(item.offscreenBlock.Name, actualSearchText, this.GetRegExOptions()))
                        {
                            string oldOFFpagename = item.offscreenBlock.Name;
                            string newOFFpagename = Regex.Replace(item.offscreenBlock.Name, actualSearchText, this.replaceWithText, this.GetRegExOptions());

                            item.offscreenBlock.removeItem(item);

                            if (NodestoSearch != null)
                            {
                                if (NodestoSearch.offpageconnectors.offpageconnectorNames.Contains(newOFFpagename))
                                {
                                    item.offscreenBlock = NodestoSearch.offpageconnectors.getOFFpageConnector(newOFFpagename);
                                    item.offscreenBlock.addItem(item);
                                    item.OffPageName = newOFFpagename;

                                    #region parent content replacement

                                    string strAdding = System.Windows.Markup.XamlWriter.Save(item.Content);

                                    string sAdd;
                                    if (oldOFFpagename != null && oldOFFpagename != item.OffPageName)
                                    {
                                        sAdd = strAdding.Replace("Text=\"" + EscapeXamlAttribute(oldOFFpagename) + "\"", "Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\"");
                                    }
                                    else
                                    {
                                        sAdd = strAdding.Replace("Text=\"Offpage\"", "Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\"");
                                    }

                                    object objAdd = System.Windows.Markup.XamlReader.Load(XmlReader.Create(new StringReader(sAdd)));
                                    item.Content = objAdd;

                                    #endregion
                                }
                                else
                                {
                                    item.offscreenBlock = new OffPageConnector(item, newOFFpagename, NodestoSearch.offpageconnectors);
                                    item.OffPageName = newOFFpagename;

                                    #region parent content replacement

                                    string strAdding = System.Windows.Markup.XamlWriter.Save(item.Content);

                                    string sAdd;
                                    if (oldOFFpagename != null && oldOFFpagename != item.OffPageName)
                                    {
                                        sAdd = strAdding.Replace("Text=\"" + EscapeXamlAttribute(oldOFFpagename) + "\"", "Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\"");
                                    }
                                    else
                                    {
                                        sAdd = strAdding.Replace("Text=\"Offpage\"", "Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\"");
                                    }

                                    object objAdd = System.Windows.Markup.XamlReader.Load(XmlReader.Create(new StringReader(sAdd)));
                                    item.Content = objAdd;

                                    #endregion
                                }
                            }

                            if (FSCNodestoSearch != null)
                            {
                                if (FSCNodestoSearch.OffpageConnectors.offpageconnectorNames.Contains(newOFFpagename))
                                {
                                    item.offscreenBlock = FSCNodestoSearch.OffpageConnectors.getOFFpageConnector(newOFFpagename);
                                    item.offscreenBlock.addItem(item);
                                    item.OffPageName = newOFFpagename;

                                    #region parent content replacement

                                    string strAdding = System.Windows.Markup.XamlWriter.Save(item.Content);

                                    string sAdd;
                                    if (oldOFFpagename != null && oldOFFpagename != item.OffPageName)
                                    {
                                        sAdd = strAdding.Replace("Text=\"" + EscapeXamlAttribute(oldOFFpagename) + "\"", "Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\"");
                                    }
                                    else
                                    {
                                        sAdd = strAdding.Replace("Text=\"Offpage\"", "Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\"");
                                    }

                                    object objAdd = System.Windows.Markup.XamlReader.Load(XmlReader.Create(new StringReader(sAdd)));
                                    item.Content = objAdd;

                                    #endregion
                                }
                                else
                                {
                                    item.offscreenBlock = new OffPageConnector(item, newOFFpagename, FSCNodestoSearch.OffpageConnectors);
                                    item.OffPageName = newOFFpagename;

                                    #region parent content replacement

                                    string strAdding = System.Windows.Markup.XamlWriter.Save(item.Content);

                                    string sAdd;
                                    if (oldOFFpagename != null && oldOFFpagename != item.OffPageName)
                                    {
                                        sAdd = strAdding.Replace("Text=\"" + EscapeXamlAttribute(oldOFFpagename) + "\"", "Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\"");
                                    }
                                    else
                                    {
                                        sAdd = strAdding.Replace("Text=\"Offpage\"", "Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\"");
                                    }

                                    object objAdd = System.Windows.Markup.XamlReader.Load(XmlReader.Create(new StringReader(sAdd)));
                                    item.Content = objAdd;

                                    #endregion
                                }
                            }

                            #region resize
                            Border thisItemDI = (Border)item.Content;
                            TextBlock thisItemText = (TextBlock)thisItemDI.Child;
                            thisItemText.VerticalAlignment = VerticalAlignment.Center;

                            FormattedText formattedText = new FormattedText(
                            thisItemText.Text,
                            System.Globalization.CultureInfo.CurrentCulture,
                            System.Windows.FlowDirection.LeftToRight,
                            new Typeface(thisItemText.FontFamily, thisItemText.FontStyle, thisItemText.FontWeight, thisItemText.FontStretch),
                            thisItemText.FontSize,
                            Brushes.Black);

                            Size idealSize = new Size(formattedText.Width, formattedText.Height);
                            if (formattedText.Width < 20)
                            {
                                idealSize.Width = 40;
                            }

                            int idealSnapPoints = Convert.ToInt32(idealSize.Width) / 20;
                            idealSnapPoints++;
                            idealSnapPoints++;

                            thisItemText.Width = idealSize.Width;
                            thisItemText.Height = idealSize.Height;

                            thisItemDI.Width = (20 * (idealSnapPoints)) + 5;
                            thisItemDI.Height = 25;

                            item.Width = thisItemDI.Width;
                            item.Height = thisItemDI.Height;
                            #endregion

                        }
                    #endregion
                }
            }
        }
      

        /// <summary>
        /// The replace all click event 
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the event arguments</param>
        private void btnReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ReplaceAll();
            }
            catch(Exception)
            {
                System.Windows.MessageBox.Show("An error occurred replacing all" , "Replace All Error");
            }          
        }

        private static string EscapeXamlAttribute(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Will replace all 
        /// </summary>
        private void ReplaceAll()
        {
            this.justSearch = false;
            this.replaceAll = true;
            this.findWhatString = this.findTeBo.Text;
            this.replaceWithText = this.replaceTeBo.Text;

            if (this.replaceWithText == this.replaceTeBo.Text)
            {
                this.isWildcard = this.wildcardCheck.IsChecked;
                this.isMatchCase = this.matchcaseCheck.IsChecked;
                this.isMatchWholeWord = this.wholewordCheck.IsChecked;
                this.thisPage = this.pageRB.IsChecked;
                this.thisNode = this.nodeRB.IsChecked;
                this.allNodes = this.allRB.IsChecked;
                this.selection = this.selecRB.IsChecked;
                this.searchBl = this.blockCheck.IsChecked;
                this.searchDT = this.dataTagcheck.IsChecked;
                this.searchAT = this.alarmTagcheck.IsChecked;
                this.dtLabels = this.dTLabelscheck.IsChecked;
                this.dtNames = this.dTNamescheck.IsChecked;
                this.dtDisplayFrom = this.dTdisplayFromcheck.IsChecked;
                this.dtDisplayTo = this.dTdisplayTocheck.IsChecked;
                this.dtMinVal = this.minvalCheck.IsChecked;
                this.dtMaxVal = this.maxvalCheck.IsChecked;
                this.dtDigBef = this.digbefCheck.IsChecked;
                this.dtDigAft = this.digafterCheck.IsChecked;
                this.dtSignMode = this.signmodeCheck.IsChecked;
                this.dtUnits = this.unitsCheck.IsChecked;
                this.atLabels = this.aTLabelscheck.IsChecked;
                this.atNames = this.aTNamescheck.IsChecked;
                this.searchOP = this.offpageCheck.IsChecked;

                this.DoFindReplaceAll();
            }
        }

        /// <summary>
        /// Performs a Find an Replace all 
        /// </summary>
        private void DoFindReplaceAll()
        {
            foreach (DesignerItem item in this.daTaGrid.Items)
            {
                this.findAndReplace(item);
            }
            foreach (DesignerItem item in this.alTaGrid.Items)
            {
                this.findAndReplace(item);
            }
            foreach (DesignerItem item in this.offGrid.Items)
            {
                this.findAndReplace(item);
            }
            datatagResults = new List<DesignerItem>();
            alarmtagResults = new List<DesignerItem>();
            OffpageResults = new List<DesignerItem>();
        }     

        /// <summary>
        /// Gets the correct text to find
        /// </summary>
        /// <param name="textToFind">the param</param>
        /// <returns>A string to find</returns>
        private string GetSearchText(string textToFind)
        {
            string searchText = Regex.Escape(textToFind);

            if (this.isMatchWholeWord.GetValueOrDefault())
            {
                searchText = string.Format("{0}{1}{0}", @"\b", textToFind);
            }

            if (this.isWildcard.GetValueOrDefault())
            {
                searchText = searchText.Replace(@"\*", ".*").Replace(@"\?", ".");
            }

            return searchText;
        }

        /// <summary>
        /// Gets the Options to find 
        /// </summary>
        /// <returns>the regular expressions</returns>
        private RegexOptions GetRegExOptions()
        {
            RegexOptions options = RegexOptions.None;

            if (this.isMatchCase == false)
            {
                options = options | RegexOptions.IgnoreCase;
            }

            return options;
        }

        #region highlight and clear methods and utilities
        public bool highlight(DesignerItem itemtoFind)
        {
            bool ItemFound = false;
            clearselectedHighlight();

            if (NodestoSearch != null)
            {
                foreach (int nKey in NodestoSearch.Nodes.Keys)
                {
                    foreach (int pKey in NodestoSearch.Nodes[nKey].NodePages.Keys)
                    {
                        DesignerCanvas.DesignerCanvas page = NodestoSearch.Nodes[nKey].NodePages[pKey];
                        foreach (DesignerItem item in page.Children.OfType<DesignerItem>())
                        {
                            if (item == itemtoFind)
                            {
                                // open the correct tab and page
                                App.Instance.StartWindow.OpenTab(nKey.ToString(), pKey.ToString());

                                ZoomAndPan.ZoomAndPanControl zoomCtrl = (ZoomAndPan.ZoomAndPanControl)((Border)page.Parent).Parent;

                                if (item.itemType == "Block")
                                {
                                    BlockVM blockVM = (BlockVM)item.Content;
                                    blockVM.BorderBrush = Brushes.Yellow;
                                    item.Content = blockVM;
                                }
                                if (item.itemType == "MultiTagFlag")
                                {
                                    foreach (var thing in ((Grid)item.Content).Children)
                                    {
                                        if (thing.GetType() == typeof(Border))
                                        {
                                            ((Border)thing).BorderBrush = Brushes.Yellow;
                                        }
                                    }
                                }
                                if (item.itemType == "DataTagFlag")
                                {
                                    Border thisBorder = (Border)item.Content;
                                    thisBorder.BorderBrush = Brushes.Yellow;
                                    item.Content = thisBorder;
                                }
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    Border thisBorder = (Border)item.Content;
                                    thisBorder.BorderBrush = Brushes.Yellow;
                                    item.Content = thisBorder;
                                }
                                if (item.itemType == "OffPageConnector")
                                {
                                    Border thisBorder = (Border)item.Content;
                                    thisBorder.BorderBrush = Brushes.Yellow;
                                    item.Content = thisBorder;
                                }
                                // select the document showing this page
                                foreach (CanvasDocument thisDocment in ((LayoutDocumentPane)App.Instance.StartWindow.CanvasPane).Children)
                                {
                                    if (thisDocment.NodeNumber == page.canVMod.Node && thisDocment.PageNumber == page.canVMod.Page)
                                    {
                                        thisDocment.IsSelected = true;
                                        // pan and zoom to make iten visible 
                                        double vetLeft = Math.Max(Canvas.GetLeft(item) - 200, 0);
                                        double vetRight = Math.Max(Canvas.GetLeft(item) + item.Width + 200, 300);
                                        double vetTop = Math.Max(Canvas.GetTop(item) - 200, 0);
                                        double vetBottom = Math.Max(Canvas.GetTop(item) + item.Height + 200, 300);
                                        zoomCtrl.AnimatedZoomTo(new Rect(new Point(vetLeft, vetTop), new Point(vetRight, vetBottom)));
                                    }
                                }

                                bool focus = item.Focusable;
                                item.Focus();
                            }
                        }
                    }
                }
            }

            if (FSCNodestoSearch != null)
            {
                foreach (int nKey in FSCNodestoSearch.Nodes.Keys)
                {
                    foreach (int pKey in FSCNodestoSearch.Nodes[nKey].NodePages.Keys)
                    {
                        DesignerCanvas.DesignerCanvas page = FSCNodestoSearch.Nodes[nKey].NodePages[pKey];
                        foreach (DesignerItem item in page.Children.OfType<DesignerItem>())
                        {
                            if (item == itemtoFind)
                            {
                                // open the correct tab and page
                                App.Instance.StartWindow.OpenTab(nKey.ToString(), pKey.ToString());

                                ZoomAndPan.ZoomAndPanControl zoomCtrl = (ZoomAndPan.ZoomAndPanControl)((Border)page.Parent).Parent;

                                if (item.itemType == "Block")
                                {
                                    BlockVM blockVM = (BlockVM)item.Content;
                                    blockVM.BorderBrush = Brushes.Yellow;
                                    item.Content = blockVM;
                                }
                                if (item.itemType == "MultiTagFlag")
                                {
                                    foreach (var thing in ((Grid)item.Content).Children)
                                    {
                                        if (thing.GetType() == typeof(Border))
                                        {
                                            ((Border)thing).BorderBrush = Brushes.Yellow;
                                        }
                                    }
                                }
                                if (item.itemType == "DataTagFlag")
                                {
                                    Border thisBorder = (Border)item.Content;
                                    thisBorder.BorderBrush = Brushes.Yellow;
                                    item.Content = thisBorder;
                                }
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    Border thisBorder = (Border)item.Content;
                                    thisBorder.BorderBrush = Brushes.Yellow;
                                    item.Content = thisBorder;
                                }
                                if (item.itemType == "OffPageConnector")
                                {
                                    Border thisBorder = (Border)item.Content;
                                    thisBorder.BorderBrush = Brushes.Yellow;
                                    item.Content = thisBorder;
                                }
                                // select the document showing this page
                                foreach (CanvasDocument thisDocment in ((LayoutDocumentPane)App.Instance.StartWindow.CanvasPane).Children)
                                {
                                    if (thisDocment.NodeNumber == page.canVMod.Node && thisDocment.PageNumber == page.canVMod.Page)
                                    {
                                        thisDocment.IsSelected = true;
                                        // pan and zoom to make iten visible 
                                        double vetLeft = Math.Max(Canvas.GetLeft(item) - 200, 0);
                                        double vetRight = Math.Max(Canvas.GetLeft(item) + item.Width + 200, 300);
                                        double vetTop = Math.Max(Canvas.GetTop(item) - 200, 0);
                                        double vetBottom = Math.Max(Canvas.GetTop(item) + item.Height + 200, 300);
                                        zoomCtrl.AnimatedZoomTo(new Rect(new Point(vetLeft, vetTop), new Point(vetRight, vetBottom)));
                                    }
                                }

                                bool focus = item.Focusable;
                                item.Focus();
                            }
                        }
                    }
                }
             }
            return ItemFound;
        }

        public void clearselectedHighlight()
        {
            if (NodestoSearch != null)
            {
                foreach (int nKey in NodestoSearch.Nodes.Keys)
                {
                    foreach (int pKey in NodestoSearch.Nodes[nKey].NodePages.Keys)
                    {
                        DesignerCanvas.DesignerCanvas page = NodestoSearch.Nodes[nKey].NodePages[pKey];
                        if (page != null)
                        {
                            foreach (DesignerItem item in page.Children.OfType<DesignerItem>())
                            {
                                if (item != null)
                                {
                                    if (item.itemType == "Block")
                                    {
                                        BlockVM blockVM = (BlockVM)item.Content;
                                        if (blockVM != null)
                                        {
                                            blockVM.BorderBrush = blockVM.defaultBrush;
                                            item.Content = blockVM;
                                        }
                                    }
                                    if (item.itemType == "MultiTagFlag")
                                    {
                                        foreach (var thing in ((Grid)item.Content).Children)
                                        {
                                            if (thing.GetType() == typeof(Border))
                                            {
                                                ((Border)thing).BorderBrush = Brushes.Black;
                                            }
                                        }
                                    }
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        Border thisBorder = (Border)item.Content;
                                        if (thisBorder != null && item.dt != null)
                                        {
                                            thisBorder.BorderBrush = item.dt.dataTagBrush;
                                            item.Content = thisBorder;
                                        }
                                    }
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        Border thisBorder = (Border)item.Content;
                                        if (thisBorder != null && item.at != null)
                                        {
                                            thisBorder.BorderBrush = item.at.alarmTagBrush;
                                            item.Content = thisBorder;
                                        }
                                    }
                                    if (item.itemType == "OffPageConnector")
                                    {
                                        Border thisBorder = (Border)item.Content;
                                        if (thisBorder != null && item.offscreenBlock != null)
                                        {
                                            thisBorder.BorderBrush = item.offscreenBlock.defaultBrush;
                                            item.Content = thisBorder;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (FSCNodestoSearch != null)
            {
                foreach (int nKey in FSCNodestoSearch.Nodes.Keys)
                {
                    foreach (int pKey in FSCNodestoSearch.Nodes[nKey].NodePages.Keys)
                    {
                        DesignerCanvas.DesignerCanvas page = FSCNodestoSearch.Nodes[nKey].NodePages[pKey];
                        if (page != null)
                        {
                            foreach (DesignerItem item in page.Children.OfType<DesignerItem>())
                            {
                                if (item != null)
                                {
                                    if (item.itemType == "Block")
                                    {
                                        BlockVM blockVM = (BlockVM)item.Content;
                                        if (blockVM != null)
                                        {
                                            blockVM.BorderBrush = blockVM.defaultBrush;
                                            item.Content = blockVM;
                                        }
                                    }
                                    if (item.itemType == "MultiTagFlag")
                                    {
                                        foreach (var thing in ((Grid)item.Content).Children)
                                        {
                                            if (thing.GetType() == typeof(Border))
                                            {
                                                ((Border)thing).BorderBrush = Brushes.Black;
                                            }
                                        }
                                    }
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        Border thisBorder = (Border)item.Content;
                                        if (thisBorder != null && item.dt != null)
                                        {
                                            thisBorder.BorderBrush = item.dt.dataTagBrush;
                                            item.Content = thisBorder;
                                        }
                                    }
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        Border thisBorder = (Border)item.Content;
                                        if (thisBorder != null && item.at != null)
                                        {
                                            thisBorder.BorderBrush = item.at.alarmTagBrush;
                                            item.Content = thisBorder;
                                        }
                                    }
                                    if (item.itemType == "OffPageConnector")
                                    {
                                        Border thisBorder = (Border)item.Content;
                                        if (thisBorder != null && item.offscreenBlock != null)
                                        {
                                            thisBorder.BorderBrush = item.offscreenBlock.defaultBrush;
                                            item.Content = thisBorder;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region selectedChange events
        public void selectedChangeBL(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (this.blReGrid.SelectedIndex != -1)
                {
                    this.muTaGrid.SelectedIndex = -1;
                    this.daTaGrid.SelectedIndex = -1;
                    this.alTaGrid.SelectedIndex = -1;
                    this.offGrid.SelectedIndex = -1;
                    DesignerItem selectedItem = (DesignerItem)this.blReGrid.SelectedItem;
                    highlight(selectedItem);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred selecting cells", "Selected Cells Changed Error");
            }
        }

        public void selectedChangeMT(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (this.muTaGrid.SelectedIndex != -1)
                {
                    this.daTaGrid.SelectedIndex = -1;
                    this.alTaGrid.SelectedIndex = -1;
                    this.offGrid.SelectedIndex = -1;
                    this.blReGrid.SelectedIndex = -1;
                    DesignerItem selectedItem = (DesignerItem)this.muTaGrid.SelectedItem;
                    highlight(selectedItem);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred selecting cell(s)", "Selected Cell(s) Changed Error");
            }
        }

        public void selectedChangeDT(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (this.daTaGrid.SelectedIndex != -1)
                {
                    this.muTaGrid.SelectedIndex = -1;
                    this.alTaGrid.SelectedIndex = -1;
                    this.offGrid.SelectedIndex = -1;
                    this.blReGrid.SelectedIndex = -1;
                    DesignerItem selectedItem = (DesignerItem)this.daTaGrid.SelectedItem;
                    highlight(selectedItem);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred selecting cell(s)", "Selected Cell(s) Changed Error");
            }
        }

        public void selectedChangeAT(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (this.alTaGrid.SelectedIndex != -1)
                {
                    this.muTaGrid.SelectedIndex = -1;
                    this.daTaGrid.SelectedIndex = -1;
                    this.offGrid.SelectedIndex = -1;
                    this.blReGrid.SelectedIndex = -1;
                    DesignerItem selectedItem = (DesignerItem)this.alTaGrid.SelectedItem;
                    highlight(selectedItem);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred selecting cell(s)", "Selected Cell(s) Changed Error");
            }
        }

        public void selectedChangeOFF(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                if (this.offGrid.SelectedIndex != -1)
                {
                    this.muTaGrid.SelectedIndex = -1;
                    this.daTaGrid.SelectedIndex = -1;
                    this.alTaGrid.SelectedIndex = -1;
                    this.blReGrid.SelectedIndex = -1;
                    DesignerItem selectedItem = (DesignerItem)this.offGrid.SelectedItem;
                    highlight(selectedItem);
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred selecting cell(s)", "Selected Cell(s) Changed Error");
            }
        }
        #endregion

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                clearselectedHighlight();
                base.OnClosing(e);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred closing", "Close Error");
            }
        }


        private void blReGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject source = (DependencyObject)e.OriginalSource;
                DataGridRow rowObject = GetDataGridRowObject(source);
                if (rowObject == null)
                {
                    return;
                }

                ParamsScreen form = new ParamsScreen((DesignerItem)rowObject.Item);
                form.ShowDialog();
                e.Handled = true;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred clicking", "Double Click Error");
            }
        }

        private void daTaGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject source = (DependencyObject)e.OriginalSource;
                DataGridRow rowObject = GetDataGridRowObject(source);
                if (rowObject == null)
                {
                    return;
                }

                DesignerItem selecteditem = (DesignerItem)rowObject.Item;

                if (selecteditem.dt != null)
                {
                    DesignerCanvas.DesignerCanvas thisCanvas = ((DesignerCanvas.DesignerCanvas)selecteditem.Parent);
                    List<Connector> theseconnect = new List<Connector>();
                    thisCanvas.GetConnectors(this, theseconnect);

                    foreach (var connTest in theseconnect)
                    {
                        foreach (Connection con in connTest.conVMod.ConnectionsLt)
                        {
                            if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI == selecteditem)
                            {
                                selecteditem.dt.blockInput = true;
                            }
                        }
                    }
                    bool isinput = selecteditem.dt.blockInput;
                    DataTagPage form = new DataTagPage(selecteditem.dt, isinput);
                    form.ShowDialog();
                }
                e.Handled = true;
            }
            catch (Exception)
            {
               System.Windows.MessageBox.Show("An error occurred clicking", "Double Click Error");
            }
        }

        private void alTaGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject source = (DependencyObject)e.OriginalSource;
                DataGridRow rowObject = GetDataGridRowObject(source);
                if (rowObject == null)
                {
                    return;
                }

                DesignerItem selecteditem = (DesignerItem)rowObject.Item;

                if (selecteditem.at != null)
                {
                    bool isinput = selecteditem.at.blockInput;
                    AlarmTagPage form = new AlarmTagPage(selecteditem.at, isinput);
                    form.ShowDialog();
                }
                e.Handled = true;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred clicking", "Double Click Error");
            }
        }

        private void offGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DependencyObject source = (DependencyObject)e.OriginalSource;
                DataGridRow rowObject = GetDataGridRowObject(source);
                if (rowObject == null)
                {
                    return;
                }

                OffPageScreen form = new OffPageScreen((DesignerItem)rowObject.Item);
                form.ShowDialog();
                e.Handled = true;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred clicking", "Double Click Error");
            }
        }
        /// <summary>
        /// Walk up Visual Tree till DataGridRow found.
        /// The actual "object", bound to this row is stored
        /// in the DataGridRow.Item property
        /// </summary>
        /// <param name="source">the element the walk starts from</param>
        /// <returns>the row containing the element, or null when there is none</returns>
        private DataGridRow GetDataGridRowObject(DependencyObject source)
        {
            if (source == null)
            {
                return null;
            }

            DataGridRow dataGridRowObject = new DataGridRow();
            if (source is DataGridRow)
            {
                dataGridRowObject = (DataGridRow)source;
            }
            else
            {
                DependencyObject parent = VisualTreeHelper.GetParent(source);
                dataGridRowObject = GetDataGridRowObject(parent);
            }
            return dataGridRowObject;
        }
    }
}
