/*
 * Lays out a list of converted blocks on one or more canvases and writes the result as XML. For
 * each block it measures the block and stretches its height to fit its port count, then serializes
 * it into a "DesignerItem". Off-page connectors and input tag flags are stacked upward from the
 * block's bottom edge in a column to its left, and output tag flags in a column to its right. Each
 * of these items is linked to the block's GUID through Connection or HiddenConnection elements.
 * Blocks whose FunctionNum is 42 or 41 have their inputs sorted by display name into two multi-tag
 * arrays plus single tags. Blocks advance to the right, wrap to a new row and start a new canvas
 * when a size limit is passed, and each canvas's four item lists are handed to GenerateCanvas.
 */
using DraveZa.Custom_Controls;
using DraveZa.Pages;
using DraveZa.ViewModel;
using DraveZa_Library;
using ModbusTCP;
using Xceed.Wpf.AvalonDock.Layout;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml.Linq;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using FontConverter = System.Drawing.FontConverter;
using GongSolutions.Wpf.DragDrop;
using InteropTest.DockControlDemo.Controls;

namespace DraveZa {
    public partial class NodeManager {
        #region XML export

        /// <summary>
        /// Generates XML result
        /// </summary>
        /// <param name="convertedBlocks"></param>
        /// <returns></returns>
        private XElement GetCanvases(List<BlockVM> convertedBlocks) {
            // Root element of the export. Each canvas built by GenerateCanvas is added to it as a
            // child, in canvas order.
            XElement result = new XElement("Canvases");

            // These starting sizes only feed canvasMaxHeight below. Inside the loop both are
            // overwritten with each block's measured size.
            uint blockWidth = 64;
            uint blockHeight = 84;
            // Evaluates to 200 + 64 + 100 + 100 + 30 = 494. It is used as the horizontal step
            // between block columns, not as a height. Margins 300, 794, 1288 and 1782 fit in one
            // row. Adding 494 to 1782 gives 2276, which passes the 2000 limit, so each row holds
            // four blocks.
            uint canvasMaxHeight = 200 + blockWidth + 100 + 100 + 30;
            uint canvasBlockSpacing = 75;
            uint horizontalMargin = 300;
            uint startingTop = 100;
            // Top edge of the current row. It starts at startingTop and moves down by the tallest
            // block bottom of the finished row plus canvasBlockSpacing.
            uint canvasBlockVerticalOffset = startingTop;
            // Largest bottom edge (canvasHeight) of any block placed in the current row. It is
            // reset to 0 whenever a row wraps.
            uint maxHeightBlocksOnRow = 0;
            // Counts every FunctionNum 41 block in the whole call, so the arraysPerCanvasMax cap
            // applies across all canvases. The counter is never reset when a new canvas starts.
            uint blocksWideSoFarCount = 0;
            // Same kind of running count as blocksWideSoFarCount, but for FunctionNum 42 blocks.
            uint blocksWideFactorSoFarCount = 0;
            uint canvasHeight = 0;
            int arraysPerCanvasMax = 10;
            int canvasCounter = 1;
            string contentStr;

            // Per-canvas accumulators of block items, off-page connectors, tag flags and
            // connections. They are passed to GenerateCanvas when a canvas is closed and then
            // replaced with fresh lists.
            List<XElement> tmpDesignerItems = new List<XElement>();
            List<XElement> tmpDesignerItemsOffpageConnectors = new List<XElement>();
            List<XElement> tmpDesignerItemsDataTags = new List<XElement>();
            List<XElement> tmpConnections = new List<XElement>();

            // Element variables reused for every item built in the loop. Each use assigns a new
            // XElement before it is added.
            XElement designerItem, offpageConnector, dataTag, top;

            // Per block: size it, serialize it, create off-page connectors, create input tags
            // according to FunctionNum, create output tags, then advance the layout position.
            foreach (var block in convertedBlocks) {
                uint numInputs;
                uint maxInputsWidth;
                uint maxOutputsWidth;
                uint maxWidth;
                uint verticalAdjustment;
                Guid uid;
                int itemIDTemp;

                // Width and height come from the element returned by changeTextBlock(), so the
                // block's own sizes are replaced before it is serialized.
                block.Width = block.changeTextBlock().Width;
                block.Height = block.changeTextBlock().Height;

                // Convert.ToUInt16 rounds the double to the nearest integer and throws
                // OverflowException for values outside 0 to 65535. The result is stored in a uint.
                blockHeight = Convert.ToUInt16(block.Height);
                blockWidth = Convert.ToUInt16(block.Width);

                // Calculate number of inputs
                numInputs = 0;
                // Counts input ports that will get a left-hand item, in order to size the block.
                // For FunctionNum 42 blocks, tag-creating inputs are not counted, so only their
                // off-page inputs add height. An input that is both tagged and off-paged counts
                // twice.
                foreach (BlockItem item in block.Inputs) {
                	if (item.AutoConvertCreateTag) {
                		if (block.FunctionNum != 42) {
                            numInputs++;
                        }
                	}
                	if (item.AutoConvertCreateInputOffpage) {
                		numInputs++;
                	}
                }
                maxInputsWidth = 0;
                // Each counted port is allotted 26 units of block height. For example, three
                // tagged inputs plus one off-page input give 4 × 26 = 104.
                maxInputsWidth = numInputs * 26;

                // Calculate number of outputs
                uint numOutputs = 0;
                foreach (BlockItem item in block.Outputs) {
                    if (item.AutoConvertCreateTag) {
                        numOutputs++;
                    }
                }
                maxOutputsWidth = 0;
                maxOutputsWidth = numOutputs * 26;

                // The larger of the input and output column heights decides how much the block
                // must grow.
                maxWidth = maxInputsWidth;
                if (maxOutputsWidth > maxWidth) {
                	maxWidth = maxOutputsWidth;
                }
                verticalAdjustment = 0;
                // The block only grows, never shrinks. With maxWidth 104 and blockHeight 84, the
                // adjustment is 20. When maxWidth is 84 or less, the adjustment stays 0.
                if (maxWidth > blockHeight) {
                    verticalAdjustment = maxWidth - blockHeight;
                }

                // Bottom edge of the block on the canvas. For example, a row top of 100, a height
                // of 84 and an adjustment of 20 give 204. Off-page and tag columns later start
                // stacking upward from this value.
                canvasHeight = canvasBlockVerticalOffset + blockHeight + verticalAdjustment;
                // Stores the stretched height (blockHeight plus verticalAdjustment) on the block.
                // This must happen before XamlWriter.Save so that the serialized content and the
                // Height element both use it.
                block.Height = canvasHeight - canvasBlockVerticalOffset;
                if (canvasHeight > maxHeightBlocksOnRow) {
                    maxHeightBlocksOnRow = canvasHeight;
                }
                // Snapshot of the block as XAML text. Any change made to the block later in this
                // iteration is not reflected in this string.
                contentStr = XamlWriter.Save(block);

                // Create block XML
                designerItem = new XElement("DesignerItem");
                XElement comments = new XElement("Comments", "");
                XElement Left = new XElement("Left", horizontalMargin);
                XElement Top = new XElement("Top", canvasBlockVerticalOffset);
                XElement width = new XElement("Width", block.Width);
                XElement height = new XElement("Height", block.Height);
                // The block's GUID is used as the block endpoint of every connection created for
                // this block below.
                uid = Guid.NewGuid();
                XElement iD = new XElement("ID", uid);
                XElement zIndex = new XElement("zIndex", 0);
                XElement isgroup = new XElement("IsGroup", false);
                XElement parentid = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                XElement itemtype = new XElement("itemType", "Block");
                XElement content = new XElement("Content", contentStr);
                designerItem.Add(comments);
                designerItem.Add(Left);
                designerItem.Add(Top);
                designerItem.Add(width);
                designerItem.Add(height);
                designerItem.Add(iD);
                designerItem.Add(zIndex);
                designerItem.Add(isgroup);
                designerItem.Add(parentid);
                designerItem.Add(itemtype);
                designerItem.Add(content);

                // Each input and output is also written as a Name/Value pair. The wrapper element
                // is omitted when the collection is empty.
                if (block.Inputs != null && block.Inputs.Count() > 0) {
                    XElement inputValues = new XElement("InputValues");
                    foreach (BlockItem item in block.Inputs) {
                        XElement input = new XElement("Input");
                        XElement name = new XElement("Name", item.Name);
                        XElement value = new XElement("Value", item.Value);
                        input.Add(name);
                        input.Add(value);
                        inputValues.Add(input);
                    }
                    designerItem.Add(inputValues);
                }
                if (block.Outputs != null && block.Outputs.Count() > 0) {
                    XElement outputValues = new XElement("OutputValues");
                    foreach (BlockItem item in block.Outputs) {
                        XElement output = new XElement("Output");
                        XElement name = new XElement("Name", item.Name);
                        XElement value = new XElement("Value", item.Value);
                        output.Add(name);
                        output.Add(value);
                        outputValues.Add(output);
                    }
                    designerItem.Add(outputValues);
                }
                tmpDesignerItems.Add(designerItem);

                // Create off-page input tags.
                uint xInputTagLocation = horizontalMargin - 100 - 100;
                // Stacking starts at the block's bottom edge and moves up 25 per item, so the
                // first port's item is lowest.
                uint yInputTagLocation = canvasHeight;
                // Numbers this block's off-page connections starting at 1. Every block restarts
                // the count.
                int offPagesCounter = 1;
                foreach (BlockItem item in block.Inputs) {
                    if (item.AutoConvertCreateInputOffpage) {
                        // The connector's label is built from the source block's number, name and
                        // output name, not from this block.
                        string offPageTagName = GetTagName((uint)item.AutoConvertInputOffpageSourceBlockNumber, item.AutoConvertInputOffpageSourceBlockName, item.AutoConvertInputOffpageSourceBlockOutputName);
                        Guid offPageUID = Guid.NewGuid();
                        contentStr = @"<Border BorderThickness=""2,2,2,2"" CornerRadius=""10,10,10,10"" BorderBrush=""#FF0E1DB4"" Background=""#FFFFFFFF"" Name=""OffPageConnector"" Width=""105"" MinWidth=""65"" Height=""25"" MinHeight=""20"" MaxHeight=""20"" IsHitTestVisible=""False"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><TextBlock Text=""" + offPageTagName + @""" FontWeight=""Normal"" FontSize=""12"" Foreground=""#FF000000"" Padding=""0,0,0,0"" Name=""TexO"" Width=""62.99"" MinWidth=""50"" Height=""15.96"" MinHeight=""16"" MaxHeight=""16"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" /></Border>";
                        designerItem = new XElement("DesignerItem");
                        comments = new XElement("Comments", "");
                        Left = new XElement("Left", xInputTagLocation);
                        Top = new XElement("Top", yInputTagLocation);
                        // The next connector goes 25 units higher, matching the 25-unit item
                        // height.
                        yInputTagLocation -= 25;
                        width = new XElement("Width", 100);
                        height = new XElement("Height", 25);
                        iD = new XElement("ID", offPageUID);
                        zIndex = new XElement("zIndex", 0);
                        isgroup = new XElement("IsGroup", false);
                        parentid = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                        itemtype = new XElement("itemType", "OffPageConnector");
                        content = new XElement("Content", contentStr);
                        offpageConnector = new XElement("OffPageConnector");
                        XElement name = new XElement("Name", offPageTagName);
                        offpageConnector.Add(name);
                        designerItem.Add(comments);
                        designerItem.Add(Left);
                        designerItem.Add(Top);
                        designerItem.Add(width);
                        designerItem.Add(height);
                        designerItem.Add(iD);
                        designerItem.Add(zIndex);
                        designerItem.Add(isgroup);
                        designerItem.Add(parentid);
                        designerItem.Add(itemtype);
                        designerItem.Add(content);
                        designerItem.Add(offpageConnector);
                        // Links the connector to this block's input named item.Name and carries
                        // the source output name. The connector ID comes first and the block ID
                        // second, the reverse of the output connections below.
                        XElement temp2 = Connection("Offpage", offPageUID.ToString(), uid.ToString(), item.Name, item.AutoConvertInputOffpageSourceBlockOutputName, offPagesCounter.ToString());
                        offPagesCounter++;
                        tmpConnections.Add(temp2);
                        tmpDesignerItemsOffpageConnectors.Add(designerItem);
                    }
                }
                // Input tag connections continue the numbering after the off-page ones. With two
                // off-page connectors, offPagesCounter ends at 3, so the first tag connection is
                // numbered 3.
                itemIDTemp = offPagesCounter;

                // Create tags
                uint xTagLocation = xInputTagLocation;
                uint yTagLocation = yInputTagLocation;
                // Array-style block: inputs are split into an X group, a Y group and the rest.
                // Each group gets its own layout.
                if (block.FunctionNum == 42) {
                    // Only the first arraysPerCanvasMax FunctionNum 42 blocks of the whole call
                    // get any input items. Later ones skip this body but still increment the
                    // counter.
                    if (blocksWideFactorSoFarCount < arraysPerCanvasMax) {
                        List<int> inputsX;
                        List<int> inputsY;
                        List<int> inputsOthers;

                        inputsX = new List<int>();
                        inputsY = new List<int>();
                        inputsOthers = new List<int>();
                        // Classifies by position in block.Inputs. Names longer than 3 characters
                        // go to inputsOthers. Shorter names go to inputsX or inputsY by their
                        // first letter, and everything else goes to inputsOthers. For example,
                        // "X1" goes to X, "Y12" to Y, "Xmax1" to others and "Z" to others. An
                        // empty DisplayName reaches Substring(0, 1) and throws
                        // ArgumentOutOfRangeException.
                        for (int i = 0; i < block.Inputs.Count; i++) {
                            if (block.Inputs[i].DisplayName.Length > 3) {
                                if (!inputsOthers.Contains(i)) {
                                    inputsOthers.Add(i);
                                }
                            }
                            else {
                                if (block.Inputs[i].DisplayName.Substring(0, 1) == "X") {
                                    inputsX.Add(i);
                                }
                                else {
                                    if (block.Inputs[i].DisplayName.Substring(0, 1) == "Y") {
                                        inputsY.Add(i);
                                    }
                                    else {
                                        if (!inputsOthers.Contains(i)) {
                                            inputsOthers.Add(i);
                                        }
                                    }
                                }
                            }
                        }

                        // Inputs outside both arrays become ordinary single tag flags, each with
                        // its own numbered connection to the block.
                        foreach (int i in inputsOthers) {
                            if (block.Inputs[i].AutoConvertCreateTag) {
                                Tag tag = new Tag(block.Inputs[i], this);
                                // The chained assignment sets both the tag's DisplayName and the
                                // local name. Parentheses and slashes are removed from the block
                                // name before the tag name is built.
                                string tagName = tag.DisplayName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), block.Inputs[i].shortName);
                                tag.addressMode = "Manual";
                                tag.sourceAddress = block.Inputs[i].AutoConvertTagAddress.ToString();
                                contentStr = @"<Border BorderThickness=""2,2,2,2"" BorderBrush=""#FF16C15C"" Background=""#FFFFFFFF"" Name=""DataTagFlag"" Width=""65"" MinWidth=""65"" Height=""25"" MinHeight=""20"" MaxHeight=""20"" IsHitTestVisible=""False"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><TextBlock Text=""" + tagName + @""" FontWeight=""Normal"" FontSize=""12"" Foreground=""#FF000000"" Padding=""0,0,0,0"" Name=""TexT"" Width=""44.11"" MinWidth=""50"" Height=""15.96"" MinHeight=""16"" MaxHeight=""16"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" /></Border>";
                                designerItem = new XElement("DesignerItem");
                                comments = new XElement("Comments", "");
                                Left = new XElement("Left", xTagLocation);
                                Top = new XElement("Top", yTagLocation);
                                if (block.FunctionNum != 42) {
                                    yTagLocation -= 25;
                                }
                                width = new XElement("Width", 105);
                                height = new XElement("Height", 25);
                                iD = new XElement("ID", tag.UniqueID);
                                zIndex = new XElement("zIndex", 0);
                                isgroup = new XElement("IsGroup", false);
                                parentid = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                                itemtype = new XElement("itemType", "DataTagFlag");
                                content = new XElement("Content", contentStr);
                                XElement temp2 = Connection("InputTag", tag.UniqueID.ToString(), uid.ToString(), block.Inputs[i].Name, "", itemIDTemp.ToString());
                                itemIDTemp++;
                                tmpConnections.Add(temp2);
                                designerItem.Add(comments);
                                designerItem.Add(Left);
                                designerItem.Add(Top);
                                designerItem.Add(width);
                                designerItem.Add(height);
                                designerItem.Add(iD);
                                designerItem.Add(zIndex);
                                designerItem.Add(isgroup);
                                designerItem.Add(parentid);
                                designerItem.Add(itemtype);
                                designerItem.Add(content);
                                if (tag != null) {
                                    // The tag's full data is embedded in the flag item so the tag
                                    // can be rebuilt from the XML.
                                    XElement tagData = this.SerializeTagData(tag, tag.OffPageable);
                                    designerItem.Add(tagData);
                                }
                                tmpDesignerItemsDataTags.Add(designerItem);
                            }
                        }

                        // One multi-tag collects the X inputs and the other the Y inputs. Each one
                        // becomes its own MultiTagFlag item.
                        MultiTag multiTag1 = new MultiTag();
                        MultiTag multiTag2 = new MultiTag();

                        string x_Array = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), "X_Array");
                        string y_Array = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), "Y_Array");

                        // Keyed by the input's itemID. Dictionary.Add throws ArgumentException if
                        // two inputs in the same group share an itemID.
                        multiTag1.ItemToTagList = new Dictionary<int, Tag>();
                        multiTag2.ItemToTagList = new Dictionary<int, Tag>();
                        multiTag1.Name = x_Array;
                        multiTag2.Name = y_Array;

                        // Both flag templates are identical except for the array name inserted as
                        // the label text.
                        string contentStr1 = @"<Grid Height=""Auto"" Width=""Auto"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><Path IsHitTestVisible = ""false"" StrokeLineJoin = ""Round"" Fill = ""#FF297000"" Stroke = ""#FF297000"" StrokeThickness = ""2"" HorizontalAlignment = ""Left"" VerticalAlignment = ""Center"" Data = ""M 20,-10 0,0 20,10 20,-10"" Margin = ""0,10,0,0"" ></Path><Path IsHitTestVisible = ""false"" StrokeLineJoin = ""Round"" Fill = ""#FF297000"" Stroke = ""#FF297000"" StrokeThickness = ""2"" HorizontalAlignment = ""Right"" VerticalAlignment = ""Center"" Data = ""M 0,-10 20,0 0,10 0,-10"" Margin = ""0,10,0,0"" ></Path><Border Margin = ""20,0,20,0"" HorizontalAlignment = ""Stretch"" VerticalAlignment = ""Stretch"" IsHitTestVisible = ""False"" Name = ""MultiTagFlag"" MinHeight = ""20"" MinWidth = ""80"" Height = ""Auto"" MaxHeight = ""20"" Width = ""Auto"" BorderBrush = ""#FF548300"" BorderThickness = ""2"" Background = ""White"" ><TextBlock Margin = ""5,0,5,0"" VerticalAlignment = ""Stretch"" HorizontalAlignment = ""Stretch"" Name = ""texM"" Text=""" + x_Array + @""" FontWeight = ""Normal"" FontSize = ""12"" Foreground = ""Black"" MinHeight = ""16"" MinWidth = ""50"" Height = ""Auto"" MaxHeight = ""16"" Width = ""Auto"" /></Border></Grid>";
                        string contentStr2 = @"<Grid Height=""Auto"" Width=""Auto"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><Path IsHitTestVisible = ""false"" StrokeLineJoin = ""Round"" Fill = ""#FF297000"" Stroke = ""#FF297000"" StrokeThickness = ""2"" HorizontalAlignment = ""Left"" VerticalAlignment = ""Center"" Data = ""M 20,-10 0,0 20,10 20,-10"" Margin = ""0,10,0,0"" ></Path><Path IsHitTestVisible = ""false"" StrokeLineJoin = ""Round"" Fill = ""#FF297000"" Stroke = ""#FF297000"" StrokeThickness = ""2"" HorizontalAlignment = ""Right"" VerticalAlignment = ""Center"" Data = ""M 0,-10 20,0 0,10 0,-10"" Margin = ""0,10,0,0"" ></Path><Border Margin = ""20,0,20,0"" HorizontalAlignment = ""Stretch"" VerticalAlignment = ""Stretch"" IsHitTestVisible = ""False"" Name = ""MultiTagFlag"" MinHeight = ""20"" MinWidth = ""80"" Height = ""Auto"" MaxHeight = ""20"" Width = ""Auto"" BorderBrush = ""#FF548300"" BorderThickness = ""2"" Background = ""White"" ><TextBlock Margin = ""5,0,5,0"" VerticalAlignment = ""Stretch"" HorizontalAlignment = ""Stretch"" Name = ""texM"" Text=""" + y_Array + @""" FontWeight = ""Normal"" FontSize = ""12"" Foreground = ""Black"" MinHeight = ""16"" MinWidth = ""50"" Height = ""Auto"" MaxHeight = ""16"" Width = ""Auto"" /></Border></Grid>";

                        designerItem = new XElement("DesignerItem");
                        XElement itemName = new XElement("Name", multiTag1.Name);
                        XElement itemName2 = new XElement("Name", multiTag2.Name);
                        comments = new XElement("Comments", "");
                        Left = new XElement("Left", xTagLocation);
                        // The X array flag is placed 30 units above the Y array flag. Both share
                        // the same Left position and the 120 × 30 size.
                        Top = new XElement("Top", yTagLocation - 30);
                        top = new XElement("Top", yTagLocation);
                        if (block.FunctionNum != 42) {
                            yTagLocation -= 25;
                        }
                        width = new XElement("Width", 120);
                        height = new XElement("Height", 30);
                        iD = new XElement("ID", multiTag1.UniqueID);

                        XElement multitag2ID = new XElement("ID", multiTag2.UniqueID);
                        zIndex = new XElement("zIndex", 0);
                        isgroup = new XElement("IsGroup", false);
                        parentid = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                        itemtype = new XElement("itemType", "MultiTagFlag");
                        content = new XElement("Content", contentStr1);
                        XElement content2 = new XElement("Content", contentStr2);

                        // ItemIndexes stores positions within block.Inputs, not itemIDs. This is
                        // the same index used in the "i:X" port names below.
                        XElement tempelement = new XElement("ItemIndexes");
                        foreach (int i in inputsX) {
                            XElement itemTempindex = new XElement("ItemIndex", i);
                            tempelement.Add(itemTempindex);
                        }

                        XElement tempelement2 = new XElement("ItemIndexes");
                        foreach (int i in inputsY) {
                            XElement itemTempindex = new XElement("ItemIndex", i);
                            tempelement2.Add(itemTempindex);
                        }

                        XElement dataTags = new XElement("DataTags");
                        List<Guid> tagIds = new List<Guid>();
                        // A hidden connection is created for every X input, whether or not it gets
                        // a tag, and its ID is collected for the visible connection. `i + ":X"`
                        // produces text such as "3:X".
                        foreach (int i in inputsX) {

                            XElement temp2 = HiddenConnection("InputTag", multiTag1.UniqueID.ToString(), uid.ToString(),
                                i + ":X", "", itemIDTemp.ToString());

                            // Reads the ID back from the returned connection element. The text
                            // must parse as a GUID or the Guid constructor throws FormatException.
                            tagIds.Add(new Guid(temp2.Element("ID").Value));
                            tmpConnections.Add(temp2);
                            if (block.Inputs[i].AutoConvertCreateTag) {
                                Tag tag = new Tag(block.Inputs[i], this);
                                string tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), block.Inputs[i].shortName);
                                tag.DisplayName = tagName;
                                tag.addressMode = "Manual";
                                tag.sourceAddress = block.Inputs[i].AutoConvertTagAddress.ToString();
                                // Array members also copy InternalType, which the single tag flags
                                // above do not.
                                tag.internalType = block.Inputs[i].InternalType;
                                if (tag != null) {
                                    multiTag1.ItemToTagList.Add((int)block.Inputs[i].itemID, tag);
                                    XElement tagData = this.SerializeTagData(tag, tag.OffPageable);
                                    dataTags.Add(tagData);
                                }
                                // IsTagged is set only for inputs that actually received a tag.
                                block.Inputs[i].IsTagged = 1;
                            }
                        }
                        // The single visible connection for the X array, with the fixed port text
                        // "7:X". It shares the itemIDTemp value used by all X hidden connections.
                        XElement temp3 = Connection("InputTag", multiTag1.UniqueID.ToString(), uid.ToString(),
                            7 + ":X", "", itemIDTemp.ToString());
                        // The visible connection lists its hidden connections as dependents. When
                        // the group is empty, no DependentConnections element is added.
                        if (tagIds.Count > 0) {
                            XElement dependentConnections = new XElement("DependentConnections");
                            foreach (Guid id in tagIds) {
                                XElement dependentConnection = new XElement("DependentConnection", id);
                                dependentConnections.Add(dependentConnection);
                            }
                            temp3.Add(dependentConnections);
                        }

                        tmpConnections.Add(temp3);
                        designerItem.Add(tempelement);
                        // ItemIndexes and DataTags come first, the common fields next, and Name
                        // last.
                        designerItem.Add(dataTags);
                        designerItem.Add(comments);
                        designerItem.Add(Left);
                        designerItem.Add(Top);
                        designerItem.Add(width);
                        designerItem.Add(height);
                        designerItem.Add(iD);
                        designerItem.Add(zIndex);
                        designerItem.Add(isgroup);
                        designerItem.Add(parentid);
                        designerItem.Add(itemtype);
                        designerItem.Add(content);
                        designerItem.Add(itemName);
                        tmpDesignerItemsDataTags.Add(designerItem);
                        // One number per array group. For example, if itemIDTemp is 3, all X
                        // connections carry "3" and all Y connections carry "4".
                        itemIDTemp++;

                        // The Y group repeats the X steps with multiTag2, "i:Y" port names and the
                        // fixed "8:Y" visible port.
                        XElement dataTags2 = new XElement("DataTags");
                        tagIds = new List<Guid>();
                        foreach (int i in inputsY) {
                            XElement temp2 = HiddenConnection("InputTag", multiTag2.UniqueID.ToString(), uid.ToString(),
                                i + ":Y", "", itemIDTemp.ToString());

                            tagIds.Add(new Guid(temp2.Element("ID").Value));
                            tmpConnections.Add(temp2);
                            if (block.Inputs[i].AutoConvertCreateTag) {
                                Tag tag = new Tag(block.Inputs[i], this);
                                string tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), block.Inputs[i].shortName);
                                tag.DisplayName = tagName;
                                tag.sourceAddress = block.Inputs[i].AutoConvertTagAddress.ToString();
                                tag.addressMode = "Manual";
                                tag.internalType = block.Inputs[i].InternalType;
                                if (tag != null) {
                                    multiTag2.ItemToTagList.Add((int)block.Inputs[i].itemID, tag);
                                    XElement tagData = this.SerializeTagData(tag, tag.OffPageable);
                                    dataTags2.Add(tagData);
                                }
                                block.Inputs[i].IsTagged = 1;
                            }
                        }
                        XElement temp4 = Connection("InputTag", multiTag2.UniqueID.ToString(), uid.ToString(),
                            8 + ":Y", "", itemIDTemp.ToString());
                        if (tagIds.Count > 0) {
                            XElement dependentConnections = new XElement("DependentConnections");
                            foreach (Guid id in tagIds) {
                                XElement dependentConnection = new XElement("DependentConnection", id);
                                dependentConnections.Add(dependentConnection);
                            }
                            temp4.Add(dependentConnections);
                        }

                        tmpConnections.Add(temp4);

                        // Several elements here (comments, Left, width, height and others) are
                        // already children of the X item. LINQ to XML clones an element that
                        // already has a parent when it is added, so both items get their own
                        // copies.
                        dataTag = new XElement("DesignerItem");
                        dataTag.Add(tempelement2);
                        dataTag.Add(dataTags2);
                        dataTag.Add(comments);
                        dataTag.Add(Left);
                        // Uses the lowercase `top`, which is 30 units below the X flag's Top.
                        dataTag.Add(top);
                        dataTag.Add(width);
                        dataTag.Add(height);
                        dataTag.Add(multitag2ID);
                        dataTag.Add(zIndex);
                        dataTag.Add(isgroup);
                        dataTag.Add(parentid);
                        dataTag.Add(itemtype);
                        dataTag.Add(content2);
                        dataTag.Add(itemName2);
                        tmpDesignerItemsDataTags.Add(dataTag);
                    }
                    // Incremented for every FunctionNum 42 block, even past the cap, so the count
                    // keeps growing for the rest of the call.
                    blocksWideFactorSoFarCount++;
                }
                // FunctionNum 41 variant of the array layout: a T group and a Y group plus the
                // rest, capped through its own counter.
                if (block.FunctionNum == 41) {
                    if (blocksWideSoFarCount < arraysPerCanvasMax) {
                        List<int> inputsT;
                        List<int> inputsY;
                        List<int> inputsOthers;
                        inputsT = new List<int>();
                        inputsY = new List<int>();
                        inputsOthers = new List<int>();
                        // Names longer than 11 characters go to inputsOthers. Names of 6 to 11
                        // characters go to inputsT only when they start with "T", and otherwise
                        // they land in no list and get no input item. Names of 5 characters or
                        // fewer go to inputsY when they start with "Y", and otherwise to
                        // inputsOthers. For example, "Time01" goes to T, "Enable" to no group,
                        // "Y1" to Y and "T1" to others. An empty name throws in Substring.
                        for (int i = 0; i < block.Inputs.Count; i++) {
                            if (block.Inputs[i].DisplayName.Length > 5) {
                                if (block.Inputs[i].DisplayName.Length > 11) {
                                    if (!inputsOthers.Contains(i))
                                        inputsOthers.Add(i);
                                }
                                else {
                                    if (block.Inputs[i].DisplayName.Substring(0, 1) == "T") {
                                        inputsT.Add(i);
                                    }
                                }
                            }
                            else {
                                if (block.Inputs[i].DisplayName.Substring(0, 1) == "Y") {
                                    inputsY.Add(i);
                                }
                                else {
                                    if (!inputsOthers.Contains(i)) {
                                        inputsOthers.Add(i);
                                    }
                                }
                            }
                        }
                        // Same single-flag handling as in the FunctionNum 42 branch, with the flag
                        // stack moving up 25 units per tag.
                        foreach (int i in inputsOthers) {
                            if (block.Inputs[i].AutoConvertCreateTag) {
                                Tag tag = new Tag(block.Inputs[i], this);
                                string tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), block.Inputs[i].shortName);
                                tag.DisplayName = tagName;
                                tag.sourceAddress = block.Inputs[i].AutoConvertTagAddress.ToString();
                                tag.addressMode = "Manual";
                                contentStr = @"<Border BorderThickness=""2,2,2,2"" BorderBrush=""#FF16C15C"" Background=""#FFFFFFFF"" Name=""DataTagFlag"" Width=""65"" MinWidth=""65"" Height=""25"" MinHeight=""20"" MaxHeight=""20"" IsHitTestVisible=""False"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><TextBlock Text=""" + tagName + @""" FontWeight=""Normal"" FontSize=""12"" Foreground=""#FF000000"" Padding=""0,0,0,0"" Name=""TexT"" Width=""44.11"" MinWidth=""50"" Height=""15.96"" MinHeight=""16"" MaxHeight=""16"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" /></Border>";
                                designerItem = new XElement("DesignerItem");
                                comments = new XElement("Comments", "");
                                Left = new XElement("Left", xTagLocation);
                                Top = new XElement("Top", yTagLocation);
                                if (block.FunctionNum != 42) {
                                    yTagLocation -= 25;
                                }
                                width = new XElement("Width", 105);
                                height = new XElement("Height", 25);
                                iD = new XElement("ID", tag.UniqueID);
                                zIndex = new XElement("zIndex", 0);
                                isgroup = new XElement("IsGroup", false);
                                parentid = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                                itemtype = new XElement("itemType", "DataTagFlag");
                                content = new XElement("Content", contentStr);
                                XElement temp2 = Connection("InputTag", tag.UniqueID.ToString(), uid.ToString(),
                                    block.Inputs[i].Name, "", itemIDTemp.ToString());
                                itemIDTemp++;
                                tmpConnections.Add(temp2);
                                designerItem.Add(comments);
                                designerItem.Add(Left);
                                designerItem.Add(Top);
                                designerItem.Add(width);
                                designerItem.Add(height);
                                designerItem.Add(iD);
                                designerItem.Add(zIndex);
                                designerItem.Add(isgroup);
                                designerItem.Add(parentid);
                                designerItem.Add(itemtype);
                                designerItem.Add(content);
                                if (tag != null) {
                                    XElement tagData = this.SerializeTagData(tag, tag.OffPageable);
                                    designerItem.Add(tagData);
                                    tmpDesignerItemsDataTags.Add(designerItem);
                                }
                            }
                        }

                        // From here the T and Y arrays are built exactly as the X and Y arrays
                        // above, with "i:T" hidden ports and fixed "7:T" and "8:Y" visible ports.
                        MultiTag multiTag1 = new MultiTag();
                        MultiTag multiTag2 = new MultiTag();
                        string t_Array = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), "T_Array");
                        string y_Array = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), "Y_Array");
                        multiTag1.ItemToTagList = new Dictionary<int, Tag>();
                        multiTag2.ItemToTagList = new Dictionary<int, Tag>();
                        multiTag1.Name = t_Array;
                        multiTag2.Name = y_Array;
                        string contentStr1 = @"<Grid Height=""Auto"" Width=""Auto"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><Path IsHitTestVisible = ""false"" StrokeLineJoin = ""Round"" Fill = ""#FF297000"" Stroke = ""#FF297000"" StrokeThickness = ""2"" HorizontalAlignment = ""Left"" VerticalAlignment = ""Center"" Data = ""M 20,-10 0,0 20,10 20,-10"" Margin = ""0,10,0,0"" ></Path><Path IsHitTestVisible = ""false"" StrokeLineJoin = ""Round"" Fill = ""#FF297000"" Stroke = ""#FF297000"" StrokeThickness = ""2"" HorizontalAlignment = ""Right"" VerticalAlignment = ""Center"" Data = ""M 0,-10 20,0 0,10 0,-10"" Margin = ""0,10,0,0"" ></Path><Border Margin = ""20,0,20,0"" HorizontalAlignment = ""Stretch"" VerticalAlignment = ""Stretch"" IsHitTestVisible = ""False"" Name = ""MultiTagFlag"" MinHeight = ""20"" MinWidth = ""80"" Height = ""Auto"" MaxHeight = ""20"" Width = ""Auto"" BorderBrush = ""#FF548300"" BorderThickness = ""2"" Background = ""White"" ><TextBlock Margin = ""5,0,5,0"" VerticalAlignment = ""Stretch"" HorizontalAlignment = ""Stretch"" Name = ""texM"" Text=""" + t_Array + @""" FontWeight = ""Normal"" FontSize = ""12"" Foreground = ""Black"" MinHeight = ""16"" MinWidth = ""50"" Height = ""Auto"" MaxHeight = ""16"" Width = ""Auto"" /></Border></Grid>";

                        string contentStr2 = @"<Grid Height=""Auto"" Width=""Auto"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><Path IsHitTestVisible = ""false"" StrokeLineJoin = ""Round"" Fill = ""#FF297000"" Stroke = ""#FF297000"" StrokeThickness = ""2"" HorizontalAlignment = ""Left"" VerticalAlignment = ""Center"" Data = ""M 20,-10 0,0 20,10 20,-10"" Margin = ""0,10,0,0"" ></Path><Path IsHitTestVisible = ""false"" StrokeLineJoin = ""Round"" Fill = ""#FF297000"" Stroke = ""#FF297000"" StrokeThickness = ""2"" HorizontalAlignment = ""Right"" VerticalAlignment = ""Center"" Data = ""M 0,-10 20,0 0,10 0,-10"" Margin = ""0,10,0,0"" ></Path><Border Margin = ""20,0,20,0"" HorizontalAlignment = ""Stretch"" VerticalAlignment = ""Stretch"" IsHitTestVisible = ""False"" Name = ""MultiTagFlag"" MinHeight = ""20"" MinWidth = ""80"" Height = ""Auto"" MaxHeight = ""20"" Width = ""Auto"" BorderBrush = ""#FF548300"" BorderThickness = ""2"" Background = ""White"" ><TextBlock Margin = ""5,0,5,0"" VerticalAlignment = ""Stretch"" HorizontalAlignment = ""Stretch"" Name = ""texM"" Text=""" + y_Array + @""" FontWeight = ""Normal"" FontSize = ""12"" Foreground = ""Black"" MinHeight = ""16"" MinWidth = ""50"" Height = ""Auto"" MaxHeight = ""16"" Width = ""Auto"" /></Border></Grid>";

                        designerItem = new XElement("DesignerItem");
                        XElement itemName = new XElement("Name", multiTag1.Name);
                        XElement itemName2 = new XElement("Name", multiTag2.Name);
                        comments = new XElement("Comments", "");
                        Left = new XElement("Left", xTagLocation);
                        Top = new XElement("Top", yTagLocation - 30);
                        top = new XElement("Top", yTagLocation);
                        if (block.FunctionNum != 41) {
                            yTagLocation -= 25;
                        }
                        width = new XElement("Width", 120);
                        height = new XElement("Height", 30);
                        iD = new XElement("ID", multiTag1.UniqueID);
                        XElement multitag2ID = new XElement("ID", multiTag2.UniqueID);
                        zIndex = new XElement("zIndex", 0);
                        isgroup = new XElement("IsGroup", false);
                        parentid = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                        itemtype = new XElement("itemType", "MultiTagFlag");
                        content = new XElement("Content", contentStr1);
                        XElement content2 = new XElement("Content", contentStr2);

                        XElement tempelement = new XElement("ItemIndexes");
                        foreach (int i in inputsT) {
                            XElement itemTempindex = new XElement("ItemIndex", i);
                            tempelement.Add(itemTempindex);
                        }
                        XElement tempelement2 = new XElement("ItemIndexes");
                        foreach (int i in inputsY) {
                            XElement itemTempindex = new XElement("ItemIndex", i);
                            tempelement2.Add(itemTempindex);
                        }

                        XElement dataTags = new XElement("DataTags");
                        List<Guid> tagIds = new List<Guid>();
                        foreach (int i in inputsT) {
                            XElement temp2 = HiddenConnection("InputTag", multiTag1.UniqueID.ToString(), uid.ToString(),
                                i + ":T", "", itemIDTemp.ToString());
                            tagIds.Add(new Guid(temp2.Element("ID").Value));
                            tmpConnections.Add(temp2);
                            if (block.Inputs[i].AutoConvertCreateTag) {
                                Tag tag = new Tag(block.Inputs[i], this);
                                string tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), block.Inputs[i].shortName);
                                tag.DisplayName = tagName;
                                tag.sourceAddress = block.Inputs[i].AutoConvertTagAddress.ToString();
                                tag.addressMode = "Manual";
                                tag.internalType = block.Inputs[i].InternalType;
                                if (tag != null) {
                                    // Keyed by itemID, so a repeated itemID within the T group
                                    // throws ArgumentException.
                                    multiTag1.ItemToTagList.Add((int)block.Inputs[i].itemID, tag);
                                    XElement tagData = this.SerializeTagData(tag, tag.OffPageable);
                                    dataTags.Add(tagData);
                                }
                                block.Inputs[i].IsTagged = 1;
                            }
                        }
                        XElement temp3 = Connection("InputTag", multiTag1.UniqueID.ToString(), uid.ToString(),
                            7 + ":T", "", itemIDTemp.ToString());
                        if (tagIds.Count > 0) {
                            XElement dependentConnections = new XElement("DependentConnections");
                            foreach (Guid id in tagIds) {
                                XElement dependentConnection = new XElement("DependentConnection", id);
                                dependentConnections.Add(dependentConnection);
                            }
                            temp3.Add(dependentConnections);
                        }

                        tmpConnections.Add(temp3);
                        designerItem.Add(tempelement);
                        designerItem.Add(dataTags);
                        designerItem.Add(comments);
                        designerItem.Add(Left);
                        designerItem.Add(Top);
                        designerItem.Add(width);
                        designerItem.Add(height);
                        designerItem.Add(iD);
                        designerItem.Add(zIndex);
                        designerItem.Add(isgroup);
                        designerItem.Add(parentid);
                        designerItem.Add(itemtype);
                        designerItem.Add(content);
                        designerItem.Add(itemName);
                        tmpDesignerItemsDataTags.Add(designerItem);
                        // Moves the numbering on so the Y group's connections get the next number.
                        itemIDTemp++;
                        XElement dataTags2 = new XElement("DataTags");
                        tagIds = new List<Guid>();
                        foreach (int i in inputsY) {
                            XElement temp2 = HiddenConnection("InputTag", multiTag2.UniqueID.ToString(),
                                uid.ToString(), i + ":Y", "", itemIDTemp.ToString());
                            tagIds.Add(new Guid(temp2.Element("ID").Value));
                            tmpConnections.Add(temp2);

                            if (block.Inputs[i].AutoConvertCreateTag) {
                                Tag tag = new Tag(block.Inputs[i], this);
                                string tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), block.Inputs[i].shortName);
                                tag.DisplayName = tagName;
                                tag.sourceAddress = block.Inputs[i].AutoConvertTagAddress.ToString();
                                tag.addressMode = "Manual";
                                tag.internalType = block.Inputs[i].InternalType;
                                if (tag != null) {
                                    multiTag2.ItemToTagList.Add((int)block.Inputs[i].itemID, tag);
                                    XElement tagData = this.SerializeTagData(tag, tag.OffPageable);
                                    dataTags2.Add(tagData);
                                }
                                block.Inputs[i].IsTagged = 1;
                            }
                        }
                        XElement temp4 = Connection("InputTag", multiTag2.UniqueID.ToString(), uid.ToString(),
                            8 + ":Y", "", itemIDTemp.ToString());
                        if (tagIds.Count > 0) {
                            XElement dependentConnections = new XElement("DependentConnections");
                            foreach (Guid id in tagIds) {
                                XElement dependentConnection = new XElement("DependentConnection", id);
                                dependentConnections.Add(dependentConnection);
                            }
                            temp4.Add(dependentConnections);
                        }

                        tmpConnections.Add(temp4);

                        // Shares Left, width, height and the other common elements with the T
                        // item. Adding them again clones them, as in the FunctionNum 42 branch.
                        dataTag = new XElement("DesignerItem");
                        dataTag.Add(tempelement2);
                        dataTag.Add(dataTags2);
                        dataTag.Add(comments);
                        dataTag.Add(Left);
                        dataTag.Add(top);
                        dataTag.Add(width);
                        dataTag.Add(height);
                        dataTag.Add(multitag2ID);
                        dataTag.Add(zIndex);
                        dataTag.Add(isgroup);
                        dataTag.Add(parentid);
                        dataTag.Add(itemtype);
                        dataTag.Add(content2);
                        dataTag.Add(itemName2);
                        tmpDesignerItemsDataTags.Add(dataTag);
                    }
                    // Counts every FunctionNum 41 block, including those past the cap.
                    blocksWideSoFarCount++;
                }
                else if (block.FunctionNum != 42) {
                    // Default path for blocks that are neither 41 nor 42. Each tag-creating input
                    // gets one flag in the left column and one numbered connection.
                    foreach (BlockItem item in block.Inputs) {
                        if (item.AutoConvertCreateTag) {
                            Tag tag = new Tag(item, this);
                            string tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), item.shortName);
                            tag.DisplayName = tagName;
                            tag.sourceAddress = item.AutoConvertTagAddress.ToString();
                            tag.addressMode = "Manual";
                            contentStr = @"<Border BorderThickness=""2,2,2,2"" BorderBrush=""#FF16C15C"" Background=""#FFFFFFFF"" Name=""DataTagFlag"" Width=""65"" MinWidth=""65"" Height=""25"" MinHeight=""20"" MaxHeight=""20"" IsHitTestVisible=""False"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><TextBlock Text=""" + tagName + @""" FontWeight=""Normal"" FontSize=""12"" Foreground=""#FF000000"" Padding=""0,0,0,0"" Name=""TexT"" Width=""44.11"" MinWidth=""50"" Height=""15.96"" MinHeight=""16"" MaxHeight=""16"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" /></Border>";
                            designerItem = new XElement("DesignerItem");
                            comments = new XElement("Comments", "");
                            Left = new XElement("Left", xTagLocation);
                            Top = new XElement("Top", yTagLocation);
                            if (block.FunctionNum != 42) {
                                yTagLocation -= 25;
                            }
                            width = new XElement("Width", 105);
                            height = new XElement("Height", 25);
                            iD = new XElement("ID", tag.UniqueID);
                            zIndex = new XElement("zIndex", 0);
                            isgroup = new XElement("IsGroup", false);
                            parentid = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                            itemtype = new XElement("itemType", "DataTagFlag");
                            content = new XElement("Content", contentStr);
                            XElement temp2 = Connection("InputTag", tag.UniqueID.ToString(), uid.ToString(), item.Name, "",
                                itemIDTemp.ToString());
                            itemIDTemp++;
                            tmpConnections.Add(temp2);
                            designerItem.Add(comments);
                            designerItem.Add(Left);
                            designerItem.Add(Top);
                            designerItem.Add(width);
                            designerItem.Add(height);
                            designerItem.Add(iD);
                            designerItem.Add(zIndex);
                            designerItem.Add(isgroup);
                            designerItem.Add(parentid);
                            designerItem.Add(itemtype);
                            designerItem.Add(content);
                            if (tag != null) {
                                XElement tagData = this.SerializeTagData(tag, tag.OffPageable);
                                designerItem.Add(tagData);
                                tmpDesignerItemsDataTags.Add(designerItem);
                            }
                        }
                    }
                }

                // Create outputs
                uint xOutputTagLocation = horizontalMargin + blockWidth + 100;
                uint yOutputTagLocation = canvasHeight;
                // Output connections are numbered from 1 independently of the input side, so the
                // numbers can repeat values already used for inputs of the same block.
                int itemID = 1;
                foreach (BlockItem item in block.Outputs) {
                    if (item.AutoConvertCreateTag) {
                        Tag tag = new Tag(item, this);
                        string tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), item.shortName);
                        tag.DisplayName = tagName;
                        tag.sourceAddress = item.AutoConvertTagAddress.ToString();
                        tag.addressMode = "Manual";
                        contentStr = @"<Border BorderThickness=""2,2,2,2"" BorderBrush=""#FF16C15C"" Background=""#FFFFFFFF"" Name=""DataTagFlag"" Width=""65"" MinWidth=""65"" Height=""25"" MinHeight=""20"" MaxHeight=""20"" IsHitTestVisible=""False"" xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""><TextBlock Text=""" + tagName + @""" FontWeight=""Normal"" FontSize=""12"" Foreground=""#FF000000"" Padding=""0,0,0,0"" Name=""TexT"" Width=""44.11"" MinWidth=""50"" Height=""15.96"" MinHeight=""16"" MaxHeight=""16"" HorizontalAlignment=""Center"" VerticalAlignment=""Center"" /></Border>";
                        designerItem = new XElement("DesignerItem");
                        comments = new XElement("Comments", "");
                        Left = new XElement("Left", xOutputTagLocation);
                        Top = new XElement("Top", yOutputTagLocation);
                        yOutputTagLocation -= 25;
                        width = new XElement("Width", 105);
                        height = new XElement("Height", 25);
                        iD = new XElement("ID", tag.UniqueID);
                        zIndex = new XElement("zIndex", 0);
                        isgroup = new XElement("IsGroup", false);
                        parentid = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                        itemtype = new XElement("itemType", "DataTagFlag");
                        content = new XElement("Content", contentStr);
                        // The block ID comes first and the tag ID second, the reverse of the input
                        // connections, and the output port name is passed in the output slot.
                        XElement temp2 = Connection("OutputTag", uid.ToString(), tag.UniqueID.ToString(), "", item.Name, itemID.ToString());
                        itemID++;
                        tmpConnections.Add(temp2);
                        designerItem.Add(comments);
                        designerItem.Add(Left);
                        designerItem.Add(Top);
                        designerItem.Add(width);
                        designerItem.Add(height);
                        designerItem.Add(iD);
                        designerItem.Add(zIndex);
                        designerItem.Add(isgroup);
                        designerItem.Add(parentid);
                        designerItem.Add(itemtype);
                        designerItem.Add(content);
                        if (tag != null) {
                            // Output tag data is serialized with true instead of the tag's own
                            // OffPageable value.
                            XElement tagData = this.SerializeTagData(tag, true);
                            designerItem.Add(tagData);
                            tmpDesignerItemsDataTags.Add(designerItem);
                        }
                    }
                }

                // Increase X
                horizontalMargin += canvasMaxHeight;

                // Increase Y and create new canvas if needed
                if (horizontalMargin > 2000) {
                    horizontalMargin = 300;
                    canvasBlockVerticalOffset = maxHeightBlocksOnRow + canvasBlockSpacing;
                    maxHeightBlocksOnRow = 0;
                    // Uses the height of the block just placed, not the next one. A row top of
                    // 1450 with blockHeight 84 gives 1534, which is over 1500, so the current
                    // canvas is closed.
                    if (canvasBlockVerticalOffset + blockHeight > 1500) {
                        result.Add(this.GenerateCanvas(canvasCounter, tmpDesignerItems, tmpDesignerItemsOffpageConnectors, tmpDesignerItemsDataTags, tmpConnections));
                        canvasCounter++;
                        // New lists are created instead of clearing the old ones, so the lists
                        // already passed to GenerateCanvas keep their contents.
                        tmpDesignerItems = new List<XElement>();
                        tmpDesignerItemsOffpageConnectors = new List<XElement>();
                        tmpDesignerItemsDataTags = new List<XElement>();
                        tmpConnections = new List<XElement>();
                        horizontalMargin = 300;
                        canvasBlockVerticalOffset = startingTop;
                    }
                }
            }

            // Closes the last canvas with whatever has accumulated. For an empty block list,
            // GenerateCanvas is still called once with four empty lists.
            result.Add(this.GenerateCanvas(canvasCounter, tmpDesignerItems, tmpDesignerItemsOffpageConnectors, tmpDesignerItemsDataTags, tmpConnections));
            return result;
        }
        #endregion
    }
}
