/*
 * Validates a loaded drawing before it is written. It walks every node and canvas page and logs
 * each problem as an ErrorPoint in a shared ErrorLog that a bound view can observe.
 * PreWriteErrorCheck is the entry point: it takes the nodes and register list from a node manager,
 * then runs per-item checks for block input ranges, block numbers, ascending X inputs, tag names
 * and tag sources, each reporting through AddError. Errors from all checks build up in the one log
 * until ClearLog replaces it, and CheckReport turns the log into a text report shown in an error
 * screen. Nodes and ListToCheck are kept as state, so the tag-name check relies on
 * PreWriteErrorCheck or the two-argument constructor having set the list first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using VelvaVio.View.DesignerCanvas;
using DraveZa_Library;
using VelvaVio.ViewModel;

namespace VelvaVio
{
    public class PCC4ErrorChecker : INotifyPropertyChanged
    {
        ErrorLog errorLog;
        /// <summary>
        /// ClearLog and the constructors replace the whole log here. The setter raises a change
        /// notification only when a different log instance is assigned, so views bound to ErrorLog
        /// refresh on a reset but not on single additions, which AddError signals separately.
        /// </summary>
        public ErrorLog ErrorLog
        {
            get => errorLog;
            set
            {
                if (errorLog != value)
                {
                    errorLog = value;
                    NotifyPropertyChanged(nameof(ErrorLog));
                }
            }
        }

        /// <summary>
        /// Nodes keyed by node number. Every PreWriteErrorCheck call overwrites this from the node
        /// manager, so nodes passed to the constructor last only until the first check.
        /// </summary>
        Dictionary<int, PCCIV_Node> Nodes;

        /// <summary>
        /// Register and coil usage that TagNameCheck scans for duplicate tag names. The
        /// parameterless constructor leaves it null until PreWriteErrorCheck assigns it.
        /// </summary>
        ModbusList ListToCheck;

        public PCC4ErrorChecker (Dictionary<int, PCCIV_Node> nodestoCheck, ModbusList list)
        {
            ErrorLog = new ErrorLog();
            Nodes = nodestoCheck;
            ListToCheck = list;
        }

        /// <summary>
        /// Creates an empty log only; Nodes and ListToCheck stay unset. The instance can still
        /// collect errors through AddError, or run PreWriteErrorCheck, which supplies both itself.
        /// </summary>
        public PCC4ErrorChecker()
        {
            ErrorLog = new ErrorLog();
        }

        /// <summary>
        /// Wraps the arguments in an ErrorPoint and adds it only when the log does not already hold
        /// a matching one, so checking the same item again does not stack identical entries. The
        /// three notifications, under the names ErrorName, ErrorMessage and ErrorTarget, are raised
        /// only when an entry is actually added.
        /// </summary>
        public void AddError(string name, string message, DesignerItem target = null)
        {            
            ErrorPoint thisError = new ErrorPoint(name, message, target);

            if (!ErrorLog.ContainsOverride(thisError))
            {
                ErrorLog.AddOverride(thisError);
                NotifyPropertyChanged("ErrorName");
                NotifyPropertyChanged("ErrorMessage");
                NotifyPropertyChanged("ErrorTarget");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is subscribed; with no subscribers
        /// the call does nothing.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Assigning a new log raises the ErrorLog notification through the setter. The three extra
        /// notifications use the same names AddError raises, so listeners of either kind see the
        /// reset.
        /// </summary>
        public void ClearLog()
        {
            ErrorLog = new ErrorLog();
            NotifyPropertyChanged("ErrorName");
            NotifyPropertyChanged("ErrorMessage");
            NotifyPropertyChanged("ErrorTarget");
        }

        /// <summary>
        /// Returns 1 when every check passed, 0 when a check failed, or 2 when blockChecker flagged
        /// a block number above the limit. The variable keeps the latest non-passing result, so a
        /// later 2 replaces an earlier 0 and a later 0 replaces a 2. Example: a block's input is
        /// out of range, setting 0; then the same block's number exceeds the limit and blockChecker
        /// returns 2, so 2 is returned.
        /// </summary>
        public int PreWriteErrorCheck(bool renumberBlocks, PCCIV_NodeManager NMtoUse)
        {
            // The node manager's collections replace whatever the constructor stored, so every
            // check in this run reads the same nodes and register list.
            Nodes = NMtoUse.Nodes;
            ListToCheck = NMtoUse.MDBList;
            int hasErrors = 1;
            // Shared across all nodes and pages so that TagSourceCheck can spot two tags on the
            // same block output anywhere in the drawing. It maps a block's UniqueID to the output
            // item IDs already claimed.
            Dictionary<Guid, List<int>> usedBlockItems = new Dictionary<Guid, List<int>>();
            foreach (var node in Nodes.Keys)
            {
                // makenumberedBlockLists always runs first. If it returns true, or the log already
                // holds entries, the result becomes 0 and this node's pages are skipped. Because
                // the log keeps errors from earlier nodes, once any error is logged the per-item
                // checks are skipped for every later node.
                if (Nodes[node].blockNum.makenumberedBlockLists(Nodes[node], NMtoUse.LoadedDef, this) || ErrorLog.Count > 0)
                {
                    hasErrors = 0;
                }
                else
                {
                    foreach (var canvas in Nodes[node].NodePages.Keys)
                    {
                        // Page 0 is never item-checked; only pages with other numbers are walked.
                        if (canvas != 0)
                        {
                            // Only DesignerItem children of the page are checked; OfType skips
                            // every other kind of child.
                            foreach (var item in Nodes[node].NodePages[canvas].Children.OfType<DesignerItem>())
                            {
                                DesignerCanvas dc = Nodes[node].NodePages[canvas];
                                
                                // All three block checks run even when an earlier one fails, so
                                // one pass can log every problem on the block.
                                if (item.itemType == "Block")
                                {
                                    if(!minMaxCheck(item, node, canvas))
                                    {
                                        hasErrors = 0;
                                    }
                                    // When renumberBlocks is true, blockChecker may move this
                                    // block to a new number, which changes the occupied numbers
                                    // seen by blocks checked after it.
                                    var bCheckValue = blockChecker(dc, item, Nodes[node].blockNum, renumberBlocks, NMtoUse);
                                    if (bCheckValue != 1)
                                    {
                                        hasErrors = bCheckValue;
                                    }
                                    if (!FxCheck(item, node, canvas))
                                    {
                                        hasErrors = 0;
                                    }
                                }
                                else
                                {
                                    
                                    // Data tags and alarm tags get the same two checks. The source
                                    // check runs only when the drawing's rule set is above 0.
                                    if (item.itemType == "DataTagFlag")
                                    {
                                        if (!TagNameCheck(item, dc))
                                        {
                                            hasErrors = 0;
                                        }
                                        if (DrawFileInfo.RuleSet > 0)
                                        {
                                            if (!TagSourceCheck(item, usedBlockItems))
                                            {
                                                hasErrors = 0;
                                            }
                                        }
                                    }
                                    if (item.itemType == "AlarmTagFlag")
                                    {
                                        if (!TagNameCheck(item, dc))
                                        {
                                            hasErrors = 0;
                                        }
                                        if (DrawFileInfo.RuleSet > 0)
                                        {
                                            if (!TagSourceCheck(item, usedBlockItems))
                                            {
                                                hasErrors = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return hasErrors;
        }

        // a check to make sure no more than one tag is attached to any block output
        private bool TagSourceCheck(DesignerItem item, Dictionary<Guid, List<int>>usedBlockItems)
        {
            // Each connection on the tag is traced back to the block output feeding it, and the
            // pair of block UniqueID and output item ID is recorded in usedBlockItems. Finding the
            // pair already recorded means a tag checked earlier in this run uses the same output.
            // Example: tags A and B are both wired to output 3 of block G; checking A stores
            // G→[3], then checking B finds 3 under G and logs the error against B.
            bool passed = true;

            // The data-tag branch and the alarm-tag branch below differ only in whether dt or at
            // supplies the display name. An item with neither set is not checked here and passes.
            if (item.itemType == "DataTagFlag" && item.dt != null)
            {

                // The tag's parent is cast to DesignerCanvas, so the tag must sit directly on a
                // canvas.
                DesignerCanvas design = (DesignerCanvas)item.Parent;
                List<Connector> connecList = new List<Connector>();
                design.GetConnectors(item, connecList);
                foreach (Connector connek in connecList)
                {
                    foreach (Connection thisCon in connek.conVMod.ConnectionsLt)
                    {
                        // A connection whose source has no parent item, or whose source is an
                        // AdjoinerDot, is a wire segment. traceBackAdjoiner follows it back to the
                        // connection that starts at an item.
                        if (thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                        {
                            Connection monitoredConnection = thisCon.connVMod.traceBackAdjoiner();

                            // Only sources that are blocks, other than the tag itself, and that
                            // carry an output BlockItem are counted; connections from other item
                            // types are ignored.
                            if (monitoredConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI != item && monitoredConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && monitoredConnection.connVMod.OutputBi != null)
                            {
                                BlockVM attachedBlock = (BlockVM)monitoredConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                DesignerCanvas attatchedDesign = (DesignerCanvas)monitoredConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;
                                int attachConnecNumber = monitoredConnection.connVMod.OutputBi.itemID;
                                if (usedBlockItems.ContainsKey(attachedBlock.UniqueID))
                                {
                                    if(usedBlockItems[attachedBlock.UniqueID].Contains(attachConnecNumber))
                                    {
                                        AddError("More than one tag assigned to an output", "Tag " + item.dt.DisplayName + " is invalid.  \n " +
                                            " More than one tag can not be assigned to a block output.",item);
                                        passed = false;
                                    }
                                    else
                                    {
                                        usedBlockItems[attachedBlock.UniqueID].Add(attachConnecNumber);
                                    }
                                }
                                else
                                {
                                    usedBlockItems.Add(attachedBlock.UniqueID, new List<int> { attachConnecNumber });
                                }
                            }

                        }
                        else if(thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI != item && thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && thisCon.connVMod.OutputBi != null)
                        {
                            // A connection that starts directly at a block is recorded the same
                            // way, without tracing.
                            BlockVM attachedBlock = (BlockVM)thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                            DesignerCanvas attatchedDesign = (DesignerCanvas)thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;
                            int attachConnecNumber = thisCon.connVMod.OutputBi.itemID;
                            if (usedBlockItems.ContainsKey(attachedBlock.UniqueID))
                            {
                                if (usedBlockItems[attachedBlock.UniqueID].Contains(attachConnecNumber))
                                {
                                    AddError("More than one tag assigned to an output", "Tag " + item.dt.DisplayName + " is invalid.  \n " +
                                        " More than one tag can not be assigned to a block output.", item);
                                    passed = false;
                                }
                                else
                                {
                                    usedBlockItems[attachedBlock.UniqueID].Add(attachConnecNumber);
                                }
                            }
                            else
                            {
                                usedBlockItems.Add(attachedBlock.UniqueID, new List<int> { attachConnecNumber });
                            }
                        }
                    }
                }
            }
            if (item.itemType == "AlarmTagFlag" && item.at != null)
            {
                DesignerCanvas design = (DesignerCanvas)item.Parent;
                List<Connector> connecList = new List<Connector>();
                design.GetConnectors(item, connecList);
                foreach (Connector connek in connecList)
                {
                    foreach (Connection thisCon in connek.conVMod.ConnectionsLt)
                    {
                        // Repeats the tracing of the data-tag branch, taking the display name for
                        // the error from at.
                        if (thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                        {
                            Connection monitoredConnection = thisCon.connVMod.traceBackAdjoiner();

                            if (monitoredConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI != item && monitoredConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && monitoredConnection.connVMod.OutputBi != null)
                            {
                                BlockVM attachedBlock = (BlockVM)monitoredConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                DesignerCanvas attatchedDesign = (DesignerCanvas)monitoredConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;
                                int attachConnecNumber = monitoredConnection.connVMod.OutputBi.itemID;
                                if (usedBlockItems.ContainsKey(attachedBlock.UniqueID))
                                {
                                    if (usedBlockItems[attachedBlock.UniqueID].Contains(attachConnecNumber))
                                    {
                                        AddError("More than one tag assigned to an output", "Tag " + item.at.DisplayName + " is invalid.  \n " +
                                            " More than one tag can not be assigned to a block output.", item);
                                        passed = false;
                                    }
                                    else
                                    {
                                        usedBlockItems[attachedBlock.UniqueID].Add(attachConnecNumber);
                                    }
                                }
                                else
                                {
                                    usedBlockItems.Add(attachedBlock.UniqueID, new List<int> { attachConnecNumber });
                                }
                            }

                        }
                        else if (thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI != item && thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block" && thisCon.connVMod.OutputBi != null)
                        {
                            BlockVM attachedBlock = (BlockVM)thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                            DesignerCanvas attatchedDesign = (DesignerCanvas)thisCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent;
                            int attachConnecNumber = thisCon.connVMod.OutputBi.itemID;
                            if (usedBlockItems.ContainsKey(attachedBlock.UniqueID))
                            {
                                if (usedBlockItems[attachedBlock.UniqueID].Contains(attachConnecNumber))
                                {
                                    AddError("More than one tag assigned to an output", "Tag " + item.at.DisplayName + " is invalid.  \n " +
                                        " More than one tag can not be assigned to a block output.", item);
                                    passed = false;
                                }
                                else
                                {
                                    usedBlockItems[attachedBlock.UniqueID].Add(attachConnecNumber);
                                }
                            }
                            else
                            {
                                usedBlockItems.Add(attachedBlock.UniqueID, new List<int> { attachConnecNumber });
                            }
                        }
                    }
                }
            }
            return passed;
        }

        /// <summary>
        /// Returns true and shows nothing when the log is empty. Otherwise it builds one line per
        /// logged error as "name : message", appends a save prompt, opens an ErrorScreen with the
        /// given caption through Show, and returns false. The log is not cleared here.
        /// </summary>
        public bool CheckReport(string caption)
        {
            bool passed = true;
            if (ErrorLog.Count > 0)
            {
                passed = false;
                string report = "Error Report :";
                foreach (ErrorPoint error in ErrorLog)
                {
                    report += "\n";
                    report += error.ErrorName + " : " + error.ErrorMessage;
                }
                report += "\n\nWould you like to save this Error Report";

                View.ErrorScreen eS = new View.ErrorScreen(report, caption);
                eS.Show();
                
            }
            return passed;
        }

        /// <summary>
        /// Checks every input of the block against its own Min and Max after converting all three
        /// to Int64. The bounds are inclusive, so a value equal to Max or Min passes. Example:
        /// Value 120 with Max 100 logs the range error, while Value 100 does not.
        /// </summary>
        private bool minMaxCheck(DesignerItem thisItem, int thisNodeNum, int thisCanvasNum)
        {
            bool runGood = true;
            // Direct cast: PreWriteErrorCheck calls this only for items whose type is Block, and
            // their Content is cast to BlockVM here.
            BlockVM thisBlock = (BlockVM)thisItem.Content;
            foreach (BlockItem input in thisBlock.Inputs)
            {
                // Any conversion failure, such as a value that is not an integer string, lands in
                // the catch and is logged as invalid rather than out of range. The loop then
                // continues with the next input.
                try
                {
                    
                    Int64 value = Convert.ToInt64(input.Value);
                    Int64 max = Convert.ToInt64(input.Max);
                    Int64 min = Convert.ToInt64(input.Min);
                     
                    if (value > max)
                    {
                        AddError("Min-Max out of Range", "The value for the Input : " + ((DingoItem)input).DisplayName + " in " + thisBlock.DisplayName + 
                            " Block : "+thisBlock.blockNumber+" of PCCIV_Node " + thisNodeNum + ", Page " + thisCanvasNum + " is outside of it's Min - Max range.", thisItem);
                        runGood = false;
                    }
                    if (value < min)
                    {
                        AddError("Min-Max out of Range", "The value for the Input : " + ((DingoItem)input).DisplayName + " in " + thisBlock.DisplayName + 
                            " Block : " + thisBlock.blockNumber + " of PCCIV_Node " + thisNodeNum + ", Page " + thisCanvasNum + " is outside of it's Min - Max range.", thisItem);
                        runGood = false;
                    }
                    
                }
                catch (Exception)
                {
                    AddError("Min-Max out of Range", "The value for the Input : " + ((DingoItem)input).DisplayName + " in " + thisBlock.DisplayName + 
                        " Block : " + thisBlock.blockNumber + " of PCCIV_Node " + thisNodeNum + ", Page " + thisCanvasNum + " is invalid.", thisItem);
                    runGood = false;
                }
            }
                    return runGood;
        }

        

        /// <summary>
        /// Returns 2 when the block number is above the node manager's MAX_NUM_BLOCKS and 1
        /// otherwise. The result stays 2 even after a successful renumber, so the caller still
        /// reports it. Items that are not blocks return 1.
        /// </summary>
        private int blockChecker(DesignerCanvas dc, DesignerItem item, BlockNumberList bnumList, bool renumberBlocks, PCCIV_NodeManager NMtoUse)
        {
            int checkResult = 1; // 0 for error, 1 for good, 2 for number assigned
            if (item.itemType == "Block")
            {
                BlockVM thisBlock = item.Content as BlockVM;
                // The test is strictly greater, so a number equal to MAX_NUM_BLOCKS passes it.
                if (thisBlock.blockNumber > NMtoUse.loadedSpecs.MAX_NUM_BLOCKS)
                {
                    checkResult = 2;
                    AddError("Exceeding Max Block Number", "Block Number " + thisBlock.blockNumber.ToString() + " on PCCIV_Node " + dc.canVMod.Node.ToString() + 
                        " exceeds the max block number " + NMtoUse.loadedSpecs.MAX_NUM_BLOCKS.ToString(),item);
                    if (renumberBlocks)
                    {
                        // Picks the lowest number from 0 to MAX_NUM_BLOCKS - 1 that is not
                        // occupied, moves the block there and updates the occupied numbers so
                        // later blocks cannot take it. Example: with a limit of 100, block 150 and
                        // occupied numbers 0, 1 and 2, the block becomes 3 and 150 is removed. If
                        // every number is taken, the loop ends with no change and only the first
                        // error is logged.
                        for (var i = 0; i < NMtoUse.loadedSpecs.MAX_NUM_BLOCKS; i++)
                        {
                            if (!bnumList.OccupiedBlocks.Contains(i))
                            {
                                var oldBlockNumber = thisBlock.blockNumber;
                                thisBlock.blockNumber = i;
                                // changeTextBlock is called with the canvas's target controller
                                // after the number changes. Content is then reassigned with the
                                // same block object.
                                thisBlock.changeTextBlock(dc.canVMod.TargetController);
                                bnumList.OccupiedBlocks.Add(i);
                                bnumList.OccupiedBlocks.Remove(oldBlockNumber);

                                item.Content = thisBlock;
                                AddError("Exceeding Max Block Number", "Changed Block Number " + oldBlockNumber.ToString() + " on PCCIV_Node " + dc.canVMod.Node + 
                                    " to " + i.ToString(), item);
                                break;
                            }
                        }
                    }
                }
            }

            return checkResult;
        }

        /// <summary>
        /// Applies three rules per tag. It must have at most one connection in total across its
        /// connectors. Its tag object must be non-null, or the tag counts as unconnected. Its
        /// display name must not be shared with a different source address in ListToCheck's
        /// registers or coils.
        /// </summary>
        private bool TagNameCheck(DesignerItem item, DesignerCanvas dc)
        {
            bool passed = true;
            if (item.itemType == "DataTagFlag")
            {
                List<Connector> connecList = new List<Connector>();
                dc.GetConnectors(item, connecList);
                // Sums connections over all the tag's connectors. Example: two wires on one
                // connector give 2, which logs the multiple-links error.
                int checker = 0;
                foreach (var c in connecList)
                {
                    checker += c.conVMod.ConnectionsLt.Count;
                }
                if (checker > 1)
                {
                    AddError("Tag has multiple links", "Tag " + item.dt.DisplayName + " can only be connected to one item at a time.", item);
                    passed = false;
                }
                if (item.dt != null)
                {
                    // A used entry with the same name and the same sourceAddress is treated as
                    // this tag and passes; only the same name at a different address fails. The
                    // name comparison is exact and case sensitive. A clash with an alarm tag gets
                    // the message naming both kinds.
                    foreach(var usedItem in ListToCheck.usedRegs.Keys)
                    {
                        if (ListToCheck.usedRegs[usedItem].dt != null && ListToCheck.usedRegs[usedItem].dt.DisplayName == item.dt.DisplayName)
                        {
                            if (ListToCheck.usedRegs[usedItem].dt.sourceAddress != item.dt.sourceAddress)
                            {
                                AddError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used more than once.", item);
                                passed = false;
                            }
                        }
                        if (ListToCheck.usedRegs[usedItem].at != null && ListToCheck.usedRegs[usedItem].at.DisplayName == item.dt.DisplayName)
                        {
                            if (ListToCheck.usedRegs[usedItem].at.sourceAddress != item.dt.sourceAddress)
                            {
                                AddError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used in both a data tag and an alarm tag.", item);
                                passed = false;
                            }
                        }
                    }

                    // Coils are scanned with the same rules as registers, so a clash is found
                    // whichever list holds the other tag.
                    foreach (var usedItem in ListToCheck.usedCoils.Keys)
                    {
                        if (ListToCheck.usedCoils[usedItem].dt != null && ListToCheck.usedCoils[usedItem].dt.DisplayName == item.dt.DisplayName)
                        {
                            if (ListToCheck.usedCoils[usedItem].dt.sourceAddress != item.dt.sourceAddress)
                            {
                                AddError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used more than once.", item);
                                passed = false;
                            }
                        }
                        if (ListToCheck.usedCoils[usedItem].at != null && ListToCheck.usedCoils[usedItem].at.DisplayName == item.dt.DisplayName)
                        {
                            if (ListToCheck.usedCoils[usedItem].at.sourceAddress != item.dt.sourceAddress)
                            {
                                AddError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used in both a data tag and an alarm tag.", item);
                                passed = false;
                            }
                        }
                    }
                }
                    
                else
                {
                    AddError("Tag not connected to anything", "There is a tag on a canvas that isn't connected to anything. " +
                        "It must be removed before the error check can pass.", item);
                    passed = false;
                }
            }
            // Mirrors the data-tag branch using at. Here a matching data tag gets the both-kinds
            // message, and a matching alarm tag gets the used-more-than-once message.
            if (item.itemType == "AlarmTagFlag")
            {
                List<Connector> connecList = new List<Connector>();
                dc.GetConnectors(item, connecList);
                int checker = 0;
                foreach (var c in connecList)
                {
                    checker += c.conVMod.ConnectionsLt.Count;
                }
                if (checker > 1)
                {
                    AddError("Tag has multiple links", "Tag " + item.at.DisplayName + " can only be connected to one item at a time.", item);
                    passed = false;
                }
                if (item.at != null)
                {
                    foreach (var usedItem in ListToCheck.usedRegs.Keys)
                    {
                        if (ListToCheck.usedRegs[usedItem].dt != null && ListToCheck.usedRegs[usedItem].dt.DisplayName == item.at.DisplayName)
                        {
                            if (ListToCheck.usedRegs[usedItem].dt.sourceAddress != item.at.sourceAddress)
                            {
                                AddError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used in both a data tag and an alarm tag.", item);
                                passed = false;
                            }
                        }
                        if (ListToCheck.usedRegs[usedItem].at != null && ListToCheck.usedRegs[usedItem].at.DisplayName == item.at.DisplayName)
                        {
                            if (ListToCheck.usedRegs[usedItem].at.sourceAddress != item.at.sourceAddress)
                            {
                                AddError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used more than once.", item);
                                passed = false;
                            }
                        }
                    }

                    foreach (var usedItem in ListToCheck.usedCoils.Keys)
                    {
                        if (ListToCheck.usedCoils[usedItem].dt != null && ListToCheck.usedCoils[usedItem].dt.DisplayName == item.at.DisplayName)
                        {
                            if (ListToCheck.usedCoils[usedItem].dt.sourceAddress != item.at.sourceAddress)
                            {
                                AddError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used in both a data tag and an alarm tag.", item);
                                passed = false;
                            }
                        }
                        if (ListToCheck.usedCoils[usedItem].at != null && ListToCheck.usedCoils[usedItem].at.DisplayName == item.at.DisplayName)
                        {
                            if (ListToCheck.usedCoils[usedItem].at.sourceAddress != item.at.sourceAddress)
                            {
                                AddError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used more than once.", item);
                                passed = false;
                            }
                        }
                    }
                }
                    

                else
                {
                    AddError("Tag not connected to anything", "There is a tag on a canvas that isn't connected to anything. It must be removed before the error check can pass.", item);
                    passed = false;
                }
            }
            return passed;
        }

        /// <summary>
        /// Checks that the block's retentive inputs named X1 to X11 are non-decreasing in the order
        /// they appear in Inputs, not in the order of their names. Matching trims and upper-cases
        /// the display name, so " x3 " counts as X3. Equal neighbours pass, because only a strictly
        /// smaller value fails.
        /// </summary>
        private bool FxCheck(DesignerItem thisItem, int thisNodeNum, int thisCanvasNum)
        {
            bool runGood = true;
            BlockVM thisBlock = (BlockVM)thisItem.Content;
            string[] X_Values = new string[] { "X1", "X2", "X3", "X4", "X5", "X6", "X7", "X8", "X9", "X10", "X11" };

            List<Int64> SortOrder = new List<Int64>();
            foreach (var input in thisBlock.Inputs.Where(input => input.Retentive && X_Values.Contains(((DingoItem)input).DisplayName.Trim().ToUpper())))
            {
                try
                {
                    Int64 value = Convert.ToInt64(input.Value);

                    // A value at or below -150000 ends the scan for this block, so later X inputs
                    // are not checked.
                    if (value <= -150000)
                    {
                        break;
                    }

                    // Each value is compared with the last one added, and it is added even after
                    // failing, so the next input is compared with it. Example: X1 10, X2 5, X3 7
                    // logs an error for X2 only, since 7 is compared with 5.
                    if (SortOrder.Count > 0)
                    {
                        if (value < SortOrder.Last())
                        {
                            // Converts the raw integer to display form by dividing by 10 to the
                            // power InternalDecPt, then formatting with DisplayDecPt decimal
                            // places. Example: 1234 with InternalDecPt 2 and DisplayDecPt 1 gives
                            // 12.34, shown as "12.3".
                            string displayValue = (value / Math.Pow(10, input.InternalDecPt)).ToString(input.DisplayDecPt > 0 ? "0." + new string('0', (int)input.DisplayDecPt) : "0");
                            string errorFx = (SortOrder.Last() / Math.Pow(10, input.InternalDecPt)).ToString(input.DisplayDecPt > 0 ? "0." + new string('0', (int)input.DisplayDecPt) : "0");

                            AddError("X values must be in ascending order", ((DingoItem)input).DisplayName + " in " + thisBlock.DisplayName +
                            " Block: " + thisBlock.blockNumber + " of PCCIV_Node " + thisNodeNum + ", Page " + thisCanvasNum + " value (" + displayValue + ") is smaller than the previous X value " +
                                "(" + errorFx + ").", thisItem);
                            runGood = false;
                        }
                    }

                    SortOrder.Add(value);
                }
                catch (Exception)
                {
                    // An unconvertible value is logged with its raw text, plus the last added raw
                    // value if there is one. It is not added to the order.
                    AddError("X values must be in ascending order", ((DingoItem)input).DisplayName + " in " + thisBlock.DisplayName + 
                        " Block: " + thisBlock.blockNumber + " of PCCIV_Node " + thisNodeNum + ", Page " + thisCanvasNum + " value (" + input.Value + ")" +
                            (SortOrder.Count > 0 ? " is smaller than the previous X value (" + SortOrder.Last().ToString() + ")" : string.Empty) + ".", thisItem);
                    runGood = false;
                }
            }


            return runGood;
        }
    }
}
