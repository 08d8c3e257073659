/*
 * Runs a find-and-replace dialog over the designer items on the canvas pages held by a
 * NodeManager. It lists matches in five result grids, rewrites matched text on data tags, alarm
 * tags and off-page connectors, and highlights and zooms to the item picked in a grid. Each button
 * handler first copies its checkboxes and radio buttons into fields, and DoFind, DoFindReplace or
 * DoFindReplaceAll then read only those fields. GetSearchText and GetRegExOptions turn the find
 * text and options into the one regex used for every match and replacement. Replace acts on rows
 * the grids show, so a search has to run first to fill them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using System.Windows.Threading;
using DraveZa.ViewModel;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for FindandReplace.xaml
    /// </summary>
    public partial class FindandReplace : Window
    {
        /// <summary>
        /// Backing field for findWhatString. It holds the raw find text exactly as typed;
        /// GetSearchText escapes and converts it each time a pattern is needed, so this field never
        /// contains regex syntax of its own.
        /// </summary>
        string findstring;
        /// <summary>
        /// Backing field for replaceWithText. After an empty entry it holds either the empty
        /// string, when the user accepted deleting matches, or the word "cancel", when the user
        /// declined. Replace and ReplaceAll detect the second case by comparing the property with
        /// the text box.
        /// </summary>
        string replacestring;

        /// <summary>
        /// Matches per category, in the order blocks, multi tags, data tags, alarm tags and
        /// off-page items. Each search starts them as new empty lists, and DoFind then binds them
        /// as the ItemsSource of blReGrid, muTaGrid, daTaGrid, alTaGrid and offGrid. Every add is
        /// guarded by Contains, so a list holds an item at most once. A single item can still be in
        /// several lists, for example a data tag flag in both the data tag and off-page lists.
        /// </summary>
        List<DesignerCanvas.DesignerItem> blockResults;
        List<DesignerCanvas.DesignerItem> multiTagResults;
        List<DesignerCanvas.DesignerItem> datatagResults;
        List<DesignerCanvas.DesignerItem> alarmtagResults;
        List<DesignerCanvas.DesignerItem> OffpageResults;


        /// <summary>
        /// Nullable copies of the option checkboxes' IsChecked values, refreshed from the controls
        /// at the start of each action. The search loops compare them with == true, so a null
        /// (indeterminate) box counts as off. isMatchCase is read differently; see GetRegExOptions.
        /// </summary>
        bool? isMatchWholeWord;
        bool? isMatchCase;
        bool? isWildcard;
        /// <summary>
        /// Mode flags recorded by each entry point. Find, FindAllTags and FindAllBlocks set
        /// justSearch true and replaceAll false. Replace sets both false. ReplaceAll sets
        /// justSearch false and replaceAll true.
        /// </summary>
        bool justSearch;
        bool replaceAll;

        /// <summary>
        /// Scope radio buttons. DoFind tests them in the order thisPage, thisNode, allNodes,
        /// selection and scans only the first that is true. If none is true, no item is visited and
        /// the grids are bound to empty lists.
        /// </summary>
        bool? thisPage;
        bool? thisNode;
        bool? allNodes;
        bool? selection;

        /// <summary>
        /// Category switches. Multi tags are matched on MultiTag.Name only. Data tags and alarm
        /// tags are matched on every text field DoFind reads for that type.
        /// </summary>
        bool? searchMT;
        bool? searchDT;
        bool? searchAT;

        /// <summary>
        /// Narrow data tag options, each testing one field: display name, label or source address.
        /// They add to the same datatagResults list as searchDT, so with searchDT on they find
        /// nothing new. In findAndReplace the name and label options run only when searchDT is
        /// false.
        /// </summary>
        bool? dtNames;
        bool? dtLabels;
        bool? dtSourceAdd;

        /// <summary>
        /// Alarm tag counterparts of the narrow data tag options. DoFind tests all three under one
        /// shared type check. findAndReplace uses atNames and atLabels, and only when searchAT is
        /// not true.
        /// </summary>
        bool? atNames;
        bool? atLabels;
        bool? atSourceAdd;

        /// <summary>
        /// Turns on the block search, which reads each BlockVM's number, display name and
        /// description.
        /// </summary>
        bool? searchBl;

        /// <summary>
        /// Turns on the off-page search, which compares offscreenBlock.Name on off-page connectors
        /// and on data and alarm tag flags.
        /// </summary>
        bool? searchOP;

        /// <summary>
        /// Supplies the nodes and their pages, the currently viewed page and node, the off-page
        /// connector registry and resolveOffpages. It is set once from the constructor argument.
        /// </summary>
        NodeManager NodestoSearch;

        /// <summary>
        /// The page being viewed when the constructor ran, read from NodestoSearch only there. The
        /// This Page scope searches this captured page.
        /// </summary>
        DesignerCanvas.DesignerCanvas currentPage;

        /// <summary>
        /// Snapshot of the captured page's DesignerItem children, rebuilt at the start of each
        /// page-scope search.
        /// </summary>
        List<DesignerCanvas.DesignerItem> currentpagelist;

        /// <summary>
        /// The setter stores the value first and only then warns on null or empty, so an empty
        /// value is still kept. Find and Replace then check String.IsNullOrEmpty before searching.
        /// ReplaceAll relies on the empty-text guard inside findAndReplace instead. The message box
        /// is owned by this window, so it sits modal over the dialog rather than the main window.
        /// </summary>
        public string findWhatString {
            get { return findstring; }
            set { 
                findstring = value;
                if (String.IsNullOrEmpty(value))
                {
                    MessageBox.Show(this,"Search string is mandatory.", "No Search String", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// An empty value asks for confirmation, because replacing with nothing deletes every
        /// matched piece of text. OK stores the empty string and Cancel stores the marker "cancel".
        /// Callers compare the property with replaceTeBo.Text. After OK both are empty and the
        /// replace proceeds; after Cancel, "cancel" differs from the empty box and the action
        /// stops. A non-empty value is stored as typed and passes that comparison.
        /// </summary>
        public string replaceWithText
        {
            get { return replacestring; }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    if (MessageBox.Show(this, "Warning \"Replace\" text is Empty, \"Find\" text will be DELETED\"", "Warning! No Replace String", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        replacestring = "";
                    }
                    else
                    {
                        replacestring = "cancel";
                    }
                }
                else
                {
                    replacestring = value;
                }
            }
        }

        /// <summary>
        /// Owner and startup location are set before InitializeComponent, so the dialog opens
        /// centred on the main window. After the controls exist, node scope is preselected and the
        /// viewed page is captured. Each result grid's SelectedCellsChanged event is wired to a
        /// handler that highlights the chosen item on its canvas and clears the selections in the
        /// other grids.
        /// </summary>
        public FindandReplace(NodeManager thisnodemanager)
        {
            App app = App.Instance;
            this.Owner = app.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();
            NodestoSearch = thisnodemanager;
            nodeRB.IsChecked = true;
            currentPage = NodestoSearch.CurrentlyViewedPage;
            blReGrid.SelectedCellsChanged += selectedChangeBL;
            muTaGrid.SelectedCellsChanged += selectedChangeMT;
            daTaGrid.SelectedCellsChanged += selectedChangeDT;
            alTaGrid.SelectedCellsChanged += selectedChangeAT;
            offGrid.SelectedCellsChanged += selectedChangeOFF;
        }

        /// <summary>
        /// Builds the regex pattern from the literal find text. Regex.Escape first neutralises
        /// every metacharacter, so a dot or bracket the user types is matched literally. Whole word
        /// then wraps the pattern in \b, and wildcard mode turns the escaped \* into .* and \? into
        /// a single dot. Example with both options on: "Tag*" escapes to "Tag\*", becomes
        /// "\bTag\*\b" and ends as "\bTag.*\b". The result is not anchored, so "Tag" alone also
        /// matches inside "MyTag1".
        /// </summary>
        string GetSearchText(string textToFind)
        {
            string searchText = Regex.Escape(textToFind);
            if (isMatchWholeWord == true)
            {
                searchText = string.Format("{0}{1}{0}", @"\b", searchText);
            }

            if (isWildcard == true)
            {
                searchText = searchText.Replace(@"\*", ".*").Replace(@"\?", ".");
            }
            return searchText;
        }
        /// <summary>
        /// Ignores case only when isMatchCase is exactly false. An unchecked box gives false, but a
        /// null (indeterminate) value fails the == false test and leaves the match case-sensitive.
        /// Every IsMatch and Replace call fetches the options again, so a change to the field
        /// between calls takes effect at once.
        /// </summary>
        RegexOptions GetRegExOptions()
        {
            RegexOptions regExOptions = RegexOptions.None;
            if (isMatchCase == false)
            {
                regExOptions |= RegexOptions.IgnoreCase;
            }
            return regExOptions;
        }

        /// <summary>
        /// Click handler for the Find button; Find reads the dialog's controls itself.
        /// </summary>
        private void FindClicked(object sender, EventArgs e)
        {
            Find();
        }

        /// <summary>
        /// Public entry that runs the block preset. FindAllBlocks overwrites the dialog's controls
        /// with that preset, so afterwards the dialog shows the options that produced the listed
        /// results.
        /// </summary>
        public void FindAllBlocksClicked()
        {
            FindAllBlocks();
        }

        /// <summary>
        /// Public entry that runs the tag preset. Like the block preset, it writes its settings
        /// into the visible controls before searching.
        /// </summary>
        public void FindAllTagsClicked()
        {
            FindAllTags();
        }

        /// <summary>
        /// Preset search that lists every data tag and alarm tag on the pages of the currently
        /// viewed node. Each control is written and then copied into its field, so a later Find
        /// click starts from these settings. The find text "*" with wildcard on becomes the pattern
        /// ".*", which matches any string, including an empty one. Every data or alarm tag flag
        /// whose tag object is non-null therefore lands in the results.
        /// </summary>
        private void FindAllTags()
        {

            justSearch = true;
            replaceAll = false;
            
            // The text box and the property are set to the same value so they agree. A non-empty
            // value means the setter shows no warning.
            findTeBo.Text = "*";
            findWhatString = "*";

            wildcardCheck.IsChecked = true;
            isWildcard = wildcardCheck.IsChecked;

            matchcaseCheck.IsChecked = false;
            isMatchCase = matchcaseCheck.IsChecked;

            wholewordCheck.IsChecked = false;
            isMatchWholeWord = wholewordCheck.IsChecked;

            // Node scope: only the pages of the currently viewed node are scanned, whichever page
            // was captured at construction.
            pageRB.IsChecked = false;
            thisPage = pageRB.IsChecked;
            nodeRB.IsChecked = true;
            thisNode = nodeRB.IsChecked;
            selecRB.IsChecked = false;
            selection = selecRB.IsChecked;

            blockCheck.IsChecked = false;
            searchBl = blockCheck.IsChecked;

            dataTagcheck.IsChecked = true;
            searchDT = dataTagcheck.IsChecked;
            mtCheck.IsChecked = false;
            searchMT = mtCheck.IsChecked;
            alarmTagcheck.IsChecked = true;
            searchAT = alarmTagcheck.IsChecked;

            // The narrow field options are switched off because searchDT and searchAT already test
            // those fields. Leaving them on would only repeat checks whose adds Contains rejects.
            dTLabelscheck.IsChecked = false;
            dtLabels = dTLabelscheck.IsChecked;
            dTNamescheck.IsChecked = false;
            dtNames = dTNamescheck.IsChecked;
            dTsourceAddrcheck.IsChecked = false;
            dtSourceAdd = dTsourceAddrcheck.IsChecked;

            aTLabelscheck.IsChecked = false;
            atLabels = aTLabelscheck.IsChecked;
            aTNamescheck.IsChecked = false;
            atNames = aTNamescheck.IsChecked;
            aTsourceAddrcheck.IsChecked = false;
            atSourceAdd = aTsourceAddrcheck.IsChecked;

            offpageCheck.IsChecked = false;
            searchOP = offpageCheck.IsChecked;

            // New lists are created rather than cleared. DoFind later assigns them to ItemsSource,
            // and assigning a different list object makes each grid re-read its rows. Reassigning
            // the same List would not, since a List raises no change notifications.
            blockResults = new List<DesignerCanvas.DesignerItem>();
            multiTagResults = new List<DesignerCanvas.DesignerItem>();
            datatagResults = new List<DesignerCanvas.DesignerItem>();
            alarmtagResults = new List<DesignerCanvas.DesignerItem>();
            OffpageResults = new List<DesignerCanvas.DesignerItem>();

            // Always true here, because the find text was just set to "*". It is the same guard
            // that Find uses.
            if (!String.IsNullOrEmpty(findWhatString))
            {
                this.DoFind();
            }

        }
        /// <summary>
        /// Same preset as FindAllTags but with only the block category on. Because ".*" matches any
        /// block number, name or description, every Block item on the current node's pages is
        /// listed. All other categories and narrow options are switched off, so the other grids are
        /// rebound to empty lists.
        /// </summary>
        private void FindAllBlocks()
        {
            justSearch = true;
            replaceAll = false;
            findTeBo.Text = "*";
            findWhatString = "*";

            wildcardCheck.IsChecked = true;
            isWildcard = wildcardCheck.IsChecked;

            matchcaseCheck.IsChecked = false;
            isMatchCase = matchcaseCheck.IsChecked;

            wholewordCheck.IsChecked = false;
            isMatchWholeWord = wholewordCheck.IsChecked;

            pageRB.IsChecked = false;
            thisPage = pageRB.IsChecked;
            nodeRB.IsChecked = true;
            thisNode = nodeRB.IsChecked;
            selecRB.IsChecked = false;
            selection = selecRB.IsChecked;

            blockCheck.IsChecked = true;
            searchBl = blockCheck.IsChecked;

            dataTagcheck.IsChecked = false;
            searchDT = dataTagcheck.IsChecked;
            mtCheck.IsChecked = false;
            searchMT = mtCheck.IsChecked;
            alarmTagcheck.IsChecked = false;
            searchAT = alarmTagcheck.IsChecked;

            dTLabelscheck.IsChecked = false;
            dtLabels = dTLabelscheck.IsChecked;
            dTNamescheck.IsChecked = false;
            dtNames = dTNamescheck.IsChecked;
            dTsourceAddrcheck.IsChecked = false;
            dtSourceAdd = dTsourceAddrcheck.IsChecked;

            aTLabelscheck.IsChecked = false;
            atLabels = aTLabelscheck.IsChecked;
            aTNamescheck.IsChecked = false;
            atNames = aTNamescheck.IsChecked;
            aTsourceAddrcheck.IsChecked = false;
            atSourceAdd = aTsourceAddrcheck.IsChecked;

            offpageCheck.IsChecked = false;
            searchOP = offpageCheck.IsChecked;

            blockResults = new List<DesignerCanvas.DesignerItem>();
            multiTagResults = new List<DesignerCanvas.DesignerItem>();
            datatagResults = new List<DesignerCanvas.DesignerItem>();
            alarmtagResults = new List<DesignerCanvas.DesignerItem>();
            OffpageResults = new List<DesignerCanvas.DesignerItem>();

            if (!String.IsNullOrEmpty(findWhatString))
            {
                this.DoFind();
            }
        }

        /// <summary>
        /// User-driven search. It copies the find text and every option straight from the controls,
        /// replaces the five result lists with new ones and runs DoFind only when the text is
        /// non-empty. With an empty text the fields still get new empty lists, but the grids keep
        /// showing their previous rows, because only DoFind rebinds ItemsSource.
        /// </summary>
        private void Find()
        {
            justSearch = true;
            replaceAll = false;
            
            // Going through the property shows the missing-text warning when the box is empty.
            findWhatString = findTeBo.Text;

            isWildcard = wildcardCheck.IsChecked;
            isMatchCase = matchcaseCheck.IsChecked;
            isMatchWholeWord = wholewordCheck.IsChecked;
            thisPage = pageRB.IsChecked;
            thisNode = nodeRB.IsChecked;
            selection = selecRB.IsChecked;

            searchBl = blockCheck.IsChecked;

            searchDT = dataTagcheck.IsChecked;
            searchMT = mtCheck.IsChecked;
            searchAT = alarmTagcheck.IsChecked;

            dtLabels = dTLabelscheck.IsChecked;
            dtNames = dTNamescheck.IsChecked;
            dtSourceAdd = dTsourceAddrcheck.IsChecked;

            atLabels = aTLabelscheck.IsChecked;
            atNames = aTNamescheck.IsChecked;
            atSourceAdd = aTsourceAddrcheck.IsChecked;

            searchOP = offpageCheck.IsChecked;


            // Each search starts from empty lists, so results never carry over from a previous
            // scope or pattern.
            blockResults = new List<DesignerCanvas.DesignerItem>();
            multiTagResults = new List<DesignerCanvas.DesignerItem>();
            datatagResults = new List<DesignerCanvas.DesignerItem>();
            alarmtagResults = new List<DesignerCanvas.DesignerItem>();
            OffpageResults = new List<DesignerCanvas.DesignerItem>();

            if (!String.IsNullOrEmpty(findWhatString))
            {
                this.DoFind();
            }
        }
        /// <summary>
        /// Scans one scope and fills the result lists. The pattern is built once per call, while
        /// regex options are fetched for each test. Each designer item is tested category by
        /// category. A category only looks at items whose itemType string and tag object fit it;
        /// for example, a DataTagFlag item with a null dt is passed over by the data tag tests.
        /// After the scan, every list is bound to its grid whichever scope ran.
        /// </summary>
        private int DoFind()
        {
            string searchText = GetSearchText(findWhatString);
            int numFound = 0;
            App app = App.Instance;
            // Owner is pointed at the main window again, and NodestoSearch.resolveOffpages runs
            // before any item is read, ahead of the offscreenBlock checks below.
            this.Owner = app.MainWindow;
            NodestoSearch.resolveOffpages();
            // Page scope takes priority over every other scope. If the captured page is null,
            // nothing is scanned and the grids end up bound to empty lists.
            if (thisPage == true)
            {
                if (currentPage != null)
                {
                    // Copies the page's DesignerItem children into a list, so the matching loop
                    // walks a snapshot rather than the live Children collection. OfType skips any
                    // child that is not a DesignerItem.
                    currentpagelist = new List<DesignerCanvas.DesignerItem>();
                    foreach (DesignerCanvas.DesignerItem designerItem in currentPage.Children.OfType<DesignerCanvas.DesignerItem>())
                    {
                        currentpagelist.Add(designerItem);
                    }

                    foreach (DesignerCanvas.DesignerItem designerItem in currentpagelist)
                    {
                        // Multi tags match on their name only. An item typed MultiTagFlag with a
                        // null MultiTag is passed over rather than dereferenced.
                        if(searchMT == true)
                        {
                            if (designerItem.itemType == "MultiTagFlag" && designerItem.MultiTag != null)
                            {
                                // search for matching multitags
                                if (Regex.IsMatch(designerItem.MultiTag.Name, searchText, GetRegExOptions()))
                                {
                                    if (!multiTagResults.Contains(designerItem))
                                    {
                                        multiTagResults.Add(designerItem);
                                    }
                                }
                            }
                        }
                        // Tests thirteen text fields of a data tag flag: eleven on the tag object
                        // plus the item's Comments and ShortComments. Any single hit adds the
                        // item, and later hits find it already present. Regex.IsMatch throws
                        // ArgumentNullException on a null input, so each of these fields has to
                        // hold a string.
                        if (searchDT == true)
                        {
                            if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                            {
                                //search for matching datatag
                                if (Regex.IsMatch(designerItem.dt.DisplayName, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.dataLabel, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.dataDescription, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.sourceAddress, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.OnState, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.OffState, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.Units, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.dataFrom, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.dataTo, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.displayFrom, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.dt.displayTo, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.Comments, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.ShortComments, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                            }
                        }

                        // Narrow options run independently of searchDT. With searchDT on, they
                        // repeat fields already tested. With it off, they give a search limited to
                        // the display name, label or source address.
                        if(dtNames == true)
                        {
                            if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                            {
                                //search for matching datatag
                                if (Regex.IsMatch(designerItem.dt.DisplayName, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                            }
                        }
                        if (dtLabels == true)
                        {
                            if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                            {
                                //search for matching datatag
                                if (Regex.IsMatch(designerItem.dt.dataLabel, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                            }
                        }
                        if (dtSourceAdd == true)
                        {
                            if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                            {
                                //search for matching datatag
                                if (Regex.IsMatch(designerItem.dt.sourceAddress, searchText, GetRegExOptions()))
                                {
                                    if (!datatagResults.Contains(designerItem))
                                    {
                                        datatagResults.Add(designerItem);
                                    }

                                }
                            }
                        }

                        // Alarm tag flags are tested on eleven fields. Nine are on the alarm tag:
                        // display name, label, source address, on and off state, description,
                        // units and the two alarm event names. The other two are the item's
                        // comment fields.
                        if (searchAT == true)
                        {
                            if (designerItem.itemType == "AlarmTagFlag" && designerItem.at != null)
                            {
                                //search for matching alarmtags
                                if (Regex.IsMatch(designerItem.at.DisplayName, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.at.dataLabel, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.at.sourceAddress, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.at.OnState, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.at.OffState, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.at.dataDescription, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.at.Units, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.at.Alarm1EventName, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.at.Alarm2EventName, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.Comments, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                                if (Regex.IsMatch(designerItem.ShortComments, searchText, GetRegExOptions()))
                                {
                                    if (!alarmtagResults.Contains(designerItem))
                                    {
                                        alarmtagResults.Add(designerItem);
                                    }

                                }
                            }
                        }
                        // Unlike the data tag options, the three alarm options share one outer
                        // check, so the item's type is tested once when any of them is on.
                        if (atNames == true || atLabels == true || atSourceAdd == true)
                        {
                            if (designerItem.itemType == "AlarmTagFlag" && designerItem.at != null)
                            {
                                //search for matching alarmtag
                                if (atNames == true)
                                {
                                    if (Regex.IsMatch(designerItem.at.DisplayName, searchText, GetRegExOptions()))
                                    {
                                        if (!alarmtagResults.Contains(designerItem))
                                        {
                                            alarmtagResults.Add(designerItem);
                                        }

                                    }
                                }
                                if (atLabels == true)
                                {
                                    if (Regex.IsMatch(designerItem.at.dataLabel, searchText, GetRegExOptions()))
                                    {
                                        if (!alarmtagResults.Contains(designerItem))
                                        {
                                            alarmtagResults.Add(designerItem);
                                        }

                                    }
                                }
                                if (atSourceAdd == true)
                                {
                                    if (Regex.IsMatch(designerItem.at.sourceAddress, searchText, GetRegExOptions()))
                                    {
                                        if (!alarmtagResults.Contains(designerItem))
                                        {
                                            alarmtagResults.Add(designerItem);
                                        }

                                    }
                                }
                            }
                        }
                        // Only items typed Block are checked, and their Content is cast to
                        // BlockVM, which throws InvalidCastException if a Block item holds other
                        // content. blockNumber is matched through ToString, so a find text of "12"
                        // also lists block 112 unless whole word is on.
                        if (searchBl == true)
                        {
                        // search block
                            if(designerItem.itemType == "Block")
                            {
                                BlockVM block = (BlockVM)designerItem.Content;
                                
                                // block Number
                                if (Regex.IsMatch(block.blockNumber.ToString(), searchText, GetRegExOptions()))
                                {
                                    if (!(blockResults.Contains(designerItem)))
                                    {
                                        blockResults.Add(designerItem);
                                    }
                                }
                                // block name
                                if (Regex.IsMatch(block.DisplayName, searchText, GetRegExOptions()))
                                {
                                    if (!(blockResults.Contains(designerItem)))
                                    {
                                        blockResults.Add(designerItem);
                                    }
                                }
                                // block description
                                if (Regex.IsMatch(block.Description, searchText, GetRegExOptions()))
                                {
                                    if (!(blockResults.Contains(designerItem)))
                                    {
                                        blockResults.Add(designerItem);
                                    }
                                }
                                // block DisplayName
                                if (Regex.IsMatch(block.DisplayName, searchText, GetRegExOptions()))
                                {
                                    if (!(blockResults.Contains(designerItem)))
                                    {
                                        blockResults.Add(designerItem);
                                    }
                                }
                                
                            }
                        }
                        // Off-page matches come from the connector object an item points to, not
                        // from the item's own fields. Off-page connectors and tag flags linked to
                        // a connector with a matching Name are all listed; items with a null
                        // offscreenBlock are skipped.
                        if (searchOP == true)
                        {
                            // search Off_page
                            if (designerItem.itemType == "OffPageConnector" || designerItem.itemType == "DataTagFlag" || designerItem.itemType == "AlarmTagFlag")
                            {
                                if (designerItem.offscreenBlock != null)
                                {
                                    if (Regex.IsMatch(designerItem.offscreenBlock.Name, searchText, GetRegExOptions()))
                                    {
                                        if(!(OffpageResults.Contains(designerItem)))
                                        {
                                            OffpageResults.Add(designerItem);
                                        }
                                        
                                    }
                                }
                            }
                        }


                    }
                }
            }
            else
            {
                // Node scope walks every page of the currently viewed node, in the key order of
                // its NodePages dictionary. A null current node searches nothing. The per-item
                // tests match those of the page scope.
                if (thisNode == true) 
                {
                    Node thisnode = NodestoSearch.CurrentlyviewedNode;
                    if (thisnode != null)
                    {
                        foreach (int canpage in thisnode.NodePages.Keys)
                        {
                            // Iterates each page's live Children directly, unlike the page scope,
                            // which copies first. The body only reads items and adds to the result
                            // lists.
                            foreach (DesignerCanvas.DesignerItem designerItem in (thisnode.NodePages[canpage].Children.OfType<DesignerCanvas.DesignerItem>()))
                            {

                                if (searchMT == true)
                                {
                                    if (designerItem.itemType == "MultiTagFlag" && designerItem.MultiTag != null)
                                    {
                                        // search for matching multitags
                                        if (Regex.IsMatch(designerItem.MultiTag.Name, searchText, GetRegExOptions()))
                                        {
                                            if (!multiTagResults.Contains(designerItem))
                                            {
                                                multiTagResults.Add(designerItem);
                                            }
                                        }
                                    }
                                }
                                // Example: with find text "FLOW" and match case and whole word
                                // off, a data tag whose description is "Low flow alarm" matches
                                // through IgnoreCase. It is listed once, even if its label also
                                // contains "Flow".
                                if (searchDT == true)
                                {
                                    if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                    {
                                        //search for matching datatag
                                        if (Regex.IsMatch(designerItem.dt.DisplayName, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.dataLabel, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.dataDescription, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.sourceAddress, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.OnState, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.OffState, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.Units, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.dataFrom, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.dataTo, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.displayFrom, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.dt.displayTo, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.Comments, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.ShortComments, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                    }
                                }

                                if (dtNames == true)
                                {
                                    if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                    {
                                        //search for matching datatag
                                        if (Regex.IsMatch(designerItem.dt.DisplayName, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }
                                        }
                                    }
                                }
                                if (dtLabels == true)
                                {
                                    if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                    {
                                        //search for matching datatag
                                        if (Regex.IsMatch(designerItem.dt.dataLabel, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                    }
                                }
                                if (dtSourceAdd == true)
                                {
                                    if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                    {
                                        //search for matching datatag
                                        if (Regex.IsMatch(designerItem.dt.sourceAddress, searchText, GetRegExOptions()))
                                        {
                                            if (!datatagResults.Contains(designerItem))
                                            {
                                                datatagResults.Add(designerItem);
                                            }

                                        }
                                    }
                                }

                                // Example: with whole word on, "HI" becomes \bHI\b. An alarm event
                                // name "HI HI" then matches, while "HIGH" does not, because G
                                // continues the word after HI.
                                if (searchAT == true)
                                {
                                    if (designerItem.itemType == "AlarmTagFlag" && designerItem.at != null)
                                    {
                                        //search for matching alarmtags
                                        if (Regex.IsMatch(designerItem.at.DisplayName, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.at.dataLabel, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.at.sourceAddress, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.at.OnState, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.at.OffState, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.at.dataDescription, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.at.Units, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.at.Alarm1EventName, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.at.Alarm2EventName, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.Comments, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                        if (Regex.IsMatch(designerItem.ShortComments, searchText, GetRegExOptions()))
                                        {
                                            if (!alarmtagResults.Contains(designerItem))
                                            {
                                                alarmtagResults.Add(designerItem);
                                            }

                                        }
                                    }
                                }
                                if (atNames == true || atLabels == true || atSourceAdd == true)
                                {
                                    if (designerItem.itemType == "AlarmTagFlag" && designerItem.at != null)
                                    {
                                        //search for matching alarmtag
                                        if (atNames == true)
                                        {
                                            if (Regex.IsMatch(designerItem.at.DisplayName, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                        }
                                        if (atLabels == true)
                                        {
                                            if (Regex.IsMatch(designerItem.at.dataLabel, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                        }
                                        if (atSourceAdd == true)
                                        {
                                            if (Regex.IsMatch(designerItem.at.sourceAddress, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                        }
                                    }
                                }
                                // Wildcard "*" alone becomes ".*", which matches the first field
                                // tested here, so every Block item on the node is listed.
                                // FindAllBlocks depends on this.
                                if (searchBl == true)
                                {
                                    // search block
                                    if (designerItem.itemType == "Block")
                                    {
                                        BlockVM block = (BlockVM)designerItem.Content;
                                        
                                        // block Number
                                        if (Regex.IsMatch(block.blockNumber.ToString(), searchText, GetRegExOptions()))
                                        {
                                            if (!(blockResults.Contains(designerItem)))
                                            {
                                                blockResults.Add(designerItem);
                                            }
                                        }
                                        // block name
                                        if (Regex.IsMatch(block.DisplayName, searchText, GetRegExOptions()))
                                        {
                                            if (!(blockResults.Contains(designerItem)))
                                            {
                                                blockResults.Add(designerItem);
                                            }
                                        }
                                        // block description
                                        if (Regex.IsMatch(block.Description, searchText, GetRegExOptions()))
                                        {
                                            if (!(blockResults.Contains(designerItem)))
                                            {
                                                blockResults.Add(designerItem);
                                            }
                                        }
                                        // block DisplayName
                                        if (Regex.IsMatch(block.DisplayName, searchText, GetRegExOptions()))
                                        {
                                            if (!(blockResults.Contains(designerItem)))
                                            {
                                                blockResults.Add(designerItem);
                                            }
                                        }
                                        
                                    }
                                }
                                // Example: find text "OP1" lists items linked to connectors named
                                // OP1 and also OP10, unless whole word turns the pattern into
                                // \bOP1\b.
                                if (searchOP == true)
                                {
                                    // search Off_page
                                    if (designerItem.itemType == "OffPageConnector" || designerItem.itemType == "DataTagFlag" || designerItem.itemType == "AlarmTagFlag")
                                    {
                                        if (designerItem.offscreenBlock != null)
                                        {
                                            if (Regex.IsMatch(designerItem.offscreenBlock.Name, searchText, GetRegExOptions()))
                                            {
                                                if (!(OffpageResults.Contains(designerItem)))
                                                {
                                                    OffpageResults.Add(designerItem);
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // All-nodes scope walks every node in NodestoSearch.Nodes and every page of
                    // each, in dictionary key order. It applies the same per-item tests as the
                    // other scopes.
                    if (allNodes == true)
                    {
                        foreach (int thisnode in NodestoSearch.Nodes.Keys)
                        {
                            foreach (int thiscan in NodestoSearch.Nodes[thisnode].NodePages.Keys)
                            {
                                // Each Contains call on a List is a linear scan, so every
                                // duplicate check costs time in proportion to the matches already
                                // collected in that list.
                                foreach (DesignerCanvas.DesignerItem designerItem in NodestoSearch.Nodes[thisnode].NodePages[thiscan].Children.OfType<DesignerCanvas.DesignerItem>())
                                {
                                    // Multi tag items are listed only when searchMT is on.
                                    // FindAllTags and FindAllBlocks both switch it off.
                                    if (searchMT == true)
                                    {
                                        if (designerItem.itemType == "MultiTagFlag" && designerItem.MultiTag != null)
                                        {
                                            // search for matching multitags
                                            if (Regex.IsMatch(designerItem.MultiTag.Name, searchText, GetRegExOptions()))
                                            {
                                                if (!multiTagResults.Contains(designerItem))
                                                {
                                                    multiTagResults.Add(designerItem);
                                                }
                                            }
                                        }
                                    }
                                    if (searchDT == true)
                                    {
                                        if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                        {
                                            //search for matching datatag
                                            if (Regex.IsMatch(designerItem.dt.DisplayName, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.dataLabel, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.dataDescription, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.sourceAddress, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.OnState, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.OffState, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.Units, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.dataFrom, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.dataTo, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.displayFrom, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.dt.displayTo, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.Comments, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.ShortComments, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                        }
                                    }

                                    // dtNames alone with find text "FT" lists data tags whose
                                    // display name contains FT, whatever their other fields hold.
                                    if (dtNames == true)
                                    {
                                        if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                        {
                                            //search for matching datatag
                                            if (Regex.IsMatch(designerItem.dt.DisplayName, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }

                                        }
                                    }
                                    if (dtLabels == true)
                                    {
                                        if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                        {
                                            //search for matching datatag
                                            if (Regex.IsMatch(designerItem.dt.dataLabel, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                        }
                                    }
                                    if (dtSourceAdd == true)
                                    {
                                        if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                        {
                                            //search for matching datatag
                                            if (Regex.IsMatch(designerItem.dt.sourceAddress, searchText, GetRegExOptions()))
                                            {
                                                if (!datatagResults.Contains(designerItem))
                                                {
                                                    datatagResults.Add(designerItem);
                                                }

                                            }
                                        }
                                    }

                                    if (searchAT == true)
                                    {
                                        if (designerItem.itemType == "AlarmTagFlag" && designerItem.at != null)
                                        {
                                            //search for matching alarmtags
                                            if (Regex.IsMatch(designerItem.at.DisplayName, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.at.dataLabel, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.at.sourceAddress, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.at.OnState, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.at.OffState, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.at.dataDescription, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.at.Units, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.at.Alarm1EventName, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.at.Alarm2EventName, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.Comments, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                            if (Regex.IsMatch(designerItem.ShortComments, searchText, GetRegExOptions()))
                                            {
                                                if (!alarmtagResults.Contains(designerItem))
                                                {
                                                    alarmtagResults.Add(designerItem);
                                                }

                                            }
                                        }
                                    }
                                    if (atNames == true || atLabels == true || atSourceAdd == true)
                                    {
                                        if (designerItem.itemType == "AlarmTagFlag" && designerItem.at != null)
                                        {
                                            //search for matching alarmtag
                                            if (atNames == true)
                                            {
                                                if (Regex.IsMatch(designerItem.at.DisplayName, searchText, GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(designerItem))
                                                    {
                                                        alarmtagResults.Add(designerItem);
                                                    }

                                                }
                                            }
                                            if (atLabels == true)
                                            {
                                                if (Regex.IsMatch(designerItem.at.dataLabel, searchText, GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(designerItem))
                                                    {
                                                        alarmtagResults.Add(designerItem);
                                                    }

                                                }
                                            }
                                            if (atSourceAdd == true)
                                            {
                                                if (Regex.IsMatch(designerItem.at.sourceAddress, searchText, GetRegExOptions()))
                                                {
                                                    if (!alarmtagResults.Contains(designerItem))
                                                    {
                                                        alarmtagResults.Add(designerItem);
                                                    }

                                                }
                                            }
                                        }
                                    }
                                    // Example: with wildcard on, "1?" becomes "1.". Block numbers
                                    // 10 to 19 match, and so do 110 and 215, because the pattern
                                    // can match anywhere inside the text.
                                    if (searchBl == true)
                                    {
                                        // search block
                                        if (designerItem.itemType == "Block")
                                        {
                                            BlockVM block = (BlockVM)designerItem.Content;
                                            
                                            // block Number
                                            if (Regex.IsMatch(block.blockNumber.ToString(), searchText, GetRegExOptions()))
                                            {
                                                if (!(blockResults.Contains(designerItem)))
                                                {
                                                    blockResults.Add(designerItem);
                                                }
                                            }
                                            // block name
                                            if (Regex.IsMatch(block.DisplayName, searchText, GetRegExOptions()))
                                            {
                                                if (!(blockResults.Contains(designerItem)))
                                                {
                                                    blockResults.Add(designerItem);
                                                }
                                            }
                                            // block description
                                            if (Regex.IsMatch(block.Description, searchText, GetRegExOptions()))
                                            {
                                                if (!(blockResults.Contains(designerItem)))
                                                {
                                                    blockResults.Add(designerItem);
                                                }
                                            }
                                            // block DisplayName
                                            if (Regex.IsMatch(block.DisplayName, searchText, GetRegExOptions()))
                                            {
                                                if (!(blockResults.Contains(designerItem)))
                                                {
                                                    blockResults.Add(designerItem);
                                                }
                                            }
                                            
                                        }
                                    }
                                    // A data tag flag linked to a connector can appear both here
                                    // and in the data tag list, because the two lists are filled
                                    // independently.
                                    if (searchOP == true)
                                    {
                                        // search Off_page
                                        if (designerItem.itemType == "OffPageConnector" || designerItem.itemType == "DataTagFlag" || designerItem.itemType == "AlarmTagFlag")
                                        {
                                            if (designerItem.offscreenBlock != null)
                                            {
                                                if (Regex.IsMatch(designerItem.offscreenBlock.Name, searchText, GetRegExOptions()))
                                                {
                                                    if (!(OffpageResults.Contains(designerItem)))
                                                    {
                                                        OffpageResults.Add(designerItem);
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Selection scope visits every page of every node and keeps only items
                        // whose IsSelected is true. Selected items on pages that are not on screen
                        // are searched too.
                        if (selection == true)
                        {
                            foreach (int thisnode in NodestoSearch.Nodes.Keys)
                            {
                                foreach (int thiscan in NodestoSearch.Nodes[thisnode].NodePages.Keys)
                                {
                                    foreach (DesignerCanvas.DesignerItem designerItem in NodestoSearch.Nodes[thisnode].NodePages[thiscan].Children.OfType<DesignerCanvas.DesignerItem>())
                                    {
                                        // The IsSelected test wraps all category checks, so
                                        // unselected items are never matched in this scope.
                                        if (designerItem.IsSelected)
                                        {
                                            if (searchMT == true)
                                            {
                                                if (designerItem.itemType == "MultiTagFlag" && designerItem.MultiTag != null)
                                                {
                                                    // search for matching multitags
                                                    if (Regex.IsMatch(designerItem.MultiTag.Name, searchText, GetRegExOptions()))
                                                    {
                                                        if (!multiTagResults.Contains(designerItem))
                                                        {
                                                            multiTagResults.Add(designerItem);
                                                        }
                                                    }
                                                }
                                            }
                                            // Example: with match case on and find text "Run", an
                                            // OnState of "RUN" does not match, while "Running"
                                            // does.
                                            if (searchDT == true)
                                            {
                                                if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                                {
                                                    //search for matching datatag
                                                    if (Regex.IsMatch(designerItem.dt.DisplayName, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.dataLabel, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.dataDescription, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.sourceAddress, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.OnState, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.OffState, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.Units, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.dataFrom, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.dataTo, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.displayFrom, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.dt.displayTo, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.Comments, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.ShortComments, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                }
                                            }

                                            if (dtNames == true)
                                            {
                                                if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                                {
                                                    //search for matching datatag
                                                    if (Regex.IsMatch(designerItem.dt.DisplayName, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }

                                                }
                                            }
                                            if (dtLabels == true)
                                            {
                                                if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                                {
                                                    //search for matching datatag
                                                    if (Regex.IsMatch(designerItem.dt.dataLabel, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                }
                                            }
                                            if (dtSourceAdd == true)
                                            {
                                                if (designerItem.itemType == "DataTagFlag" && designerItem.dt != null)
                                                {
                                                    //search for matching datatag
                                                    if (Regex.IsMatch(designerItem.dt.sourceAddress, searchText, GetRegExOptions()))
                                                    {
                                                        if (!datatagResults.Contains(designerItem))
                                                        {
                                                            datatagResults.Add(designerItem);
                                                        }

                                                    }
                                                }
                                            }

                                            // Alarm tag flags whose at is null are passed over
                                            // before any of their fields is read.
                                            if (searchAT == true)
                                            {
                                                if (designerItem.itemType == "AlarmTagFlag" && designerItem.at != null)
                                                {
                                                    //search for matching alarmtags
                                                    if (Regex.IsMatch(designerItem.at.DisplayName, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.at.dataLabel, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.at.sourceAddress, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.at.OnState, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.at.OffState, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.at.dataDescription, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.at.Units, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.at.Alarm1EventName, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.at.Alarm2EventName, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.Comments, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                    if (Regex.IsMatch(designerItem.ShortComments, searchText, GetRegExOptions()))
                                                    {
                                                        if (!alarmtagResults.Contains(designerItem))
                                                        {
                                                            alarmtagResults.Add(designerItem);
                                                        }

                                                    }
                                                }
                                            }
                                            if (atNames == true || atLabels == true || atSourceAdd == true)
                                            {
                                                if (designerItem.itemType == "AlarmTagFlag" && designerItem.at != null)
                                                {
                                                    //search for matching alarmtag
                                                    if (atNames == true)
                                                    {
                                                        if (Regex.IsMatch(designerItem.at.DisplayName, searchText, GetRegExOptions()))
                                                        {
                                                            if (!alarmtagResults.Contains(designerItem))
                                                            {
                                                                alarmtagResults.Add(designerItem);
                                                            }

                                                        }
                                                    }
                                                    if (atLabels == true)
                                                    {
                                                        if (Regex.IsMatch(designerItem.at.dataLabel, searchText, GetRegExOptions()))
                                                        {
                                                            if (!alarmtagResults.Contains(designerItem))
                                                            {
                                                                alarmtagResults.Add(designerItem);
                                                            }

                                                        }
                                                    }
                                                    if (atSourceAdd == true)
                                                    {
                                                        if (Regex.IsMatch(designerItem.at.sourceAddress, searchText, GetRegExOptions()))
                                                        {
                                                            if (!alarmtagResults.Contains(designerItem))
                                                            {
                                                                alarmtagResults.Add(designerItem);
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                            // Example: with whole word on, "7" becomes \b7\b,
                                            // which matches block 7 but not 17 or 70.
                                            if (searchBl == true)
                                            {
                                                // search block
                                                if (designerItem.itemType == "Block")
                                                {
                                                    BlockVM block = (BlockVM)designerItem.Content;
                                                    
                                                    // block Number
                                                    if (Regex.IsMatch(block.blockNumber.ToString(), searchText, GetRegExOptions()))
                                                    {
                                                        if (!(blockResults.Contains(designerItem)))
                                                        {
                                                            blockResults.Add(designerItem);
                                                        }
                                                    }
                                                    // block name
                                                    if (Regex.IsMatch(block.DisplayName, searchText, GetRegExOptions()))
                                                    {
                                                        if (!(blockResults.Contains(designerItem)))
                                                        {
                                                            blockResults.Add(designerItem);
                                                        }
                                                    }
                                                    // block description
                                                    if (Regex.IsMatch(block.Description, searchText, GetRegExOptions()))
                                                    {
                                                        if (!(blockResults.Contains(designerItem)))
                                                        {
                                                            blockResults.Add(designerItem);
                                                        }
                                                    }
                                                    // block DisplayName
                                                    if (Regex.IsMatch(block.DisplayName, searchText, GetRegExOptions()))
                                                    {
                                                        if (!(blockResults.Contains(designerItem)))
                                                        {
                                                            blockResults.Add(designerItem);
                                                        }
                                                    }
                                                    
                                                }
                                            }
                                            // Only the connector's Name is compared here; the
                                            // item's own OffPageName is not read.
                                            if (searchOP == true)
                                            {
                                                // search Off_page
                                                if (designerItem.itemType == "OffPageConnector" || designerItem.itemType == "DataTagFlag" || designerItem.itemType == "AlarmTagFlag")
                                                {
                                                    if (designerItem.offscreenBlock != null)
                                                    {
                                                        if (Regex.IsMatch(designerItem.offscreenBlock.Name, searchText, GetRegExOptions()))
                                                        {
                                                            if (!(OffpageResults.Contains(designerItem)))
                                                            {
                                                                OffpageResults.Add(designerItem);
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
                }
            }

            // Binding happens after the scan whatever the scope, so an empty or skipped scan still
            // shows empty grids. An expander is opened when its list has items and left as it was
            // otherwise. Each grid's Parent must be an Expander, or the cast throws
            // InvalidCastException.
            blReGrid.ItemsSource = blockResults;
            if (blockResults.Count > 0)
            {
                ((Expander)blReGrid.Parent).IsExpanded = true;
            }
            muTaGrid.ItemsSource = multiTagResults;
            if (multiTagResults.Count > 0)
            {
                ((Expander)muTaGrid.Parent).IsExpanded = true;
            }
            daTaGrid.ItemsSource = datatagResults;
            if (datatagResults.Count > 0)
            {
                ((Expander)daTaGrid.Parent).IsExpanded = true;
            }
            alTaGrid.ItemsSource = alarmtagResults;
            if (alarmtagResults.Count > 0)
            {
                ((Expander)alTaGrid.Parent).IsExpanded = true;
            }
            offGrid.ItemsSource = OffpageResults;
            if (OffpageResults.Count > 0)
            {
                ((Expander)offGrid.Parent).IsExpanded = true;
            }

            return numFound;
        }
        /// <summary>
        /// Click handler for the Replace button.
        /// </summary>
        private void btnReplace_Click(object sender, EventArgs e)
        {
            Replace();
        }

        /// <summary>
        /// Replaces text in the one item selected in a result grid. The find text goes through its
        /// property, which warns when empty, and the replace text through its confirmation. If the
        /// user cancelled, the property holds "cancel", differs from the empty text box, and
        /// nothing else runs. Otherwise the option fields are refreshed from the controls, and
        /// DoFindReplace runs when the find text is non-empty.
        /// </summary>
        private void Replace()
        {
            justSearch = false;
            replaceAll = false;

            findWhatString = findTeBo.Text;
            replaceWithText = replaceTeBo.Text;

            // Examples: an empty box with OK gives "" == "" and continues. An empty box with
            // Cancel gives "cancel" != "" and stops. A typed "abc" gives "abc" == "abc" and
            // continues.
            if(replaceWithText == replaceTeBo.Text)
            {
                isWildcard = wildcardCheck.IsChecked;
                isMatchCase = matchcaseCheck.IsChecked;
                isMatchWholeWord = wholewordCheck.IsChecked;
                thisPage = pageRB.IsChecked;
                thisNode = nodeRB.IsChecked;
                selection = selecRB.IsChecked;

                searchBl = blockCheck.IsChecked;

                searchDT = dataTagcheck.IsChecked;
                searchMT = mtCheck.IsChecked;
                searchAT = alarmTagcheck.IsChecked;

                // dtSourceAdd and atSourceAdd are not refreshed on this path, and findAndReplace
                // does not read them.
                dtLabels = dTLabelscheck.IsChecked;
                dtNames = dTNamescheck.IsChecked;

                atLabels = aTLabelscheck.IsChecked;
                atNames = aTNamescheck.IsChecked;

                searchOP = offpageCheck.IsChecked;

                if (!String.IsNullOrEmpty(findWhatString))
                {
                    this.DoFindReplace();
                }
            }
        }

        /// <summary>
        /// Applies findAndReplace to the selected row of the data tag, alarm tag and off-page
        /// grids, then removes that item from its result list. The selection handlers clear the
        /// other grids whenever one gets a row. After a user click, at most one of these grids
        /// therefore has a selection. Selections in the block and multi tag grids are not acted on
        /// here.
        /// </summary>
        private void DoFindReplace()
        {
            // SelectedItem is the bound DesignerItem itself, because each grid's ItemsSource is a
            // list of DesignerItems.
            if (daTaGrid.SelectedItem != null)
            {
                DesignerCanvas.DesignerItem item = (DesignerCanvas.DesignerItem)daTaGrid.SelectedItem;

                // search and replace in datatag
                findAndReplace(item);
                datatagResults.Remove(item);

            }
            if (alTaGrid.SelectedItem != null)
            {
                DesignerCanvas.DesignerItem item = (DesignerCanvas.DesignerItem)alTaGrid.SelectedItem;

                // search and replace in alarmtag
                findAndReplace(item);
                alarmtagResults.Remove(item);

            }
            if (offGrid.SelectedItem != null)
            {
                DesignerCanvas.DesignerItem item = (DesignerCanvas.DesignerItem)offGrid.SelectedItem;

                // search and replace in off_page
                findAndReplace(item);
                OffpageResults.Remove(item);
            }

        }

        /// <summary>
        /// Rewrites the matching text of one item in place. The project is marked changed, and
        /// changeStatus is called with an empty string, before anything is tested, so both happen
        /// even when nothing matches. Each field is tested with IsMatch and rewritten only on a
        /// hit. Regex.Replace then replaces every occurrence in it, not just the first. The replace
        /// text is a .NET substitution string, so $1 in it refers to a group and $$ gives a literal
        /// dollar sign.
        /// </summary>
        private void findAndReplace(DesignerCanvas.DesignerItem item)
        {
            App app = App.Instance;
            DrawFileInfo.ChangesMade = true;
            if (app != null)
            {
                app.StartWindow.changeStatus("");
            }
            string searchText = GetSearchText(findWhatString);

            // An empty find text changes nothing. ReplaceAll
            // reaches here without its own empty-text check.
            if (!(String.IsNullOrEmpty(findWhatString)))
            {
                // A full data tag search rewrites eight fields: display name, label, description,
                // on and off state, units and both comment fields. DoFind also searches the source
                // address and the from/to fields, but they are not rewritten here. An item found
                // only through one of those fields keeps its text.
                if (searchDT == true)
                {
                    if (item.itemType == "DataTagFlag" && item.dt != null)
                    {
                        if (Regex.IsMatch(item.dt.DisplayName, searchText, GetRegExOptions()))
                        {
                            // Example: find text "PMP" with replacement "PUMP", whole word and
                            // wildcard off, turns display name "PMP-1 PMP-2" into "PUMP-1 PUMP-2".
                            string newstring = Regex.Replace(item.dt.DisplayName, searchText, replaceWithText, GetRegExOptions());
                            item.dt.DisplayName = newstring;
                        }
                        if (Regex.IsMatch(item.dt.dataLabel, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.dt.dataLabel, searchText, replaceWithText, GetRegExOptions());
                            item.dt.dataLabel = newstring;
                        }
                        if (Regex.IsMatch(item.dt.dataDescription, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.dt.dataDescription, searchText, replaceWithText, GetRegExOptions());
                            item.dt.dataDescription = newstring;
                        }
                        if (Regex.IsMatch(item.dt.OnState, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.dt.OnState, searchText, replaceWithText, GetRegExOptions());
                            item.dt.OnState = newstring;
                        }
                        if (Regex.IsMatch(item.dt.OffState, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.dt.OffState, searchText, replaceWithText, GetRegExOptions());
                            item.dt.OffState = newstring;
                        }
                        if (Regex.IsMatch(item.dt.Units, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.dt.Units, searchText, replaceWithText, GetRegExOptions());
                            item.dt.Units = newstring;
                        }
                        if (Regex.IsMatch(item.Comments, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.Comments, searchText, replaceWithText, GetRegExOptions());
                            item.Comments = newstring;
                        }
                        if (Regex.IsMatch(item.ShortComments, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.ShortComments, searchText, replaceWithText, GetRegExOptions());
                            item.ShortComments = newstring;
                        }
                    }
                }
                // The name and label options run only when searchDT is false, so a field is not
                // rewritten twice in one call. A second pass would apply the replacement again:
                // replacing "A" with "AA" would turn "A" into "AA" and then "AAAA". A null
                // searchDT also skips them, since null == false is false.
                if (dtNames == true)
                {
                    if (searchDT == false)
                    {
                        if (item.itemType == "DataTagFlag" && item.dt != null)
                        {
                            if (dtNames == true)
                            {
                                //search for matching datatag
                                if (Regex.IsMatch(item.dt.DisplayName, searchText, GetRegExOptions()))
                                {
                                    string newstring = Regex.Replace(item.dt.DisplayName, searchText, replaceWithText, GetRegExOptions());
                                    item.dt.DisplayName = newstring;
                                }
                            }
                        }
                    }
                }
                if (dtLabels == true)
                {
                    if (searchDT == false)
                    {
                        if (item.itemType == "DataTagFlag" && item.dt != null)
                        {
                            if (dtLabels == true)
                            {
                                //search for matching datatag
                                if (Regex.IsMatch(item.dt.dataLabel, searchText, GetRegExOptions()))
                                {
                                    string newstring = Regex.Replace(item.dt.dataLabel, searchText, replaceWithText, GetRegExOptions());
                                    item.dt.dataLabel = newstring;
                                }

                            }
                        }
                    }
                }


                // Alarm tag rewrites cover seven fields and call CompileTag after each changed
                // field. The tag is therefore compiled once per matching field, up to seven times
                // per call.
                if (searchAT == true)
                {
                    if (item.itemType == "AlarmTagFlag" && item.at != null)
                    {
                        //search for matching alarmtags
                        if (Regex.IsMatch(item.at.DisplayName, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.at.DisplayName, searchText, replaceWithText, GetRegExOptions());
                            item.at.DisplayName = newstring;
                            item.at.CompileTag();
                        }
                        if (Regex.IsMatch(item.at.dataLabel, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.at.dataLabel, searchText, replaceWithText, GetRegExOptions());
                            item.at.dataLabel = newstring;
                            item.at.CompileTag();
                        }
                        if (Regex.IsMatch(item.at.OnState, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.at.OnState, searchText, replaceWithText, GetRegExOptions());
                            item.at.OnState = newstring;
                            item.at.CompileTag();
                        }
                        if (Regex.IsMatch(item.at.OffState, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.at.OffState, searchText, replaceWithText, GetRegExOptions());
                            item.at.OffState = newstring;
                            item.at.CompileTag();
                        }
                        if (Regex.IsMatch(item.at.Units, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.at.Units, searchText, replaceWithText, GetRegExOptions());
                            item.at.Units = newstring;
                            item.at.CompileTag();
                        }
                        if (Regex.IsMatch(item.Comments, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.Comments, searchText, replaceWithText, GetRegExOptions());
                            item.Comments = newstring;
                            item.at.CompileTag();
                        }
                        if (Regex.IsMatch(item.ShortComments, searchText, GetRegExOptions()))
                        {
                            string newstring = Regex.Replace(item.ShortComments, searchText, replaceWithText, GetRegExOptions());
                            item.ShortComments = newstring;
                            item.at.CompileTag();
                        }

                    }
                }
                // The alarm name and label options run when searchAT is not true. This includes a
                // null searchAT, unlike the data tag branch, which needs searchDT to be exactly
                // false. The guard still stops a field from being rewritten twice.
                if ((atNames == true || atLabels == true) && searchAT != true)
                {
                    if (item.itemType == "AlarmTagFlag" && item.at != null)
                    {
                        //search for matching alarmtag
                        if (atNames == true)
                        {
                            if (Regex.IsMatch(item.at.DisplayName, searchText, GetRegExOptions()))
                            {
                                string newstring = Regex.Replace(item.at.DisplayName, searchText, replaceWithText, GetRegExOptions());
                                item.at.DisplayName = newstring;
                                item.at.CompileTag();
                            }
                        }
                        if (atLabels == true)
                        {
                            if (Regex.IsMatch(item.at.dataLabel, searchText, GetRegExOptions()))
                            {
                                string newstring = Regex.Replace(item.at.dataLabel, searchText, replaceWithText, GetRegExOptions());
                                item.at.dataLabel = newstring;
                                item.at.CompileTag();
                            }
                        }
                    }
                }
                // Only OffPageConnector items are renamed, although DoFind also lists tag flags
                // under off-page; a tag flag row passes through here unchanged. The condition
                // reads item.offscreenBlock.Name, so a connector item needs a non-null
                // offscreenBlock.
                if (searchOP == true)
                {
                    // search Off_page
                    if (item.itemType == "OffPageConnector" && Regex.IsMatch(item.offscreenBlock.Name, searchText, GetRegExOptions()))
                    {
                        string oldname = item.offscreenBlock.Name;

                        // The new name is computed from the connector's current name before the
                        // item is detached from that connector with removeItem.
                        string newName = Regex.Replace(item.offscreenBlock.Name, searchText, replaceWithText, GetRegExOptions());
                        //initially disconnect this off-page from blocks counter
                        item.offscreenBlock.removeItem(item);
                        // If a connector with the new name is already registered, the item joins
                        // it. For example, renaming OP1 to OP2 when OP2 exists links the item into
                        // OP2's existing connector instead of creating another.
                        if (NodestoSearch.offpageconnectors.offpageconnectorNames.Contains(newName))
                        {
                            item.offscreenBlock = NodestoSearch.offpageconnectors.getOFFpageConnector(newName);
                            item.offscreenBlock.addItem(item);
                            item.OffPageName = newName;
                            // The visual is rebuilt by serialising Content to XAML, swapping the
                            // text attribute and loading the result back, which yields a new
                            // element tree. Both names are escaped because XamlWriter writes
                            // attribute values escaped: an old name A&B appears as Text="A&amp;B"
                            // in the output.
                            string str = XamlWriter.Save(item.Content);
                            string str2;
                            // When the old name is null or unchanged, the placeholder
                            // Text="Offpage" is swapped instead. If neither form appears in the
                            // XAML, the string is left as it was and the reloaded content keeps
                            // its old text.
                            if (oldname != null && oldname != item.OffPageName)
                            {
                                str2 = str.Replace(("Text=\"" + EscapeXamlAttribute(oldname) + "\""), ("Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\""));
                            }
                            else
                            {
                                str2 = str.Replace("Text=\"Offpage\"", ("Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\""));
                            }
                            StringReader stringReader = new StringReader(str2);
                            XmlReader xmlReader = XmlReader.Create(stringReader);
                            object loadedObject = XamlReader.Load(xmlReader);
                            item.Content = loadedObject;
                        }
                        else
                        {
                            // No connector has this name yet, so a new OffPageConnector is created
                            // for this item in the registry. The XAML swap that follows matches
                            // the branch above.
                            item.offscreenBlock = new OffPageConnector(item, newName, NodestoSearch.offpageconnectors);
                            item.OffPageName = newName;
                            string str = XamlWriter.Save(item.Content);
                            string str2;
                            if (oldname != null && oldname != item.OffPageName)
                            {
                                str2 = str.Replace(("Text=\"" + EscapeXamlAttribute(oldname) + "\""), ("Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\""));
                            }
                            else
                            {
                                str2 = str.Replace("Text=\"Offpage\"", ("Text=\"" + EscapeXamlAttribute(item.OffPageName) + "\""));
                            }
                            StringReader stringReader = new StringReader(str2);
                            XmlReader xmlReader = XmlReader.Create(stringReader);
                            object loadedObject = XamlReader.Load(xmlReader);
                            item.Content = loadedObject;
                        }

                        // fix size
                        Border border1 = (Border)item.Content;
                        // After the reload, Content must be a Border whose Child is a TextBlock;
                        // the casts throw otherwise. The text is measured with FormattedText in
                        // the TextBlock's own font. num is the rounded width divided by 20 with
                        // integer division, plus two, and the border becomes 20 × num + 5 wide and
                        // 25 high. Example: a text width of 47 gives 47 / 20 = 2 and num = 4, so
                        // the border is 85 wide.
                        TextBlock b1 = (TextBlock)border1.Child;
                        b1.VerticalAlignment = VerticalAlignment.Center;
                        FormattedText ft = new FormattedText((b1.Text),System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(b1.FontFamily, b1.FontStyle, b1.FontWeight, b1.FontStretch), b1.FontSize, Brushes.Black);
                        Size textSize = new System.Windows.Size(ft.Width, ft.Height);
                        int num = Convert.ToInt32(textSize.Width) / 20;
                        num += 1;
                        num += 1;
                        b1.Width = textSize.Width;
                        b1.Height = textSize.Height;
                        border1.Width =(double)((20 * num) + 5);
                        border1.Height = 25d;
                        // The item takes the border's size so its bounds on the canvas match the
                        // resized label.
                        item.Width = border1.Width;
                        item.Height = border1.Height;
                    }
                }
            }
        }
        /// <summary>
        /// Escapes a value as it appears inside a double-quoted XML attribute. &amp; is handled
        /// first: escaping &lt; first would give &amp;lt;, and the later &amp; step would turn that
        /// into &amp;amp;lt;. Example: R&amp;D "A" becomes R&amp;amp;D &amp;quot;A&amp;quot;. A
        /// null value throws NullReferenceException; the caller compares oldname with null before
        /// passing it in.
        /// </summary>
        private static string EscapeXamlAttribute(string value)
        {
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Click handler for the Replace All button.
        /// </summary>
        private void btnReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            this.ReplaceAll();
            
        }

        /// <summary>
        /// Copies the controls into fields and applies the same cancel check as Replace. No
        /// empty-find guard runs before DoFindReplaceAll; findAndReplace skips its rewriting on
        /// empty text but still marks the project changed for each row. searchMT is not refreshed
        /// here, and no multi tag grid is processed.
        /// </summary>
        private void ReplaceAll()
        {
            justSearch = false;
            replaceAll = true;

            findWhatString = findTeBo.Text;
            replaceWithText = replaceTeBo.Text;
            if (replaceWithText == replaceTeBo.Text)
            {
                isWildcard = wildcardCheck.IsChecked;
                isMatchCase = matchcaseCheck.IsChecked;
                isMatchWholeWord = wholewordCheck.IsChecked;
                thisPage = pageRB.IsChecked;
                thisNode = nodeRB.IsChecked;
                selection = selecRB.IsChecked;

                searchBl = blockCheck.IsChecked;

                searchDT = dataTagcheck.IsChecked;
                searchAT = alarmTagcheck.IsChecked;

                dtLabels = dTLabelscheck.IsChecked;
                dtNames = dTNamescheck.IsChecked;

                atLabels = aTLabelscheck.IsChecked;
                atNames = aTNamescheck.IsChecked;

                searchOP = offpageCheck.IsChecked;

                this.DoFindReplaceAll();
            }
        }

        /// <summary>
        /// Runs findAndReplace on every row currently shown in the data tag, alarm tag and off-page
        /// grids, which hold the results of the last search. findAndReplace changes item fields and
        /// Content but not the bound lists, so the collections being enumerated stay unchanged
        /// while it runs.
        /// </summary>
        private void DoFindReplaceAll()
        {
            if (daTaGrid.Items.IsEmpty == false)
            {
                foreach (DesignerCanvas.DesignerItem item in daTaGrid.Items)
                {
                    // search and replace in datatag
                    findAndReplace(item);
                }
            }
            if (alTaGrid.Items.IsEmpty == false)
            {
                foreach (DesignerCanvas.DesignerItem item in alTaGrid.Items)
                {
                    // search and replace in alarmtag
                    findAndReplace(item);
                }
            }
            if (offGrid.Items.IsEmpty == false)
            {
                foreach (DesignerCanvas.DesignerItem item in offGrid.Items)
                {

                    // search and replace in off_page
                    findAndReplace(item);

                }
            }
            // The result fields get new empty lists, while the grids stay bound to the lists from
            // the last search until the next DoFind rebinds them.
            datatagResults = new List<DesignerCanvas.DesignerItem>();
            alarmtagResults = new List<DesignerCanvas.DesignerItem>();
            OffpageResults = new List<DesignerCanvas.DesignerItem>();
            

        }

        /// <summary>
        /// Shows the chosen result on its canvas. Every old highlight is cleared first, so only one
        /// item at a time carries the RosyBrown border. The item is found by reference on every
        /// page of every node. Its tab is opened by node and page number, its border is recoloured
        /// by type, the matching document is selected and zoomed to, and the item is focused.
        /// </summary>
        public bool highlight(DesignerCanvas.DesignerItem itemtoFind)
        {   
            bool found = false; 
            clearselectedHighlight();
            foreach (int PointNo in NodestoSearch.Nodes.Keys)
            {
                foreach (int CanPage in (NodestoSearch.Nodes[PointNo].NodePages.Keys))
                {
                    DesignerCanvas.DesignerCanvas canvaspage = NodestoSearch.Nodes[PointNo].NodePages[CanPage];
                    foreach (DesignerCanvas.DesignerItem item in canvaspage.Children.OfType<DesignerCanvas.DesignerItem>())
                    {
                        if(item == itemtoFind)
                        {
                            //open this page
                            App app = DraveZa.View.App.Instance;
                            
                           
                            app.StartWindow.openTab(PointNo.ToString(), CanPage.ToString());
                            
                            // The zoom control is taken as the parent of the Border that is the
                            // canvas's parent, so the canvas must sit in that structure or the
                            // casts throw.
                            ZoomAndPan.ZoomAndPanControl zoomAndPan = (ZoomAndPan.ZoomAndPanControl)((Border)canvaspage.Parent).Parent;
                            if (item.itemType == "Block")
                            {

                                // Blocks draw their border through BlockVM.BorderBrush, multi tags
                                // through the Border children of their Grid, and data tag, alarm
                                // tag and off-page items through a Border that is their Content.
                                BlockVM vM = (BlockVM)item.Content;
                                vM.BorderBrush = System.Windows.Media.Brushes.RosyBrown;
                                item.Content = vM;
                            }
                            if (item.itemType == "MultiTagFlag")
                            {
                                foreach (object cnvs in ((Grid)item.Content).Children)
                                {
                                    if (cnvs.GetType() == typeof(Border))
                                    {
                                        ((Border)cnvs).BorderBrush = Brushes.RosyBrown;

                                    }
                                }
                            }

                            if (item.itemType == "DataTagFlag")
                            {
                                Border cnvs = ((Border)item.Content);
                                cnvs.BorderBrush = Brushes.RosyBrown;
                                item.Content = cnvs;
                            }
                            if (item.itemType == "AlarmTagFlag")
                            {
                                Border cnvs = ((Border)item.Content);
                                cnvs.BorderBrush = Brushes.RosyBrown;
                                item.Content = cnvs;
                            }
                            if (item.itemType == "OffPageConnector")
                            {
                                Border cnvs = ((Border)item.Content);
                                cnvs.BorderBrush = Brushes.RosyBrown;
                                item.Content = cnvs;
                                
                                
                            }
                            // Only an open document whose node and page match the canvas is
                            // selected and zoomed. If none matches, the item is recoloured and
                            // focused but the view does not move.
                            foreach (CanvasDocument document in app.StartWindow.CanvasPane.Children)
                            {
                                if ((document.NodeNumber == canvaspage.canVMod.Node) && (document.PageNumber == canvaspage.canVMod.Page))
                                {
                                    document.IsSelected = true;
                                    // The zoom target is the item plus 200 units of margin,
                                    // clamped so left and top stay at or above 0 and right and
                                    // bottom reach at least 300. Example: left 50 and width 100
                                    // give x = max(-150, 0) = 0 and xw = max(350, 300) = 350. Left
                                    // 10 and width 20 give xw = max(230, 300) = 300.
                                    double x = Math.Max(Canvas.GetLeft(item) - 200, 0);
                                    double xw = Math.Max(Canvas.GetLeft(item) + item.Width + 200, 300);
                                    double y = Math.Max(Canvas.GetTop(item) - 200, 0);
                                    double yh = Math.Max(Canvas.GetTop(item) + item.Height + 200, 300);
                                    zoomAndPan.AnimatedZoomTo(new Rect(new System.Windows.Point(x, y), new System.Windows.Point(xw, yh)));
                                }
                            }
                            item.Focus();
                        }
                    }

                }
            }
            
            
            return found;
        }

        /// <summary>
        /// Returns every item on every page to its normal border. Blocks use BlockVM.defaultBrush,
        /// the Border children of multi tags turn black, data and alarm tags use their tag's brush,
        /// and off-page items use their connector's defaultBrush. Null pages, contents and tag
        /// objects are skipped, so such items keep whatever border they have. It runs before each
        /// highlight and when the dialog closes.
        /// </summary>
        public void clearselectedHighlight()
        {
            foreach (int PointNo in NodestoSearch.Nodes.Keys)
            {
                foreach (int CanPage in (NodestoSearch.Nodes[PointNo].NodePages.Keys))
                {
                    DesignerCanvas.DesignerCanvas canvaspage = NodestoSearch.Nodes[PointNo].NodePages[CanPage];
                    if (canvaspage != null)
                    {
                        foreach (DesignerCanvas.DesignerItem item in canvaspage.Children.OfType<DesignerCanvas.DesignerItem>())
                        {
                            if (item != null)
                            {
                                if (item.itemType == "Block")
                                {
                                    BlockVM vM = (BlockVM)item.Content;
                                    if (vM != null)
                                    {
                                        vM.BorderBrush = vM.defaultBrush;
                                        item.Content = vM;
                                    }
                                }
                                if (item.itemType == "MultiTagFlag")
                                {
                                    foreach (object cnvs in ((Grid)item.Content).Children)
                                    {
                                        if (cnvs.GetType() == typeof(Border))
                                        {
                                            ((Border)cnvs).BorderBrush = Brushes.Black;
                                        }
                                    }
                                }
                                if (item.itemType == "DataTagFlag")
                                {
                                    Border child = (Border)item.Content;
                                    if (child != null)
                                    {
                                        if (item.dt != null)
                                        {
                                            child.BorderBrush = item.dt.dataTagBrush;
                                            item.Content = child;
                                        }
                                    }
                                }
                                if (item.itemType == "AlarmTagFlag")
                                {
                                    Border child = (Border)item.Content;
                                    if (child != null)
                                    {
                                        if (item.at != null)
                                        {
                                            child.BorderBrush = item.at.alarmTagBrush;
                                            item.Content = child;
                                        }
                                    }
                                }
                                if (item.itemType == "OffPageConnector")
                                {
                                    Border child = (Border)item.Content;
                                    if (child != null)
                                    {
                                        if (item.offscreenBlock != null)
                                        {
                                            child.BorderBrush = item.offscreenBlock.defaultBrush;
                                            item.Content = child;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// When a block row is selected, the other four grids are cleared so that only one grid
        /// holds a selection. Setting their SelectedIndex to -1 raises their own
        /// SelectedCellsChanged handlers, which see -1 and return, so clearing does not start
        /// another highlight.
        /// </summary>
        public void selectedChangeBL(object sender, SelectedCellsChangedEventArgs e)
        {
            if(blReGrid.SelectedIndex != -1)
            {
                //clear other grids
                muTaGrid.SelectedIndex = -1;
                daTaGrid.SelectedIndex = -1;
                alTaGrid.SelectedIndex = -1;
                offGrid.SelectedIndex = -1;

                DesignerCanvas.DesignerItem thestuff = (DesignerCanvas.DesignerItem)blReGrid.SelectedItem;
                highlight(thestuff);
            }
        }
        /// <summary>
        /// Multi tag counterpart of the block handler: it clears the other four grids, then
        /// highlights the selected multi tag.
        /// </summary>
        public void selectedChangeMT(object sender, SelectedCellsChangedEventArgs e)
        {
            if (muTaGrid.SelectedIndex != -1)
            {
                //clear other grids
                daTaGrid.SelectedIndex = -1;
                alTaGrid.SelectedIndex = -1;
                offGrid.SelectedIndex = -1;
                blReGrid.SelectedIndex = -1;
                DesignerCanvas.DesignerItem thestuff = (DesignerCanvas.DesignerItem)muTaGrid.SelectedItem;
                highlight(thestuff);
            }
        }
        /// <summary>
        /// Data tag counterpart: it clears the other grids, which leaves daTaGrid as the only grid
        /// DoFindReplace finds selected.
        /// </summary>
        public void selectedChangeDT(object sender, SelectedCellsChangedEventArgs e)
        {
            if (daTaGrid.SelectedIndex != -1)
            {
                //clear other grids
                muTaGrid.SelectedIndex = -1;
                alTaGrid.SelectedIndex = -1;
                offGrid.SelectedIndex = -1;
                blReGrid.SelectedIndex = -1;
                DesignerCanvas.DesignerItem thestuff = (DesignerCanvas.DesignerItem)daTaGrid.SelectedItem;
                highlight(thestuff);
            }
        }
        /// <summary>
        /// Alarm tag counterpart: it clears the other grids, which leaves alTaGrid as the only grid
        /// DoFindReplace finds selected.
        /// </summary>
        public void selectedChangeAT(object sender, SelectedCellsChangedEventArgs e)
        {
            if (alTaGrid.SelectedIndex != -1)
            {
                //clear other grids
                muTaGrid.SelectedIndex = -1;
                daTaGrid.SelectedIndex = -1;
                offGrid.SelectedIndex = -1;
                blReGrid.SelectedIndex = -1;
                DesignerCanvas.DesignerItem thestuff = (DesignerCanvas.DesignerItem)alTaGrid.SelectedItem;
                highlight(thestuff);
            }
        }
        /// <summary>
        /// Off-page counterpart: it clears the other grids before highlighting the selected item.
        /// </summary>
        public void selectedChangeOFF(object sender, SelectedCellsChangedEventArgs e)
        {
            if (offGrid.SelectedIndex != -1)
            {
                //clear other grids
                muTaGrid.SelectedIndex = -1;
                daTaGrid.SelectedIndex = -1;
                alTaGrid.SelectedIndex = -1;
                blReGrid.SelectedIndex = -1;
                DesignerCanvas.DesignerItem thestuff = (DesignerCanvas.DesignerItem)offGrid.SelectedItem;
                highlight(thestuff);
            }
        }

        /// <summary>
        /// Clears highlights before the base closing logic, so canvas items do not keep the
        /// RosyBrown border once the dialog is gone.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.clearselectedHighlight();
            base.OnClosing(e);
        }

        /// <summary>
        /// Double-clicking a block row opens its parameter screen as a modal dialog. The click's
        /// OriginalSource is walked up to its DataGridRow. A click outside any row, such as on a
        /// header, finds none and returns without marking the event handled.
        /// </summary>
        private void blReGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            DataGridRow row = GetDataGridRowObject(originalSource);

            if (row == null)
            {
                return;
            }
            ParamsScreen params1 = new ParamsScreen((DesignerCanvas.DesignerItem)row.Item);
            params1.ShowDialog();
            e.Handled = true;
        }

        /// <summary>
        /// Before the data tag page opens, the owning canvas's connectors are collected. Any
        /// connection whose source connector belongs to this item sets dt.blockInput to true. The
        /// handler never sets the flag to false, and passes its current value to DataTagPage.
        /// </summary>
        private void daTaGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            DataGridRow row = GetDataGridRowObject(originalSource);
            if (row == null)
            {
                return;
            }
            DesignerCanvas.DesignerItem thisitem = (DesignerCanvas.DesignerItem)row.Item;

            if (thisitem.dt != null)
            {
                // The item's Parent must be a DesignerCanvas. ls starts empty, is passed to
                // GetConnectors with this dialog, and is then scanned.
                DesignerCanvas.DesignerCanvas ownercanvas = (DesignerCanvas.DesignerCanvas)thisitem.Parent;
                List<DesignerCanvas.Connector> ls = new List<DesignerCanvas.Connector>();
                ownercanvas.GetConnectors(this, ls);

                foreach (DesignerCanvas.Connector con in ls)
                {
                    foreach (DesignerCanvas.Connection conn in con.conVMod.ConnectionsLt)
                    {
                        if (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == thisitem)
                        {
                            thisitem.dt.blockInput = true;
                        }
                    }
                }
                bool isblockinput = thisitem.dt.blockInput;
                DataTagPage params2 = new DataTagPage(thisitem.dt, isblockinput);
                params2.ShowDialog();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens the alarm tag page with the stored blockInput flag. Unlike the data tag handler,
        /// no connector scan runs first.
        /// </summary>
        private void alTaGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            DataGridRow row = GetDataGridRowObject(originalSource);

            if (row == null)
            {
                return;
            }
            DesignerCanvas.DesignerItem thisitem = (DesignerCanvas.DesignerItem)row.Item;
            if (thisitem.at != null)
            {
                bool isblockinput = thisitem.at.blockInput;
                AlarmTagPage params2 = new AlarmTagPage(thisitem.at, isblockinput);
                params2.ShowDialog();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens the off-page screen for the double-clicked row's item as a modal dialog.
        /// </summary>
        private void offGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            DataGridRow row = GetDataGridRowObject(originalSource);

            if (row == null)
            {
                return;
            }
            OffPageScreen params1 = new OffPageScreen((DesignerCanvas.DesignerItem)row.Item);
            params1.ShowDialog();
            e.Handled = true;
        }
        /// <summary>
        /// Walks up the visual tree from the clicked element, one parent per recursive call, and
        /// returns the first DataGridRow found. At the root, GetParent returns null and the
        /// recursion ends with null. The recursion depth equals the number of visual levels between
        /// the clicked element and the row.
        /// </summary>
        DataGridRow GetDataGridRowObject(DependencyObject source)
        {
            if (source == null)
                return null;
            DataGridRow row = new DataGridRow();
            if (source is DataGridRow)
                row = (DataGridRow)source;
            else
            {
                DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(source);
                row = GetDataGridRowObject(parent);
            }
            return row;
        }
    }
}
