/*
 * Turns an imported PCC3 configuration into the XML this application uses: GenerateCanvas
 * assembles a page from designer items and connection elements built by HiddenConnection or
 * Connection, and GetPanelData fills a PanelDataScreenViewModel with tag names made by GetTagName
 * from converted blocks, using FindMissingSource when a display or alarm source has no converted
 * block. findPreviousBlock and findNextBlock walk canvas connections, following off-page
 * connectors through the shared offpageconnectors object, and assignBlockNumber uses them to walk
 * a node's chain of blocks from its head. runErrorCheck replaces the shared MasterCheck before
 * off-page resolution, so runOffPageCheck reports into whichever checker the last error check
 * created. setSerialNumber holds CommSem while it opens the examiner port, writes the serial
 * number over Modbus RTU and closes the port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Data;

using VelvaVio.View.DesignerCanvas;

using ModbusTCP;
using DraveZa_Library;
using VelvaVio.ViewModel;
using Modbus.Device;
using SerialAlt;
using System.IO;
using System.ComponentModel;

namespace VelvaVio
{
    /// <summary>
    /// This Class Manages all the Nodes in the network and their pages. Generates the nessessary required Modbus table, writes and runs commands to NodeManagers, also handles offpage connections over nodes
    /// </summary>
    public partial class PCCIV_NodeManager
    {
        /// <summary>
        /// Builds one page element: fixed header children, then a DesignerItems element holding the
        /// blocks, off-page items and tags in that order, then a Connections element. The caller
        /// supplies every item and connection already built.
        /// </summary>
        private XElement GenerateCanvas(int PageNum, List<XElement> BlockVMs, List<XElement> Offpages, List<XElement> Tags, List<XElement> Connections)
        {
            XElement Canvas = new XElement("Canvas");
            
            // The node number is always written as 0 and the description as empty, whatever page
            // number is passed.
            XElement VM = new XElement("PCCIV_Node", 0);
            XElement Num = new XElement("Page", PageNum);
            XElement Descrip = new XElement("Description", "");

            Canvas.Add(VM);
            Canvas.Add(Num);
            Canvas.Add(Descrip);

            XElement Items = new XElement("DesignerItems");

            // The Count checks only skip empty loops, so empty lists still produce empty
            // DesignerItems and Connections elements, and the page keeps the same shape.
            if(BlockVMs.Count > 0)
            {
                foreach (XElement B in BlockVMs)
                    Items.Add(B);
            }

            if (Offpages.Count > 0)
            {
                foreach (XElement O in Offpages)
                    Items.Add(O);
            }

            if (Tags.Count > 0)
            {
                foreach (XElement T in Tags)
                    Items.Add(T);
            }

            Canvas.Add(Items);

            XElement Cons = new XElement("Connections");

            if (Connections.Count > 0)
            {
                foreach (XElement C in Connections)
                    Cons.Add(C);
            }

            Canvas.Add(Cons);

            return Canvas;
        }

        /// <summary>
        /// Builds the same connection element as Connection, with a HideConnection element set to
        /// true added last.
        /// </summary>
        private XElement HiddenConnection(string Type, string SourceID, string SinkID, string InputName, string OutputName, string ConnectorNum)
        {
            XElement Connection = new XElement("Connection");
            // A new GUID is made on each call, so two connections built from identical arguments
            // still get different IDs.
            XElement ConID = new XElement("ID", Guid.NewGuid());
            Connection.Add(ConID);

            // The IDs arrive as strings, so ToString changes nothing, but a null SourceID or
            // SinkID throws NullReferenceException here.
            XElement Source = new XElement("SourceID", SourceID.ToString());
            XElement Sink = new XElement("SinkID", SinkID.ToString());

            XElement SourceType = new XElement("SourceArrowSymbol", "None");
            XElement SinkType = new XElement("SinkArrowSymbol", "Arrow");
            XElement zIndex = new XElement("zIndex", 0);

            XElement Input = new XElement("inputName", InputName);
            XElement Outputname = new XElement("outputname", OutputName);


            XElement SourceConnector;
            XElement SinkConnector;

            // Type decides which end carries the numbered connector. For "OutputTag" with
            // ConnectorNum "2" the names are "Right2" and "Left"; for any other Type they are
            // "Right" and "Left2".
            if (Type == "OutputTag")
            {
                SourceConnector = new XElement("SourceConnectorName", "Right"+ConnectorNum);
                SinkConnector = new XElement("SinkConnectorName", "Left");
            }
            else
            {
                SourceConnector = new XElement("SourceConnectorName", "Right");
                SinkConnector = new XElement("SinkConnectorName", "Left" + ConnectorNum);
            }

            // This element is the only difference from the element that Connection returns.
            XElement Hide = new XElement("HideConnection", true);



            Connection.Add(Source);
            Connection.Add(Sink);
            Connection.Add(SourceConnector);
            Connection.Add(SinkConnector);
            Connection.Add(SourceType);
            Connection.Add(SinkType);
            Connection.Add(zIndex);
            Connection.Add(Input);
            Connection.Add(Outputname);
            Connection.Add(Hide);

            return Connection;
        }

        /// <summary>
        /// Builds a visible connection element: new GUID, source and sink IDs, connector names,
        /// arrow symbols with an arrow only at the sink, zIndex 0, and the input and output names.
        /// The connector naming rule is the same as in HiddenConnection.
        /// </summary>
        private XElement Connection(string Type, string SourceID, string SinkID, string InputName, string OutputName, string ConnectorNum)
        {
            XElement Connection = new XElement("Connection");
            XElement ConID = new XElement("ID", Guid.NewGuid());
            Connection.Add(ConID);

            XElement Source = new XElement("SourceID", SourceID.ToString());
            XElement Sink = new XElement("SinkID", SinkID.ToString());

            XElement SourceType = new XElement("SourceArrowSymbol", "None");
            XElement SinkType = new XElement("SinkArrowSymbol", "Arrow");
            XElement zIndex = new XElement("zIndex", 0);

            XElement Input = new XElement("inputName", InputName);
            XElement Outputname = new XElement("outputname", OutputName);


            XElement SourceConnector;
            XElement SinkConnector;

            if (Type == "OutputTag")
            {
                SourceConnector = new XElement("SourceConnectorName", "Right" + ConnectorNum);
                SinkConnector = new XElement("SinkConnectorName", "Left");
            }
            else
            {
                SourceConnector = new XElement("SourceConnectorName", "Right");
                SinkConnector = new XElement("SinkConnectorName", "Left" + ConnectorNum);
            }

            Connection.Add(Source);
            Connection.Add(Sink);
            Connection.Add(SourceConnector);
            Connection.Add(SinkConnector);
            Connection.Add(SourceType);
            Connection.Add(SinkType);
            Connection.Add(zIndex);
            Connection.Add(Input);
            Connection.Add(Outputname);

            return Connection;
        }

        /// <summary>
        /// Fills a new panel view model from the imported database and the converted blocks, then
        /// returns its serialized XML. Quick parameters come from the quick message table. Function
        /// 98, 99 and 96 blocks set push buttons, LEDs, and display, alarm and loop screen sources.
        /// Any problem is reported to the user in a message box and that item is skipped.
        /// </summary>
        private XElement GetPanelData(List<BlockVM> ConvertedBlocks, AccessDBReader newDB)
        {
            // The view model creates its own QPs, PBs, LEDs, Dis, Alm and LSBG collections; this
            // method only fills in entries that already exist there.
            PanelDataScreenViewModel panelData = new PanelDataScreenViewModel(this);

            // quick params
            foreach (QuickParams QP in panelData.QPs)
            {
                // Table offsets start at zero and quick parameter numbers start at one, so quick
                // parameter 1 matches the row with offset 0.
                int quickParamNum = QP.ParamNum - 1;
                foreach (DataRow qpRow in newDB.ImportedPCC3ConfigQuickMessages.Rows)
                {
                    // Columns 0, 2 and 3 hold the offset, block number and parameter ID, and
                    // Int32.Parse throws FormatException if any of them is not numeric.
                    int qpOffset = Int32.Parse(qpRow.ItemArray[0].ToString());
                    // Messages are trimmed and have embedded NUL characters removed before they
                    // are stored.
                    string qpMessage = qpRow.ItemArray[1].ToString().Trim().Replace("\0", "");
                    int qpBlock = Int32.Parse(qpRow.ItemArray[2].ToString());
                    int qpParam = Int32.Parse(qpRow.ItemArray[3].ToString());
                    if (qpOffset == quickParamNum)
                    {
                        bool blockFound = false;
                        bool paramFound = false;
                        // Every converted block and every input are scanned without stopping, so
                        // if several inputs match, the last one sets the tag and message.
                        foreach (BlockVM bvm in ConvertedBlocks)
                        {
                            if (bvm.blockNumber == qpBlock)
                            {
                                blockFound = true;
                                foreach (BlockItem bi in bvm.Inputs)
                                {
                                    if (bi.LegacyParamID == qpParam)
                                    {
                                        paramFound = true;
                                        QP.SourceTag = new Tag(this);
                                        QP.SourceTag.DisplayName = GetTagName((uint)bvm.blockNumber, bvm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), bi.shortName);
                                        QP.Message = qpMessage;
                                    }
                                }
                            }
                        }
                        // The warning appears only when no converted block has the requested
                        // number. A block that exists but lacks the parameter leaves the quick
                        // parameter unset and shows no warning.
                        if (!blockFound && !paramFound)
                        {
                            MessageBox.Show("Missing Quick Param! Block: " + qpBlock.ToString() + " Param: " + qpParam.ToString());
                        }
                    }
                }
            }

            // Blocks with any function number other than 98, 99 or 96 are ignored here.
            foreach (PCC3_Block block in newDB.ImportedConfig)
            {
                uint FunctionNum = block.FuncNum;
                switch (FunctionNum)
                {
                    case 98:     ///////BUTTONS
                        // The defaults are only placeholders, because a button is assigned only
                        // when both parameters 1 and 2 were found.
                        byte btnnum = 1;
                        buttonType btnMode = buttonType.MOM_HI;
                        bool foundbutton = false;
                        bool foundMode = false;
                        foreach (PCC3_Param pcp in block.ParamList)
                        {
                            if (pcp.paramNum == 1)
                            {
                                // The parameter value is cast to byte, so values above 255 wrap.
                                // For example, 257 becomes 1.
                                btnnum = (byte)(pcp.Value);
                                foundbutton = true;
                            }
                            if (pcp.paramNum == 2)
                            {
                                foundMode = true;
                                // Mode values 1, 2 and 3 map to MOM_HI, MOM_LO and TOGGLE. Any
                                // other value keeps MOM_HI, while still counting as a found mode.
                                switch (pcp.Value)
                                {
                                    case 1:
                                        btnMode = buttonType.MOM_HI;
                                        break;
                                    case 2:
                                        btnMode = buttonType.MOM_LO;
                                        break;
                                    case 3:
                                        btnMode = buttonType.TOGGLE;
                                        break;
                                }
                            }

                        }
                        // Both the button number and the mode parameter must be present, or the
                        // user is warned and no button is changed.
                        if (foundbutton && foundMode)
                        {
                            // Each panel button with the matching number gets a tag on this
                            // block's OUT output.
                            foreach (PushButton btn in panelData.PBs)
                            {
                                if (btn.ButtonNum == btnnum)
                                {
                                    btn.SourceTag = new Tag(this);
                                    btn.SourceTag.DisplayName = GetTagName(block.BlockNum, block.Fname, "OUT");
                                    btn.Type = btnMode;

                                    // The lower and upper messages are always set to these fixed
                                    // texts, whatever the imported mode.
                                    btn.LowerMessageOnHigh = "ON";
                                    btn.LowerMessageOnLow = "OFF";
                                    btn.UpperMessageOnHigh = "HIGH";
                                    btn.UpperMessageOnLow = "LOW";
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Missing BUTTON PARAM");
                        }
                        break;
                    case 99://////////////LEDS
                        // An LED block needs only parameter 1, its LED number. The byte cast wraps
                        // values the same way as for buttons.
                        byte LEDNum = 1;
                        bool LEDFound = false;
                        foreach (PCC3_Param pcp in block.ParamList)
                        {
                            if (pcp.paramNum == 1)
                            {
                                LEDNum = (byte)(pcp.Value);
                                LEDFound = true;
                            }
                        }
                        if (LEDFound)
                        {
                            foreach (LED led in panelData.LEDs)
                            {
                                if (led.LedNum == LEDNum)
                                {
                                    led.SourceTag = new Tag(this);
                                    led.SourceTag.DisplayName = GetTagName(block.BlockNum, block.Fname, "OUT");
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("Missing LED");
                        }
                        break;
                    case 96://////////////DIS, ALM, loop
                        // Channel n uses parameters 4n-2, 4n-1 and 4n for decimal point, zero and
                        // span, and message offset n-1. Channel 3, for example, reads parameters
                        // 10, 11 and 12 and message offset 2.
                        DisplayChannelParams[] inputchannel = new DisplayChannelParams[]{
                        new DisplayChannelParams{ChannelNum = 1, DecPtParamNum = 2, ZeroParamNum = 3, SpanParamNum = 4, MessageOffset = 0},
                        new DisplayChannelParams{ChannelNum = 2, DecPtParamNum = 6, ZeroParamNum = 7, SpanParamNum = 8, MessageOffset = 1},
                        new DisplayChannelParams{ChannelNum = 3, DecPtParamNum = 10, ZeroParamNum = 11, SpanParamNum = 12, MessageOffset = 2},
                        new DisplayChannelParams{ChannelNum = 4, DecPtParamNum = 14, ZeroParamNum = 15, SpanParamNum = 16, MessageOffset = 3},
                        new DisplayChannelParams{ChannelNum = 5, DecPtParamNum = 18, ZeroParamNum = 19, SpanParamNum = 20, MessageOffset = 4},
                        new DisplayChannelParams{ChannelNum = 6, DecPtParamNum = 22, ZeroParamNum = 23, SpanParamNum = 24, MessageOffset = 5},
                        new DisplayChannelParams{ChannelNum = 7, DecPtParamNum = 26, ZeroParamNum = 27, SpanParamNum = 28, MessageOffset = 6},
                        new DisplayChannelParams{ChannelNum = 8, DecPtParamNum = 30, ZeroParamNum = 31, SpanParamNum = 32, MessageOffset = 7},
                        new DisplayChannelParams{ChannelNum = 9, DecPtParamNum = 34, ZeroParamNum = 35, SpanParamNum = 36, MessageOffset = 8},
                        new DisplayChannelParams{ChannelNum = 10, DecPtParamNum = 38, ZeroParamNum = 39, SpanParamNum = 40, MessageOffset = 9}};

                        foreach (PCC3_Input pci in block.InputList)
                        {

                            // The source field is parsed as a block number, and a non-numeric
                            // value throws FormatException.
                            int sourceblockfound = Int32.Parse(pci.source);

                            uint blockn = 0;
                            string funct = "";
                            string fname = "";
                            bool alreadyfound = false;
                            // Inputs 1 to 10 are display channels, 20 to 29 are alarm channels and
                            // 11 to 19 are loop screen rows. Other input numbers are ignored.
                            if (pci.inputNum >= 1 && pci.inputNum <= 10)
                            {
                                // Source block numbers 0 and 2 are skipped in all three ranges,
                                // with no tag and no warning.
                                if (sourceblockfound != 0 && sourceblockfound != 2)
                                {
                                    foreach (BlockVM bvm in ConvertedBlocks)
                                    {
                                        if (bvm.blockNumber == sourceblockfound)
                                        {
                                            alreadyfound = true;
                                            blockn = (uint)bvm.blockNumber;
                                            funct = bvm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                            fname = GetTagName(blockn, funct, "OUT");
                                        }
                                    }

                                    // If no converted block has the source number,
                                    // FindMissingSource tries to go through the PCC3 source block
                                    // to a converted block output. Its defaults still produce a
                                    // tag name even on failure, but that name is used only when
                                    // alreadyfound is true.
                                    if (!alreadyfound)
                                    {
                                        int NewSourceBlockNumber = 0;
                                        string NewFunctionName = "D0";
                                        string NewOutputName = "OUT";
                                        alreadyfound = FindMissingSource(ConvertedBlocks, newDB, sourceblockfound, out NewSourceBlockNumber, out NewFunctionName, out NewOutputName);
                                        fname = GetTagName((uint)NewSourceBlockNumber, NewFunctionName, NewOutputName);
                                    }

                                    if (alreadyfound)
                                    {
                                        // Only the panel display channel whose number equals the
                                        // input number is changed.
                                        foreach (DisChannel dis in panelData.Dis)
                                        {
                                            if (dis.ChannelNum == (byte)pci.inputNum)
                                            {
                                                dis.SourceTag = new Tag(this);
                                                dis.SourceTag.DisplayName = fname;
                                                DisplayChannelParams dcp = new DisplayChannelParams();
                                                // The table is indexed by channel number minus one,
                                                // so a channel number outside 1 to 10 would throw
                                                // IndexOutOfRangeException.
                                                dcp = inputchannel[dis.ChannelNum - 1];
                                                // The parameter values are cast to byte and short,
                                                // so out-of-range values wrap rather than fail.
                                                foreach (PCC3_Param pcp in block.ParamList)
                                                {
                                                    if ((long)pcp.paramNum == dcp.DecPtParamNum)
                                                    {
                                                        dis.DecPt = (byte)pcp.Value;
                                                    }
                                                    if ((long)pcp.paramNum == dcp.ZeroParamNum)
                                                    {
                                                        dis.Zero = (short)pcp.Value;
                                                    }
                                                    if ((long)pcp.paramNum == dcp.SpanParamNum)
                                                    {
                                                        dis.Span = (short)pcp.Value;
                                                    }
                                                    if ((long)pcp.paramNum == dcp.ZeroParamNum)
                                                    {
                                                        dis.Zero = (short)pcp.Value;
                                                    }
                                                }
                                                // Display channel messages use offsets 0 to 9. The
                                                // last row with the matching offset wins.
                                                foreach (DataRow row in newDB.ImportedPCC3ConfigMessages.Rows)
                                                {
                                                    int offSet = Int32.Parse(row.ItemArray[0].ToString());
                                                    string message = row.ItemArray[1].ToString().Trim().Replace("\0", "");

                                                    if (offSet == dcp.MessageOffset)
                                                    {
                                                        dis.Message = message;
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
                            // Alarm channels use the same source lookup and fallback as display
                            // channels, but set only a tag and a message.
                            if (pci.inputNum >= 20 && pci.inputNum <= 29)
                            {
                                if (sourceblockfound != 0 && sourceblockfound != 2)
                                {
                                    foreach (BlockVM bvm in ConvertedBlocks)
                                    {
                                        if (bvm.blockNumber == sourceblockfound)
                                        {
                                            alreadyfound = true;
                                            blockn = (uint)bvm.blockNumber;
                                            funct = bvm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                            fname = GetTagName(blockn, funct, "OUT");
                                        }
                                    }

                                    if (!alreadyfound)
                                    {
                                        int NewSourceBlockNumber = 0;
                                        string NewFunctionName = "D0";
                                        string NewOutputName = "OUT";
                                        alreadyfound = FindMissingSource(ConvertedBlocks, newDB, sourceblockfound, out NewSourceBlockNumber, out NewFunctionName, out NewOutputName);
                                        fname = GetTagName((uint)NewSourceBlockNumber, NewFunctionName, NewOutputName);
                                    }

                                    if (alreadyfound)
                                    {
                                        // Input numbers 20 to 29 map to channels 1 to 10 and
                                        // message offsets 10 to 19. Input 23, for example, gives
                                        // channel 4 and offset 13.
                                        uint channelnum = pci.inputNum - 19;
                                        uint messageOffset = channelnum + 9;
                                        foreach (AlmChannel alm in panelData.Alm)
                                        {
                                            if (alm.ChannelNum == channelnum)
                                            {
                                                alm.SourceTag = new Tag(this);
                                                alm.SourceTag.DisplayName = fname;
                                                foreach (DataRow row in newDB.ImportedPCC3ConfigMessages.Rows)
                                                {
                                                    int offSet = Int32.Parse(row.ItemArray[0].ToString());
                                                    string message = row.ItemArray[1].ToString().Trim().Replace("\0", "");

                                                    if (offSet == messageOffset)
                                                    {
                                                        alm.Message = message;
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
                            // Loop screen rows need the source block among the converted blocks.
                            // This range has no FindMissingSource fallback and shows no warning
                            // when the block is missing.
                            if (pci.inputNum >= 11 && pci.inputNum <= 19)
                            {
                                if (sourceblockfound != 0 && sourceblockfound != 2)
                                {
                                    foreach (BlockVM bvm in ConvertedBlocks)
                                    {
                                        if (bvm.blockNumber == sourceblockfound)
                                        {
                                            alreadyfound = true;
                                            blockn = (uint)bvm.blockNumber;
                                            funct = bvm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", "");
                                        }
                                    }
                                    if (alreadyfound)
                                    {
                                        string number = "";
                                        string shortName = "";
                                        // Each input selects a loop number and a signal name.
                                        // Inputs 11 to 14 are loop 1 and 15 to 18 are loop 2 (PV,
                                        // SP, OUT, AUTO), and 19 is the loop select.
                                        switch (pci.inputNum)
                                        {
                                            case 11:
                                                number = "1";
                                                shortName = "PV";
                                                break;
                                            case 12:
                                                number = "1";
                                                shortName = "SP";
                                                break;
                                            case 13:
                                                number = "1";
                                                shortName = "OUT";
                                                break;
                                            case 14:
                                                number = "1";
                                                shortName = "AUTO";
                                                break;
                                            case 15:
                                                number = "2";
                                                shortName = "PV";
                                                break;
                                            case 16:
                                                number = "2";
                                                shortName = "SP";
                                                break;
                                            case 17:
                                                number = "2";
                                                shortName = "OUT";
                                                break;
                                            case 18:
                                                number = "2";
                                                shortName = "AUTO";
                                                break;
                                            case 19:
                                                number = "LOOP";
                                                shortName = "SELECT";
                                                break;
                                        }
                                        foreach (LoopScreenRow LSBG in panelData.LSBG)
                                        {
                                            // A row is chosen by a case-insensitive substring test
                                            // on its label, so every label containing both strings
                                            // is assigned.
                                            if (LSBG.Label.ToUpper().Contains(number) && LSBG.Label.ToUpper().Contains(shortName))
                                            {
                                                LSBG.SourceTag = new Tag(this);
                                                // The tag always points at the source block's OUT
                                                // output. The selected signal name only decides
                                                // which rows are assigned.
                                                LSBG.SourceTag.DisplayName = GetTagName(blockn, funct, "OUT");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                }
            }

            // The view model produces the XML itself. Entries that were never matched keep
            // whatever state the view model created them with.
            return panelData.Serialize();
        }

        /// <summary>
        /// Resolves a PCC3 block with no converted counterpart by reading that block's input 1
        /// source and finding a converted output on it. The output's short name is chosen from the
        /// PCC3 block's function number. Returns true and fills the out values on success.
        /// </summary>
        private bool FindMissingSource(List<BlockVM> ConvertedBlocks, AccessDBReader newDB, int PCC3SourceBlock, out int NewSourceBlockNumber, out string NewFunctionName, out string NewOutputName)
        {
            // These defaults are what the caller receives on failure, and GetTagName still builds
            // a name from them.
            NewSourceBlockNumber = 0;
            NewFunctionName = "D0";
            NewOutputName = "OUT";
            bool alreadyfound = false;
            foreach (PCC3_Block block in newDB.ImportedConfig)
            {
                if ((long)block.BlockNum == PCC3SourceBlock)
                {
                    // Only function numbers 95, 4, 94, 84 and 100 are resolved; any other source
                    // block returns false.
                    if (block.FuncNum == 95 || block.FuncNum == 4 || block.FuncNum == 94 || block.FuncNum == 84 || block.FuncNum == 100)
                    {
                        foreach (PCC3_Input pci in block.InputList)
                        {
                            // Only input 1 of the PCC3 block is followed; its other inputs are not
                            // consulted.
                            if (pci.inputNum == 1)
                            {
                                int sourceblockfound = Int32.Parse(pci.source);
                                string shortname = "";
                                // Functions 95, 84 and 100 each have one fixed short name.
                                // Functions 4 and 94 read parameter 1 to pick one, and leave it
                                // empty for 0 or any unlisted value.
                                switch (block.FuncNum)
                                {
                                    case 95:
                                        shortname = "SM";
                                        break;
                                    case 84:
                                        shortname = "TCODE";
                                        break;
                                    case 100:
                                        shortname = "TTRIP";
                                        break;
                                    // With function 4, parameter 1 values 1 to 5 select FGT, TEMP,
                                    // OHMS, HRS or DIAG.
                                    case 4:
                                        foreach (PCC3_Param pcp in block.ParamList)
                                        {
                                            if (pcp.paramNum == 1)
                                            {
                                                switch (pcp.Value)
                                                {
                                                    case 0:
                                                        break;
                                                    case 1:
                                                        shortname = "FGT";
                                                        break;
                                                    case 2:
                                                        shortname = "TEMP";
                                                        break;
                                                    case 3:
                                                        shortname = "OHMS";
                                                        break;
                                                    case 4:
                                                        shortname = "HRS";
                                                        break;
                                                    case 5:
                                                        shortname = "DIAG";
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                    case 94:
                                        foreach (PCC3_Param pcp in block.ParamList)
                                        {
                                            if (pcp.paramNum == 1)
                                            {
                                                switch (pcp.Value)
                                                {
                                                    case 0:
                                                        break;
                                                    case 1:
                                                        shortname = "NORM";
                                                        break;
                                                    case 2:
                                                        shortname = "CAL";
                                                        break;
                                                    case 3:
                                                        shortname = "PASS";
                                                        break;
                                                    case 4:
                                                        shortname = "FAIL";
                                                        break;
                                                    case 5:
                                                        shortname = "LOGAS";
                                                        break;
                                                    case 6:
                                                        shortname = "HIGAS";
                                                        break;
                                                }
                                            }
                                        }
                                        break;
                                }
                                // The converted source block's outputs are searched for that exact
                                // short name. An empty name matches only an output whose short
                                // name is empty, and the last match wins.
                                foreach (BlockVM bvm in ConvertedBlocks)
                                {
                                    if (bvm.blockNumber == sourceblockfound)
                                    {
                                        foreach (BlockItem bi in bvm.Outputs)
                                        {
                                            if (bi.shortName == shortname)
                                            {
                                                NewSourceBlockNumber = bvm.blockNumber;
                                                NewFunctionName = bvm.DisplayName.Replace("(", "").Replace(")", "").Replace("/","");
                                                NewOutputName = bi.shortName;
                                                alreadyfound = true;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

            }
            // The result is true if any scanned block matched, so duplicate block numbers in the
            // import can overwrite earlier out values.
            return alreadyfound;
        }

        /// <summary>
        /// Example: block 12, display name " AI ", short name "OUT" gives "B12_AI_OUT". Only the
        /// display name is trimmed, and the caller is responsible for removing brackets and
        /// slashes.
        /// </summary>
        private string GetTagName(uint BlockNumber, string BlockDisplayName, string ShortName)
        {
            return "B" + BlockNumber.ToString() + "_" + BlockDisplayName.Trim() + "_" + ShortName;
        }

        /// <summary>
        /// Assigns Block numbers to designer items on a specified node. Starts from the leftmost block, and assigns numbers left to right, which matches how the nodes logic is read.
        /// </summary>
        /// <param name="nodeNum"></param>
        public void assignBlockNumber(int nodeNum)
        {
            // Each tree layer is a list of nodes, and layer 0 holds the head of the chain.
            BlockTree blocktreeview = new BlockTree();

            DesignerItem firstitem;
            // The walk starts from the first child of the page keyed 1 on the node, so that page
            // must exist and hold a DesignerItem at index 0.
            firstitem = (DesignerItem)Nodes[nodeNum].NodePages[1].Children[0];

            // findPreviousBlock returns its argument when nothing precedes it, so this loop moves
            // back until it reaches the head of the chain.
            while (findPreviousBlock(firstitem) != firstitem)
            {
                firstitem = findPreviousBlock(firstitem);
            }

            BlockTreeNode starttreenode = new BlockTreeNode(firstitem);
            blocktreeview.tree.Add(new List<BlockTreeNode>());
            blocktreeview.tree[0].Add(starttreenode);

            DesignerItem nextblock;
            DesignerItem nextitem = firstitem;

            int layercount = 0;

            // findNextBlock also returns its argument at the end of the chain, which ends this
            // forward walk.
            while (findNextBlock(nextitem) != nextitem)
            {

                nextblock = findNextBlock(nextitem);
                // Only Block items add a layer. Off-page and tag destinations returned by
                // findNextBlock are stepped through without adding one.
                if (nextblock.itemType == "Block")
                {
                    layercount++;
                    BlockTreeNode nexttreeblock = new BlockTreeNode(nextblock);
                    blocktreeview.tree.Add(new List<BlockTreeNode>());
                    blocktreeview.tree[layercount].Add(starttreenode);
                }
                // Advancing to every returned item, not just to blocks, lets the walk continue
                // across off-page connectors onto other pages.
                nextitem = nextblock;
            }
        }

        /// <summary>
        /// Checks connections, locates designeritem attached to input 1 of this designeritem
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public DesignerItem findPreviousBlock(DesignerItem item)
        {
            // Only blocks are traced back, and any other item type is returned unchanged.
            if (item.itemType == "Block")
            {
                List<Connector> connectorList = new List<Connector>();
                DesignerCanvas des = (DesignerCanvas)item.Parent;
                // The item's parent must be a DesignerCanvas, or the cast throws
                // InvalidCastException. GetConnectors fills connectorList with the item's
                // connectors.
                des.GetConnectors(item, connectorList);


                foreach (Connector con in connectorList)
                {
                    foreach (var condata in con.conVMod.ConnectionsLt)
                    {
                        // Only connections that end at this item count, so its outgoing
                        // connections are skipped.
                        if (condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI == item)
                        {
                            if (condata.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                                return condata.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                            }
                            else if (condata.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                            {
                                // An off-page source is resolved through the shared connector
                                // registry. Its source block is returned only when the registered
                                // connector has a source.
                                if (offpageconnectors.offpageconnectorNames.Contains(condata.connVMod.SourceCt.conVMod.ParentDesignerItemDI.OffPageName))
                                {
                                    OffPageConnector keyconnector = offpageconnectors.getOFFpageConnector(condata.connVMod.SourceCt.conVMod.ParentDesignerItemDI.OffPageName);
                                    if (keyconnector.Source != null)
                                    {
                                        return keyconnector.SourceBlock;
                                    }
                                }
                                // An off-page source that cannot be resolved ends the search at
                                // once and returns the item itself, even if other connectors
                                // remain.
                                return item;
                            }
                        }
                    }
                }
            }
            // Returning the argument is how callers recognise that no previous block exists.
            return item;
        }

        /// <summary>
        /// Checks Connections, locates designeritem attached to output of this designeritem
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public DesignerItem findNextBlock(DesignerItem item)
        {
            // Unlike findPreviousBlock, any item type is traced forward, so the walk can continue
            // from off-page and tag items.
            List<Connector> connectorList = new List<Connector>();
            DesignerCanvas des = (DesignerCanvas)item.Parent;
            des.GetConnectors(item, connectorList);


            foreach (Connector con in connectorList)
            {
                foreach (var condata in con.conVMod.ConnectionsLt)
                {
                    // Only connections that start at this item count. The first qualifying
                    // connection decides the result.
                    if (condata.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item)
                    {
                        if (condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            return condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                        }
                        else if (condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                        {
                            if (offpageconnectors.offpageconnectorNames.Contains(condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.OffPageName))
                            {
                                OffPageConnector keyconnector = offpageconnectors.getOFFpageConnector(condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.OffPageName);
                                // The first registered off-page item that is not an offscreen
                                // source is treated as the continuation on the other page or node.
                                foreach (DesignerItem di in keyconnector.theseOffpages)
                                {
                                    if (!di.isOffscreenSource)
                                    {
                                        return di;
                                    }
                                }

                            }
                            return item;
                        }
                        else if (condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag") // same as above for Data Tags
                        {
                            if (condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OffPageable && offpageconnectors.offpageconnectorNames.Contains(condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.DisplayName))
                            {
                                OffPageConnector keyconnector = offpageconnectors.getOFFpageConnector(condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.DisplayName);
                                foreach (DesignerItem di in keyconnector.theseOffpages)
                                {
                                    if (!di.isOffscreenSource)
                                    {
                                        return di;
                                    }
                                }
                            }
                            return item;
                        }
                        else if (condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag") // same as above for Alarm Tags
                        {
                            if (condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.OffPageable && offpageconnectors.offpageconnectorNames.Contains(condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.DisplayName))
                            {
                                OffPageConnector keyconnector = offpageconnectors.getOFFpageConnector(condata.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.DisplayName);
                                foreach (DesignerItem di in keyconnector.theseOffpages)
                                {
                                    if (!di.isOffscreenSource)
                                    {
                                        return di;
                                    }
                                }
                            }
                            return item;
                        }
                    }
                }
            }
            // Returning the argument marks the end of the chain for callers.
            return item;
        }

        #region Connectivity
        /// <summary>
        /// Resolves virtual connections between nodes, or different pages.
        /// </summary>
        public void runOffPageCheck()
        {
            // Results go to the current MasterCheck, which runErrorCheck replaces, so this reports
            // into the last checker created there.
            offpageconnectors.ResolveOffpageConnections(ExistingCanvas, MasterCheck);
        }

        #endregion

        /// <summary>
        /// Initiates an Error Check of all the nodes, checks for network config correctness, runs the block number check, and dynamically renumbers if the user asks. Updates the error check page with errors.
        /// </summary>
        public void runErrorCheck()
        {
            // A new checker starts each run with an empty log, so errors from earlier checks are
            // not carried over.
            MasterCheck = new PCC4ErrorChecker(Nodes, MDBList);
            // The pre-write check and Modbus list creation run only when off-page resolution
            // succeeds, but the report below is shown either way.
            if(offpageconnectors.ResolveOffpageConnections(ExistingCanvas, MasterCheck))
            {
                // A result of 2 means some block numbers exceed MAX_NUM_BLOCKS. The false argument
                // checks without renumbering.
                int result = MasterCheck.PreWriteErrorCheck(false, this); // Check to see blocks beyond the max block list, also does default blockn numbering

                if (result == 2)
                {
                    // If the user declines, the over-limit errors stay in the log and the Modbus
                    // lists are still created.
                    if (MessageBox.Show("Some Block numbers exceed the max of " + loadedSpecs.MAX_NUM_BLOCKS + ".\nWould You like to automatically renumber blocks exceeding the Maximum Block Number?", "Auto Block Renumbering", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // The log is cleared before the renumbering pass so the first pass's
                        // over-limit errors do not appear twice.
                        MasterCheck.ClearLog();
                        MasterCheck.PreWriteErrorCheck(true, this); // Check Again, renumber blocks past max
                    }
                }
                // The Modbus lists are rebuilt after any renumbering so they use the final block
                // numbers.
                MDBList.createModbuslists();
            }


            if (MasterCheck.CheckReport(""))
            {
                // The block count covers only node 0's numbered items and leaves out NOP blocks.
                MessageBox.Show("Error Check Passed!" + "\nNumber of Blocks : " + Nodes[0].blockNum.numberedDesignerItemList.Where(block => ((BlockVM)block.Value.Content).DisplayName != "NOP").Count(), "No Errors", MessageBoxButton.OK);
            }

            // The error grid is rebound to the new log after every run, passed or not.
            App.Instance.StartWindow.errorGrid.ItemsSource = MasterCheck.ErrorLog;
        }

        public void setSerialNumber(uint SN)
        {

            // System tags are reloaded from SystemTags.xml in the item definition folder next to
            // the application, so DefaultTagList is current before the address is looked up.
            string myAppPath = System.IO.Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string itemDefFolder = String.Format("{0}\\{1}", myAppPath, _sItemDefFolder);
            string systemTagFile = itemDefFolder + @"\SystemTags.xml";
            ReadSystemTags(systemTagFile);

            // The 32-bit serial number is split high word first. 74565 (0x00012345), for example,
            // becomes registers 0x0001 then 0x2345.
            var swap = new UInt16[2];
            swap[0] = (UInt16)(SN >> 16);
            swap[1] = (UInt16)(SN);

            // The semaphore is taken before the port is touched, and the finally block releases
            // it.
            CommSem.Wait();


            IModbusSerialMaster _sm = null;
            // All three branches end with a freshly created port, and an already open port is
            // closed first.
            if (examinerPort == null)
            {
                examinerPort = getSerialPort(5, 0xFFFFFFFF);
            }
            else if (examinerPort.IsOpen == false)
            {
                examinerPort = getSerialPort(5, 0xFFFFFFFF);
            }
            else
            {
                examinerPort.Close();
                examinerPort = getSerialPort(5, 0xFFFFFFFF);
            }
            // The finally block runs even if the write throws, so the master and port are always
            // disposed and cleared and the semaphore released.
            try
            {
            if (examinerPort != null)
            {
                // The RTU master is stored in SerialMaster so the finally block can dispose it.
                _sm = ModbusSerialMaster.CreateRtu(examinerPort);
                SerialMaster = _sm;
            }
            if (examinerPort != null)
            {
                string name;
                // Every default tag named SerialNumber is written, so duplicate entries would
                // cause repeated writes.
                foreach (var item in DefaultTagList)
                {
                    name = item.DisplayName;
                    if (name == "SerialNumber")
                    {
                        // Both words go to unit 17, starting at the tag's source address minus
                        // one. Address "40" writes registers 39 and 40, and an address of 0 or
                        // less makes Convert.ToUInt16 throw OverflowException.
                        _sm.WriteMultipleRegisters(17, Convert.ToUInt16(Convert.ToInt32(item.sourceAddress) - 1), swap);
                    }
                }
            }
            }
            finally
            {
            // The master is disposed before the port is closed, and both fields are set to null so
            // the next call starts from scratch.
            if (SerialMaster != null)
            {
                SerialMaster.Dispose();
                SerialMaster = null;
            }

            if (examinerPort != null)
            {
                examinerPort.Close();
                examinerPort = null;
            }
            // TryRelease is always called, including when the body threw, so the semaphore waited
            // on above is given back.
            CommSem.TryRelease();
            }

        }
    }
}
