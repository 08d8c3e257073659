using System;
using System.Linq;
using DraveZa_Library;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using VelvaVio.ViewModel;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows.Xps.Serialization;

namespace VelvaVio
{
    public partial class PrintReport
    {
        /// <summary>
        /// Holds an empty document when makenumberedBlockLists returned true.
        /// </summary>
        public FlowDocument ThisDocument;

        /// <summary>
        /// Both constructors build the document at once, so ThisDocument is set as soon as the
        /// object exists.
        /// </summary>
        public PrintReport(PCCIV_NodeManager thisNodeManager, int targetNode)
        {
            ThisDocument = CreateFlowDocument(thisNodeManager, targetNode);
        }

        public PrintReport(FSCNodeManager thisNodeManager, int targetNode)
        {
            ThisDocument = CreateFlowDocument(thisNodeManager, targetNode);
        }

        /// <summary>
        /// The FSC report: the job line, then each numbered block in ascending order with its
        /// inputs and their values. Empty when the node's blocks can't be numbered.
        /// </summary>
        private FlowDocument CreateFlowDocument(FSCNodeManager thisNodeManager, int targetNode)
        {
            FlowDocument doc = new FlowDocument();
            FSCNode node = thisNodeManager.Nodes[targetNode];
            if (!node.BlockNumberList.MakeNumberedBlockLists(node, BelviLia.GlobalVariables.LoadedItemDef))
            {
                doc.Blocks.Add(new Paragraph(new Bold(new Run(String.Join(" ", BelviLia.GlobalVariables.JobNumber, BelviLia.GlobalVariables.JobName,
                    System.IO.Path.GetFileName(BelviLia.GlobalVariables.FileName), BelviLia.GlobalVariables.RevisedOnDate, DateTime.Now.ToShortTimeString())))));
                foreach (int bb in node.BlockNumberList.NumberedVisualBlockList.Keys.OrderBy(k => k))
                {
                    FSCBufferObjects.VisualBlock thisblock = node.BlockNumberList.NumberedVisualBlockList[bb];
                    doc.Blocks.Add(new Paragraph(new Bold(new Run("BLOCK    " + bb.ToString() + "       " + thisblock.DisplayName + "       (" + thisblock.FunctionNum.ToString() + ")"))));
                    Table bTable = new Table();
                    bTable.Columns.Add(new TableColumn());
                    bTable.Columns.Add(new TableColumn());
                    bTable.RowGroups.Add(new TableRowGroup());
                    bTable.RowGroups[0].Rows.Add(new TableRow());
                    bTable.RowGroups[0].Rows[0].Cells.Add(new TableCell(new Paragraph(new Run("Item"))) { Background = Brushes.Gainsboro });
                    bTable.RowGroups[0].Rows[0].Cells.Add(new TableCell(new Paragraph(new Run("Value"))) { Background = Brushes.Gainsboro });
                    foreach (BelviLia.Input input in thisblock.Inputs)
                    {
                        TableRow currentRow = new TableRow();
                        currentRow.Cells.Add(new TableCell(new Paragraph(new Run(input.DisplayName))));
                        currentRow.Cells.Add(new TableCell(new Paragraph(new Run(input.Value))));
                        bTable.RowGroups[0].Rows.Add(currentRow);
                    }
                    doc.Blocks.Add(bTable);
                }
            }
            return doc;
        }

