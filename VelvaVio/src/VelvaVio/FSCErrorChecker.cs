/*
 * Checks FSC node configurations before they are written or opened, and collects each problem it
 * finds as an ErrorPoint in an ErrorLog that a WPF view can follow through PropertyChanged.
 * Construct it with the node map and the ModbusList. PreWriteErrorCheck or preWriteErrorCheckRead
 * then walks every node's items and sends each block and tag to the min/max, block-number,
 * node-net-source, tag-name and tag-source checks. Every failing check goes through AddError,
 * which skips entries the log already holds. Errors build up across calls until ClearLog swaps in
 * a fresh log. CheckStatus and CheckReport then read the result, and OpenCheck runs a separate set
 * of storage rules for firmware below 5.
 */
using BelviLia;
using VelvaVio.FSCBufferObjects;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace VelvaVio
{
    public class FSCErrorChecker : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for ErrorLog. Assign it through the property, not directly, so bound views
        /// receive the change notification.
        /// </summary>
        private ErrorLog errorLog;
        /// <summary>
        /// Maps node number to node. Only the two-argument constructor sets it, so GlobalIDCheck
        /// and both pre-write checks need that constructor; otherwise reading Keys or Count throws
        /// NullReferenceException.
        /// </summary>
        private Dictionary<int, FSCNode> Nodes;
        /// <summary>
        /// Register and coil usage that TagNameCheck searches for name clashes. Only the
        /// two-argument constructor sets it, so the tag checks reached from the pre-write methods
        /// need that constructor.
        /// </summary>
        private ModbusList ListToCheck;
        public ErrorLog ErrorLog
        {
            get { return errorLog; }
            // Raises "ErrorLog" only when the new value differs under !=. Assigning the same log
            // again notifies no one, while ClearLog's new instance does notify.
            set
            {
                if (errorLog != value)
                {
                    errorLog = value;
                    NotifyPropertyChanged("ErrorLog");
                }
            }
        }

        /// <summary>
        /// Both maps are kept by reference rather than copied. Changes the caller later makes to
        /// the node map or the ModbusList are seen by the next check run.
        /// </summary>
        public FSCErrorChecker(Dictionary<int, FSCNode> nodestoCheck, ModbusList list)
        {

            ErrorLog = new ErrorLog();

            Nodes = nodestoCheck;
            ListToCheck = list;

        }
        /// <summary>
        /// Leaves Nodes and ListToCheck null. Only the members that do not read them can be used:
        /// ClearLog, AddError, CheckReport, CheckStatus, OpenCheck, special3Errors and
        /// isAlphaNumeric.
        /// </summary>
        public FSCErrorChecker()
        {
            ErrorLog = new ErrorLog();
        }

        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it invokes every subscriber with
        /// this checker as sender and the given property name.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Resets the log for a new check run. The setter announces "ErrorLog", and the three extra
        /// notifications match the ones AddError raises, so views bound to those names refresh as
        /// well.
        /// </summary>
        public void ClearLog()
        {
            ErrorLog = new ErrorLog();
            NotifyPropertyChanged("ErrorName");
            NotifyPropertyChanged("ErrorMessage");
            NotifyPropertyChanged("ErrorTarget");
        }

        /// <summary>
        /// Shows a modal message box with an OK button and the Hand icon, so the calling thread
        /// waits until the user closes it. OpenCheck calls it at most once per call, guarded by its
        /// flag.
        /// </summary>
        public void special3Errors()
        {
            System.Windows.MessageBox.Show("THIS CONFIG WILL NOT RUN CORRECTLY WITH FIRMWARE VERSION 4 OR LOWER :\n\n1) The FSC Controller firmware MUST be running version 5 (or higher)\n\n2) This file MUST be Converted to firmware version 5 and saved\n\n3) Write the upgraded config to the FSC\n\n4) You WILL NOT be able to write this file to an FSC with firmware less than 5\n\n5) Run error check for details", "COMPATABILITY ERROR", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }

        /// <summary>
        /// Single entry point for recording a problem. A null target means a system-wide error that
        /// is not tied to one canvas item.
        /// </summary>
        public void AddError(String name, String message, DesignerItem target)
        {
            ErrorPoint er = new ErrorPoint(name, message, target);
            // Whether a new ErrorPoint counts as a duplicate is decided by the log's
            // ContainsOverride. When it is found, nothing is added and no notification is raised.
            if (ErrorLog.ContainsOverride(er) == false)
            {
                ErrorLog.AddOverride(er);
                NotifyPropertyChanged("ErrorName");
                NotifyPropertyChanged("ErrorMessage");
                NotifyPropertyChanged("ErrorTarget");

            }

        }


        /// <summary>
        /// Returns false only when the two global config IDs differ and more than one node is
        /// loaded. With a single node, a changed ID passes without an error.
        /// </summary>
        public bool GlobalIDCheck()
        {
            bool ret = true;


            if (BelviLia.GlobalVariables.oldglobalID != BelviLia.GlobalVariables.newglobalID)
            {
                if (Nodes.Count > 1)
                {
                    ret = false;
                    AddError("ConfigID Changed", "The Node Net has changed, all Nodes must be reloaded in order to communicate properly.", null);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns 1 or 0 and never 2, because it does not call blockChecker. It walks each node's
        /// numbered item list instead of its canvases, and it compares the block count with the
        /// CompareVariables limit rather than the GlobalVariables one.
        /// </summary>
        public int preWriteErrorCheckRead(bool renumberBlocks)
        {
            int ret = 1;
             
            foreach (int nodeNum in Nodes.Keys)
            {
                int numBlocks = 0;
                // Created fresh for every node, so a block output claimed by two tags is only
                // reported when both tags belong to the same node.
                Dictionary<Guid, List<int>> UsedBlockItems = new Dictionary<Guid, List<int>>();
                foreach (DesignerItem thisItem in Nodes[nodeNum].BlockNumberList.NumberedDesignerItemList.Values)
                {

                    if (thisItem.itemType == "Block")
                    {
                        numBlocks += 1;
                    }
                    // The count is raised before the test, so a limit of 3 breaks on the fourth
                    // block, before that block is checked. The break leaves this node's loop and
                    // logs no error, so the only sign is the return of 0.
                    if (numBlocks > BelviLia.CompareVariables.MAX_NUM_BLOCKS) {
                        ret = 0;
                        break;
                    }

                    // minMaxChecknoC only returns a result and logs nothing, so a min/max failure
                    // found on this path changes the return code but adds nothing to the report.
                    if (thisItem.itemType == "Block")
                    {
                        if(!minMaxChecknoC(thisItem, nodeNum))
                        {
                                ret = 0;
                        }

                       

                    }
                    else
                    {
                        if (thisItem.itemType == "DataTagFlag")
                        {
                            if (!TagNameCheck(thisItem))
                            {
                                ret = 0;
                            }
                            
                            if (!TagSourceCheck(thisItem, UsedBlockItems))
                            {
                                ret = 0;
                            }
                        }
                        if (thisItem.itemType == "AlarmTagFlag")
                        {
                            if (!TagNameCheck(thisItem))
                            {
                                ret = 0;
                            }
                            
                            if (!TagSourceCheck(thisItem, UsedBlockItems))
                            {
                                ret = 0;
                            }
                        }
                    }
                    
                }
            }
           
            


            return ret;
        }

        /// <summary>
        /// Reads Content as a VisualBlock and tests every input, with min and max both inclusive.
        /// With min 0 and max 100, a value of 100 passes and 101 fails. The check does not stop at
        /// the first failing input.
        /// </summary>
        private bool minMaxChecknoC(DesignerItem thisItem, int thisNodeNum)
        {
            bool ret = true;
            VisualBlock thisVisBlock = (VisualBlock)thisItem.Content;
            foreach (Input thisInput in thisVisBlock.Inputs)
            {
                try
                {
                    // Convert.ToInt32 throws on text that is not an integer, such as "12.5", and
                    // on values outside the int range. The catch below turns that into a failure.
                    int val = Convert.ToInt32(thisInput.Value);
                    int max = Convert.ToInt32(thisInput.Max1);
                    int min = Convert.ToInt32(thisInput.Min1);

                    if (val > max)
                    {

                        ret = false;
                    }
                    if (val < min)
                    {
                        
                        ret = false;
                    }

                }
                catch (Exception e)
                {

                    // A conversion error in any of the three fields marks the block as failing.
                    // The loop then goes on to the next input.
                    ret = false;

                }


                
            }
            return ret;
        }

        /// <summary>
        /// Returns 1 when everything passes. It returns 0 for limit, min/max, tag or node-net
        /// source failures, and 2 when blockChecker reports a block number above the limit. Because
        /// blockChecker's code overwrites ret, the last non-1 block result decides between 0 and 2:
        /// a min/max failure on one block followed by an over-limit number on a later block ends as
        /// 2.
        /// </summary>
        public int PreWriteErrorCheck(bool renumberBlocks, FSCBufferObjects.OutBuffer.BlockwareDefinitions blockwareDefinitions)
        {
            int ret = 1;

            // System-wide limits are checked before any node. Both the analog and the discrete
            // count are compared and logged independently, so one run can report both.
            if (blockwareDefinitions.AnalogRemote.Count > BelviLia.GlobalVariables.MAX_MODBUS_REGISTERS)
            {
                AddError("Total System Analog NodeNet Limit Exceeded", blockwareDefinitions.AnalogRemote.Count.ToString() + " exceeds the Total System Analog Broadcast NodeNet Limit of " + BelviLia.GlobalVariables.MAX_MODBUS_REGISTERS.ToString(), null);

                ret = 0;
            }

            if (blockwareDefinitions.DiscreteRemote.Count > BelviLia.GlobalVariables.MAX_MODBUS_COILS)
            {
                AddError("Total System Discrete NodeNet Limit Exceeded", blockwareDefinitions.DiscreteRemote.Count.ToString() + " exceeds the Total System Discrete Broadcast NodeNet Limit of " + BelviLia.GlobalVariables.MAX_MODBUS_COILS.ToString(), null);

                ret = 0;
            }

            foreach (int nodeNum in Nodes.Keys)
            {
                int numBlocks = 0;
                // Shared by every page of one node, so two tags on different pages of the same
                // node that claim the same block output are caught. The dictionary restarts at the
                // next node.
                Dictionary<Guid, List<int>> UsedBlockItems = new Dictionary<Guid, List<int>>();
                foreach (int canvasNum in Nodes[nodeNum].NodePages.Keys)
                {
                    // Only children that are DesignerItems are visited, and OfType skips every
                    // other kind of UIElement on the canvas.
                    foreach(DesignerItem thisItem in Nodes[nodeNum].NodePages[canvasNum].Children.OfType<DesignerItem>()){

                        if (thisItem.itemType == "Block")
                        {
                            numBlocks += 1;
                        }
                        // numBlocks keeps counting across pages, but this break only leaves the
                        // current page's loop. Once the count is over the limit, each later page
                        // of the node breaks on its first item. No error is logged for the
                        // overflow itself, only ret is set.
                        if (numBlocks > BelviLia.GlobalVariables.MAX_NUM_BLOCKS) {
                            ret = 0;
                            break;
                        }

                        DesignerCanvas currentCanvas = Nodes[nodeNum].NodePages[canvasNum];
                        if (thisItem.itemType == "Block")
                        {
                            // minMaxCheck logs its own detailed errors. Here only the return code
                            // is kept.
                            if(!minMaxCheck(thisItem, nodeNum, canvasNum))
                            {
                                ret = 0;
                            }
                            // blockChecker runs once here to get its result code. Its value
                            // replaces ret: 2 means a block number above the limit, 0 means an
                            // NNDIN or NNAIN source problem.
                            int blockResult = blockChecker(currentCanvas, thisItem, Nodes[nodeNum].BlockNumberList, renumberBlocks);
                            if(blockResult != 1)
                            {
                                ret = blockResult;
                            }
                                
                        }
                        else
                        {
                            if (thisItem.itemType == "DataTagFlag")
                            {
                                if (!TagNameCheck(thisItem))
                                {
                                    ret = 0;
                                }
                               
                                if (!TagSourceCheck(thisItem, UsedBlockItems))
                                {
                                    ret = 0;
                                }
                            }
                            if (thisItem.itemType == "AlarmTagFlag")
                            {
                                if (!TagNameCheck(thisItem))
                                {
                                    ret = 0;
                                }
                                
                                if (!TagSourceCheck(thisItem, UsedBlockItems))
                                {
                                    ret = 0;
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true when the log is empty. Otherwise it builds the text and opens an
        /// ErrorScreen with Show, which does not wait, so false comes back while the window is
        /// still open.
        /// </summary>
        public bool CheckReport(string caption)
        {
            bool ret = true;

            if (this.ErrorLog.Count > 0)
            {
                ret = false;
                // With two errors A : x and B : y, the text becomes "Error Report :\nA : x\n\nB :
                // y\n\n\nWould you like to save this Error Report". Each entry starts and ends
                // with a newline.
                string errPrint = "Error Report :";
                foreach (ErrorPoint er in this.ErrorLog)
                {
                    errPrint += "\n";
                    errPrint = errPrint + er.ErrorName + " : " + er.ErrorMessage;
                    errPrint += "\n";
                }
                errPrint += "\n\nWould you like to save this Error Report";

                View.ErrorScreen window = new View.ErrorScreen(errPrint, caption);
                window.Show();
            }
            return ret;
        }

        /// <summary>
        /// Same emptiness test as CheckReport, but it opens no window.
        /// </summary>
        public bool CheckStatus()
        {
            bool ret = true;
            if (this.ErrorLog.Count > 0)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// comp chooses whether firmware version, storage limit and item set come from
        /// CompareVariables or from GlobalVariables. specialerror allows the modal warning to
        /// appear. A second round of checks uses the firmware of the selected connection. Returns
        /// false if any storage or COUNT/DTTO rule fails.
        /// </summary>
        public bool OpenCheck(FSCNode currentNode, FSCConnection SelectedConnection, bool comp, bool specialerror)
        {
            bool ret = true;
            // Shared by every branch, so special3Errors appears at most once per call even when
            // several rules fail.
            bool flag = true;

            if (comp)

            {
                if (BelviLia.CompareVariables.FIRMWARE_MAJOR_VERSION < 5)
                {
                    
                    // GetBlockStorageTotal is compared with the storage limit of the chosen
                    // variable set. The message text is fixed and does not contain the limit.
                    if(currentNode.GetBlockStorageTotal() > BelviLia.CompareVariables.MAX_BLOCK_STORAGE)
                    {
                        if (specialerror)
                        {
                            if (flag)
                            {
                                special3Errors();
                                flag = false;
                            }
                        }
                        AddError("BlockStorageOutOfRange", "Firmware below firmware 5 only has 256 units of block storage, you will not be able to write this config.  You must upgrade to firmware 5 for more storage.", null);
                        ret = false;
                    }

                    // The numbered lists are rebuilt before they are read, so
                    // NumberedVisualBlockList reflects the node's current blocks under the
                    // selected item set.
                    currentNode.BlockNumberList.MakeNumberedBlockLists(currentNode, BelviLia.CompareVariables.LoadedItemSet);

                    // Keys come from NumberedVisualBlockList and a block has a single DisplayName,
                    // so each key is added at most once and Add cannot throw on a duplicate.
                    Dictionary<int, VisualBlock> countAndDttoBlocks = new Dictionary<int, VisualBlock>();

                    foreach (var thisitem in currentNode.BlockNumberList.NumberedVisualBlockList)
                    {
                        if (thisitem.Value.DisplayName == "COUNT")
                        {
                            countAndDttoBlocks.Add(thisitem.Key, thisitem.Value);
                        }
                        if (thisitem.Value.DisplayName == "DTTO")
                        {
                            countAndDttoBlocks.Add(thisitem.Key, thisitem.Value);
                        }
                    }

                    // Lets the warning be considered only for the first interfering pair. Later
                    // pairs are still logged.
                    bool normal = true;
                    if (countAndDttoBlocks.Count > 0)
                    {
                        foreach (int intkey in countAndDttoBlocks.Keys)
                        {
                            // A COUNT or DTTO block conflicts with the entry at the next key when
                            // that entry uses block storage. For example, COUNT at key 10 and a
                            // block at key 11 with blockStorage 2 logs an error. The message names
                            // both blocks by their blockNumber property.
                            if (currentNode.BlockNumberList.NumberedVisualBlockList.ContainsKey(intkey + 1))
                            {
                                if (currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].blockStorage > 0)
                                {
                                    if (normal)
                                    {
                                        normal = false;
                                        if (specialerror)
                                        {
                                            if (flag)
                                            {
                                                special3Errors();
                                                flag = false;
                                            }
                                        }
                                    }
                                    AddError("BlockStorageOutOfRange", "Block " + countAndDttoBlocks[intkey].blockNumber.ToString() + ":" + countAndDttoBlocks[intkey].DisplayName + " is interfering with Block " + currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].blockNumber.ToString() + ":" + currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].DisplayName + ".  Convert to Firmware version 5.", null);
                                    ret = false;
                                }
                            }


                        }
                    }


                }
            }
            else
            {
                // Same three checks as the comp branch, but the firmware version, storage limit
                // and LoadedItemDef come from GlobalVariables.
                if (BelviLia.GlobalVariables.FIRMWARE_MAJOR_VERSION < 5)
                {

                    if (currentNode.GetBlockStorageTotal() > BelviLia.GlobalVariables.MAX_BLOCK_STORAGE)
                    {
                        if (specialerror)
                        {
                            if (flag)
                            {
                                special3Errors();
                                flag = false;
                            }
                        }
                        AddError("BlockStorageOutOfRange", "Firmware below firmware 5 only has 256 units of block storage, you will not be able to write this config.  You must upgrade to firmware 5 for more storage.", null);
                        ret = false;
                    }

                    currentNode.BlockNumberList.MakeNumberedBlockLists(currentNode, BelviLia.GlobalVariables.LoadedItemDef);

                    Dictionary<int, VisualBlock> countAndDttoBlocks = new Dictionary<int, VisualBlock>();

                    foreach (var thisitem in currentNode.BlockNumberList.NumberedVisualBlockList)
                    {
                        if (thisitem.Value.DisplayName == "COUNT")
                        {
                            countAndDttoBlocks.Add(thisitem.Key, thisitem.Value);
                        }
                        if (thisitem.Value.DisplayName == "DTTO")
                        {
                            countAndDttoBlocks.Add(thisitem.Key, thisitem.Value);
                        }
                    }

                    bool normal = true;
                    if (countAndDttoBlocks.Count > 0)
                    {
                        foreach (int intkey in countAndDttoBlocks.Keys)
                        {
                            if (currentNode.BlockNumberList.NumberedVisualBlockList.ContainsKey(intkey + 1))
                            {
                                if (currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].blockStorage > 0)
                                {
                                    if (normal)
                                    {
                                        normal = false;
                                        if (specialerror)
                                        {
                                            if (flag)
                                            {
                                                special3Errors();
                                                flag = false;
                                            }
                                        }
                                    }

                                    AddError("BlockStorageOutOfRange", "Block " + countAndDttoBlocks[intkey].blockNumber.ToString() + ":" + countAndDttoBlocks[intkey].DisplayName + " is interfering with Block " + currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].blockNumber.ToString() + ":" + currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].DisplayName + ".  Convert to Firmware version 5.", null);
                                    ret = false;
                                }
                            }
                        }
                    }
                }
            }

            // The connection round runs only while nothing has failed yet. Every earlier failure
            // logged an error together with ret = false, so the repeated checks cannot report the
            // same problem twice in one call.
            if (ret)
            {
                if ((SelectedConnection != null))
                {

                    // The node's own firmware setting may already be 5 or higher. This round
                    // applies the same rules again when the device on the selected connection
                    // reports firmware below 5.
                    if ((SelectedConnection.FirmVer < 5))
                    {

                        if (comp)
                        {
                            if (currentNode.GetBlockStorageTotal() > BelviLia.CompareVariables.MAX_BLOCK_STORAGE)
                            {
                                if (specialerror)
                                {
                                    if (flag)
                                    {
                                        special3Errors();
                                        flag = false;
                                    }
                                }
                                AddError("BlockStorageOutOfRange", "Firmware below firmware 5 only has 256 units of block storage, you will not be able to write this config.  You must upgrade to firmware 5 for more storage.", null);
                                ret = false;
                            }
                        }
                        else
                        {
                            if (currentNode.GetBlockStorageTotal() > BelviLia.GlobalVariables.MAX_BLOCK_STORAGE)
                            {
                                if (specialerror)
                                {
                                    if (flag)
                                    {
                                        special3Errors();
                                        flag = false;
                                    }
                                }
                                AddError("BlockStorageOutOfRange", "Firmware below firmware 5 only has 256 units of block storage, you will not be able to write this config.  You must upgrade to firmware 5 for more storage.", null);
                                ret = false;
                            }
                        }


                        // The lists are rebuilt again with the item set chosen by comp before the
                        // COUNT/DTTO scan below.
                        if (comp)
                        {
                            currentNode.BlockNumberList.MakeNumberedBlockLists(currentNode, BelviLia.CompareVariables.LoadedItemSet);
                        }
                        else
                        {
                            currentNode.BlockNumberList.MakeNumberedBlockLists(currentNode, BelviLia.GlobalVariables.LoadedItemDef);
                        }


                        Dictionary<int, VisualBlock> countAndDttoBlocks = new Dictionary<int, VisualBlock>();

                        foreach (var thisitem in currentNode.BlockNumberList.NumberedVisualBlockList)
                        {
                            if (thisitem.Value.DisplayName == "COUNT")
                            {
                                countAndDttoBlocks.Add(thisitem.Key, thisitem.Value);
                            }
                            if (thisitem.Value.DisplayName == "DTTO")
                            {
                                countAndDttoBlocks.Add(thisitem.Key, thisitem.Value);
                            }
                        }

                        bool normal = true;
                        if (countAndDttoBlocks.Count > 0)
                        {
                            foreach (int intkey in countAndDttoBlocks.Keys)
                            {
                                if (currentNode.BlockNumberList.NumberedVisualBlockList.ContainsKey(intkey + 1))
                                {
                                    if (currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].blockStorage > 0)
                                    {
                                        if (normal)
                                        {
                                            normal = false;
                                            if (specialerror)
                                            {
                                                if (flag)
                                                {
                                                    special3Errors();
                                                    flag = false;
                                                }
                                            }
                                        }
                                        AddError("BlockStorageOutOfRange", "Block " + countAndDttoBlocks[intkey].blockNumber.ToString() + ":" + countAndDttoBlocks[intkey].DisplayName + " is interfering with Block " + currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].blockNumber.ToString() + ":" + currentNode.BlockNumberList.NumberedVisualBlockList[intkey + 1].DisplayName + ".  Convert to Firmware version 5.", null);
                                        ret = false;
                                    }
                                }


                            }
                        }

                    }
                }
            }

            return ret;
                
        }

        /// <summary>
        /// Works on BlockVM content. It converts each BlockItem into an Input so the same Value,
        /// Min1 and Max1 test as minMaxChecknoC applies. Unlike that method it logs an error naming
        /// the input, block, node and page for every failure.
        /// </summary>
        private bool minMaxCheck(DesignerItem thisItem, int thisNodeNum, int thisCanvasNum)
        {
            bool ret = true;
            BlockVM thisBlock = (BlockVM)thisItem.Content;
            foreach (DraveZa_Library.BlockItem thisconnector in thisBlock.Inputs)
            {
                Input thisInput = FSCBufferObjects.ItemConverter._BlockItemToInput(thisconnector);
                try
                {
                    int val = Convert.ToInt32(thisInput.Value);
                    int max = Convert.ToInt32(thisInput.Max1);
                    int min = Convert.ToInt32(thisInput.Min1);

                    // Both bounds are inclusive and tested separately. Each failing test calls
                    // AddError, and AddError drops entries the log already holds.
                    if (val > max)
                    {
                        AddError("Min-Max out of Range", "The value for the Input : " + thisInput.DisplayName + " in " + thisBlock.DisplayName + " Block : " + thisBlock.blockNumber.ToString() + " of Node " + thisNodeNum.ToString() + ", Page " + thisCanvasNum.ToString() + " is outside of it's Min - Max range.", thisItem);
                        ret = false;
                    }
                    if (val < min)
                    {
                        AddError("Min-Max out of Range", "The value for the Input : " + thisInput.DisplayName + " in " + thisBlock.DisplayName + " Block : " + thisBlock.blockNumber.ToString() + " of Node " + thisNodeNum.ToString() + ", Page " + thisCanvasNum.ToString() + " is outside of it's Min - Max range.", thisItem);
                        ret = false;
                    }

                }
                catch (Exception e)
                {
                    // Reached when Value, Max1 or Min1 cannot be converted to int. The message
                    // says "invalid" instead of "outside of its range" and uses the same error
                    // name.
                    AddError("Min-Max out of Range", "The value for the Input : " + thisInput.DisplayName + " in " + thisBlock.DisplayName + " Block : " + thisBlock.blockNumber.ToString() + " of Node " + thisNodeNum.ToString() + ", Page " + thisCanvasNum.ToString() + " is invalid.", thisItem);
                    ret = false;

                }


                
            }
            return ret;
        }

        /// <summary>
        /// Returns 1, 2 when the block number is over the limit, or 0 when the node-net source is
        /// wrong. The node-net checks run after the number check and can replace 2 with 0. A block
        /// that is both over the limit and an NNDIN with a bad source therefore returns 0.
        /// </summary>
        private int blockChecker(DesignerCanvas dc, DesignerItem item, FSCBufferObjects.OutBuffer.BlockNumberList bnumList, bool renumberblocks)
        {
            int ret = 1;
            if (item.itemType == "Block")
            {
                BlockVM thisBlock = item.Content as BlockVM;
                // The test is strictly greater, so a block number equal to MAX_NUM_BLOCKS passes
                // here, even though renumbering below only hands out 0 to MAX_NUM_BLOCKS - 1.
                if (thisBlock.blockNumber > BelviLia.GlobalVariables.MAX_NUM_BLOCKS)
                {
                    ret = 2;

                    AddError("Exceeding Max Block Number", "Block Number " + thisBlock.blockNumber.ToString() + " on Node " + dc.canVMod.Node.ToString() + " exceeds the max block number " + BelviLia.GlobalVariables.MAX_NUM_BLOCKS.ToString(), item);

                    // Renumbering changes the block in place and keeps ret at 2, so the caller
                    // still sees the over-limit code. If every number below the limit is taken,
                    // nothing changes and only the first error remains.
                    if (renumberblocks == true)
                    {

                        // Takes the lowest free number. With OccupiedBlocks {0, 1, 3}, a block
                        // numbered above the limit becomes block 2.
                        for (int n = 0; n < BelviLia.GlobalVariables.MAX_NUM_BLOCKS; n++)
                        {
                            if (!bnumList.OccupiedBlocks.Contains(n))
                            {
                                // The old number is captured before it is overwritten. This lets
                                // OccupiedBlocks swap old for new and lets the second log entry
                                // report the change.
                                int oldnum = thisBlock.blockNumber;
                                thisBlock.blockNumber = n;
                                // The block's displayed text is refreshed through the canvas's
                                // target controller so it shows the new number.
                                thisBlock.changeTextBlock(dc.canVMod.TargetController);

                                bnumList.OccupiedBlocks.Add(n);
                                bnumList.OccupiedBlocks.Remove(oldnum);

                                item.Content = thisBlock;

                                AddError("Exceeding Max Block Number", "Changed Block Number " + oldnum.ToString() + " on Node " + dc.canVMod.Node.ToString() + " to " + n.ToString(), item);
                                
                                break;
                            }
                        }
                    }


                }


                if (thisBlock.DisplayName == "NNDIN")
                {
                    List<Connector> connectorlist = new List<Connector>();

                    // GetConnectors fills the list passed in with this item's connectors. Every
                    // connection on each of them is then inspected.
                    dc.GetConnectors(item, connectorlist);

                    bool anyOffPage = false;
                    foreach (Connector conn in connectorlist)
                    {
                        foreach (Connection connec in conn.conVMod.ConnectionsLt)
                        {
                            if (connec.connVMod.InputBi != null)
                            {
                                if (connec.connVMod.InputBi.Name == "bInNNDINInput")
                                {
                                    // Any connection on that input counts as a source. A source
                                    // that is not an off-page connector, or one that stays on
                                    // this node, is an error.
                                    anyOffPage = true;
                                    // The source connector has no parent item when the wire
                                    // arrives through an adjoiner. traceBackAdjoiner follows it
                                    // back to the connection whose source sits on a real item.
                                    DesignerItem DT;
                                    if (connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                    {
                                        DT = connec.connVMod.traceBackAdjoiner().connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    }
                                    else
                                    {
                                        DT = connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    }
                                    // The off-page connector's source canvas must belong to a
                                    // different node. A direct wire, or a link that stays inside
                                    // the same node, is an error for a node-net input.
                                    if (DT.itemType != "OffPageConnector" || ((DesignerCanvas)DT.offscreenBlock.Source.Parent).canVMod.Node == dc.canVMod.Node)
                                    {
                                        AddError("Incomplete NNDIN", "The Input for NNDIN Block " + thisBlock.blockNumber.ToString() + " on Node " + dc.canVMod.Node.ToString() + " must come from another node through an Offpage Connector", item);
                                        ret = 0;
                                    }
                                }
                            }
                        }
                    }
                    // No connection lands on the node-net input at all. This logs a separate "no
                    // source" error next to any source errors above.
                    if (anyOffPage == false)
                    {
                        AddError("Incomplete NNDIN", "NNDIN Block " + thisBlock.blockNumber.ToString() + " on Node " + dc.canVMod.Node.ToString() + " does not have a source for it's Input.  This source must come from another node through an Offpage Connector.", item);
                        ret = 0;
                    }
                }

                // NNAIN follows the same rules as NNDIN, keyed on the NNAIN input name and logged
                // under its own error name.
                if (thisBlock.DisplayName == "NNAIN")
                {
                    List<Connector> connectorlist = new List<Connector>();

                    dc.GetConnectors(item, connectorlist);

                    bool anyOffPage = false;
                    foreach (Connector conn in connectorlist)
                    {
                        foreach (Connection connec in conn.conVMod.ConnectionsLt)
                        {
                            if (connec.connVMod.InputBi != null)
                            {
                                if (connec.connVMod.InputBi.Name == "bInNNAINInput")
                                {
                                    anyOffPage = true;
                                    DesignerItem DT;
                                    if (connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                    {
                                        DT = connec.connVMod.traceBackAdjoiner().connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    }
                                    else
                                    {
                                        DT = connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    }
                                    if (DT.itemType != "OffPageConnector" || ((DesignerCanvas)DT.offscreenBlock.Source.Parent).canVMod.Node == dc.canVMod.Node)
                                    {
                                        AddError("Incomplete NNAIN", "The Input for NNAIN Block " + thisBlock.blockNumber.ToString() + " on Node " + dc.canVMod.Node.ToString() + " must come from another node through an Offpage Connector", item);
                                        ret = 0;

                                    }
                                }
                            }
                        }
                    }
                    // As for NNDIN, a missing input connection is reported on its own.
                    if (anyOffPage == false)
                    {
                        AddError("Incomplete NNAIN", "NNAIN Block " + thisBlock.blockNumber.ToString() + " on Node " + dc.canVMod.Node.ToString() + " does not have a source for it's Input.  This source must come from another node through an Offpage Connector.", item);
                        ret = 0;
                    }
                }
            }



            return ret;
        }

        /// <summary>
        /// Null input throws NullReferenceException on Length. An empty string fails the last
        /// pattern, which needs at least one character.
        /// </summary>
        public static bool isAlphaNumeric(string strToCheck)
        {
            // Counts the periods as the length lost when they are removed. "a.b.c" has 2, which
            // allows 84 characters in total.
            int numofPeriods = strToCheck.Length - strToCheck.Replace(".", "").Length;
            // The cap applies to the whole name, not to each segment. A 50-character part plus
            // ".x" is 52 characters with one period, under the limit of 56, so it passes this
            // test.
            if (strToCheck.Length > (28 * (numofPeriods + 1)))
            {
                return false;
            }
            // Rejects any name that begins with a digit. Only the start is anchored, so "9abc"
            // fails while "abc9" does not.
            if (System.Text.RegularExpressions.Regex.IsMatch(strToCheck, "^[0-9]+"))
            {
                return false;
            }
            // Rejects any name that begins with a period.
            if (System.Text.RegularExpressions.Regex.IsMatch(strToCheck, "^[.]+"))
            {
                return false;
            }

            // \w covers Unicode letters, digits and underscore, and \s lets whitespace through. A
            // name such as "Tank Level" therefore passes.
            System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(@"^[\w\s._]+$");
            return rg.IsMatch(strToCheck);
        }

        /// <summary>
        /// Checks a data or alarm tag's name format, then its uniqueness against every register and
        /// coil entry in ListToCheck. Entries with the same name and the same sourceAddress count
        /// as the tag itself and are skipped. Any other entry with the same name logs an error, so
        /// several clashes can produce several entries.
        /// </summary>
        private bool TagNameCheck(DesignerItem item)
        {
            bool ret = true;

            if (item.itemType == "DataTagFlag")
            {
                if (item.dt != null)
                {
                    if (isAlphaNumeric(item.dt.DisplayName) == false)
                    {
                        AddError("Tag Name Invalid", "Tag Name " + item.dt.DisplayName + " is invalid.  \n  The max length a name can be is 28 characters imbetween periods. " + "\n  A tag name must start with a letter or an underscore.  " + "\n  A tag name can contain only letters, numbers and the symbols '.' or '_'", item);
                        ret = false;
                    }

                    // Each register entry can hold both a data tag and an alarm tag, and both are
                    // compared. A clash with the data tag logs "used more than once", and a clash
                    // with the alarm tag logs "used in both".
                    foreach (int i in ListToCheck.usedRegs.Keys)
                    {
                        if (ListToCheck.usedRegs[i].dt != null)
                        {
                            if (ListToCheck.usedRegs[i].dt.DisplayName == item.dt.DisplayName)
                            {
                                // The sourceAddress comparison tells a tag apart from its own
                                // entry. A tag named Pump1 with source 5 clashes with another
                                // Pump1 at source 7, but not with itself.
                                if (ListToCheck.usedRegs[i].dt.sourceAddress != item.dt.sourceAddress)
                                {
                                    AddError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used more than once.", item);
                                    ret = false;
                                }
                            }
                        }
                        if (ListToCheck.usedRegs[i].at != null)
                        {
                            if (ListToCheck.usedRegs[i].at.DisplayName == item.dt.DisplayName)
                            {
                                if (ListToCheck.usedRegs[i].at.sourceAddress != item.dt.sourceAddress)
                                {
                                    AddError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used in both a data tag and an alarm tag.", item);
                                    ret = false;
                                }
                            }
                        }
                    }

                    // Coils are searched with the same two comparisons as registers, so a name
                    // taken by a discrete tag also counts.
                    foreach (int regNum in ListToCheck.usedCoils.Keys)
                    {
                        if (ListToCheck.usedCoils[regNum].dt != null)
                        {
                            if (ListToCheck.usedCoils[regNum].dt.DisplayName == item.dt.DisplayName)
                            {
                                if (ListToCheck.usedCoils[regNum].dt.sourceAddress != item.dt.sourceAddress)
                                {
                                    AddError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used more than once.", item);
                                    ret = false;
                                }
                            }
                        }
                        if (ListToCheck.usedCoils[regNum].at != null)
                        {
                            if (ListToCheck.usedCoils[regNum].at.DisplayName == item.dt.DisplayName)
                            {
                                if (ListToCheck.usedCoils[regNum].at.sourceAddress != item.dt.sourceAddress)
                                {
                                    AddError("Tag Name used more than once", "The tag name " + item.dt.DisplayName + " is used in both a data tag and an alarm tag.", item);
                                    ret = false;
                                }
                            }
                        }
                    }
                }
            }
            // Mirror of the data tag branch, keyed on item.at. Here the messages swap: an
            // alarm-alarm clash is "used more than once" and a clash with a data tag is "used in
            // both".
            if (item.itemType == "AlarmTagFlag")
            {
                if (item.at != null)
                {
                    if (isAlphaNumeric(item.at.DisplayName) == false)
                    {
                        AddError("Tag Name Invalid", "Tag Name " + item.at.DisplayName + " is invalid.  \n  The max length a name can be is 28 characters imbetween periods. " + "\n  A tag name must start with a letter or an underscore.  " + "\n  A tag name can contain only letters, numbers and the symbols '.' or '_'", item);
                        ret = false;
                    }

                    foreach (int i in ListToCheck.usedRegs.Keys)
                    {
                        if (ListToCheck.usedRegs[i].dt != null)
                        {
                            if (ListToCheck.usedRegs[i].dt.DisplayName == item.at.DisplayName)
                            {
                                if (ListToCheck.usedRegs[i].dt.sourceAddress != item.at.sourceAddress)
                                {
                                    AddError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used in both a data tag and an alarm tag.", item);
                                    ret = false;
                                }
                            }
                        }
                        if (ListToCheck.usedRegs[i].at != null)
                        {
                            if (ListToCheck.usedRegs[i].at.DisplayName == item.at.DisplayName)
                            {
                                if (ListToCheck.usedRegs[i].at.sourceAddress != item.at.sourceAddress)
                                {
                                    AddError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used more than once.", item);
                                    ret = false;
                                }
                            }
                        }
                    }

                    foreach (int regNum in ListToCheck.usedCoils.Keys)
                    {
                        if (ListToCheck.usedCoils[regNum].dt != null)
                        {
                            if (ListToCheck.usedCoils[regNum].dt.DisplayName == item.at.DisplayName)
                            {
                                if (ListToCheck.usedCoils[regNum].dt.sourceAddress != item.at.sourceAddress)
                                {
                                    AddError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used in both a data tag and an alarm tag.", item);
                                    ret = false;
                                }
                            }
                        }
                        if (ListToCheck.usedCoils[regNum].at != null)
                        {
                            if (ListToCheck.usedCoils[regNum].at.DisplayName == item.at.DisplayName)
                            {
                                if (ListToCheck.usedCoils[regNum].at.sourceAddress != item.at.sourceAddress)
                                {
                                    AddError("Tag Name used more than once", "The tag name " + item.at.DisplayName + " is used more than once.", item);
                                    ret = false;
                                }
                            }
                        }
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Checks how a tag is wired. Each block output may feed at most one tag, tracked by block
        /// UniqueID and output itemID in the caller's usedBlockItems. A tag wired straight to a
        /// block input is allowed only when that input is Retentive. Which of two tags sharing an
        /// output gets the error depends on the order the caller visits them.
        /// </summary>
        private bool TagSourceCheck(DesignerItem item, Dictionary<Guid, List<int>> usedBlockItems)
        {
            bool ret = true;

            if (item.itemType == "DataTagFlag")
            {
                if (item.dt != null)
                {
                    // item.Parent is cast straight to DesignerCanvas. The tag must sit directly on
                    // a canvas or the cast throws InvalidCastException.
                    DesignerCanvas parentdc = (DesignerCanvas)item.Parent;
                    List<Connector> connectorlist = new List<Connector>();

                    parentdc.GetConnectors(item, connectorlist);
                    foreach (Connector conn in connectorlist)
                    {
                        foreach (Connection connec in conn.conVMod.ConnectionsLt)
                        {
                            // No parent item or an AdjoinerDot means the wire passes through
                            // junctions. Only this branch traces back to the originating
                            // connection, and only there is a block-output source recorded. The
                            // input-side rule below is applied only to direct wires.
                            if (connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                            {
                                // traceBackAdjoiner returns the connection whose source is a real
                                // item. Its OutputBi then identifies which block output feeds the
                                // tag.
                                Connection con = connec.connVMod.traceBackAdjoiner();

                                if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI != item)
                                {
                                    if ((con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block"))
                                    {
                                        if (con.connVMod.OutputBi != null)
                                        {
                                            BlockVM thisTestBlock = (BlockVM)(con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content);
                                            DesignerCanvas testParent = (DesignerCanvas)(con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent);
                                            int outputNum = con.connVMod.OutputBi.itemID;




                                            // The first tag on a block output creates or extends
                                            // the list, and the second finds the entry and is
                                            // flagged. With block G and output 2, the first tag
                                            // stores G to [2], and the next tag on output 2 logs
                                            // the error.
                                            if (usedBlockItems.ContainsKey(thisTestBlock.UniqueID))
                                            {
                                                if (usedBlockItems[thisTestBlock.UniqueID].Contains(outputNum))
                                                {
                                                    AddError("More than one tag assigned to an output", "Tag " + item.dt.DisplayName + " is invalid.  \n  More than one tag can not be assigned to a block output.", item);
                                                    ret = false;
                                                }
                                                else
                                                {
                                                    usedBlockItems[thisTestBlock.UniqueID].Add(outputNum);
                                                }
                                            }
                                            else
                                            {
                                                usedBlockItems.Add(thisTestBlock.UniqueID, new List<int> { outputNum });
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // Direct wire whose source is a block output: the same first-come
                                // bookkeeping as the traced case above.
                                if (connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI != item
                                    && connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block"
                                    && connec.connVMod.OutputBi != null)
                                {
                                    BlockVM thisTestBlock = (BlockVM)(connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content);
                                    DesignerCanvas testParent = (DesignerCanvas)(connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent);
                                    int outputNum = connec.connVMod.OutputBi.itemID;




                                    if (usedBlockItems.ContainsKey(thisTestBlock.UniqueID))
                                    {
                                        if (usedBlockItems[thisTestBlock.UniqueID].Contains(outputNum))
                                        {
                                            AddError("More than one tag assigned to an output", "Tag " + item.dt.DisplayName + " is invalid.  \n  More than one tag can not be assigned to a block output.", item);
                                            ret = false;
                                        }
                                        else
                                        {
                                            usedBlockItems[thisTestBlock.UniqueID].Add(outputNum);
                                        }
                                    }
                                    else
                                    {
                                        usedBlockItems.Add(thisTestBlock.UniqueID, new List<int> { outputNum });
                                    }
                                }
                                else if (connec.connVMod.SinkCt.conVMod.ParentDesignerItemDI != item
                                    && connec.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block"
                                    && connec.connVMod.InputBi != null)
                                {
                                    // The tag is the source and a block input is the sink.
                                    // InputBi.itemID is used as the index into Inputs, so it must
                                    // be a valid position in that list.
                                    BlockVM thisTestBlock = (BlockVM)(connec.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content);
                                    int inputNum = connec.connVMod.InputBi.itemID;
                                    // A tag feeding a non-retentive block input is an error, while
                                    // retentive inputs may take a tag.
                                    if (!thisTestBlock.Inputs[inputNum].Retentive)
                                    {
                                        AddError("Tag assigned to block input", "Tag " + item.dt.DisplayName + " is assigned to block input.", item);
                                        ret = false;
                                    }

                                }

                            }
                            
                        }
                    }
                }
            }
            // Same wiring rules for alarm tags, reading item.at. It shares usedBlockItems with
            // data tags, so a data tag and an alarm tag on one block output also conflict.
            if (item.itemType == "AlarmTagFlag")
            {
                if (item.at != null)
                {
                    DesignerCanvas parentdc = (DesignerCanvas)item.Parent;
                    List<Connector> connectorlist = new List<Connector>();
                    parentdc.GetConnectors(item, connectorlist);
                    foreach (Connector conn in connectorlist)
                    {
                        foreach (Connection connec in conn.conVMod.ConnectionsLt)
                        {
                            // Adjoiner paths are traced back as in the data tag branch, and only
                            // block-output sources are recorded there.
                            if (connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                            {
                                Connection con = connec.connVMod.traceBackAdjoiner();

                                if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI != item)
                                {
                                    if ((con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block"))
                                    {
                                        if (con.connVMod.OutputBi != null)
                                        {
                                            BlockVM thisTestBlock = (BlockVM)(con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content);
                                            DesignerCanvas testParent = (DesignerCanvas)(con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent);
                                            int outputNum = con.connVMod.OutputBi.itemID;




                                            if (usedBlockItems.ContainsKey(thisTestBlock.UniqueID))
                                            {
                                                if (usedBlockItems[thisTestBlock.UniqueID].Contains(outputNum))
                                                {
                                                    AddError("More than one tag assigned to an output", "Tag " + item.at.DisplayName + " is invalid.  \n  More than one tag can not be assigned to a block output.", item);
                                                    ret = false;
                                                }
                                                else
                                                {
                                                    usedBlockItems[thisTestBlock.UniqueID].Add(outputNum);
                                                }
                                            }
                                            else
                                            {
                                                usedBlockItems.Add(thisTestBlock.UniqueID, new List<int> { outputNum });
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                if (connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI != item
                                    && connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block"
                                    && connec.connVMod.OutputBi != null)
                                {
                                    BlockVM thisTestBlock = (BlockVM)(connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content);
                                    DesignerCanvas testParent = (DesignerCanvas)(connec.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Parent);
                                    int outputNum = connec.connVMod.OutputBi.itemID;




                                    if (usedBlockItems.ContainsKey(thisTestBlock.UniqueID))
                                    {
                                        if (usedBlockItems[thisTestBlock.UniqueID].Contains(outputNum))
                                        {
                                            AddError("More than one tag assigned to an output", "Tag " + item.at.DisplayName + " is invalid.  \n  More than one tag can not be assigned to a block output.", item);
                                            ret = false;
                                        }
                                        else
                                        {
                                            usedBlockItems[thisTestBlock.UniqueID].Add(outputNum);
                                        }
                                    }
                                    else
                                    {
                                        usedBlockItems.Add(thisTestBlock.UniqueID, new List<int> { outputNum });
                                    }
                                }
                                else if (connec.connVMod.SinkCt.conVMod.ParentDesignerItemDI != item
                                    && connec.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block"
                                    && connec.connVMod.InputBi != null)
                                {
                                    BlockVM thisTestBlock = (BlockVM)(connec.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content);
                                    int inputNum = connec.connVMod.InputBi.itemID;
                                    if (!thisTestBlock.Inputs[inputNum].Retentive)
                                    {
                                        AddError("Tag assigned to block input", "Tag " + item.at.DisplayName + " is assigned to block input.", item);
                                        ret = false;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return ret;
        }
    }
}
