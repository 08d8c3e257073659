/*
 * Backs the main window: its menu actions switch between a PCC4 drawing and an FSC drawing, each
 * held by a node manager taken from App.Instance. Progress is reported through Status, which a
 * background task blanks a few seconds later. The new, open and convert actions set one of the two
 * Is...DrawingOpen flags true and the other false. The open and convert actions that take no path
 * replace both managers on App.Instance and re-read them into the fields, so the view model and
 * the app share the same instances. Save, print and export act on whichever manager holds nodes,
 * and the IDropTarget members reorder tree items: DragOver relies on CanAcceptData and
 * ShouldCopyData, while Drop asks the start window to reorder pages before DropContinue moves or
 * copies items between the bound lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.View.Resources;

namespace VelvaVio.ViewModel
{
    /// <summary>
    /// Both node managers come from App.Instance at construction. Methods that put new managers on
    /// App.Instance refresh the fields themselves; the other methods assume the fields still point
    /// at the current instances.
    /// </summary>
    internal class MainViewModel : IDropTarget, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// These are cached references to App.Instance's managers. They must be reassigned whenever
        /// App.Instance gets new ones, as the parameterless open and convert methods do.
        /// </summary>
        private FSCNodeManager _fscNodeManager;
        private PCCIV_NodeManager _pcc4NodeManager;
        private string _status;
        private string _title;
        private bool _isPCC4DrawingOpen;
        private bool _isFSCDrawingOpen;
        #endregion
        /// <summary>
        /// These are read-only views of the cached fields; the property named PCC44NodeManager
        /// returns the PCC4 field.
        /// </summary>
        public FSCNodeManager FSCNodeManager => _fscNodeManager;
        public PCCIV_NodeManager PCC44NodeManager => _pcc4NodeManager;
        /// <summary>
        /// Each setter here raises PropertyChanged only when the value really changes, so repeated
        /// assignments of the same text do not refresh bindings.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if (value != _status)
                {
                    _status = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string Title
        {
            get { return _title; }
            set
            {
                if (value != _title)
                {
                    _title = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// This flag and IsFSCDrawingOpen are set as a pair by each new, open and convert action,
        /// one true and the other false.
        /// </summary>
        public bool IsPCC4DrawingOpen
        {
            get { return _isPCC4DrawingOpen; }
            set
            {
                if (value != _isPCC4DrawingOpen)
                {
                    _isPCC4DrawingOpen = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool IsFSCDrawingOpen
        {
            get { return _isFSCDrawingOpen;}
            set
            {
                if (value != _isFSCDrawingOpen)
                {
                    _isFSCDrawingOpen = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #region INotofyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this with no
        /// argument.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// App.Instance and both of its managers must exist before this view model is built,
        /// because the fields keep references to those exact instances.
        /// </summary>
        public MainViewModel()
        {
            _fscNodeManager = App.Instance.FSCNodeManager;
            _pcc4NodeManager = App.Instance.PCC4NodeManager;
        }
        /// <summary>
        /// Starts a blank PCC4 drawing. If there are unsaved changes the user chooses: Yes saves
        /// and then resets, No discards and resets, and Cancel leaves the drawing untouched,
        /// although Status still reports Created.
        /// </summary>
        public void NewPCC4Drawing()
        {
            Status = "Creating New PCC4 Drawing...";
            IsPCC4DrawingOpen = true;
            IsFSCDrawingOpen = false;
            // This runs before the unsaved-changes prompt, so any open examiner is closed whatever
            // the user answers.
            if (_pcc4NodeManager.checkForExaminer())
            {
                _pcc4NodeManager.closeExandWW();
            }
            if(DrawFileInfo.ChangesMade)
            {
                MessageBoxResult result = MessageBox.Show("You have not saved your changes.  Would you like to Save?", "Changes not Saved", MessageBoxButton.YesNoCancel);
                if(result == MessageBoxResult.Yes)
                {
                    // Save(false, "") runs before the reset. The reset happens only if
                    // openBlockwareVersion returns true; otherwise ChangesMade is set back to true
                    // and the drawing is still treated as unsaved.
                    _pcc4NodeManager.Save(false, "");
                    if (_pcc4NodeManager.openBlockwareVersion())
                    {
                        _pcc4NodeManager.cleanupNodeManager();
                        DrawFileInfo.ChangesMade = false;
                        DrawFileInfo.FileName = null;
                        // This resets the drawing metadata: the made and revised dates both become
                        // today's date in short format, the rule set becomes 1, and FileName is
                        // cleared, so AutoSelectTitle falls through to the FSC library's file name
                        // or the bare program name.
                        DateTime today = DateTime.Now.Date;
                        DrawFileInfo.MadeOnDate = today.ToShortDateString();
                        DrawFileInfo.RevisedOnDate = DrawFileInfo.MadeOnDate;
                        DrawFileInfo.RuleSet = 1;
                        AutoSelectTitle();
                        _pcc4NodeManager.addTab();
                    }
                    else
                    {
                        DrawFileInfo.ChangesMade = true;
                    }
                }
                else if(result == MessageBoxResult.No)
                {
                    // On No the result of openBlockwareVersion is ignored and the reset always
                    // runs, discarding the unsaved changes.
                    _pcc4NodeManager.openBlockwareVersion();
                    _pcc4NodeManager.cleanupNodeManager();
                    DrawFileInfo.ChangesMade = false;
                    DrawFileInfo.FileName = null;
                    DateTime today = DateTime.Now.Date;
                    DrawFileInfo.MadeOnDate = today.ToShortDateString();
                    DrawFileInfo.RevisedOnDate = DrawFileInfo.MadeOnDate;
                    DrawFileInfo.RuleSet = 1;
                    AutoSelectTitle();
                    _pcc4NodeManager.addTab();
                }
            }
            else
            {
                // With no unsaved changes the reset depends only on openBlockwareVersion.
                // ChangesMade is not cleared here because it is already false on this path.
                if (_pcc4NodeManager.openBlockwareVersion())
                {
                    _pcc4NodeManager.cleanupNodeManager();
                    DrawFileInfo.FileName = null;
                    DateTime today = DateTime.Now.Date;
                    DrawFileInfo.MadeOnDate = today.ToShortDateString();
                    DrawFileInfo.RevisedOnDate = DrawFileInfo.MadeOnDate;
                    DrawFileInfo.RuleSet = 1;
                    AutoSelectTitle();
                    _pcc4NodeManager.addTab();
                }
                else
                {
                    // A false result from openBlockwareVersion marks the drawing as changed even
                    // though nothing was edited.
                    DrawFileInfo.ChangesMade = true;
                }
            }
            Status = "Created";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Follows the same flow as NewPCC4Drawing for the FSC manager, but without the examiner
        /// check. The file name and dates are reset on BelviLia.GlobalVariables, while ChangesMade
        /// and RuleSet still live on DrawFileInfo.
        /// </summary>
        public void NewFSCDrawing()
        {
            Status = "Creating New PCC4 Drawing...";
            IsPCC4DrawingOpen = false;
            IsFSCDrawingOpen = true;
            if (DrawFileInfo.ChangesMade)
            {
                MessageBoxResult result = MessageBox.Show("You have not saved your changes.  Would you like to Save?", "Changes not Saved", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    _fscNodeManager.Save(false, "");
                    if (_fscNodeManager.OpenBlockwareVersion())
                    {
                        _fscNodeManager.CleanupNodeManager();
                        DrawFileInfo.ChangesMade = false;
                        BelviLia.GlobalVariables.FileName = null;
                        DateTime today = DateTime.Now.Date;
                        BelviLia.GlobalVariables.MadeOnDate = today.ToShortDateString();
                        BelviLia.GlobalVariables.RevisedOnDate = BelviLia.GlobalVariables.MadeOnDate;
                        DrawFileInfo.RuleSet = 1;
                        AutoSelectTitle();
                        _fscNodeManager.AddTab();
                    }
                    else
                    {
                        DrawFileInfo.ChangesMade = true;
                    }
                }
                else if (result == MessageBoxResult.No)
                {
                    _fscNodeManager.OpenBlockwareVersion();
                    _fscNodeManager.CleanupNodeManager();
                    DrawFileInfo.ChangesMade = false;
                    BelviLia.GlobalVariables.FileName = null;
                    DateTime today = DateTime.Now.Date;
                    BelviLia.GlobalVariables.MadeOnDate = today.ToShortDateString();
                    BelviLia.GlobalVariables.RevisedOnDate = BelviLia.GlobalVariables.MadeOnDate;
                    DrawFileInfo.RuleSet = 1;
                    AutoSelectTitle();
                    _fscNodeManager.AddTab();
                }
            }
            else
            {
                if (_fscNodeManager.OpenBlockwareVersion())
                {
                    _fscNodeManager.CleanupNodeManager();
                    BelviLia.GlobalVariables.FileName = null;
                    DateTime today = DateTime.Now.Date;
                    BelviLia.GlobalVariables.MadeOnDate = today.ToShortDateString();
                    BelviLia.GlobalVariables.RevisedOnDate = BelviLia.GlobalVariables.MadeOnDate;
                    DrawFileInfo.RuleSet = 1;
                    AutoSelectTitle();
                    _fscNodeManager.AddTab();
                }
                else
                {
                    DrawFileInfo.ChangesMade = true;
                }
            }
            Status = "Created";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Fresh instances of both managers are put on App.Instance before Open_Executed, so no
        /// nodes from the previous PCC4 or FSC drawing remain. The fields are reassigned right
        /// after so they point at the new instances.
        /// </summary>
        public void OpenPCC4Drawing()
        {
            Status = "Opening PCC4 Drawing...";
            IsPCC4DrawingOpen = true;
            IsFSCDrawingOpen = false;
            if (_pcc4NodeManager.checkForExaminer())
                _pcc4NodeManager.closeExandWW();
            App.Instance.FSCNodeManager = new FSCNodeManager();
            _fscNodeManager = App.Instance.FSCNodeManager;

            App.Instance.PCC4NodeManager = new PCCIV_NodeManager();
            _pcc4NodeManager = App.Instance.PCC4NodeManager;
            _pcc4NodeManager.Open_Executed();
            Status = "Opened";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Unlike the parameterless overload, this opens into the existing PCC4 manager. It does
        /// not replace either manager, close an examiner, or refresh the title.
        /// </summary>
        public void OpenPCC4Drawing(string filePath)
        {
            Status = "Opening PCC4 Drawing...";
            IsPCC4DrawingOpen = true;
            IsFSCDrawingOpen = false;
            _pcc4NodeManager.Open(filePath);
            Status = "Opened";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Recreates both managers as OpenPCC4Drawing does, then calls Open_Executed through
        /// App.Instance, which holds the same instance as the field.
        /// </summary>
        public void OpenFSCDrawing()
        {
            Status = "Opening FSC Drawing...";
            IsPCC4DrawingOpen = false;
            IsFSCDrawingOpen = true;
            App.Instance.FSCNodeManager = new FSCNodeManager();
            _fscNodeManager = App.Instance.FSCNodeManager;

            App.Instance.PCC4NodeManager = new PCCIV_NodeManager();
            _pcc4NodeManager = App.Instance.PCC4NodeManager;

            App.Instance.FSCNodeManager.Open_Executed();
            Status = "Opened";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Opens the path into the existing FSC manager, then refreshes the title from whichever
        /// file name is now set.
        /// </summary>
        public void OpenFSCDrawing(string filePath)
        {
            Status = "Opening FSC Drawing...";
            IsPCC4DrawingOpen = false;
            IsFSCDrawingOpen = true;
            _fscNodeManager.Open(filePath);
            AutoSelectTitle();
            Status = "Opened";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Performs the same examiner close and manager replacement as OpenPCC4Drawing, then runs
        /// ConvertPCC3ToPCC4 on the fresh PCC4 manager.
        /// </summary>
        public void ConvertPCC3ConfigurationToPCC4Drawing()
        {
            Status = "Converting PCC3 Configuration to PCC4 Drawing...";
            IsPCC4DrawingOpen = true;
            IsFSCDrawingOpen = false;
            if (_pcc4NodeManager.checkForExaminer())
                _pcc4NodeManager.closeExandWW();
            App.Instance.FSCNodeManager = new FSCNodeManager();
            _fscNodeManager = App.Instance.FSCNodeManager;
            App.Instance.PCC4NodeManager = new PCCIV_NodeManager();
            _pcc4NodeManager = App.Instance.PCC4NodeManager;
            _pcc4NodeManager.ConvertPCC3ToPCC4();
            Status = "Opened";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Saves each manager that is non-null and has at least one node; if both hold nodes, both
        /// are saved, PCC4 first. If neither has nodes nothing is written, but Saved is still
        /// shown.
        /// </summary>
        public void SaveFile()
        {
            Status = "Saving...";
            if (_pcc4NodeManager != null && _pcc4NodeManager.Nodes.Count > 0)
            {
                _pcc4NodeManager.Save_Executed();
            }
            if(_fscNodeManager != null && _fscNodeManager.Nodes.Count > 0)
            {
                _fscNodeManager.Save_Executed();
            }
            
            Status = "Saved";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Applies the same rule as SaveFile, but calls SaveAs_Executed on each manager that holds
        /// nodes.
        /// </summary>
        public void SaveFileAs()
        {
            Status = "Saving...";
            if (_pcc4NodeManager != null && _pcc4NodeManager.Nodes.Count > 0)
            {
                _pcc4NodeManager.SaveAs_Executed();
            }
            if (_fscNodeManager != null &&_fscNodeManager.Nodes.Count > 0)
            {
                _fscNodeManager.SaveAs_Executed();
            }
            Status = "Saved";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// The checklist dialog is shown modally, and only when the FSC manager has nodes.
        /// </summary>
        public void ExportFSCConfigurationData()
        {
            Status = "Exporting FSC Data...";
            if(_fscNodeManager.Nodes.Count > 0)
            {
                VelvaVio.FSCBufferObjects.ExportDataCheckList exportDataChecklist = new VelvaVio.FSCBufferObjects.ExportDataCheckList(_fscNodeManager);
                exportDataChecklist.ShowDialog();
            }
            Status = "Exported";
            RunClearStatusInBackground(3000);
        }
        public void GeneratePCC4Files()
        {
            Status = "Generating PCC4 Files...";
            _pcc4NodeManager.generateStuff();
            Status = "Generated";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Show is non-modal, so Generated appears right after the form opens rather than after it
        /// closes.
        /// </summary>
        public void GenerateSerialNumber()
        {
            Status = "Generating Serial Number...";
            VelvaVio.View.SerialNumForm serialNumForm = new VelvaVio.View.SerialNumForm();
            serialNumForm.Show();
            Status = "Generated";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Loads the configuration with FileHandler.LoadPFSCR and wraps it in a new FSCNode. The
        /// node is returned to the caller and is not added to either manager.
        /// </summary>
        public FSCNode OpenFSCBackup(string filePath)
        {
            Status = "Generating Serial Number...";
            FSCNode node = new FSCNode(VelvaVio.NewFileStructure.Common.FileHandler.LoadPFSCR(filePath));
            Status = "Generated";
            RunClearStatusInBackground(3000);
            return node;
        }
        /// <summary>
        /// Returns the loaded configuration itself, without wrapping it in a node.
        /// </summary>
        public VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration.FSCConfiguration FSCNodeFromConfiguration(string filePath)
        {
            Status = "Generating Serial Number...";
            VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration.FSCConfiguration configuration = VelvaVio.NewFileStructure.Common.FileHandler.LoadPFSCR(filePath);
            Status = "Generated";
            RunClearStatusInBackground(3000);
            return configuration;
        }
        /// <summary>
        /// PCC4 takes priority: its canvases are printed if it has nodes, otherwise the FSC
        /// canvases are printed. With neither, a message is shown, although Status still reads
        /// Printed.
        /// </summary>
        public void PrintDrawing()
        {
            Status = "Printing Drawing...";
            if (_pcc4NodeManager.Nodes.Count > 0)
            {
                PrintClass.Print(_pcc4NodeManager.ExistingCanvas);
            }
            else if (_fscNodeManager.Nodes.Count > 0)
            {
                PrintClass.Print(_fscNodeManager.ExistingCanvas);
            }
            else
            {
                MessageBox.Show("Cannot print unless a drawing is open", "Informational", MessageBoxButton.OK);
            }
            Status = "Printed";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Unlike PrintDrawing, this prints both reports when both managers have nodes, PCC4 first.
        /// </summary>
        public void PrintDrawingReport()
        {
            Status = "Printing Drawing Report...";
            if (_pcc4NodeManager.Nodes.Count > 0)
            {
                PrintClass.PrintReport(_pcc4NodeManager);
            }
            if (_fscNodeManager.Nodes.Count > 0)
            {
                PrintClass.PrintReport(_fscNodeManager);
            }
            Status = "Printed Report";
            RunClearStatusInBackground(3000);
        }

        public void ExportDrawingToPDF()
        {
            Status = "Exporting Drawing To PDF...";
            // If both managers have nodes the FSC canvases win, because the second assignment
            // overwrites the first. With neither, the list stays empty and the export is skipped.
            List<DesignerCanvas> savingCanvas = new List<DesignerCanvas>();
            if (_pcc4NodeManager.Nodes.Count > 0)
            {
                savingCanvas = _pcc4NodeManager.ExistingCanvas;
            }
            if (_fscNodeManager.Nodes.Count > 0)
            {
                savingCanvas = _fscNodeManager.ExistingCanvas;
            }
            if(savingCanvas.Count > 0)
                PrintClass.ExportToPDF(savingCanvas);
            Status = "Exported Drawing";
            RunClearStatusInBackground(3000);
        }

        /// <summary>
        /// Always opens the PCC4 manager's panel settings, whichever drawing is shown.
        /// </summary>
        public void OpenPanelSettings()
        {
            Status = "Opening Panel Settings...";
            _pcc4NodeManager.openPanelSettings();
            Status = "Opened Panel Settings";
            RunClearStatusInBackground(3000);
        }
        /// <summary>
        /// Title sources in order are DrawFileInfo.FileName, then the FSC library's file name, then
        /// the program name alone. A FileName ending in Boiler.xml gives "Boiler.xml - VelvaVio".
        /// </summary>
        public void AutoSelectTitle()
        {
            if(DrawFileInfo.FileName != null)
            {
                Title = System.IO.Path.GetFileName(DrawFileInfo.FileName) + " - VelvaVio";
            }
            else if(BelviLia.GlobalVariables.FileName != null)
            {
                Title = System.IO.Path.GetFileName(BelviLia.GlobalVariables.FileName) + " - VelvaVio";
            }
            else
            {
                Title = "VelvaVio";
            }
        }
        private void RunClearStatusInBackground(int millisecondsDelay)
        {
            // Task.Run returns at once, so the calling action finishes immediately; the Status
            // reset happens later on a thread-pool thread after the delay.
            Task.Run(async () =>
            {
                await Task.Delay(3000);
                Status = string.Empty;
            });
        }
        /// <summary>
        /// Walks upward from targetItem through each owning ItemsControl and returns true if
        /// sourceItem is among them. For an item two levels deep in a TreeView, the loop visits its
        /// parent TreeViewItem, then the TreeView, and then stops when no further owner is found.
        /// </summary>
        protected static bool IsChildOf(UIElement targetItem, UIElement sourceItem)
        {
            for (ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(targetItem);
                 itemsControl != null;
                 itemsControl = ItemsControl.ItemsControlFromItemContainer(itemsControl))
            {
                if (itemsControl == sourceItem)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether a drop may happen. It rejects missing drag info, drags from another
        /// drag-drop context, and dropping a tree item onto its own centre. When source and target
        /// are the same collection, the drop is accepted only if TryGetList finds a list. Every
        /// other path returns false, so drops between different collections are not accepted.
        /// </summary>
        public static bool CanAcceptData(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null)
            {
                return false;
            }

            if (!dropInfo.IsSameDragDropContextAsSource)
            {
                return false;
            }

            if (dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) &&
                (dropInfo.VisualTargetItem is TreeViewItem) &&
                (dropInfo.VisualTargetItem == dropInfo.DragInfo.VisualSourceItem))
            {
                return false;
            }

            if (ReferenceEquals(dropInfo.DragInfo.SourceCollection, dropInfo.TargetCollection))
            {
                return TypeUtilities.TryGetList(dropInfo.TargetCollection) != null;
            }

            if (dropInfo.TargetCollection == null)
            {
                return false;
            }

            if (TestCompatibleTypes(dropInfo.TargetCollection, dropInfo.Data))
            {
                if (IsChildOf(dropInfo.VisualTargetItem, dropInfo.DragInfo.VisualSourceItem))
                {
                    return false;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Finds each IEnumerable&lt;T&gt; that the target's runtime type implements and returns
        /// true if any T is assignable from the common base class of the dragged items. For
        /// example, a List&lt;NodeTreeItem&gt; given one NodeTreeItem yields T = NodeTreeItem,
        /// which matches. A target with no generic IEnumerable counts as compatible only if it is a
        /// non-generic IList.
        /// </summary>
        protected static bool TestCompatibleTypes(IEnumerable target, object data)
        {
            TypeFilter ienumerableFilter = (t, o) => t.IsGenericType
                && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>);
            var targetEnumerableTypeArgs = from i in target.GetType().FindInterfaces(ienumerableFilter, null)
                                           select i.GetGenericArguments().Single();

            if (targetEnumerableTypeArgs.Count() > 0)
            {
                var dataType = TypeUtilities.GetCommonBaseClass(ExtractData(data));
                return targetEnumerableTypeArgs.Any(t => t.IsAssignableFrom(dataType));
            }
            else
            {
                return target is System.Collections.IList;
            }
        }
        /// <summary>
        /// Wraps a single object as a one-item sequence so callers can always iterate. A string is
        /// treated as one item rather than as a sequence of characters, and null data becomes a
        /// sequence holding null.
        /// </summary>
        public static IEnumerable ExtractData(object data)
        {
            if (data is IEnumerable && !(data is string))
            {
                return (IEnumerable)data;
            }
            else
            {
                return Enumerable.Repeat(data, 1);
            }
        }
        /// <summary>
        /// Copy is chosen when the drag's copy key state is set and currently held, or when that
        /// key state includes the left mouse button. It is never chosen when the source item is a
        /// HeaderedContentControl, HeaderedItemsControl or ListBoxItem, so dragging a TreeViewItem,
        /// which is a HeaderedItemsControl, always moves.
        /// </summary>
        public static bool ShouldCopyData(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null)
            {
                return false;
            }

            return (((dropInfo.DragInfo.DragDropCopyKeyState != DragDropKeyStates.None) &&
                      (dropInfo.KeyStates.HasFlag(dropInfo.DragInfo.DragDropCopyKeyState)))
                      || (dropInfo.DragInfo.DragDropCopyKeyState.HasFlag(DragDropKeyStates.LeftMouseButton)))
                         && !(dropInfo.DragInfo.SourceItem is HeaderedContentControl)
                         && !(dropInfo.DragInfo.SourceItem is HeaderedItemsControl)
                         && !(dropInfo.DragInfo.SourceItem is ListBoxItem);
        }



        /// <summary>
        /// When CanAcceptData fails, Effects and the adorner are left untouched. Otherwise the
        /// highlight adorner marks a drop onto the centre of a tree item, and an insert line is
        /// shown in all other positions.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            if (CanAcceptData(dropInfo))
            {
                dropInfo.Effects = ShouldCopyData(dropInfo) ? DragDropEffects.Copy : DragDropEffects.Move;
                    

                bool hightlight = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter)
                    && dropInfo.VisualTargetItem is TreeViewItem;

                dropInfo.DropTargetAdorner = hightlight ? DropTargetAdorners.Highlight : DropTargetAdorners.Insert;
            }
        }

        /// <summary>
        /// The start window reorders its pages first, using the dragged item, target index, target
        /// item and insert position; DropContinue then updates the bound collections. Data and
        /// TargetItem are cast with as, so either may be null when it is not a NodeTreeItem.
        /// </summary>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            NodeTreeItem changedItem = dropInfo.Data as NodeTreeItem;
            int changedIndex = dropInfo.InsertIndex;
            NodeTreeItem OldPosition = dropInfo.TargetItem as NodeTreeItem;
            App.Instance.StartWindow.ReorderPages(changedItem, changedIndex, OldPosition,dropInfo.InsertPosition);
            DropContinue(dropInfo);
        }

        /// <summary>
        /// Moves or copies the dragged items into the target list. A move removes each item from
        /// the source list first and lowers the insert index for every removed item that sat before
        /// it in the same list. For example, moving the item at index 1 to insert index 4 removes
        /// it, the index drops to 3, and the item is reinserted at 3.
        /// </summary>
        public virtual void DropContinue(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null)
            {
                return;
            }

            // UnfilteredInsertIndex is used when it differs from InsertIndex, so the position
            // refers to the underlying list rather than a filtered view.
            var insertIndex = dropInfo.InsertIndex != dropInfo.UnfilteredInsertIndex ? dropInfo.UnfilteredInsertIndex : dropInfo.InsertIndex;
            var destinationList = TypeUtilities.TryGetList(dropInfo.TargetCollection);
            if (dropInfo.VisualTarget is ItemsControl itemsControl)
            {
                var editableItems = itemsControl.Items as IEditableCollectionView;
                {
                    if (editableItems != null)
                    {
                        var newItemPlaceholderPosition = editableItems.NewItemPlaceholderPosition;
                        // This skips past a new-item placeholder. An index of 0 becomes 1 when the
                        // placeholder is first, and an index equal to the item count moves back by
                        // one when the placeholder is last.
                        if (newItemPlaceholderPosition == NewItemPlaceholderPosition.AtBeginning
                            && insertIndex == 0)
                        {
                            insertIndex++;
                        }
                        else if (newItemPlaceholderPosition == NewItemPlaceholderPosition.AtEnd
                            && insertIndex == itemsControl.Items.Count)
                        {
                            insertIndex--;
                        }
                    }
                }
            }
            var dataItems = ExtractData(dropInfo.Data).OfType<object>().ToList();
            if (!ShouldCopyData(dropInfo))
            {
                var sourceList = TypeUtilities.TryGetList(dropInfo.DragInfo.SourceCollection);
                if (sourceList != null)
                {
                    foreach (var o in dataItems)
                    {
                        var index = sourceList.IndexOf(o);
                        if (index != -1)
                        {
                            sourceList.RemoveAt(index);
                            if (destinationList != null &&
                                Equals(sourceList, destinationList) &&
                                index < insertIndex)
                            {
                                insertIndex--;
                            }
                        }
                    }
                }
            }
            if (destinationList != null)
            {
                var tabControl = dropInfo.VisualTarget as System.Windows.Controls.TabControl;

                // Both Copy and Link insert a clone when the item implements ICloneable; any other
                // item is inserted as the same reference.
                var copyData = dropInfo.Effects.HasFlag(DragDropEffects.Copy) ||
                               dropInfo.Effects.HasFlag(DragDropEffects.Link);

                foreach (var o in dataItems)
                {
                    var destinationObject = o;
                    if (copyData)
                    {
                        var cloneable = o as ICloneable;
                        if (cloneable != null)
                        {
                            destinationObject = cloneable.Clone();
                        }
                    }

                    // insertIndex advances after each insert, so several dragged items keep their
                    // original order.
                    destinationList.Insert(insertIndex++, destinationObject);

                    // For a tab control, the new tab's template is applied and the tab is
                    // selected, so the dropped item becomes the active tab.
                    if (tabControl != null)
                    {
                        var tabItem = tabControl.ItemContainerGenerator.ContainerFromItem(destinationObject) as System.Windows.Controls.TabItem;
                        tabItem?.ApplyTemplate();
                        tabControl.SetSelectedItem(destinationObject);
                    }
                }
                
            }
        }
    }
}
