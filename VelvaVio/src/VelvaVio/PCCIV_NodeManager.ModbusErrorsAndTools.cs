/*
 * Gathers helpers of the node manager: a file-signature check, two handlers that turn Modbus error
 * codes into message boxes, and editor commands over the nodes' designer canvases. Both Modbus
 * handlers release CommSem before showing their modal box, so whatever waits on that semaphore is
 * not held up while the user reads the message. Parameter import and the IO-tab command walk
 * Nodes, each node's NodePages and the DesignerItem children of each canvas, and cast items whose
 * itemType is "Block" to BlockVM. Tag export, the quick check and off-page resolution report
 * through MasterCheck, whose ErrorLog feeds the start window's error grid. The examiner commands
 * keep at most one Examiner in newEx, starting, ending or replacing it.
 */
using DraveZa_Library;
using Modbus;
using Modbus.Device;
using VelvaVio.View;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio
{
    public partial class PCCIV_NodeManager
    {
        /// <summary>
        /// Static helper nested in the manager; it needs no manager instance and keeps no state
        /// between calls.
        /// </summary>
        public static class FileChecker
        {
            /// <summary>
            /// Reads the first signatureSize bytes of the file and compares their BitConverter text
            /// with expectedSignature. A null or empty path or expected value throws
            /// ArgumentException before the file is opened. A file shorter than signatureSize
            /// returns false without reading.
            /// </summary>
            public static bool CheckSignature(string filepath, int signatureSize, string expectedSignature)
            {
                if (string.IsNullOrEmpty(filepath))
                {
                    throw new ArgumentException("Must specify a filepath");
                }
                if (string.IsNullOrEmpty(expectedSignature))
                {
                    throw new ArgumentException("Must specify a value for the expected file signature");
                }

                // FileMode.Open throws if the file does not exist. FileShare.ReadWrite lets the
                // check open a file that another handle holds open for writing.
                using (FileStream file = new
                FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {

                    if (file.Length < signatureSize)
                    {
                        return false;
                    }
                    byte[] signature = new byte[signatureSize];
                    int bytesRequired = signatureSize;
                    int index = 0;
                    // A single Read may return fewer bytes than asked for. The loop keeps asking
                    // for the remainder and advances index by the count actually read until the
                    // buffer is full.
                    while (bytesRequired > 0)
                    {
                        int bytesRead = file.Read(signature, index, bytesRequired);
                        bytesRequired -= bytesRead;
                        index += bytesRead;
                    }
                    // BitConverter gives uppercase hex pairs joined by hyphens, e.g. bytes 0x0A,
                    // 0xFF give "0A-FF". expectedSignature must use this exact form, because the
                    // == below is an ordinal, case-sensitive match.
                    string actualSignature = BitConverter.ToString(signature);
                    if (actualSignature == expectedSignature)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a message for a failed Modbus call and returns whether the caller should refresh.
        /// The result is true for every non-slave exception and for every listed slave code except
        /// 5. It is false for code 5, for codes 6–9, 11 and 12, and for any code not listed.
        /// </summary>
        private bool HandleModbusException(Exception ex)
        {
            bool requestRefresh = false;
            // Compares exact runtime types, so a subclass of SlaveException takes the generic
            // branch below.
            if (ex.GetType() == typeof(SlaveException))
            {
                // The semaphore is released only in this branch, before the modal box, so the
                // slave error does not leave CommSem held while the message is open.
                CommSem.TryRelease();
                string s = "Modbus says error: ";
                switch (((SlaveException)ex).SlaveExceptionCode)
                {
                    // Each case appends a readable label and the exception's ExtraMessage to the
                    // "Modbus says error: " prefix, e.g. code 3 gives "Modbus says error: Illegal
                    // data value!" followed by a new line and the extra text.
                    case 0:
                        s += "Connection Lost!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 1:
                        s += "Illegal function!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 2:
                        s += "Illegal data adress!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 3:
                        s += "Illegal data value!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 4:
                        s += "Slave device failure!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    // Acknowledge is the only listed code that adds no ExtraMessage and leaves
                    // requestRefresh false.
                    case 5:
                        s += "Acknowledge!";
                        break;
                    case 10:
                        s += "Gateway path unavailable!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    // The codes from 253 to 255 cover time-out and connection states rather than
                    // device replies, and they still request a refresh.
                    case 255:
                        s += "Slave timed out!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 254:
                        s += "Connection is lost!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 253:
                        s += "Not connected!\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 15:
                        s += "Missing Config Init\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 16:
                        s += "Missing Config Packet\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 18:
                        s += "Missing Config Data\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 13:
                        s += "Invalid Config Write\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 14:
                        s += "Buffer Failure\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 17:
                        s += "CRC Mismatch\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 19:
                        s += "Add Tag Failed\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 20:
                        // Codes 20 to 23 also tell the user that the controller will revert to its
                        // last good config. Codes 24 to 29 carry the same "A5" prefix without that
                        // note.
                        s += "A5 - Unknown message type\n" + ((SlaveException)ex).ExtraMessage + "\nController will revert to the last good config.";
                        requestRefresh = true;
                        break;
                    case 21:
                        s += "A5 - Failed to send message to M4\n" + ((SlaveException)ex).ExtraMessage + "\nController will revert to the last good config.";
                        requestRefresh = true;
                        break;
                    case 22:
                        s += "A5 - Failed to receive message from M4\n" + ((SlaveException)ex).ExtraMessage + "\nController will revert to the last good config.";
                        requestRefresh = true;
                        break;
                    case 23:
                        s += "A5 - M4 operation failure\n" + ((SlaveException)ex).ExtraMessage + "\nController will revert to the last good config.";
                        requestRefresh = true;
                        break;
                    case 24:
                        s += "A5 - Taglist full\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 25:
                        s += "A5 - Taglist other\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 26:
                        s += "A5 - failed to open file\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 27:
                        s += "A5 - failed to read file\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 28:
                        s += "A5 - failure other\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    case 29:
                        s += "A5 - failure unimplemented\n" + ((SlaveException)ex).ExtraMessage;
                        requestRefresh = true;
                        break;
                    // These codes add no text and keep requestRefresh false, so the box below
                    // shows only the bare prefix.
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 11:
                    case 12:
                        break;
                } //end of switch
                // Reached for every SlaveException, including codes no case matches.
                MessageBox.Show(Application.Current.MainWindow, s, "Modbus slave exception", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            }
            else
            {
                // Any other exception always asks for a refresh and shows its message, source and
                // stack trace.
                requestRefresh = true;
                MessageBox.Show(Application.Current.MainWindow, "Other Error \n" + ex.Message + "\n" + ex.Source + "\n"+ex.StackTrace, "_error", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            }

            return requestRefresh;
        }


        // Route data handlers of master
        private void MBmaster_OnException(ushort id, byte unit, byte function, byte exception)
        {
            // Handler wired to the Modbus master's exception callback. Only the exception byte
            // selects the text; id, unit and function are not read. Unlike HandleModbusException,
            // it appends no extra text and returns nothing, so it cannot request a refresh.
            CommSem.TryRelease();

            string s = "Modbus says error: ";
            // Uses the same code-to-label table as HandleModbusException. Codes 6–9, 11, 12 and
            // any unlisted value fall to default and show only the prefix.
            switch (exception)
            {
                case 1:
                    s += "Illegal function!";
                    break;
                case 2:
                    s += "Illegal data adress!";
                    break;
                case 3:
                    s += "Illegal data value!";
                    break;
                case 4:
                    s += "Slave device failure!";
                    break;
                case 5:
                    s += "Acknowledge!";
                    break;
                case 10:
                    s += "Gateway path unavailable!";
                    break;
                case 255:
                    s += "Slave timed out!";
                    break;
                case 254:
                    s += "Connection is lost!";
                    break;
                case 253:
                    s += "Not connected!";
                    break;

                case 15:
                    s += "Missing Config Init";
                    break;
                case 16:
                    s += "Missing Config Packet";
                    break;
                case 18:
                    s += "Missing Config Data";
                    break;
                case 13:
                    s += "Invalid Config Write";
                    break;
                case 14:
                    s += "Buffer Failure";
                    break;
                case 17:
                    s += "CRC Mismatch";
                    break;
                case 19:
                    s += "Add Tag Failed";
                    break;
                case 20:
                    s += "A5 - Unknown message type";
                    break;
                case 21:
                    s += "A5 - Failed to send message from M4";
                    break;
                case 22:
                    s += "A5 - Failed to receive message from M4";
                    break;
                case 23:
                    s += "A5 - M4 operation failure";
                    break;
                case 24:
                    s += "A5 - Taglist full";
                    break;
                case 25:
                    s += "A5 - Taglist other";
                    break;
                case 26:
                    s += "A5 - failed to open file";
                    break;
                case 27:
                    s += "A5 - failed to read file";
                    break;
                case 28:
                    s += "A5 - failure other";
                    break;
                case 29:
                    s += "A5 - failure unimplemented";
                    break;

                default:
                    break;
            }
            MessageBox.Show(Application.Current.MainWindow, s, "Modbus slave exception");
        }


        private struct DisplayChannelParams
        {
            public int ChannelNum;
            public int DecPtParamNum;
            public int ZeroParamNum;
            public int SpanParamNum;
            public int MessageOffset;
        }

        /// <summary>
        /// Writes newvalue into input initemNumber of every block whose blockNumber matches, on
        /// every page of the node except page 0, and redraws each changed block. A null newvalue
        /// changes nothing. Several blocks sharing the number are all updated, not just the first.
        /// </summary>
        public void importParameter(int NodeNumber, int inBlockNumber, int initemNumber, string newvalue)
        {

            PCCIV_Node x = Nodes[NodeNumber];
            foreach (var PageNumber in x.NodePages.Keys)
            {
                if (PageNumber != 0)
                {
                    DesignerCanvas z = x.NodePages[PageNumber];


                    // Snapshots the canvas's DesignerItem children into a list, so the loop below
                    // walks a fixed set even if the canvas's children change during it.
                    List<DesignerItem> targetitems = new List<DesignerItem>();
                    foreach (DesignerItem t in z.Children.OfType<DesignerItem>())
                    {
                        targetitems.Add(t);
                    }

                    foreach (DesignerItem d in targetitems)
                    {
                        if (d.itemType == "Block")
                        {
                            BlockVM bb = (BlockVM)d.Content;
                            if ((newvalue != null))
                            {
                                if ((bb.blockNumber == inBlockNumber))
                                {
                                    bb.Inputs[initemNumber].Value = newvalue.ToString();
                                    // Redraws as a PCC4 block whatever the page's own target
                                    // controller is.
                                    bb.changeTextBlock(ControllerType.PCC4);
                                }
                            }
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Asks for a device name, then a CSV path, rebuilds the Modbus lists and writes the tag
        /// list only if no tag names repeat. Cancelling the name dialog keeps the previous
        /// DeviceName and still goes on to the save dialog.
        /// </summary>
        public void exportOitTags()
        {
            RenameScreen renscreen = new RenameScreen("Device Name");
            bool? save = renscreen.ShowDialog();
            if (save == true)
            {
                Nodes[0].DeviceName = renscreen.Comment.Text;
            }

            // This default name applies only when no drawing file name is known.
            string filename = "ExportedOITTagData.csv";
            string dir = "";
            if (DrawFileInfo.FileName != null)
            {
                filename = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                if (filename.Contains('.'))
                {
                    // Cuts everything from the first dot, so "plant.v2.drw" becomes "plant" and,
                    // after the next line, "plant_OIT.csv".
                    filename = filename.Remove(filename.IndexOf('.'), (filename.Length - filename.IndexOf('.')));
                }
                filename += "_OIT" + ".csv";
                // Splits on backslashes and drops the last segment to get the folder, e.g.
                // "C:\a\b.drw" gives "C:\a".
                string[] temppath = DrawFileInfo.FileName.Split('\\');
                string[] dirarray = new string[temppath.Length - 1];
                for (int i = 0; i < dirarray.Length; i++)
                {
                    dirarray[i] = temppath[i];
                }
                dir = string.Join("\\", dirarray);
            }


            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.DefaultExt = ".csv";
            saveFileDialog1.Filter = "CSV Documents (.csv)|*.csv";
            saveFileDialog1.FileName = filename;
            saveFileDialog1.InitialDirectory = @"" + dir;

            bool? result01 = saveFileDialog1.ShowDialog();
            if (result01 == true)
            {
                try
                {
                    MDBList.createModbuslists();
                    TagList dTList;
                    dTList = new TagList(this);
                    // On a repeated name nothing is written; the repeat is recorded in MasterCheck
                    // rather than shown here.
                    if (checkTagNames(dTList, true)) // check for Tags with repeated names
                    {
                        dTList.ExportDataTagList(saveFileDialog1.FileName, Nodes[0].DeviceName);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from rebuilding the lists, building the TagList or exporting
                    // is reported in a box instead of propagating to the caller.
                    MessageBox.Show(Application.Current.MainWindow, "Export Tag Data Failed\n\n" + e.Message + "\n" + e.Source + "\n" + e.Data?.ToString() + "\n" + e.StackTrace, "Error", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// Data tags and alarm tags share one names list, so an alarm tag named like a data tag
        /// also counts as a repeat. Matching is exact and case-sensitive, and null entries are
        /// skipped. Returns false if either list hits a repeat.
        /// </summary>
        public bool checkTagNames(TagList dTList, bool showError)
        {
            List<string> names = new List<string>();
            bool check = true;
            foreach (var Datatag in dTList.dTList)
            {
                if (Datatag != null)
                {
                    if (!names.Contains(Datatag.DisplayName)) //No repeats
                    {
                        names.Add(Datatag.DisplayName);
                        check = true;
                    }
                    else
                    {
                        check = false;
                        // Only the first repeat in the data tags is logged, e.g. "Pump", "Pump",
                        // "Pump" gives one error. The alarm loop still runs afterwards and may log
                        // one more.
                        MasterCheck.AddError("Repeated Tag", "The Tag name \"" + Datatag.DisplayName + "\" is used more then once.  All tags must have a unique name before writing", Datatag.TagBlock);
                        break;
                    } //repeats
                } //end if active
            } // end Data tag

            // This loop never sets check back to true, so a repeat in the data tags keeps the
            // result false.
            foreach (var Alarmtag in dTList.aTList)
            {
                if (Alarmtag != null)
                {
                    if (!names.Contains(Alarmtag.DisplayName)) //No repeats
                    {
                        names.Add(Alarmtag.DisplayName);

                    }
                    else
                    {
                        check = false;
                        MasterCheck.AddError("Repeated Tag", "The Tag name \"" + Alarmtag.DisplayName + "\" is used more then once.  All tags, including Alarm tags,  must have a unique name before writing", Alarmtag.TagBlock);
                        break;
                    } // Repeats
                } //end if Alarm tag is not null
            } // end alarm tags

            return check;

        }


        public void colorOffpages()
        {
            offpageconnectors.colorAllOffpages(ExistingCanvas);
        }

        /// <summary>
        /// Does nothing when there are no nodes. Otherwise it colours the off-page connectors,
        /// checks them and the tag names, and only then rebinds the error grid so it shows the log
        /// those checks filled.
        /// </summary>
        public void quickCheck()
        {
            if (Nodes.Count > 0)
            {

                this.offpageconnectors.colorAllOffpages(this.ExistingCanvas);
                this.runOffPageCheck();
                this.checktagnamesfresh();
                // Assigns ErrorLog to the grid again after the checks.
                App.Instance.StartWindow.errorGrid.ItemsSource = MasterCheck.ErrorLog;
            }
        }
        /// <summary>
        /// Acts as a three-way toggle on newEx. With no examiner it starts one. A running one
        /// (continueReading true) is ended and cleared. A stopped one is ended and replaced by a
        /// freshly started examiner.
        /// </summary>
        public void enterExamineMode()
        {
            if (Nodes.Count > 0)
            {
                if (newEx == null)
                {
                    newEx = new Examiner(this);
                    newEx.startExaminer();
                    
                }
                else if(newEx.continueReading == true)
                {
                    newEx.endExaminer();
                    newEx = null;
                }else
                { 
                    newEx.endExaminer();
                    newEx = null;
                    newEx = new Examiner(this);
                    newEx.startExaminer();
                }
            }
        }
        public void togglecloseOffpagesMode()
        {
            // Flips the app-wide flag that selects close-off-pages mode.
            App.Instance.CloseOffpagesMode = !App.Instance.CloseOffpagesMode; //set to the opposite value
        }

        /// <summary>
        /// As the FSC manager's ToggleIOTerminal: every block of every page shows its IO tabs and is
        /// redrawn for its page's target controller.
        /// </summary>
        public void toggleIOTerminal()
        {
            // Covers every page, including page 0, which importParameter skips. DisplayIOTabs is
            // set to true rather than flipped, so repeated calls keep the tabs shown. Each block
            // is redrawn for its own canvas's TargetController rather than a fixed controller.
            foreach (PCCIV_Node node in Nodes.Values)
                foreach (DesignerCanvas canvas in node.NodePages.Values)
                    foreach (DesignerItem item in canvas.Children.OfType<DesignerItem>().Where(i => i.itemType == "Block"))
                    {
                        BlockVM vm = (BlockVM)item.Content;
                        vm.DisplayIOTabs = true;
                        vm.changeTextBlock(canvas.canVMod.TargetController);
                    }
        }

        /// <summary>
        /// Does nothing when no examiner exists. Otherwise it clears EXActive, ends the examiner
        /// and drops the reference so enterExamineMode will start a fresh one.
        /// </summary>
        public void closeExandWW()
        {
            if (newEx != null)
            {
                EXActive = false;
                newEx.endExaminer();
                newEx = null;
            }
        }
        /// <summary>
        /// True whenever an Examiner object is held, even one that has stopped reading.
        /// </summary>
        internal bool checkForExaminer()
        {
            if (newEx == null)
            {
                return false;
            }else
            {
                return true;
            }
        }

        public void resolveOffpages()
        {
            // Passes MasterCheck so problems found while resolving off-page connections go into
            // its ErrorLog, which the next line rebinds to the error grid.
            this.offpageconnectors.ResolveOffpageConnections(ExistingCanvas, MasterCheck);
            App.Instance.StartWindow.errorGrid.ItemsSource = MasterCheck.ErrorLog;
        }
    }

}
