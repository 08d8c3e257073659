/*
 * Turns imported PCC3 configuration data and diagram pieces into XML, walks a node's diagram along
 * its connections, runs the project error check and writes a serial number over Modbus RTU.
 * GetPanelData fills a panel-screen view model from the imported quick messages, messages and
 * function blocks. It matches them by block number to the already converted block view models and
 * falls back on FindMissingSource for one pass-through hop; GetTagName builds every tag name it
 * assigns. findPreviousBlock and findNextBlock share the offpageconnectors registry to hop across
 * off-page connectors and tag flags. setSerialNumber holds CommSem while it owns examinerPort and
 * SerialMaster.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Xml.Linq;
using DraveZa;
using DraveZa.View;
using DraveZa.View.DesignerCanvas;
using InteropTest;
using Modbus.Device;


namespace DraveZa
{
    public partial class NodeManager
    {
        #region Write XML

        /// <summary>
        /// Assembles one page as a Canvas element whose children come in a fixed order: Node
        /// (always 0), Page, an empty Description, DesignerItems and Connections. Inside
        /// DesignerItems the block elements come first, then off-page elements, then tags, each in
        /// list order. A null list throws on its Count check; an empty list just leaves its
        /// container without children, so DesignerItems and Connections are always present.
        /// </summary>
        private XElement GenerateCanvas(int PageNum, List<XElement> BlockVMs, List<XElement> Offpages, List<XElement> Tags, List<XElement> Connections)
        {
            XElement canvas = new XElement("Canvas");

            //pack the node data
            XElement node = new XElement("Node", 0);
            XElement page = new XElement("Page", PageNum);
            XElement des = new XElement("Description", "");
                canvas.Add(node);
                canvas.Add(page);
                canvas.Add(des);

            XElement desig = new XElement("DesignerItems");

            if (BlockVMs.Count > 0)
                foreach (XElement th in BlockVMs)
                {
                    desig.Add(th);
                    
                }
            if (Offpages.Count > 0)
                foreach (XElement th in Offpages)
                {
                    desig.Add(th);

                }
            if (Tags.Count > 0)
                foreach (XElement th in Tags)
                {
                    desig.Add(th);

                }
            canvas.Add(desig);
            XElement conns = new XElement("Connections");
            if (Connections.Count > 0)
                foreach (XElement th in Connections)
                {
                    conns.Add(th);
                }
            canvas.Add(conns);


            return canvas;

        }

        /// <summary>
        /// Builds the same Connection element as Connection below, with one extra trailing
        /// HideConnection element set to true; the other child elements, their order and the
        /// connector naming rule are identical. SourceID, SinkID and the input and output names are
        /// written as given and are not checked against any item.
        /// </summary>
        private XElement HiddenConnection(string Type, string SourceID, string SinkID, string InputName, string OutputName, string ConnectorNum)
        {
            XElement conn = new XElement("Connection");
            // A new GUID is made on each call, so two calls with identical arguments still yield
            // connections with different IDs.
            XElement ID = new XElement("ID", Guid.NewGuid());
            conn.Add(ID);
            XElement sID = new XElement("SourceID", SourceID.ToString());
            XElement skID = new XElement("SinkID", SinkID.ToString());
            XElement sconName;
            XElement skconName;
                    // The connector number goes on exactly one end: with Type "OutputTag" and
                    // ConnectorNum "2" the result is SourceConnectorName Right2 and
                    // SinkConnectorName Left; with any other Type, including a differently cased
                    // OutputTag, it is Right and Left2. The comparison is an exact string match.
                    if (Type == "OutputTag")
                    {
                        sconName = new XElement("SourceConnectorName", "Right"+ConnectorNum);
                        skconName = new XElement("SinkConnectorName", "Left");
                    }
                    else
                    {
                        sconName = new XElement("SourceConnectorName", "Right");
                        skconName = new XElement("SinkConnectorName", "Left" + ConnectorNum);
                    }
            // Arrowheads and z-order are fixed: no symbol at the source, an arrow at the sink,
            // zIndex 0.
            XElement sArrSym = new XElement("SourceArrowSymbol", "None");
            XElement skArrSym = new XElement("SinkArrowSymbol", "Arrow");
            XElement zI = new XElement("zIndex", 0);
            XElement iName = new XElement("inputName", InputName);
            XElement oName = new XElement("outputname", OutputName);
            // This flag, written after the output name, is the only difference from the elements
            // Connection produces.
            XElement hide = new XElement("HideConnection", true);
            conn.Add(sID);
            conn.Add(skID);
            conn.Add(sconName);
            conn.Add(skconName);
            conn.Add(sArrSym);
            conn.Add(skArrSym);
            conn.Add(zI);
            conn.Add(iName);
            conn.Add(oName);
            conn.Add(hide);
 
            return conn;
        }

        /// <summary>
        /// Same element layout and connector naming as HiddenConnection, but the result ends with
        /// outputname and has no HideConnection element at all.
        /// </summary>
        private XElement Connection(string Type, string SourceID, string SinkID, string InputName, string OutputName, string ConnectorNum)
        {
            XElement conn = new XElement("Connection");
            XElement ID = new XElement("ID", Guid.NewGuid());
            conn.Add(ID);
            XElement sID = new XElement("SourceID", SourceID.ToString());
            XElement skID = new XElement("SinkID", SinkID.ToString());
            XElement sconName;
            XElement skconName;
            if (Type == "OutputTag")
            {
                sconName = new XElement("SourceConnectorName", "Right" + ConnectorNum);
                skconName = new XElement("SinkConnectorName", "Left");
            }
            else
            {
                sconName = new XElement("SourceConnectorName", "Right");
                skconName = new XElement("SinkConnectorName", "Left" + ConnectorNum);
            }
            XElement sArrSym = new XElement("SourceArrowSymbol", "None");
            XElement skArrSym = new XElement("SinkArrowSymbol", "Arrow");
            XElement zI = new XElement("zIndex", 0);
            XElement iName = new XElement("inputName", InputName);
            XElement oName = new XElement("outputname", OutputName);
            conn.Add(sID);
            conn.Add(skID);
            conn.Add(sconName);
            conn.Add(skconName);
            conn.Add(sArrSym);
            conn.Add(skArrSym);
            conn.Add(zI);
            conn.Add(iName);
            conn.Add(oName);
            return conn;
        }
        #endregion
        #region IMPORT
        #region Import Panel Data
        /// <summary>
        /// Builds the panel-screen XML from the imported database in two passes. First each quick
        /// parameter is matched to quick-message rows and then to an input of a converted block;
        /// next every imported PCC3 block with function number 98, 99 or 96 fills pushbuttons,
        /// LEDs, or display, alarm and loop-screen rows. ConvertedBlocks must already hold view
        /// models numbered like the imported blocks, since every tag name comes from that match.
        /// Problems are reported through message boxes and the import carries on.
        /// </summary>
        private XElement GetPanelData(List<ViewModel.BlockVM> ConvertedBlocks, DraveZa_Library.AccessDBReader newDB)
        {

            // All assignments below go to this view model's collections, and its Serialize result
            // is what the method returns.
            ViewModel.PanelDataScreenViewModel pdsvm = new ViewModel.PanelDataScreenViewModel(this);
            foreach (QuickParams qp in pdsvm.QPs)
            {
                // Quick parameters are numbered from 1 while the destination column in the rows is
                // zero-based: quick parameter 1 takes rows whose first column is 0.
                int qpindex = qp.ParamNum - 1;
                foreach (System.Data.DataRow k in newDB.ImportedPCC3ConfigQuickMessages.Rows)
                {

                    // Each row is read by position: column 0 destination index, 1 message text, 2
                    // block number, 3 parameter number. int.Parse throws on a cell that is not a
                    // plain integer, which stops the whole import.
                    int destIndex = int.Parse(k.ItemArray[0].ToString());
                    // Trim removes outer white space and Replace removes every NUL character,
                    // including ones in the middle, before the text is used as the message.
                    string param = k.ItemArray[1].ToString().Trim().Replace("\0", "");
                    int blockNum = int.Parse(k.ItemArray[2].ToString());
                    int paramNum = int.Parse(k.ItemArray[3].ToString());
                    if (destIndex == qpindex)
                    {
                        bool FoundBlock = false;
                        bool FoundParam = false;
                        // Every converted block with the row's number is searched, and within it
                        // every input whose LegacyParamID equals the row's parameter number; if
                        // several match, the last one sets the tag and message.
                        foreach (ViewModel.BlockVM vm in ConvertedBlocks)
                        {
                            if (vm.blockNumber == blockNum)
                            {
                                FoundBlock = true;
                                foreach (DraveZa_Library.BlockItem param2 in vm.Inputs)
                                {
                                    if (param2.LegacyParamID == paramNum)
                                    {
                                        FoundParam = true;
                                        qp.SourceTag = new Tag(this);
                                        // The display name loses its parentheses and slashes
                                        // before GetTagName joins it: block 12 named "PID (A/B)"
                                        // with input SP gives B12_PID AB_SP.
                                        qp.SourceTag.DisplayName = GetTagName((uint)vm.blockNumber, vm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), param2.shortName);
                                        qp.Message = param;
                                    }
                                }
                            }
                        }
                        // FoundParam can only become true after FoundBlock, so the box appears
                        // only when no converted block has the row's number; a matching block
                        // without a matching input shows nothing and leaves the quick parameter
                        // unchanged.
                        if (!FoundBlock && !FoundParam)
                            MessageBox.Show("Missing Quick Param! Block: " + blockNum + " Param: " + paramNum);
                    }
                }
            }
            //set-up panel data
            foreach (DraveZa_Library.PCC3_Block bTemp in newDB.ImportedConfig)
            {
                //the PCC3Func98 is a pushbutton
                uint fNum = bTemp.FuncNum;
                // Function 98 blocks describe a pushbutton: parameter 1 is the button number and
                // parameter 2 its type.
                if (fNum == 98)
                {

                    byte pbNum = 1;
                    // Starts at button 1 and MOM_HI; these values are only applied when both
                    // parameters are present, and a type value other than 1, 2 or 3 keeps MOM_HI.
                    buttonType pbType = buttonType.MOM_HI;  //Default
                    bool pbNumFound = false;
                    bool pbTypeFound = false;
                    foreach (DraveZa_Library.PCC3_Param param in bTemp.ParamList)
                    {
                        if (param.paramNum == 1)
                        {
                            pbNum = (byte) param.Value;
                            pbNumFound = true;
                        }
                        if (param.paramNum == 2)
                        {
                            pbTypeFound = true;
                            // Type codes map 1 to MOM_HI, 2 to MOM_LO and 3 to TOGGLE.
                            switch (param.Value)
                            {
                                case 1:
                                    pbType = buttonType.MOM_HI;
                                    break;
                                case 2:
                                    pbType = buttonType.MOM_LO;
                                    break;
                                case 3:
                                    pbType = buttonType.TOGGLE;
                                    break;
                            }
                        }
                    }
                    // Both parameters are needed; a block lacking either one shows the message box
                    // and assigns nothing. A button number with no matching pushbutton is skipped
                    // silently.
                    if (pbNumFound & pbTypeFound)
                    {
                        foreach (PushButton pb in pdsvm.PBs)
                        {
                            if (pb.ButtonNum == pbNum)
                            {
                                pb.SourceTag = new Tag(this);
                                // The tag points at the block's own OUT output and uses the
                                // imported block's Fname rather than a converted view model's
                                // name; the four messages are fixed texts, not read from the
                                // database.
                                pb.SourceTag.DisplayName = GetTagName((uint)bTemp.BlockNum, bTemp.Fname, "OUT");
                                pb.Type = pbType;
                                pb.LowerMessageOnHigh = "ON";
                                pb.LowerMessageOnLow = "OFF";
                                pb.UpperMessageOnHigh = "HIGH";
                                pb.UpperMessageOnLow = "LOW";
                            }
                        }

                    }
                    else
                    {
                        MessageBox.Show("Missing BUTTON PARAM");
                    }
                }
                else if (fNum == 99)
                {
                    // Function 99 blocks describe an LED; only parameter 1, the LED number, is
                    // read, and each LED with that number gets a tag on the block's OUT output.
                    byte LEDNum = 1;
                    bool LEDNumFound = false;
                    foreach (DraveZa_Library.PCC3_Param param in bTemp.ParamList)
                    {
                        if (param.paramNum == 1)
                        {
                            LEDNum = (byte) param.Value;
                            LEDNumFound = true;
                        }
                     }
                    // Without parameter 1 the message box is shown and no LED changes; an LED
                    // number with no matching LED is skipped silently.
                    if (LEDNumFound)
                    {
                        foreach (LED led in pdsvm.LEDs)
                        {
                            if (led.LedNum == LEDNum)
                            {
                                led.SourceTag = new Tag(this);
                                led.SourceTag.DisplayName = GetTagName((uint)bTemp.BlockNum, bTemp.Fname, "OUT");
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Missing LED");
                    }
                }
                else if (fNum == 96)
                {
                    // Per display channel the parameter numbers follow a stride of four: channel n
                    // uses 4n-2 for decimal point, 4n-1 for zero and 4n for span, and its message
                    // sits at offset n-1. Channel 3, for example, reads parameters 10, 11 and 12
                    // and message 2.
                    NodeManager.DisplayChannelParams[] displayChannelParams = new NodeManager.DisplayChannelParams[]
                     {
                         new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =1,
                                    DecPtParamNum =2,
                                    ZeroParamNum =3,
                                    SpanParamNum =4,
                                    MessageOffset=0
                                },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =2,
                                    DecPtParamNum =6,
                                    ZeroParamNum =7,
                                    SpanParamNum =8,
                                    MessageOffset=1
                                    },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =3,
                                    DecPtParamNum =10,
                                    ZeroParamNum =11,
                                    SpanParamNum =12,
                                    MessageOffset =2
                                },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =4,
                                    DecPtParamNum =14,
                                    ZeroParamNum =15,
                                    SpanParamNum =16,
                                    MessageOffset=3
                                },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =5,
                                    DecPtParamNum =18,
                                    ZeroParamNum =19,
                                    SpanParamNum =20,
                                    MessageOffset=4
                                },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =6,
                                    DecPtParamNum =22,
                                    ZeroParamNum =23,
                                    SpanParamNum =24,
                                    MessageOffset=5
                                },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =7,
                                    DecPtParamNum =26,
                                    ZeroParamNum =27,
                                    SpanParamNum =28,
                                    MessageOffset=6
                                },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =8,
                                    DecPtParamNum =30,
                                    ZeroParamNum =31,
                                    SpanParamNum =32,
                                    MessageOffset=7
                                },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum =9,
                                    DecPtParamNum =34,
                                    ZeroParamNum =35,
                                    SpanParamNum =36,
                                    MessageOffset=8
                                },
                            new NodeManager.DisplayChannelParams
                                {
                                    ChannelNum=10,
                                    DecPtParamNum =38,
                                    ZeroParamNum =39,
                                    SpanParamNum =40,
                                    MessageOffset=9
                                }
                     };
                    // Each input of a function 96 block feeds one panel element chosen by its
                    // input number: 1 to 10 are display channels, 11 to 19 loop-screen rows and 20
                    // to 29 alarm channels. The ranges do not overlap, so at most one branch runs
                    // per input.
                    foreach (DraveZa_Library.PCC3_Input input in bTemp.InputList)
                    {
                        // The source column holds the feeding block's number as text; a
                        // non-integer value throws and ends the import.
                        int sourceblocknum = int.Parse(input.source);
                        uint newblocknum = 0;
                        string functionname = "";
                        string outputname = "";
                        bool found = false;
                        // Inputs whose source is block 0 or 2 are skipped in all three branches,
                        // as are input numbers outside the three ranges.
                        if (input.inputNum >= 1 && input.inputNum <= 10 && sourceblocknum != 0 && sourceblocknum != 2)
                        {

                            {
                                // A direct match in the converted blocks yields a tag on that
                                // block's OUT output; if block numbers repeat, the last matching
                                // block wins.
                                foreach (ViewModel.BlockVM vm in ConvertedBlocks)
                                {
                                    if (vm.blockNumber == sourceblocknum)
                                    {
                                        found = true;
                                        newblocknum = (uint) vm.blockNumber;
                                        functionname = vm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                        outputname = GetTagName(newblocknum, functionname, "OUT");

                                    }
                                }
                                // When the source block was not converted, FindMissingSource
                                // follows it one hop to the block feeding its first input. The
                                // name below is built from the out values even when nothing is
                                // found, but it is only used if found is true.
                                if (!found)
                                {
                                    int newsourceblocknumber;
                                    string newfunctionname;
                                    string newoutputname;
                                    found = FindMissingSource(ConvertedBlocks, newDB, sourceblocknum, out newsourceblocknumber, out newfunctionname, out newoutputname);
                                    outputname = GetTagName((uint) newsourceblocknumber, newfunctionname, newoutputname);
                                }
                                if (found)
                                {
                                    // The display channel whose number equals the input number
                                    // receives the tag, so input 3 fills channel 3.
                                    foreach (DisChannel dis in pdsvm.Dis)
                                    {
                                        if (dis.ChannelNum == input.inputNum)
                                        {
                                            dis.SourceTag = new Tag(this);
                                            dis.SourceTag.DisplayName = outputname;
                                            // ChannelNum equals the input number here, which the
                                            // branch condition keeps between 1 and 10, so the
                                            // index stays within the ten table entries.
                                            DisplayChannelParams displayChannelParam = displayChannelParams[dis.ChannelNum - 1];
                                            // Each imported parameter is compared with the
                                            // channel's three parameter numbers; the casts to byte
                                            // and short narrow the stored value without a range
                                            // check. A channel whose parameters are absent keeps
                                            // its previous DecPt, Zero and Span.
                                            foreach (DraveZa_Library.PCC3_Param bParamTemp in bTemp.ParamList)
                                            {
                                                if (bParamTemp.paramNum == displayChannelParam.DecPtParamNum)
                                                {
                                                    dis.DecPt = (byte) bParamTemp.Value;
                                                }
                                                if (bParamTemp.paramNum == displayChannelParam.ZeroParamNum)
                                                {
                                                    dis.Zero = (short) bParamTemp.Value;
                                                }
                                                if (bParamTemp.paramNum == displayChannelParam.SpanParamNum)
                                                {
                                                    dis.Span = (short) bParamTemp.Value;
                                                }
                                                if (bParamTemp.paramNum == displayChannelParam.ZeroParamNum)
                                                {
                                                    dis.Zero = (short) bParamTemp.Value;
                                                }
                                            }
                                            // Display messages come from a different table than
                                            // the quick messages; the row whose destination index
                                            // equals the channel's offset supplies the text, and
                                            // if several rows match, the last one wins.
                                            foreach (DataRow row in newDB.ImportedPCC3ConfigMessages.Rows)
                                            {
                                                int destIndex = int.Parse(row.ItemArray[0].ToString());
                                                string param = row.ItemArray[1].ToString().Trim().Replace("\0", "");
                                                if (destIndex == displayChannelParam.MessageOffset)
                                                {
                                                    dis.Message = param;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Missing Display Channel");
                                }
                            }

                        }
                        // Alarm channels use the same lookup and fallback as display channels but
                        // receive only a source tag and a message.
                        if (input.inputNum >= 20 && input.inputNum <= 29 && sourceblocknum != 0 && sourceblocknum != 2)
                        {

                            {
                                foreach (ViewModel.BlockVM vm in ConvertedBlocks)
                                {
                                    if (vm.blockNumber == sourceblocknum)
                                    {
                                        found = true;
                                        newblocknum = (uint) vm.blockNumber;
                                        functionname = vm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                        outputname = GetTagName(newblocknum, functionname, "OUT");
                                    }

                                }
                                if (!found)
                                {
                                    int newsourceblocknumber;
                                    string newfunctionname;
                                    string newoutputname;
                                    found = FindMissingSource(ConvertedBlocks, newDB, sourceblocknum, out newsourceblocknumber, out newfunctionname, out newoutputname);
                                    outputname = GetTagName((uint) newsourceblocknumber, newfunctionname, newoutputname);
                                }
                                if (found)
                                {
                                    // Input 23, for example, gives alarm channel 4 and message
                                    // offset 13, so alarm messages sit right after the display
                                    // channels' offsets 0 to 9.
                                    uint AlmChannelNum = (uint) (input.inputNum - 19); //starts at 1 and ends at ~10
                                    uint MessOffset = AlmChannelNum + 9; //start at 10 end at 19
                                    foreach (AlmChannel ac in pdsvm.Alm)
                                    {
                                        if (ac.ChannelNum == AlmChannelNum)
                                        {
                                            ac.SourceTag = new Tag(this);
                                            ac.SourceTag.DisplayName = outputname;

                                            // As with display channels, the last row whose
                                            // destination index equals the offset sets the
                                            // message; the int index is compared with the uint
                                            // offset after both are widened.
                                            foreach (DataRow row in newDB.ImportedPCC3ConfigMessages.Rows)
                                            {
                                                int destIndex = int.Parse(row.ItemArray[0].ToString());
                                                string param = row.ItemArray[1].ToString().Trim().Replace("\0", "");
                                                if (destIndex == MessOffset)
                                                {
                                                    ac.Message = param;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Missing Alarm Channel");
                                }
                            }

                        }
                        // Loop-screen inputs have no FindMissingSource fallback: when the source
                        // block was not converted, no row changes and no message box is shown.
                        if (input.inputNum >= 11 && input.inputNum <= 19 && sourceblocknum != 0 && sourceblocknum != 2)
                        {

                            {
                                // found is cleared again so only this branch's search decides the
                                // result.
                                found = false;
                                foreach (ViewModel.BlockVM vm in ConvertedBlocks)
                                {
                                    if (vm.blockNumber == sourceblocknum)
                                    {
                                        found = true;
                                        newblocknum = (uint) vm.blockNumber;
                                        functionname = vm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                    }
                                }
                                if (found)
                                {
                                    string LoopScreenNum = "";
                                    string TextLabel = "";
                                    // Inputs 11 to 14 name loop screen 1 and 15 to 18 loop screen
                                    // 2, in the order PV, SP, OUT, AUTO; input 19 names the loop
                                    // select row. Input 16, for example, looks for a row with both
                                    // 2 and SP in its label.
                                    switch (input.inputNum)
                                    {
                                        case 11:
                                            LoopScreenNum = "1";
                                            TextLabel = "PV";
                                            break;
                                        case 12:
                                            LoopScreenNum = "1";
                                            TextLabel = "SP";
                                            break;
                                        case 13:
                                            LoopScreenNum = "1";
                                            TextLabel = "OUT";
                                            break;
                                        case 14:
                                            LoopScreenNum = "1";
                                            TextLabel = "AUTO";
                                            break;
                                        case 15:
                                            LoopScreenNum = "2";
                                            TextLabel = "PV";
                                            break;
                                        case 16:
                                            LoopScreenNum = "2";
                                            TextLabel = "SP";
                                            break;
                                        case 17:
                                            LoopScreenNum = "2";
                                            TextLabel = "OUT";
                                            break;
                                        case 18:
                                            LoopScreenNum = "2";
                                            TextLabel = "AUTO";
                                            break;
                                        case 19:
                                            LoopScreenNum = "LOOP";
                                            TextLabel = "SELECT";
                                            break;

                                    }
                                    // Matching is by substring on the upper-cased label, so every
                                    // row whose label contains both strings gets the tag, and a
                                    // label lacking either is skipped.
                                    foreach (LoopScreenRow lsbg in pdsvm.LSBG)
                                    {
                                        if (lsbg.Label.ToUpper().Contains(LoopScreenNum) &&
                                            lsbg.Label.ToUpper().Contains(TextLabel))
                                        {

                                            lsbg.SourceTag = new Tag(this);
                                            // The tag always names the source block's OUT output,
                                            // whichever text label selected the row.
                                            lsbg.SourceTag.DisplayName = GetTagName(newblocknum, functionname, "OUT");
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return pdsvm.Serialize();
        }

        /// <summary>
        /// Resolves a source block that has no converted view model by looking through it one hop.
        /// The PCC3 block with that number must have function 95, 4, 94, 84 or 100; its input 1
        /// names the next block, and a formal output name is chosen from the function number or,
        /// for 4 and 94, from parameter 1. If a converted block with that number has an output of
        /// that short name, the out values point at it and true is returned. Example: a function 95
        /// block fed by block 12 resolves to block 12's SM output.
        /// </summary>
        private bool FindMissingSource(List<ViewModel.BlockVM> ConvertedBlocks, DraveZa_Library.AccessDBReader newDB, int PCC3SourceBlock, out int NewSourceBlockNumber, out string NewFunctionName, out string NewOutputName)
        {
            // The out values start as block 0, D0 and OUT and keep these when nothing is found, so
            // GetTagName turns them into B0_D0_OUT.
            NewSourceBlockNumber = 0;
            NewFunctionName = "D0";
            NewOutputName = "OUT";
            bool found = false;
            // Every imported block is checked, so a duplicated block number is handled once per
            // copy and a later match can overwrite earlier out values.
            foreach (DraveZa_Library.PCC3_Block bTemp in newDB.ImportedConfig)
            {
                if (bTemp.BlockNum == PCC3SourceBlock)
                {
                    // Blocks with any other function number, or without an input numbered 1, leave
                    // found false.
                    if (bTemp.FuncNum == 95 || bTemp.FuncNum == 4 || bTemp.FuncNum == 94 || bTemp.FuncNum == 84 ||
                        bTemp.FuncNum == 100)
                    {
                        foreach (DraveZa_Library.PCC3_Input input in bTemp.InputList)
                        {
                            // Only input 1 is followed; other inputs of the pass-through block are
                            // ignored.
                            if (input.inputNum == 1)
                            {
                                int sourceblocknum = int.Parse(input.source);
                                string FormalName = "";
                                // Function 95 maps to SM, 84 to TCODE and 100 to TTRIP without
                                // looking at parameters.
                                switch (bTemp.FuncNum)
                                {
                                    case 95:
                                        FormalName = "SM";
                                        break;
                                    case 84:
                                        FormalName = "TCODE";
                                        break;
                                    case 100:
                                        FormalName = "TTRIP";
                                        break;

                                    //DIAG input 
                                    case 4:
                                        // For function 4, parameter 1 values 1 to 5 select FGT,
                                        // TEMP, OHMS, HRS and DIAG; value 0 or any other value
                                        // leaves the name unset.
                                        foreach (DraveZa_Library.PCC3_Param param in bTemp.ParamList)
                                        {
                                            if (param.paramNum == 1)
                                            {
                                                switch (param.Value)
                                                {
                                                    case 0:
                                                        break;
                                                    case 1:
                                                        FormalName = "FGT";
                                                        break;
                                                    case 2:
                                                        FormalName = "TEMP";
                                                        break;
                                                    case 3:
                                                        FormalName = "OHMS";
                                                        break;
                                                    case 4:
                                                        FormalName = "HRS";
                                                        break;
                                                    case 5:
                                                        FormalName = "DIAG";
                                                        break;
                                                }
                                                //2, T, DIAG, Diagnostic Select
                                                //0 = NONE, 1 = FIRING, 2 = TEMP, 3 = OHMS, 4 = HRS, 5 = DIAG
                                            }
                                        }
                                        break;
                                    case 94:
                                        // For function 94, parameter 1 values 1 to 6 select NORM,
                                        // CAL, PASS, FAIL, LOGAS and HIGAS; 0 or another value
                                        // leaves the name unset.
                                        foreach (DraveZa_Library.PCC3_Param param in bTemp.ParamList)
                                        {
                                            if (param.paramNum == 1)
                                            {
                                                switch (param.Value)
                                                {
                                                    case 0:
                                                        break;
                                                    case 1:
                                                        FormalName = "NORM";
                                                        break;
                                                    case 2:
                                                        FormalName = "CAL";
                                                        break;
                                                    case 3:
                                                        FormalName = "PASS";
                                                        break;
                                                    case 4:
                                                        FormalName = "FAIL";
                                                        break;
                                                    case 5:
                                                        FormalName = "LOGAS";
                                                        break;
                                                    case 6:
                                                        FormalName = "HIGAS";
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                }
                                // Only outputs are compared, by exact short name; with several
                                // matches the last one sets the out values.
                                foreach (ViewModel.BlockVM vm in ConvertedBlocks)
                                {
                                    if (vm.blockNumber == sourceblocknum)
                                    {
                                        foreach (DraveZa_Library.BlockItem param2 in vm.Outputs)
                                        {
                                            if (param2.shortName == FormalName)
                                            {
                                                NewSourceBlockNumber = vm.blockNumber;
                                                NewFunctionName = vm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                                NewOutputName = param2.shortName;
                                                found = true;
                                            }
                                        }

                                    }
                                }

                            }
                        }
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Tag names are B, block number, underscore, trimmed display name, underscore, short name:
        /// block 7, " Valve " and OUT give B7_Valve_OUT. Trim touches only the ends, so inner
        /// spaces and other characters in the display name are kept.
        /// </summary>
        private string GetTagName(uint BlockNumber, string BlockDisplayName, string ShortName)
        {
            return "B" + BlockNumber.ToString() + "_" + BlockDisplayName.Trim() + "_" + ShortName;
        }
        #endregion
        #endregion
        #region Nodes
        // builds a tree of the blocks connected on page 1 of a node
        public void assignBlockNumber(int nodeNum)
        {
            // The tree holds one list per depth; the forward walk below adds one level per block,
            // so each level holds a single node.
            BlockTree Tree = new BlockTree();

            // Starts from the first child of page 1 of the node, which must be a DesignerItem; the
            // cast throws for any other child type, and an empty page throws on the index.
            DesignerItem CurrentDI = (DesignerItem)Nodes[nodeNum].NodePages[1].Children[0];
            
            // Steps left until findPreviousBlock returns its argument, meaning no upstream block
            // is found, so CurrentDI ends at the head of the chain. findPreviousBlock is called
            // twice per step, once in the test and once to advance.
            for (; findPreviousBlock(CurrentDI) != CurrentDI; CurrentDI = findPreviousBlock(CurrentDI)) { }
            
            // The head block becomes the single node at depth 0.
            BlockTreeNode NI = new BlockTreeNode(CurrentDI);
            Tree.tree.Add(new List<BlockTreeNode>());
            Tree.tree[0].Add(NI);

            
            DesignerItem temp = CurrentDI;
            int depth = 0;
            // Steps right until findNextBlock returns its argument. An off-page connector or tag
            // flag reached by a hop is walked through without getting a level, since only items of
            // type Block add depth; three blocks in a row give depths 0, 1 and 2.
            for (; findNextBlock(CurrentDI) != CurrentDI; CurrentDI = temp)
            {
                temp = findNextBlock(CurrentDI);
                if (temp.itemType == "Block")
                {
                    depth++;
                    NI = new BlockTreeNode(temp);
                    Tree.tree.Add(new List<BlockTreeNode>());
                    Tree.tree[depth].Add(NI);
                }
            }

        }
        //find previous (left side) block connected to 'item'
        public DesignerItem findPreviousBlock(DesignerItem item)
        {
            // Only blocks are followed backwards; any other item, such as an off-page connector
            // reached while walking, returns itself and ends the walk.
            if (item.itemType == "Block")
            {
                List<Connector> innerconnectors = new List<Connector>();
                ((DesignerCanvas)item.Parent).GetConnectors(item, innerconnectors);

                // Connections are scanned connector by connector in the order the canvas returns
                // them, and the first incoming connection with a block or off-page connector at
                // its source decides the result; incoming connections from other item types are
                // passed over.
                foreach (Connector ct in innerconnectors)
                {
                    foreach (Connection cn in ct.conVMod.ConnectionsLt)
                    {
                        // Only connections whose sink belongs to this item count as incoming;
                        // outgoing ones on the same connectors are ignored here.
                        if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI == item)
                        {
                            if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                                return cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                            }
                            // An incoming off-page connector is traced to the block feeding the
                            // matching connector elsewhere, looked up by OffPageName in the shared
                            // registry; an unregistered name or a connector without Source returns
                            // the item itself, stopping the walk instead of trying other
                            // connections.
                            if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                            {
                                if (offpageconnectors.offpageconnectorNames.Contains(
                                    cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.OffPageName))
                                {
                                    OffPageConnector offpage =
                                        offpageconnectors.getOFFpageConnector(
                                            cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.OffPageName);
                                    if (offpage.Source != null)
                                    {
                                        return offpage.SourceBlock;
                                    }
                                }
                                return item;
                            }
                        }
                    }
                }
            }
            return item;
        }

        /// <summary>
        /// Mirrors findPreviousBlock for outgoing connections but works on any item type, which
        /// lets assignBlockNumber continue from an off-page item. It returns the first sink that is
        /// a block or, across an off-page connector, an offpageable data tag or an offpageable
        /// alarm tag, the first registered item that is not the off-screen source; otherwise the
        /// item itself.
        /// </summary>
        public DesignerItem findNextBlock(DesignerItem item)
        {
            List<Connector> innerconnectors = new List<Connector>();
            ((DesignerCanvas)item.Parent).GetConnectors(item, innerconnectors);

            foreach (Connector ct in innerconnectors)
            {
                foreach (Connection cn in ct.conVMod.ConnectionsLt)
                {
                    if (cn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item)
                    {
                        if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            return cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                        }
                        // An off-page sink is replaced by its counterpart on the receiving side:
                        // the first entry of theseOffpages whose isOffscreenSource is false. If
                        // the name is unregistered or every entry is a source, the item is
                        // returned and the walk stops.
                        if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                        {
                            if (offpageconnectors.offpageconnectorNames.Contains(
                                cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.OffPageName))
                            {
                                OffPageConnector offpage =
                                    offpageconnectors.getOFFpageConnector(
                                        cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.OffPageName);
                                foreach (DesignerItem items in offpage.theseOffpages)
                                {
                                    if (!items.isOffscreenSource)
                                    {
                                        return items;
                                    }
                                }
                            }
                            return item;
                        }
                        //tag outputs can be offpaged
                        if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                        {
                            // Data tag flags are looked up in the registry by the tag's
                            // DisplayName, so a tag only hops when a registered off-page name
                            // matches its display name exactly; a tag that is not OffPageable ends
                            // the walk.
                            if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OffPageable)
                            {
                                if (offpageconnectors.offpageconnectorNames.Contains(
                                    cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.DisplayName))
                                {
                                    OffPageConnector offpage =
                                        offpageconnectors.
                                        getOFFpageConnector(cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.DisplayName);
                                    foreach (DesignerItem items in offpage.theseOffpages)
                                    {
                                        if (!items.isOffscreenSource)
                                        {
                                            return items;
                                        }
                                    }
                                }
                            }
                            return item;
                        }
                        // Alarm tag flags follow the same rule through their at object and its
                        // DisplayName.
                        if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                        {
                            if (cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.OffPageable)
                            {
                                if (offpageconnectors.offpageconnectorNames.Contains(
                                    cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.DisplayName))
                                {
                                    OffPageConnector offpage =
                                        offpageconnectors.
                                        getOFFpageConnector(cn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.DisplayName);
                                    foreach (DesignerItem items in offpage.theseOffpages)
                                    {
                                        if (!items.isOffscreenSource)
                                        {
                                            return items;
                                        }
                                    }
                                }
                            }
                            return item;
                        }
                    }
                }
            }
            // No outgoing connection reached a recognised sink type, so the item is its own
            // successor, which ends assignBlockNumber's forward loop.
            return item;
        }

        #endregion
        #region Error Check
        /// <summary>
        /// Checks the project for common errors
        /// </summary>
        public void runErrorCheck()
        {
            // The same checker object is passed to off-page resolution and used for the write
            // checks, and CheckReport is called on it at the end.
            ErrorChecker error = new ErrorChecker(this.Nodes, MDBList);
            // The && means the write check runs only when off-page resolution returns true; a
            // result of 2 from preWriteErrorCheck with false is the case that leads to the
            // renumbering prompt.
            if (offpageconnectors.resolveOffpageConnections(ExistingCanvas, false, error) && (error.preWriteErrorCheck(false, this) == 2))
            {
                if (MessageBox.Show("Some Block numbers exceed the max of " + loadedSpecs.MAX_NUM_BLOCKS + ".\nWould You like to automatically renumber blocks exceeding the Maximum Block Number?", "Auto Block Renumbering", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {

                    // On Yes, clrLog runs before the second check, and preWriteErrorCheck is
                    // repeated with true after the user has agreed to the renumbering the prompt
                    // describes.
                    error.clrLog();
                    error.preWriteErrorCheck(true, this);
                }
            }

            // CheckReport runs whether or not the earlier steps passed or the user declined; the
            // success box appears only when it returns true.
            if (error.CheckReport(""))
            {
                MessageBox.Show("Error Check Passed!", "No Errors", MessageBoxButton.OK);
            }
        }
        #endregion
        #region Modbus Functions (SERIAL NUMBER Writes)
        /// <summary>
        /// Writes SN as two 16-bit registers to slave 17 at the address of the SerialNumber system
        /// tag. It reads SystemTags.xml from the item definition folder, then opens a fresh serial
        /// port while holding CommSem and writes. Afterwards it disposes the master and closes the
        /// port. If getSerialPort returns null, nothing is written and no error is raised.
        /// </summary>
        public void setSerialNumber(uint SN)
        {
                ushort[] writeBuffer;
                //find the address and create the buffer
                string sDebugDir = AppDomain.CurrentDomain.BaseDirectory;
                // When the base directory ends with a separator, GetDirectoryName strips only that
                // separator, so the folder is looked up inside the application directory itself.
                string destinationDir = System.IO.Path.GetDirectoryName(sDebugDir);
                string sItemDefFolder = string.Format(@"{0}\{1}", destinationDir, _sItemDefFolder);
                string filepath = sItemDefFolder + "\\" + "SystemTags.xml";
                // ReadSystemTags runs before the port is touched; the loop below takes the
                // register address from DefaultTagList.
                ReadSystemTags(filepath);
                    writeBuffer = new ushort[2];
                    // High word first, then low word: SN 70000 gives registers 1 and 4464, since
                    // 70000 = 1 × 65536 + 4464.
                    writeBuffer[0] = (ushort)(SN >> 16);
                    writeBuffer[1] = (ushort)(SN);
                    
                    // The semaphore is held for the whole exchange and released again at the
                    // end, even if anything in between throws.
                    CommSem.Wait();
                    try
                    {
                    IModbusSerialMaster master = null;
                    // All three branches end with a new port from getSerialPort(5, uint.MaxValue);
                    // an already open port is closed first so the same device is not opened twice.
                    if (examinerPort == null)
                    {
                        examinerPort = getSerialPort(5, uint.MaxValue);
                    }
                    else if (!examinerPort.IsOpen)
                    {
                        examinerPort = getSerialPort(5, uint.MaxValue);
                    }
                    else
                    {
                        examinerPort.Close();
                        examinerPort = getSerialPort(5, uint.MaxValue);
                    }
                    if (examinerPort != null)
                    {
                        master = ModbusSerialMaster.CreateRtu(examinerPort);
                        // The master is kept in SerialMaster so the finally block can dispose it.
                        SerialMaster = master;
                    }
                    if (examinerPort != null)
                    {
                        // Every tag named SerialNumber gets the same write, so a duplicate entry
                        // writes the value twice; with no such tag nothing is sent.
                        foreach (Tag t in DefaultTagList)
                        {
                            if (t.DisplayName == "SerialNumber")
                            {
                                // The tag address is one-based, so one is subtracted to get the
                                // zero-based register offset Modbus expects; slave address 17 is
                                // fixed here. An address of 0 or above 65536 throws on conversion,
                                // and a port that is open but not answering throws from this call.
                                master.WriteMultipleRegisters(17, Convert.ToUInt16(Convert.ToInt32(t.sourceAddress) - 1), writeBuffer);
                            }
                        }

                    }
                    }
                    finally
                    {
                    // Both fields end as null, so the next call starts by creating a new port and
                    // master rather than reusing these.
                    if (SerialMaster != null)
                    {
                        SerialMaster.Dispose();
                        SerialMaster = null;
                    }
                    if (examinerPort != null)
                    {
                        examinerPort.Close();
                    }
                    examinerPort = null;
                    CommSem.TryRelease();
                    }
        }
        #endregion
            
        }
}