        private FlowDocument CreateFlowDocument(PCCIV_NodeManager thisNodeManager, int targetNode)
        {
            FlowDocument doc = new FlowDocument();

            BlockNumberList thisBlockNumList = thisNodeManager.Nodes[targetNode].blockNum;

            // The report is built only when makenumberedBlockLists returns false; otherwise the
            // method returns an empty FlowDocument. The call runs before numberedVisualBlockList
            // is read for the block pages.
            if (!thisBlockNumList.makenumberedBlockLists(thisNodeManager.Nodes[targetNode], thisNodeManager.LoadedDef, thisNodeManager.MasterCheck))
            {
                Section headSection = new Section();

                // Make the header

                // Create first paragraph.
                Paragraph jobPara = new Paragraph();

                // Create and add some bold text to the paragraph.
                Bold jobBold = new Bold();
                // String.Concat treats null fields as empty. The time is when the report is built,
                // not the file's revision time.
                jobBold.Inlines.Add(
                    new Run(
                        String.Concat(new String[]{
                            DrawFileInfo.JobNumber,
                            " ",
                            DrawFileInfo.JobName,
                            " ",
                            DrawFileInfo.ShortFileName,
                            " ",
                            DrawFileInfo.RevisedOnDate,
                            " ",
                            DateTime.Now.ToShortTimeString()
                        })));

                jobPara.Inlines.Add(jobBold);

                headSection.Blocks.Add(jobPara);


                // Create the paragraph that has Panel Label
                Paragraph panelPara = new Paragraph();

                Bold panelbold = new Bold();
                panelbold.Inlines.Add(new Run("Panel Data"));

                panelPara.Inlines.Add(panelbold);

                headSection.Blocks.Add(panelPara);


                // Create the panel paragraph with loop names

                Paragraph LoopPara = new Paragraph();

                LoopPara.Inlines.Add(new Run("LoopNames : " + thisNodeManager.panelVM.LSST.Loop1Name + ", " +
                    thisNodeManager.panelVM.LSST.Loop2Name));

                headSection.Blocks.Add(LoopPara);

                //Create the table with headers
                Table panelTable = new Table();

                // Create 6 columns and add them to the table's Columns collection.
                int num_panelCell = 6;
                // The column count must match the six cells added to every row.
                for (int t = 0; t < num_panelCell; t++)
                {
                    panelTable.Columns.Add(new TableColumn());
                }

                // Create and add an empty TableRowGroup to hold the table's Rows.
                panelTable.RowGroups.Add(new TableRowGroup());


                // Add the 1st row with headers.
                panelTable.RowGroups[0].Rows.Add(new TableRow());

                TableRow panel_currentRow = panelTable.RowGroups[0].Rows[0];
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("DIS Channel"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Source Tag"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Dec Pt"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Zero"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Span"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Message"))));

                // Global formatting for the header row.
                for (int x = 0; x < num_panelCell; x++)
                {
                    // Only the header row is shaded; data rows keep the default background.
                    panel_currentRow.Cells[x].Background = Brushes.Gainsboro;
                }

                // add the contents into the table
                int r = 1; // row number
                // An empty Dis collection, or one with no SourceTag set, leaves a header-only
                // table.
                foreach (DisChannel C in thisNodeManager.panelVM.Dis)
                {
                    if (C.SourceTag != null)
                    {
                        panelTable.RowGroups[0].Rows.Add(new TableRow());

                        // r always indexes the row just added. Row 0 is the header, and channels
                        // without a SourceTag add no row, so r can fall behind the channel number.
                        panel_currentRow = panelTable.RowGroups[0].Rows[r];

                        r++;

                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(C.ChannelNum.ToString()))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(C.SourceTag.DisplayName))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(C.DecPt.ToString()))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(C.Zero.ToString()))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(C.Span.ToString()))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(C.Message.ToString()))));
                    }
                }

                // add the table and contents to the flow document
                headSection.Blocks.Add(panelTable);

                Table almTable = new Table();

                // Create 3 columns and add them to the table's Columns collection.
                int num_almCell = 3;
                for (int t = 0; t < num_almCell; t++)
                {
                    almTable.Columns.Add(new TableColumn());
                }

                // Create and add an empty TableRowGroup to hold the table's Rows.
                almTable.RowGroups.Add(new TableRowGroup());

                // Add the 1st row with headers.
                almTable.RowGroups[0].Rows.Add(new TableRow());

                // panel_currentRow is reused for each panel table and now points at this table's
                // header. r is reset to 1 for each table because row 0 is always that table's
                // header.
                panel_currentRow = almTable.RowGroups[0].Rows[0];
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Alm Channel"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Source Tag"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Message"))));

                // Global formatting for the header row.
                for (int x = 0; x < num_almCell; x++)
                {
                    panel_currentRow.Cells[x].Background = Brushes.Gainsboro;
                }

                // add the contents into the table
                r = 1;  // row number
                foreach (AlmChannel A in thisNodeManager.panelVM.Alm)
                {
                    if (A.SourceTag != null)
                    {

                        almTable.RowGroups[0].Rows.Add(new TableRow());

                        panel_currentRow = almTable.RowGroups[0].Rows[r];

                        r++;

                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(A.ChannelNum.ToString()))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(A.SourceTag.DisplayName))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(A.Message.ToString()))));
                    }
                }

                // add the table and contents to the flow document
                headSection.Blocks.Add(almTable);

                Table pbTable = new Table();

                // Create 7 columns and add them to the table's Columns collection.
                int num_pbCell = 7;
                for (int t = 0; t < num_pbCell; t++)
                {
                    pbTable.Columns.Add(new TableColumn());
                }

                // Create and add an empty TableRowGroup to hold the table's Rows.
                pbTable.RowGroups.Add(new TableRowGroup());

                // Add the 1st row with headers.
                pbTable.RowGroups[0].Rows.Add(new TableRow());

                panel_currentRow = pbTable.RowGroups[0].Rows[0];
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Push Button"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Source Tag"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Type"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Upper Message On"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Lower Message On"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Upper Message Off"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Lower Message Off"))));

                // Global formatting for the header row.
                for (int x = 0; x < num_pbCell; x++)
                {
                    panel_currentRow.Cells[x].Background = Brushes.Gainsboro;
                }

                // add the contents into the table
                r = 1; // row number
                foreach (PushButton P in thisNodeManager.panelVM.PBs)
                {
                    if (P.SourceTag != null)
                    {
                        pbTable.RowGroups[0].Rows.Add(new TableRow());

                        panel_currentRow = pbTable.RowGroups[0].Rows[r];

                        r++;

                        // The "On" columns take the ...OnHigh messages and the "Off" columns take
                        // the ...OnLow ones.
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(P.Description))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(P.SourceTag.DisplayName))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(P.Type.ToString()))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(P.UpperMessageOnHigh))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(P.LowerMessageOnHigh))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(P.UpperMessageOnLow))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(P.LowerMessageOnLow))));
                    }
                }

                // add the table and contents to the flow document
                headSection.Blocks.Add(pbTable);

                Table ledTable = new Table();

                // Create 3 columns and add them to the table's Columns collection.
                int num_LEDCell = 3;
                for (int t = 0; t < num_LEDCell; t++)
                {
                    ledTable.Columns.Add(new TableColumn());
                }

                // Create and add an empty TableRowGroup to hold the table's Rows.
                ledTable.RowGroups.Add(new TableRowGroup());


                // Add the 1st row with headers.
                ledTable.RowGroups[0].Rows.Add(new TableRow());

                panel_currentRow = ledTable.RowGroups[0].Rows[0];
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("LED Num"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Source Tag"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Message"))));

                // Global formatting for the header row.
                for (int x = 0; x < num_LEDCell; x++)
                {
                    panel_currentRow.Cells[x].Background = Brushes.Gainsboro;
                }

                // add the contents into the table
                r = 1; // row number
                foreach (LED L in thisNodeManager.panelVM.LEDs)
                {
                    if (L.SourceTag != null)
                    {
                        ledTable.RowGroups[0].Rows.Add(new TableRow());

                        panel_currentRow = ledTable.RowGroups[0].Rows[r];

                        r++;

                        // The LED Num column shows the LED's Description.
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(L.Description))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(L.SourceTag.DisplayName))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(L.Message))));

                    }
                }

                // add the table and contents to the flow document
                headSection.Blocks.Add(ledTable);

                Table qpTable = new Table();

                // Create 3 columns and add them to the table's Columns collection.
                int num_qpCell = 3;
                for (int t = 0; t < num_qpCell; t++)
                {
                    qpTable.Columns.Add(new TableColumn());
                }

                // Create and add an empty TableRowGroup to hold the table's Rows.
                qpTable.RowGroups.Add(new TableRowGroup());


                // Add the 1st row with headers.
                qpTable.RowGroups[0].Rows.Add(new TableRow());

                panel_currentRow = qpTable.RowGroups[0].Rows[0];
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Quick Param Num"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Source Tag"))));
                panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Description"))));

                // Global formatting for the header row.
                for (int x = 0; x < num_qpCell; x++)
                {
                    panel_currentRow.Cells[x].Background = Brushes.Gainsboro;
                }

                // add the contents into the table
                r = 1; // row number
                foreach (QuickParams L in thisNodeManager.panelVM.QPs)
                {
                    if (L.SourceTag != null)
                    {
                        qpTable.RowGroups[0].Rows.Add(new TableRow());

                        panel_currentRow = qpTable.RowGroups[0].Rows[r];

                        r++;

                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(L.ParamNum.ToString()))));
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(L.SourceTag.DisplayName))));
                        // The Description column takes the Message property.
                        panel_currentRow.Cells.Add(new TableCell(new Paragraph(new Run(L.Message))));

                    }
                }

                // add the table and contents to the flow document
                headSection.Blocks.Add(qpTable);



                // Now do a separate section for the blocks retentive inputs:

                Section blockSection = new Section();

                blockSection.BreakPageBefore = true;  // starts this section of the doc on a new page

                // Blocks print in ascending block number. A number with no entry in
                // numberedVisualBlockList, or a block with FunctionNum 0x7F, gets neither heading
                // nor table.
                for (int bb = 0; bb < thisNodeManager.loadedSpecs.MAX_NUM_BLOCKS; bb++)
                {
                    if (thisBlockNumList.numberedVisualBlockList.ContainsKey(bb))
                    {
                        BlockVM thisblock = thisBlockNumList.numberedVisualBlockList[bb];

                        if (thisblock.FunctionNum != 0x7F)
                        {
                            Paragraph bPara = new Paragraph();

                            Bold blockBold = new Bold();

                            // The heading shows the block number, the name and the function number
                            // in parentheses.
                            blockBold.Inlines.Add(new Run("BLOCK    " + bb.ToString() + "       " + thisblock.DisplayName + "       (" + thisblock.FunctionNum.ToString() + ")"));

                            bPara.Inlines.Add(blockBold);

                            // make the table to hold the parameters

                            Table bTable = new Table();

                            // The heading is added before its table so each block's title sits
                            // above its parameters.
                            blockSection.Blocks.Add(bPara);

                            // Create 3 columns and add them to the table's Columns collection.
                            for (int t = 0; t < 3; t++)
                            {
                                bTable.Columns.Add(new TableColumn());
                            }

                            // Create and add an empty TableRowGroup to hold the table's Rows.
                            bTable.RowGroups.Add(new TableRowGroup());

                            // Add the 1st row with headers.
                            bTable.RowGroups[0].Rows.Add(new TableRow());

                            TableRow currentRow = bTable.RowGroups[0].Rows[0];
                            currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Item"))));
                            currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Value"))));
                            currentRow.Cells.Add(new TableCell(new Paragraph(new Run("Description"))));

                            // Global formatting for the header row.
                            for (int x = 0; x < 3; x++)
                            {
                                currentRow.Cells[x].Background = Brushes.Gainsboro;
                            }

                            int row = 1;
                            foreach (BlockItem B in thisblock.Inputs)
                            {
                                // Only retentive, visible inputs are listed. A block with none
                                // still prints its heading and a header-only table.
                                if (B.Retentive && !B.Hidden)
                                {
                                    bTable.RowGroups[0].Rows.Add(new TableRow());

                                    currentRow = bTable.RowGroups[0].Rows[row];

                                    row++;

                                    currentRow.Cells.Add(new TableCell(new Paragraph(new Run("P " + B.LegacyParamID.ToString()))));
                                    // The array order must match the indexes Convert reads.
                                    currentRow.Cells.Add(new TableCell(new Paragraph(new Run(Convert(new object[] { B.Value, B.InternalDecPt, B.InternalType, B.DisplayDecPt })))));
                                    currentRow.Cells.Add(new TableCell(new Paragraph(new Run(B.Description))));
                                }
                            }

                            blockSection.Blocks.Add(bTable);
                        }
                    }
                }

                // Add the sections, including the tables to the flow doc

                doc.Blocks.Add(headSection);
                // blockSection follows headSection and, through BreakPageBefore, begins on a new
                // page.
                doc.Blocks.Add(blockSection);
            }

            return doc;
        }

        /// <summary>
        /// Formats a stored integer that carries InternalDecPt implied decimals so it shows
        /// DisplayDecPt decimals.
        /// </summary>
        public String Convert(object[] values)
        {
            // values are as follows:  Value, InternalDecPt, InternalType, DisplayDecPt

            if (values[2].ToString() != "BIT" && values[2].ToString() != "Bit")
            {
                Int64 tempInt = System.Convert.ToInt64(values[0]);
                int decPt = System.Convert.ToInt16(values[1]);
                int dispDecPt = System.Convert.ToInt16(values[3]);
                // This is the number of internal decimal digits dropped from the end. They are cut
                // off, not rounded: Value 1239 with InternalDecPt 2 and DisplayDecPt 1 drops one
                // digit and gives "12.3".
                int lowestDigit = decPt - dispDecPt;

                // When display decimals are at least the internal ones, every internal digit down
                // to position 0 is printed. For example, 1234
                // with both set to 2 gives "12.34".
                if (lowestDigit <= 0)
                {
                    lowestDigit = 0;
                    dispDecPt--;
                }

                // dispDecPt is kept no lower than lowestDigit.
                if (lowestDigit > dispDecPt)
                {
                    dispDecPt = lowestDigit;
                }  // should never happen, but if it does, this is a safety valve.

                String retString = "";

                // The first pass, at i == decPt, divides by 10^decPt and so takes the whole
                // integer part in one step. Later passes each yield one digit. For 1234 with decPt
                // 2 this gives 12, then 3, and stops at lowestDigit 1.
                for (int i = decPt; i >= lowestDigit; i--)
                {
                    // The dot goes before the first decimal digit, at position decPt - 1. A value
                    // under one gets a leading "0", so 34 with decPt 2 and DisplayDecPt 1 gives "0.3".
                    if (i == decPt - 1)
                    {
                        if (retString.Length == 0)
                        {
                            retString += "0";
                        }
                        retString += ".";
                    }
                    // Int64 division truncates toward zero, so a negative value gives negative
                    // digits. They are written as absolute values behind one leading minus, so -34
                    // with decPt 2 and DisplayDecPt 1 gives "-0.3". Convert.ToInt32 of 10^i throws
                    // OverflowException once i reaches 10.
                    Int64 digit = System.Convert.ToInt64(tempInt / (System.Convert.ToInt32(System.Math.Pow(10, (System.Convert.ToDouble(i))))));
                    if (digit < 0)
                    {
                        retString += (System.Math.Abs(digit)).ToString();
                        if (!retString.StartsWith("-"))
                        {
                            retString = "-" + retString;
                        }
                    }
                    else
                    {
                        if (retString.Length == 1 && digit == 0 && retString == "0")
                        { }
                        else
                        {
                            // Leading zeros are skipped, and a zero is kept only at position 0.
                            // This way a value of 0 with InternalDecPt 0 prints "0" rather than an
                            // empty string.
                            if (retString.Length == 0 && digit == 0)
                            {
                                if (i == 0)
                                {
                                    retString += digit.ToString();
                                }
                            }
                            else
                            {
                                retString += digit.ToString();
                            }
                        }
                    }
                    // Removes the part already printed so the next position sees only lower
                    // digits. With decPt 2, 1234 drops to 34 after the first pass.
                    tempInt = tempInt - System.Convert.ToInt64(digit * System.Math.Pow(10, i));
                }
                return retString;

            }
            else
            {
                return values[0].ToString();
            }
        }

    }
}
