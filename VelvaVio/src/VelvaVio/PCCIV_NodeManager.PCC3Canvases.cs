/*
 * Builds the "Canvases" XML element for a list of converted blocks. It lays each block out on a
 * grid and emits designer items for the block, its off-page connectors, its input and output tag
 * flags and its array flags, plus the connections that wire them to the block. GetCanvases walks
 * the blocks in order and keeps running X/Y layout state across them. It fills four lists (blocks,
 * IOs, tags, connections) that GenerateCanvas turns into one canvas whenever vertical space runs
 * out, and once more at the end. Blocks sit four to a row, and each block is stretched to fit the
 * stack of flags on its taller side.
 */
using DraveZa_Library;
using VelvaVio;
using VelvaVio.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace VelvaVio 
{
    public partial class PCCIV_NodeManager
    {
        #region Canvas and Xml generation

        /// <summary>
        /// Returns a "Canvases" element with one child per canvas, in canvas-number order. It also
        /// changes each BlockVM: it turns on its tabs, sets its size and marks array inputs as
        /// tagged. Inputs and Outputs are enumerated in the counting loops before any null check,
        /// so each block needs both collections non-null.
        /// </summary>
        private XElement GetCanvases(List<BlockVM> convertedBlocks)
        {
            // Root element; each GenerateCanvas result is appended here, so children follow canvas
            // numbers 1, 2, 3 and so on.
            XElement CADnodeCanvases = new XElement("Canvases");

            // Default block size. Each block overwrites both values from its measured size before
            // they are used for layout, so the default width matters only for CanvasWidth below.
            uint BlockWidth = 64;
            uint BlockHeight = 84;
            // Computed once from the default width: 200 + 64 + 100 + 100 + 30 = 494. Every block
            // therefore advances the column by the same 494, whatever its real width. Left edges
            // run 300, 794, 1288 and 1782; the next would be 2276, which is past 2000, so a row
            // holds four blocks.
            uint CanvasWidth = 200 + BlockWidth + 100 + 100 + 30;
            // Vertical gap between the lowest block bottom in one row and the top of the next row.
            uint SpacingY = 75;
            // Left edge of the current block. It resets to 300 at each new row, which leaves room
            // for the input column at CanvasX - 200 = 100.
            uint CanvasX = 300;
            // Despite the name, this is the Top of the current row, not a height. It starts at 100
            // on each canvas and moves down row by row.
            uint CanvasHeight = 100;
            // Bottom edge of the current block after stretching. It is also where the left and
            // right flag stacks start.
            uint CanvasY = 0;
            // Horizontal gap between the block and its input column on the left, and between the
            // block and its output column on the right.
            const uint distanceBetweenBlockAndIO = 100;
            // Lowest block bottom seen in the current row. It sets the next row's top when the row
            // wraps.
            var max = 0u;
            // Multi counts FunctionNum 42 blocks and canvasIndex counts FunctionNum 41 blocks over
            // the whole call, not per canvas. Only the first ten of each kind get the array
            // handling below.
            var Multi = 0u;
            var canvasIndex = 0u;
            // 1-based number handed to GenerateCanvas; it goes up by one after each mid-loop
            // flush.
            int canvasNum = 1;

            // Scratch variables shared by every kind of designer item. Each item reassigns the
            // ones it uses before adding them, so a new item kind must set each element itself
            // rather than rely on the values left from the previous item.
            string value;
            string tagName;
            XElement designerItem;
            XElement comments;
            XElement Left;
            XElement Top;
            XElement TopY;
            XElement Width;
            XElement Height;
            // Designer ID of the current block. It is set once per block and then used as an
            // endpoint by every connection built in that same pass, so nothing may reassign it
            // before the output loop ends.
            Guid iD;
            XElement ID;
            XElement IDY;
            XElement zIndex;
            XElement IsGroup;
            XElement ParentID;
            XElement itemType;
            XElement Content;
            //now looping through converted blocks

            List<XElement> Blocks = new List<XElement>();
            // IOs holds off-page connector items, Tags holds every tag and array flag, and
            // Connections holds all connection elements. All four lists are replaced together on a
            // flush, so each canvas receives only its own items.
            List<XElement> IOs = new List<XElement>();
            List<XElement> Tags = new List<XElement>();
            List<XElement> Connections = new List<XElement>();

            // Per block: measure, work out the stretched height, serialize the block, emit
            // off-page connectors, emit input flags (special paths for FunctionNum 42 and 41),
            // emit output flags, then move the layout position. Serialization must come after the
            // height update, because XamlWriter records the property values current at that
            // moment.
            foreach (BlockVM block in convertedBlocks)
            {
                // Set before measuring and serializing, so the saved XAML shows the IO tabs.
                block.DisplayIOTabs = true;
                // The size comes from the text block that changeTextBlock produces for
                // ControllerType.PCC4. Width and Height are copied separately from two calls.
                block.Width = block.changeTextBlock(ControllerType.PCC4).Width;
                block.Height = block.changeTextBlock(ControllerType.PCC4).Height;
                // Convert.ToUInt16 rounds the double to the nearest integer and throws
                // OverflowException for negative values or values above 65535. The result is
                // widened into the uint layout variables.
                BlockHeight = Convert.ToUInt16(block.Height);
                BlockWidth = Convert.ToUInt16(block.Width);

                // Per-block counters; they restart at zero for each block, so one block's flag
                // count never affects another's height.
                var InputNum = 0u;
                var OutputNum = 0u;
                var LeftY = 0u;
                var RightY = 0u;
                var TotalY = 0u;
                var heightDiff = 0u;

                // Counts the rows needed on the block's left: one for each input that will get a
                // tag flag and one for each off-page connector, so an input with both counts
                // twice. For FunctionNum 42, tag-marked inputs are not counted, and only off-page
                // connectors add rows.
                foreach (BlockItem input in block.Inputs)
                {
                    if (input.AutoConvertCreateTag && block.FunctionNum != 42)
                    {
                        InputNum = InputNum + 1;
                    }

                    if (input.AutoConvertCreateInputOffpage)
                    {
                        InputNum = InputNum + 1;
                    }
                }

                // Each left-side row reserves 26 px. Example: three tagged inputs plus one
                // off-page input give InputNum 4 and LeftY 104.
                LeftY = InputNum * 26;

                // The right side only carries output tag flags, one row per output marked for a
                // tag.
                foreach (BlockItem output in block.Outputs)
                {
                    if (output.AutoConvertCreateTag)
                    {
                        OutputNum = OutputNum + 1;
                    }
                }


                RightY = OutputNum * 26;
                // TotalY is the taller of the two stacks. The block must be at least this tall so
                // that no flag stack reaches past its top.
                TotalY = LeftY;
                if (RightY > TotalY)
                {
                    TotalY = RightY;
                }

                // Stretch amount. With BlockHeight 84 and TotalY 104, heightDiff is 20. When
                // TotalY is not larger it stays 0, so the uint subtraction never goes below zero.
                heightDiff = 0;
                if (TotalY > BlockHeight)
                {
                    heightDiff = TotalY - BlockHeight;
                }

                // Bottom edge is row top plus stretched height. Example: 100 + 84 + 20 = 204.
                CanvasY = CanvasHeight + BlockHeight + heightDiff;
                // Writes the stretched height back to the block: 204 - 100 = 104, that is
                // BlockHeight + heightDiff. Both the Height element and the serialized XAML then
                // carry the stretched value.
                block.Height = (double)(CanvasY - CanvasHeight);

                // Keeps the lowest bottom in this row so the next row starts clear of the tallest
                // block.
                if (CanvasY > max)
                {
                    max = CanvasY;
                }

                // Serializes the block's current state to a XAML string. It is stored as the text
                // of Content, so LINQ to XML escapes the markup rather than nesting it as
                // elements.
                value = XamlWriter.Save(block);
                // Child order is Comments, Left, Top, Width, Height, ID, zIndex, IsGroup,
                // ParentID, itemType, Content. Connector and tag flag items repeat this order;
                // array flags put ItemIndexes and DataTags first and Name last.
                designerItem = new XElement("DesignerItem");
                    comments = new XElement("Comments", "");
                    Left = new XElement("Left", CanvasX);
                    // The block's top sits on the row top, so all blocks in a row are top-aligned
                    // even when their heights differ.
                    Top = new XElement("Top", CanvasHeight);
                    Width = new XElement("Width", block.Width);
                    Height = new XElement("Height", block.Height);
                    // A fresh Guid per block; the later connections refer to the block only
                    // through this value.
                    iD = Guid.NewGuid();
                    ID = new XElement("ID", iD);
                    zIndex = new XElement("zIndex", 0);
                    IsGroup = new XElement("IsGroup", false);
                    ParentID = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                    itemType = new XElement("itemType", "Block");
                    Content = new XElement("Content", value);

                designerItem.Add(comments);
                    designerItem.Add(Left);
                    designerItem.Add(Top);
                    designerItem.Add(Width);
                    designerItem.Add(Height);
                    designerItem.Add(ID);
                    designerItem.Add(zIndex);
                    designerItem.Add(IsGroup);
                    designerItem.Add(ParentID);
                    designerItem.Add(itemType);
                    designerItem.Add(Content);
                    // Records each input's Name and Value as plain elements next to the serialized
                    // content. A block with no inputs gets no InputValues element at all, not an
                    // empty one.
                    if(block.Inputs != null) 
                { if (block.Inputs.Count() > 0) 
                    {
                        XElement inputValues = new XElement("InputValues");  
                        foreach (var item in block.Inputs)
                        { 
                            XElement input = new XElement("Input");
                            XElement name = new XElement("Name", item.Name);
                         
                            XElement value1 = new XElement("Value", item.Value);
                            input.Add(name);
                            input.Add(value1);
                            inputValues.Add(input);
                        }
                        designerItem.Add(inputValues);
                    }
                }

                // Same record for outputs, under OutputValues. A block with no outputs likewise
                // gets no such element.
                if (block.Outputs != null)
                {if (block.Outputs.Count() > 0){ 
                        XElement outputValues = new XElement("OutputValues");  
                        foreach (var item in block.Outputs)
                        { 
                            XElement output = new XElement("Output");
                            XElement name = new XElement("Name", item.Name);
                         
                            XElement value1 = new XElement("Value", item.Value);
                            output.Add(name);
                            output.Add(value1);
                            outputValues.Add(output);
                        }
                        designerItem.Add(outputValues);
                    }
                }
 
            
                // The block goes into Blocks before its connectors and flags are built; each list
                // keeps insertion order for GenerateCanvas.
                Blocks.Add(designerItem);
                // Left column for connectors and input flags: CanvasX - 200. For the first column
                // that is 300 - 200 = 100.
                var IOX = CanvasX - 100 - distanceBetweenBlockAndIO;
                // The left stack starts at the block's bottom edge and grows upward, so the flags
                // line up with the bottom of the block.
                var IOY = CanvasY;
                // Numbers this block's input-side connections from 1. Off-page and input tag
                // connections share it, and it restarts for every block.
                var connectionCounter = 1u;
                foreach (var input in block.Inputs)
                {
                    if (input.AutoConvertCreateInputOffpage == true)
                    {
                        // The label comes from the source block's number and name and the source
                        // output name. The same text goes into the XAML label and the
                        // OffPageConnector/Name element.
                        tagName = GetTagName((uint)input.AutoConvertInputOffpageSourceBlockNumber, input.AutoConvertInputOffpageSourceBlockName, input.AutoConvertInputOffpageSourceBlockOutputName);
                        // New ID for this connector item. It is both the item's ID and the first
                        // endpoint of its connection.
                        Guid blockID = Guid.NewGuid();
                        // Rounded, bordered label with tagName concatenated into the TextBlock's
                        // Text attribute; the item itself is declared 100 wide and 25 high below.
                        value = "<Border BorderThickness=\"2,2,2,2\" CornerRadius=\"10,10,10,10\" BorderBrush=\"#FF0E1DB4\" Background=\"#FFFFFFFF\" Name=\"OffPageConnector\" Width=\"105\" MinWidth=\"65\" Height=\"25\" MinHeight=\"20\" MaxHeight=\"20\" IsHitTestVisible=\"False\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><TextBlock Text=\"" + tagName + "\" FontWeight=\"Normal\" FontSize=\"12\" Foreground=\"#FF000000\" Padding=\"0,0,0,0\" Name=\"TexO\" Width=\"62.99\" MinWidth=\"50\" Height=\"15.96\" MinHeight=\"16\" MaxHeight=\"16\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" /></Border>";
                        designerItem = new XElement("DesignerItem");

                            comments = new XElement("Comments", "");
                            Left = new XElement("Left", IOX);
                            Top = new XElement("Top", IOY);
                        // IOY moves up only after Top has taken its value, so this connector sits
                        // at the current slot and the next one 25 px higher.
                        IOY -= 25;
                            Width = new XElement("Width", 100);
                            Height = new XElement("Height", 25);
                            ID = new XElement("ID", blockID);
                            zIndex = new XElement("zIndex", 0);
                            IsGroup = new XElement("IsGroup", false);
                            ParentID = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                            // itemType tells the reader of the canvas which kind of designer item
                            // this is; here it is "OffPageConnector".
                            itemType = new XElement("itemType", "OffPageConnector");
                            Content = new XElement("Content", value);
                            // Extra child carrying the connector's name, added after the standard
                            // sequence.
                            XElement offpageconnector = new XElement("OffPageConnector");
                            XElement name = new XElement("Name", tagName);
                        offpageconnector.Add(name);

                        designerItem.Add(comments);
                            designerItem.Add(Left);
                            designerItem.Add(Top);
                            designerItem.Add(Width);
                            designerItem.Add(Height);
                            designerItem.Add(ID);
                            designerItem.Add(zIndex);
                            designerItem.Add(IsGroup);
                            designerItem.Add(ParentID);
                            designerItem.Add(itemType);
                            designerItem.Add(Content);
                            designerItem.Add(offpageconnector);

                        // Links the connector to the block. The connector ID comes first and the
                        // block ID second, followed by the block input's name, the source output's
                        // name and this block's connection number.
                        XElement connection = Connection("Offpage", blockID.ToString(), iD.ToString(), input.Name, input.AutoConvertInputOffpageSourceBlockOutputName, connectionCounter.ToString());
                        connectionCounter++;

                        Connections.Add(connection);
                        IOs.Add(designerItem);
                    }
                }
                // Input flags continue in the same column, from where the connectors stopped.
                // Example: block bottom 204 with two connectors puts them at 204 and 179, and the
                // first tag flag at 154.
                var TagX = IOX;
                var TagY = IOY;
                // FunctionNum 42 and 41 blocks split their inputs into regular ones, which get
                // single flags, and grouped ones, which get one array flag per group. Every other
                // block takes the else branch, where each tag-marked input gets its own flag.
                if (block.FunctionNum == 42 || block.FunctionNum == 41)
                {
                    if (block.FunctionNum == 42)
                    {
                        // Only the first ten FunctionNum 42 blocks in the whole call get input
                        // flags. Multi still goes up afterwards, so the eleventh and later ones
                        // get no regular input flags and no array flags.
                        if (Multi < 10)
                        {
                            // These lists hold positions in block.Inputs, not the items
                            // themselves. ItemIndexes and the hidden connection names are built
                            // from these positions.
                            List<int> XList = new List<int>();
                            List<int> YList = new List<int>();
                            List<int> regularInputs = new List<int>();

                            // Names of three characters or fewer that start with X go to XList,
                            // those that start with Y go to YList, and other short names are
                            // regular. Longer names are always regular. Example: "X1" goes to
                            // XList, "Y10" to YList, and "X100" is regular because it has four
                            // characters.
                            for (int i = 0; i < block.Inputs.Count; i++)
                            {
                                if (block.Inputs[i].DisplayName.Length <= 3)
                                {
                                    if (block.Inputs[i].DisplayName.Substring(0, 1) == "X")
                                    {
                                        XList.Add(i);
                                    }
                                    else if (block.Inputs[i].DisplayName.Substring(0, 1) == "Y")
                                    {
                                        YList.Add(i);
                                    }
                                    else
                                    {
                                        if (!regularInputs.Contains(i))
                                        {
                                            regularInputs.Add(i);
                                        }
                                    }
                                }
                                else if (!regularInputs.Contains(i))
                                {
                                    regularInputs.Add(i);
                                }
                            }

                            // Regular inputs are handled as in the else branch: each one marked
                            // for a tag gets its own DataTagFlag and a connection.
                            foreach (int inputIndex in regularInputs)
                            {
                                if (block.Inputs[inputIndex].AutoConvertCreateTag)
                                {
                                    // Builds the tag from the input and this manager; its UniqueID
                                    // becomes the flag's ID and the connection's first endpoint.
                                    Tag newTag = new Tag(block.Inputs[inputIndex], this);

                                    // The block part of the name drops "(", ")" and "/" from the
                                    // display name. Example: "PID(A/B)" becomes "PIDAB" before
                                    // GetTagName combines it with the block number and the input's
                                    // short name.
                                    tagName = GetTagName((uint)block.blockNumber,
                                        block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                        block.Inputs[inputIndex].shortName);

                                    newTag.DisplayName = tagName;
                                    newTag.addressMode = "Manual";
                                    // The address comes from the input's AutoConvertTagAddress as
                                    // a string, with the mode fixed to "Manual".
                                    newTag.sourceAddress = block.Inputs[inputIndex].AutoConvertTagAddress.ToString();

                                    // Square-cornered bordered label with the tag name placed in
                                    // the Text attribute; it is 105 by 25 as declared below.
                                    value = "<Border BorderThickness=\"2,2,2,2\" BorderBrush=\"#FF16C15C\" Background=\"#FFFFFFFF\" Name=\"DataTagFlag\" Width=\"65\" MinWidth=\"65\" Height=\"25\" MinHeight=\"20\" MaxHeight=\"20\" IsHitTestVisible=\"False\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><TextBlock Text=\"" + tagName + "\" FontWeight=\"Normal\" FontSize=\"12\" Foreground=\"#FF000000\" Padding=\"0,0,0,0\" Name=\"TexT\" Width=\"44.11\" MinWidth=\"50\" Height=\"15.96\" MinHeight=\"16\" MaxHeight=\"16\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" /></Border>";
                                    designerItem = new XElement("DesignerItem");

                                        comments = new XElement("Comments", "");
                                        Left = new XElement("Left", TagX);
                                        Top = new XElement("Top", TagY);

                                        if (block.FunctionNum != 42)
                                        {
                                            TagY -= 25;
                                        }

                                        Width = new XElement("Width", 105);
                                        Height = new XElement("Height", 25);
                                        ID = new XElement("ID", newTag.UniqueID);
                                        zIndex = new XElement("zIndex", 0);
                                        IsGroup = new XElement("IsGroup", false);
                                        ParentID = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                                        itemType = new XElement("itemType", "DataTagFlag");
                                        Content = new XElement("Content", value);
                                    
                                    // Links tag to block: tag ID first, block ID second, the block
                                    // input's name, and an empty source connector name.
                                    XElement connection = Connection("InputTag", newTag.UniqueID.ToString(), iD.ToString(), block.Inputs[inputIndex].Name, "", connectionCounter.ToString());
                                    connectionCounter++;
                                    Connections.Add(connection);
                                    designerItem.Add(comments);
                                        designerItem.Add(Left);
                                        designerItem.Add(Top);
                                        designerItem.Add(Width);
                                        designerItem.Add(Height);
                                        designerItem.Add(ID);
                                        designerItem.Add(zIndex);
                                        designerItem.Add(IsGroup);
                                        designerItem.Add(ParentID);
                                        designerItem.Add(itemType);
                                        designerItem.Add(Content);

                                    // The serialized tag is appended after the standard children,
                                    // and the flag goes into Tags only at this point.
                                    if (newTag != null)
                                    {
                                        // SerializeTagData receives the tag's own OffPageable
                                        // value for input flags; output flags below always pass
                                        // true.
                                        XElement pccTag = SerializeTagData(newTag, newTag.OffPageable);
                                        designerItem.Add(pccTag);
                                        Tags.Add(designerItem);
                                    }
                                }
                            }

                            // One array flag per group: the X group and the Y group of this block.
                            MultiTag tempMTagX = new MultiTag();
                            MultiTag tempMTagY = new MultiTag();

                            // Array names use the same cleaned block name with the suffixes
                            // "X_Array" and "Y_Array" in place of an input short name.
                            string tagNameX = GetTagName((uint)block.blockNumber,
                                           block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                           "X_Array");
                            string tagNameY = GetTagName((uint)block.blockNumber,
                                           block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                           "Y_Array");

                            // Both maps start empty and are filled by input itemID below.
                            // Dictionary.Add throws ArgumentException if two members of the same
                            // group share an itemID.
                            tempMTagX.ItemToTagList = new Dictionary<int, Tag>();
                            tempMTagY.ItemToTagList = new Dictionary<int, Tag>();

                            tempMTagX.Name = tagNameX;
                            tempMTagY.Name = tagNameY;

                            // Grid with two arrow Paths and a bordered label. The X and Y strings
                            // differ only in the label text.
                            value = "<Grid Height=\"Auto\" Width=\"Auto\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Path IsHitTestVisible = \"false\" StrokeLineJoin = \"Round\" Fill = \"#FF297000\" Stroke = \"#FF297000\" StrokeThickness = \"2\" HorizontalAlignment = \"Left\" VerticalAlignment = \"Center\" Data = \"M 20,-10 0,0 20,10 20,-10\" Margin = \"0,10,0,0\" ></Path><Path IsHitTestVisible = \"false\" StrokeLineJoin = \"Round\" Fill = \"#FF297000\" Stroke = \"#FF297000\" StrokeThickness = \"2\" HorizontalAlignment = \"Right\" VerticalAlignment = \"Center\" Data = \"M 0,-10 20,0 0,10 0,-10\" Margin = \"0,10,0,0\" ></Path><Border Margin = \"20,0,20,0\" HorizontalAlignment = \"Stretch\" VerticalAlignment = \"Stretch\" IsHitTestVisible = \"False\" Name = \"MultiTagFlag\" MinHeight = \"20\" MinWidth = \"80\" Height = \"Auto\" MaxHeight = \"20\" Width = \"Auto\" BorderBrush = \"#FF548300\" BorderThickness = \"2\" Background = \"White\" ><TextBlock Margin = \"5,0,5,0\" VerticalAlignment = \"Stretch\" HorizontalAlignment = \"Stretch\" Name = \"texM\" Text=\"" + tagNameX + "\" FontWeight = \"Normal\" FontSize = \"12\" Foreground = \"Black\" MinHeight = \"16\" MinWidth = \"50\" Height = \"Auto\" MaxHeight = \"16\" Width = \"Auto\" /></Border></Grid>";
                            var valueY = "<Grid Height=\"Auto\" Width=\"Auto\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Path IsHitTestVisible = \"false\" StrokeLineJoin = \"Round\" Fill = \"#FF297000\" Stroke = \"#FF297000\" StrokeThickness = \"2\" HorizontalAlignment = \"Left\" VerticalAlignment = \"Center\" Data = \"M 20,-10 0,0 20,10 20,-10\" Margin = \"0,10,0,0\" ></Path><Path IsHitTestVisible = \"false\" StrokeLineJoin = \"Round\" Fill = \"#FF297000\" Stroke = \"#FF297000\" StrokeThickness = \"2\" HorizontalAlignment = \"Right\" VerticalAlignment = \"Center\" Data = \"M 0,-10 20,0 0,10 0,-10\" Margin = \"0,10,0,0\" ></Path><Border Margin = \"20,0,20,0\" HorizontalAlignment = \"Stretch\" VerticalAlignment = \"Stretch\" IsHitTestVisible = \"False\" Name = \"MultiTagFlag\" MinHeight = \"20\" MinWidth = \"80\" Height = \"Auto\" MaxHeight = \"20\" Width = \"Auto\" BorderBrush = \"#FF548300\" BorderThickness = \"2\" Background = \"White\" ><TextBlock Margin = \"5,0,5,0\" VerticalAlignment = \"Stretch\" HorizontalAlignment = \"Stretch\" Name = \"texM\" Text=\"" + tagNameY + "\" FontWeight = \"Normal\" FontSize = \"12\" Foreground = \"Black\" MinHeight = \"16\" MinWidth = \"50\" Height = \"Auto\" MaxHeight = \"16\" Width = \"Auto\" /></Border></Grid>";

                            // Two separate items are needed because each array flag has its own
                            // ID, Top, content, name and members.
                            designerItem = new XElement("DesignerItem");
                            XElement designerItemY = new XElement("DesignerItem");

                            // The Name child is added last and repeats the array name shown in the
                            // label.
                            XElement Name = new XElement("Name", tempMTagX.Name);
                            XElement NameY = new XElement("Name", tempMTagY.Name);
                            comments = new XElement("Comments", "");
                            Left = new XElement("Left", TagX);
                            // The X flag sits 30 px above TagY and the Y flag at TagY. Since each
                            // is 30 high, they stack without overlap. Example: TagY 154 puts X at
                            // 124 and Y at 154.
                            Top = new XElement("Top", TagY - 30);
                            TopY = new XElement("Top", TagY);
                            if (block.FunctionNum != 42)
                            {
                                TagY -= 25;
                            }
                            // The same size applies to both array flags; it is larger than the 105
                            // by 25 single-tag flag.
                            Width = new XElement("Width", 120);
                            Height = new XElement("Height", 30);
                            ID = new XElement("ID", tempMTagX.UniqueID);
                            IDY = new XElement("ID", tempMTagY.UniqueID);
                            zIndex = new XElement("zIndex", 0);
                            IsGroup = new XElement("IsGroup", false);
                            ParentID = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                            itemType = new XElement("itemType", "MultiTagFlag");
                            Content = new XElement("Content", value);
                            XElement ContentY = new XElement("Content", valueY);

                            // ItemIndexes lists the input positions this array covers, in
                            // ascending order, because the classification loop runs upward.
                            XElement itemIndexes = new XElement("ItemIndexes");
                            foreach (int index in XList)
                            {
                                var itemIndex = new XElement("ItemIndex", index);
                                itemIndexes.Add(itemIndex);
                            }

                            XElement itemIndexesY = new XElement("ItemIndexes");
                            foreach (int index in YList)
                            {
                                var itemIndex = new XElement("ItemIndex", index);
                                itemIndexesY.Add(itemIndex);
                            }

                            // dataTags gathers the serialized tags of the group's members.
                            // dependentConnectionIDs gathers the IDs of their hidden connections
                            // for the visible connection.
                            XElement dataTags = new XElement("DataTags");
                            List<Guid> dependentConnectionIDs = new List<Guid>();
                            foreach (int inputIndex in XList)
                            {
                                // One hidden connection per member, named from its position, for
                                // example "3:X" for input 3. All of them take the current
                                // connectionCounter value, which does not change inside this loop,
                                // so they share the number of the X group's visible connection.
                                XElement dependentConnection = HiddenConnection("InputTag", tempMTagX.UniqueID.ToString(), iD.ToString(), inputIndex.ToString() + ":X", "", connectionCounter.ToString());
                                Connections.Add(dependentConnection);
                                // Reads the ID back from the returned element and parses it as a
                                // Guid. This relies on HiddenConnection's element having an ID
                                // child that holds a Guid string; new Guid throws otherwise.
                                dependentConnectionIDs.Add(new Guid(dependentConnection.Element("ID").Value));
                                // Every member gets a hidden connection and an ItemIndexes entry,
                                // but only members marked for a tag get a serialized tag and an
                                // itemID entry.
                                if (block.Inputs[inputIndex].AutoConvertCreateTag)
                                {
                                    Tag newTag = new Tag(block.Inputs[inputIndex], this);

                                    tagName = GetTagName((uint)block.blockNumber,
                                        block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                        block.Inputs[inputIndex].shortName);

                                    newTag.DisplayName = tagName;
                                    newTag.addressMode = "Manual";
                                    newTag.sourceAddress = block.Inputs[inputIndex].AutoConvertTagAddress.ToString();
                                    // Array members also copy the input's InternalType onto the
                                    // tag; the single-flag paths do not set it.
                                    newTag.internalType = block.Inputs[inputIndex].InternalType;

                                    if (newTag != null)
                                    {
                                        // The key is the input's itemID cast to int, not its
                                        // position in Inputs, so this map and ItemIndexes use
                                        // different keys for the same member.
                                        tempMTagX.ItemToTagList.Add((int)block.Inputs[inputIndex].itemID, newTag);

                                        XElement pccTag = SerializeTagData(newTag, newTag.OffPageable);
                                        dataTags.Add(pccTag);
                                        // Marks the input on the block as tagged. This changes the
                                        // BlockVM, which was already serialized at the top of the
                                        // pass, so the saved Content does not reflect it.
                                        block.Inputs[inputIndex].IsTagged = 1;
                                    }
                                }
                            }
                            // One visible connection from the X array flag to the block, on the
                            // fixed connector name "7:X" and with the group's counter value.
                            XElement connectionX = Connection("InputTag", tempMTagX.UniqueID.ToString(), iD.ToString(), "7:X", "", connectionCounter.ToString());
                            // DependentConnections ties the hidden member connections to this
                            // visible one. It is left out when the group has no members.
                            if (dependentConnectionIDs.Count > 0)
                            {
                                XElement dependentConnections = new XElement("DependentConnections");
                                foreach (Guid guid in dependentConnectionIDs)
                                {
                                    XElement connectionID = new XElement("DependentConnection", guid);
                                    dependentConnections.Add(connectionID);
                                }
                                connectionX.Add(dependentConnections);
                            }
                            Connections.Add(connectionX);

                            // Array flags put ItemIndexes and DataTags before the standard
                            // sequence and Name after it.
                            designerItem.Add(itemIndexes);
                            designerItem.Add(dataTags);
                            designerItem.Add(comments);
                            designerItem.Add(Left);
                            designerItem.Add(Top);
                            designerItem.Add(Width);
                            designerItem.Add(Height);
                            designerItem.Add(ID);
                            designerItem.Add(zIndex);
                            designerItem.Add(IsGroup);
                            designerItem.Add(ParentID);
                            designerItem.Add(itemType);
                            designerItem.Add(Content);
                            designerItem.Add(Name);
                            Tags.Add(designerItem);
                            // Moves the counter on once for the whole X group, so the Y group's
                            // hidden and visible connections share the next number.
                            connectionCounter++;

                            XElement dataTagsY = new XElement("DataTags");
                            // A new list, so the Y connection lists only Y members' hidden IDs and
                            // none of the X ones.
                            dependentConnectionIDs = new List<Guid>();
                            foreach (int inputIndex in YList)
                            {
                                XElement dependentConnection = HiddenConnection("InputTag", tempMTagY.UniqueID.ToString(), iD.ToString(), inputIndex.ToString() + ":Y", "", connectionCounter.ToString());
                                Connections.Add(dependentConnection);
                                dependentConnectionIDs.Add(new Guid(dependentConnection.Element("ID").Value));
                                if (block.Inputs[inputIndex].AutoConvertCreateTag)
                                {
                                    Tag newTag = new Tag(block.Inputs[inputIndex], this);

                                    tagName = GetTagName((uint)block.blockNumber,
                                        block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                        block.Inputs[inputIndex].shortName);

                                    newTag.DisplayName = tagName;
                                    newTag.addressMode = "Manual";
                                    newTag.sourceAddress = block.Inputs[inputIndex].AutoConvertTagAddress.ToString();
                                    newTag.internalType = block.Inputs[inputIndex].InternalType;

                                    if (newTag != null)
                                    {
                                        tempMTagY.ItemToTagList.Add((int)block.Inputs[inputIndex].itemID, newTag);

                                        XElement pccTag = SerializeTagData(newTag, newTag.OffPageable);
                                        dataTagsY.Add(pccTag);
                                        block.Inputs[inputIndex].IsTagged = 1;
                                    }
                                }
                            }
                            // Visible connection from the Y array flag to the block on the fixed
                            // connector name "8:Y".
                            XElement connectionY = Connection("InputTag", tempMTagY.UniqueID.ToString(), iD.ToString(), "8:Y", "", connectionCounter.ToString());
                            if (dependentConnectionIDs.Count > 0)
                            {
                                XElement dependentConnections = new XElement("DependentConnections");
                                foreach (Guid guid in dependentConnectionIDs)
                                {
                                    XElement connectionID = new XElement("DependentConnection", guid);
                                    dependentConnections.Add(connectionID);
                                }
                                connectionY.Add(dependentConnections);
                            }
                            Connections.Add(connectionY);

                            // The Y item reuses comments, Left, Width, Height, zIndex, IsGroup,
                            // ParentID and itemType, which are already attached to the X item.
                            // XContainer.Add copies content that already has a parent, so each
                            // item gets its own copy and the X item is left unchanged.
                            designerItemY.Add(itemIndexesY);
                            designerItemY.Add(dataTagsY);
                            designerItemY.Add(comments);
                            designerItemY.Add(Left);
                            designerItemY.Add(TopY);
                            designerItemY.Add(Width);
                            designerItemY.Add(Height);
                            designerItemY.Add(IDY);
                            designerItemY.Add(zIndex);
                            designerItemY.Add(IsGroup);
                            designerItemY.Add(ParentID);
                            designerItemY.Add(itemType);
                            designerItemY.Add(ContentY);
                            designerItemY.Add(NameY);
                            Tags.Add(designerItemY);
                        }
                        // Counts every FunctionNum 42 block, including those past the limit of
                        // ten.
                        Multi++;
                    }

                    if (block.FunctionNum == 41)
                    {
                        // Despite the name, canvasIndex counts FunctionNum 41 blocks over the
                        // whole call, not canvases. The same limit of ten applies.
                        if (canvasIndex < 10)
                        {
                            // TList and YList hold input positions for the T and Y groups;
                            // regularInputs holds those that get single flags.
                            List<int> TList = new List<int>();
                            List<int> YList = new List<int>();
                            List<int> regularInputs = new List<int>();

                            // Names of up to five characters that start with Y go to YList, and
                            // other short ones are regular. Names of six to eleven characters go
                            // to TList only if they start with T; otherwise they join no list and
                            // get no flag. Names longer than eleven are regular. Example: "Y1"
                            // goes to YList and "T_Table" (seven characters) to TList.
                            for (int i = 0; i < block.Inputs.Count; i++)
                            {
                                if (block.Inputs[i].DisplayName.Length <= 5)
                                {
                                    if (block.Inputs[i].DisplayName.Substring(0, 1) == "Y")
                                    {
                                        YList.Add(i);
                                    }
                                    else
                                    {
                                        if (!regularInputs.Contains(i))
                                        {
                                            regularInputs.Add(i);
                                        }
                                    }
                                }
                                else if (block.Inputs[i].DisplayName.Length <= 11)
                                {
                                    if (block.Inputs[i].DisplayName.Substring(0, 1) == "T")
                                    {
                                        TList.Add(i);
                                    }
                                }
                                else if (!regularInputs.Contains(i))
                                {
                                    regularInputs.Add(i);
                                }
                            }

                            // Regular inputs of a FunctionNum 41 block get single DataTagFlag
                            // items, built exactly as in the FunctionNum 42 path.
                            foreach (int inputIndex in regularInputs)
                            {
                                if (block.Inputs[inputIndex].AutoConvertCreateTag)
                                {
                                    Tag newTag = new Tag(block.Inputs[inputIndex], this);

                                    tagName = GetTagName((uint)block.blockNumber,
                                        block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                        block.Inputs[inputIndex].shortName);

                                    newTag.DisplayName = tagName;
                                    newTag.addressMode = "Manual";
                                    newTag.sourceAddress = block.Inputs[inputIndex].AutoConvertTagAddress.ToString();

                                    value = "<Border BorderThickness=\"2,2,2,2\" BorderBrush=\"#FF16C15C\" Background=\"#FFFFFFFF\" Name=\"DataTagFlag\" Width=\"65\" MinWidth=\"65\" Height=\"25\" MinHeight=\"20\" MaxHeight=\"20\" IsHitTestVisible=\"False\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><TextBlock Text=\"" + tagName + "\" FontWeight=\"Normal\" FontSize=\"12\" Foreground=\"#FF000000\" Padding=\"0,0,0,0\" Name=\"TexT\" Width=\"44.11\" MinWidth=\"50\" Height=\"15.96\" MinHeight=\"16\" MaxHeight=\"16\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" /></Border>";
                                    designerItem = new XElement("DesignerItem");

                                        comments = new XElement("Comments", "");
                                        Left = new XElement("Left", TagX);
                                        Top = new XElement("Top", TagY);

                                        // FunctionNum is 41 here, so the test passes and each
                                        // regular flag sits 25 px above the previous one.
                                        if (block.FunctionNum != 42)
                                        {
                                            TagY -= 25;
                                        }

                                        Width = new XElement("Width", 105);
                                        Height = new XElement("Height", 25);
                                        ID = new XElement("ID", newTag.UniqueID);
                                        zIndex = new XElement("zIndex", 0);
                                        IsGroup = new XElement("IsGroup", false);
                                        ParentID = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                                        itemType = new XElement("itemType", "DataTagFlag");
                                        Content = new XElement("Content", value);
                                    
                                    // Tag-to-block connection on the input's own name, numbered
                                    // from the shared input-side counter.
                                    XElement connection = Connection("InputTag", newTag.UniqueID.ToString(), iD.ToString(), block.Inputs[inputIndex].Name, "", connectionCounter.ToString());
                                    connectionCounter++;
                                    Connections.Add(connection);
                                    designerItem.Add(comments);
                                        designerItem.Add(Left);
                                        designerItem.Add(Top);
                                        designerItem.Add(Width);
                                        designerItem.Add(Height);
                                        designerItem.Add(ID);
                                        designerItem.Add(zIndex);
                                        designerItem.Add(IsGroup);
                                        designerItem.Add(ParentID);
                                        designerItem.Add(itemType);
                                        designerItem.Add(Content);

                                    if (newTag != null)
                                    {
                                        XElement pccTag = SerializeTagData(newTag, newTag.OffPageable);
                                        designerItem.Add(pccTag);
                                        Tags.Add(designerItem);
                                    }
                                }
                            }

                            // Two array flags for this block: one for the T group and one for the
                            // Y group.
                            MultiTag tempMTagT = new MultiTag();
                            MultiTag tempMTagY = new MultiTag();

                            // Array names use the suffixes "T_Array" and "Y_Array" with the
                            // cleaned block name.
                            string tagNameT = GetTagName((uint)block.blockNumber,
                                           block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                           "T_Array");
                            string tagNameY = GetTagName((uint)block.blockNumber,
                                           block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                           "Y_Array");

                            // Empty maps keyed by input itemID; as in the X/Y path, a repeated
                            // itemID within one group makes Add throw.
                            tempMTagT.ItemToTagList = new Dictionary<int, Tag>();
                            tempMTagY.ItemToTagList = new Dictionary<int, Tag>();

                            tempMTagT.Name = tagNameT;
                            tempMTagY.Name = tagNameY;

                            // Same arrow-and-label Grid as the X/Y path, with the T array name as
                            // its label; valueY carries the Y array name.
                            value = "<Grid Height=\"Auto\" Width=\"Auto\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Path IsHitTestVisible = \"false\" StrokeLineJoin = \"Round\" Fill = \"#FF297000\" Stroke = \"#FF297000\" StrokeThickness = \"2\" HorizontalAlignment = \"Left\" VerticalAlignment = \"Center\" Data = \"M 20,-10 0,0 20,10 20,-10\" Margin = \"0,10,0,0\" ></Path><Path IsHitTestVisible = \"false\" StrokeLineJoin = \"Round\" Fill = \"#FF297000\" Stroke = \"#FF297000\" StrokeThickness = \"2\" HorizontalAlignment = \"Right\" VerticalAlignment = \"Center\" Data = \"M 0,-10 20,0 0,10 0,-10\" Margin = \"0,10,0,0\" ></Path><Border Margin = \"20,0,20,0\" HorizontalAlignment = \"Stretch\" VerticalAlignment = \"Stretch\" IsHitTestVisible = \"False\" Name = \"MultiTagFlag\" MinHeight = \"20\" MinWidth = \"80\" Height = \"Auto\" MaxHeight = \"20\" Width = \"Auto\" BorderBrush = \"#FF548300\" BorderThickness = \"2\" Background = \"White\" ><TextBlock Margin = \"5,0,5,0\" VerticalAlignment = \"Stretch\" HorizontalAlignment = \"Stretch\" Name = \"texM\" Text=\"" + tagNameT + "\" FontWeight = \"Normal\" FontSize = \"12\" Foreground = \"Black\" MinHeight = \"16\" MinWidth = \"50\" Height = \"Auto\" MaxHeight = \"16\" Width = \"Auto\" /></Border></Grid>";
                            var valueY = "<Grid Height=\"Auto\" Width=\"Auto\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Path IsHitTestVisible = \"false\" StrokeLineJoin = \"Round\" Fill = \"#FF297000\" Stroke = \"#FF297000\" StrokeThickness = \"2\" HorizontalAlignment = \"Left\" VerticalAlignment = \"Center\" Data = \"M 20,-10 0,0 20,10 20,-10\" Margin = \"0,10,0,0\" ></Path><Path IsHitTestVisible = \"false\" StrokeLineJoin = \"Round\" Fill = \"#FF297000\" Stroke = \"#FF297000\" StrokeThickness = \"2\" HorizontalAlignment = \"Right\" VerticalAlignment = \"Center\" Data = \"M 0,-10 20,0 0,10 0,-10\" Margin = \"0,10,0,0\" ></Path><Border Margin = \"20,0,20,0\" HorizontalAlignment = \"Stretch\" VerticalAlignment = \"Stretch\" IsHitTestVisible = \"False\" Name = \"MultiTagFlag\" MinHeight = \"20\" MinWidth = \"80\" Height = \"Auto\" MaxHeight = \"20\" Width = \"Auto\" BorderBrush = \"#FF548300\" BorderThickness = \"2\" Background = \"White\" ><TextBlock Margin = \"5,0,5,0\" VerticalAlignment = \"Stretch\" HorizontalAlignment = \"Stretch\" Name = \"texM\" Text=\"" + tagNameY + "\" FontWeight = \"Normal\" FontSize = \"12\" Foreground = \"Black\" MinHeight = \"16\" MinWidth = \"50\" Height = \"Auto\" MaxHeight = \"16\" Width = \"Auto\" /></Border></Grid>";

                            designerItem = new XElement("DesignerItem");
                            XElement designerItemY = new XElement("DesignerItem");

                            XElement Name = new XElement("Name", tempMTagT.Name);
                            XElement NameY = new XElement("Name", tempMTagY.Name);
                            comments = new XElement("Comments", "");
                            Left = new XElement("Left", TagX);
                            // T flag 30 px above TagY and Y flag at TagY, the same stacking as the
                            // X/Y pair.
                            Top = new XElement("Top", TagY - 30);
                            TopY = new XElement("Top", TagY);
                            if (block.FunctionNum != 41)
                            {
                                TagY -= 25;
                            }
                            Width = new XElement("Width", 120);
                            Height = new XElement("Height", 30);
                            ID = new XElement("ID", tempMTagT.UniqueID);
                            IDY = new XElement("ID", tempMTagY.UniqueID);
                            zIndex = new XElement("zIndex", 0);
                            IsGroup = new XElement("IsGroup", false);
                            ParentID = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                            itemType = new XElement("itemType", "MultiTagFlag");
                            Content = new XElement("Content", value);
                            XElement ContentY = new XElement("Content", valueY);

                            // Positions of the T group's members, in ascending order.
                            XElement itemIndexes = new XElement("ItemIndexes");
                            foreach (int index in TList)
                            {
                                var itemIndex = new XElement("ItemIndex", index);
                                itemIndexes.Add(itemIndex);
                            }

                            XElement itemIndexesY = new XElement("ItemIndexes");
                            foreach (int index in YList)
                            {
                                var itemIndex = new XElement("ItemIndex", index);
                                itemIndexesY.Add(itemIndex);
                            }

                            XElement dataTags = new XElement("DataTags");
                            List<Guid> dependentConnectionIDs = new List<Guid>();
                            foreach (int inputIndex in TList)
                            {
                                // One hidden connection per T member, named like "5:T" for input
                                // 5, all sharing the current counter value.
                                XElement dependentConnection = HiddenConnection("InputTag", tempMTagT.UniqueID.ToString(), iD.ToString(), inputIndex.ToString() + ":T", "", connectionCounter.ToString());
                                dependentConnectionIDs.Add(new Guid(dependentConnection.Element("ID").Value));
                                Connections.Add(dependentConnection);
                                if (block.Inputs[inputIndex].AutoConvertCreateTag)
                                {
                                    Tag newTag = new Tag(block.Inputs[inputIndex], this);

                                    tagName = GetTagName((uint)block.blockNumber,
                                        block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                        block.Inputs[inputIndex].shortName);

                                    newTag.DisplayName = tagName;
                                    newTag.addressMode = "Manual";
                                    newTag.sourceAddress = block.Inputs[inputIndex].AutoConvertTagAddress.ToString();
                                    newTag.internalType = block.Inputs[inputIndex].InternalType;

                                    if (newTag != null)
                                    {
                                        // Only members marked for a tag are added to the map,
                                        // serialized into DataTags and marked IsTagged.
                                        tempMTagT.ItemToTagList.Add((int)block.Inputs[inputIndex].itemID, newTag);

                                        XElement pccTag = SerializeTagData(newTag, newTag.OffPageable);
                                        dataTags.Add(pccTag);
                                        block.Inputs[inputIndex].IsTagged = 1;
                                    }
                                }
                            }
                            // Visible connection from the T array flag to the block on the fixed
                            // connector name "7:T".
                            XElement connectionT = Connection("InputTag", tempMTagT.UniqueID.ToString(), iD.ToString(), "7:T", "", connectionCounter.ToString());
                            if (dependentConnectionIDs.Count > 0)
                            {
                                XElement dependentConnections = new XElement("DependentConnections");
                                foreach (Guid guid in dependentConnectionIDs)
                                {
                                    XElement connectionID = new XElement("DependentConnection", guid);
                                    dependentConnections.Add(connectionID);
                                }
                                connectionT.Add(dependentConnections);
                            }
                            Connections.Add(connectionT);

                            // T item: ItemIndexes and DataTags first, then the standard children,
                            // then Name.
                            designerItem.Add(itemIndexes);
                            designerItem.Add(dataTags);
                            designerItem.Add(comments);
                            designerItem.Add(Left);
                            designerItem.Add(Top);
                            designerItem.Add(Width);
                            designerItem.Add(Height);
                            designerItem.Add(ID);
                            designerItem.Add(zIndex);
                            designerItem.Add(IsGroup);
                            designerItem.Add(ParentID);
                            designerItem.Add(itemType);
                            designerItem.Add(Content);
                            designerItem.Add(Name);
                            Tags.Add(designerItem);
                            // Moves the counter on once for the T group, so the Y group's
                            // connections use the next number.
                            connectionCounter++;

                            XElement dataTagsY = new XElement("DataTags");
                            // A fresh list so the Y connection's dependents hold only Y members.
                            dependentConnectionIDs = new List<Guid>();
                            foreach (int inputIndex in YList)
                            {
                                XElement dependentConnection = HiddenConnection("InputTag", tempMTagY.UniqueID.ToString(), iD.ToString(), inputIndex.ToString() + ":Y", "", connectionCounter.ToString());
                                Connections.Add(dependentConnection);
                                dependentConnectionIDs.Add(new Guid(dependentConnection.Element("ID").Value));
                                if (block.Inputs[inputIndex].AutoConvertCreateTag)
                                {
                                    Tag newTag = new Tag(block.Inputs[inputIndex], this);

                                    tagName = GetTagName((uint)block.blockNumber,
                                        block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                                        block.Inputs[inputIndex].shortName);

                                    newTag.DisplayName = tagName;
                                    newTag.sourceAddress = block.Inputs[inputIndex].AutoConvertTagAddress.ToString();
                                    newTag.addressMode = "Manual";
                                    newTag.internalType = block.Inputs[inputIndex].InternalType;

                                    if (newTag != null)
                                    {
                                        tempMTagY.ItemToTagList.Add((int)block.Inputs[inputIndex].itemID, newTag);

                                        XElement pccTag = SerializeTagData(newTag, newTag.OffPageable);
                                        dataTagsY.Add(pccTag);
                                        block.Inputs[inputIndex].IsTagged = 1;
                                    }
                                }
                            }
                            // Visible connection from the Y array flag to the block on "8:Y", as
                            // in the FunctionNum 42 path.
                            XElement connectionY = Connection("InputTag", tempMTagY.UniqueID.ToString(), iD.ToString(), "8:Y", "", connectionCounter.ToString());
                            if (dependentConnectionIDs.Count > 0)
                            {
                                XElement dependentConnections = new XElement("DependentConnections");
                                foreach (Guid guid in dependentConnectionIDs)
                                {
                                    XElement connectionID = new XElement("DependentConnection", guid);
                                    dependentConnections.Add(connectionID);
                                }
                                connectionY.Add(dependentConnections);
                            }
                            Connections.Add(connectionY);

                            // The Y item reuses the shared elements already attached to the T
                            // item; Add copies them because they already have a parent.
                            designerItemY.Add(itemIndexesY);
                            designerItemY.Add(dataTagsY);
                            designerItemY.Add(comments);
                            designerItemY.Add(Left);
                            designerItemY.Add(TopY);
                            designerItemY.Add(Width);
                            designerItemY.Add(Height);
                            designerItemY.Add(IDY);
                            designerItemY.Add(zIndex);
                            designerItemY.Add(IsGroup);
                            designerItemY.Add(ParentID);
                            designerItemY.Add(itemType);
                            designerItemY.Add(ContentY);
                            designerItemY.Add(NameY);
                            Tags.Add(designerItemY);
                        }
                        // Counts every FunctionNum 41 block, including those past the limit of
                        // ten.
                        canvasIndex++;
                    }
                }
                else
                {
                    // Blocks of any other function: each input with AutoConvertCreateTag gets its
                    // own DataTagFlag and a connection, stacked upward from TagY.
                    foreach (var input in block.Inputs)
                    {
                        if (input.AutoConvertCreateTag)
                        {
                            Tag newTag = new Tag(input, this);

                            // Name built from the block number, the display name with "(", ")" and
                            // "/" removed, and the input's short name.
                            tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), input.shortName);
                            newTag.DisplayName = tagName;
                            newTag.sourceAddress = input.AutoConvertTagAddress.ToString();
                            newTag.addressMode = "Manual";

                            value = "<Border BorderThickness=\"2,2,2,2\" BorderBrush=\"#FF16C15C\" Background=\"#FFFFFFFF\" Name=\"DataTagFlag\" Width=\"65\" MinWidth=\"65\" Height=\"25\" MinHeight=\"20\" MaxHeight=\"20\" IsHitTestVisible=\"False\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><TextBlock Text=\"" + tagName + "\" FontWeight=\"Normal\" FontSize=\"12\" Foreground=\"#FF000000\" Padding=\"0,0,0,0\" Name=\"TexT\" Width=\"44.11\" MinWidth=\"50\" Height=\"15.96\" MinHeight=\"16\" MaxHeight=\"16\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" /></Border>";
                            designerItem = new XElement("DesignerItem");

                                comments = new XElement("Comments", "");
                                Left = new XElement("Left", TagX);
                                Top = new XElement("Top", TagY);

                                // FunctionNum can be neither 42 nor 41 in this branch, so TagY
                                // always moves up 25 px per flag.
                                if (block.FunctionNum != 42)
                                {
                                    TagY -= 25;
                                }
                                Width = new XElement("Width", 105);
                                Height = new XElement("Height", 25);
                                ID = new XElement("ID", newTag.UniqueID);
                                zIndex = new XElement("zIndex", 0);
                                IsGroup = new XElement("IsGroup", false);
                                ParentID = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                                itemType = new XElement("itemType", "DataTagFlag");
                                Content = new XElement("Content", value);
                            
                            // Tag-to-block connection on the input's name, numbered from the
                            // counter shared with this block's off-page connectors.
                            XElement connection = Connection("InputTag", newTag.UniqueID.ToString(), iD.ToString(), input.Name, "", connectionCounter.ToString());
                            connectionCounter++;
                            Connections.Add(connection);
                            designerItem.Add(comments);
                                designerItem.Add(Left);
                                designerItem.Add(Top);
                                designerItem.Add(Width);
                                designerItem.Add(Height);
                                designerItem.Add(ID);
                                designerItem.Add(zIndex);
                                designerItem.Add(IsGroup);
                                designerItem.Add(ParentID);
                                designerItem.Add(itemType);
                                designerItem.Add(Content);

                            if (newTag != null)
                            {
                                XElement pccTag = SerializeTagData(newTag, newTag.OffPageable);
                                designerItem.Add(pccTag);
                                Tags.Add(designerItem);
                            }
                        }
                    }
                }

                //Place output tags to the right of the block
                var OutputX = CanvasX + BlockWidth + distanceBetweenBlockAndIO;
                // The right column is CanvasX + BlockWidth + 100, using this block's measured
                // width. Example: CanvasX 300 with width 64 gives 464. The stack starts at the
                // block's bottom edge.
                var OutputY = CanvasY;
                // A separate counter that restarts at 1 for each block's outputs, so an output
                // connection number can match an input-side one on the same block.
                var connectionCounter2 = 1;
                foreach (var output in block.Outputs)
                {
                    if (output.AutoConvertCreateTag)
                    {
                        //Create a tag for each block output
                        Tag newTag = new Tag(output, this);

                        // Output flag names follow the same pattern as inputs: block number,
                        // cleaned display name and the output's short name.
                        tagName = GetTagName((uint)block.blockNumber, block.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), output.shortName);
                        newTag.DisplayName = tagName;
                        newTag.sourceAddress = output.AutoConvertTagAddress.ToString();
                        newTag.addressMode = "Manual";

                        value = "<Border BorderThickness=\"2,2,2,2\" BorderBrush=\"#FF16C15C\" Background=\"#FFFFFFFF\" Name=\"DataTagFlag\" Width=\"65\" MinWidth=\"65\" Height=\"25\" MinHeight=\"20\" MaxHeight=\"20\" IsHitTestVisible=\"False\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><TextBlock Text=\"" + tagName + "\" FontWeight=\"Normal\" FontSize=\"12\" Foreground=\"#FF000000\" Padding=\"0,0,0,0\" Name=\"TexT\" Width=\"44.11\" MinWidth=\"50\" Height=\"15.96\" MinHeight=\"16\" MaxHeight=\"16\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\" /></Border>";
                        designerItem = new XElement("DesignerItem");

                            comments = new XElement("Comments", "");
                            Left = new XElement("Left", OutputX);
                            Top = new XElement("Top", OutputY);
                        // Moves up after Top has taken its value, so each later output flag sits
                        // 25 px higher.
                        OutputY -= 25;
                            Width = new XElement("Width", 105);
                            Height = new XElement("Height", 25);
                            ID = new XElement("ID", newTag.UniqueID);
                            zIndex = new XElement("zIndex", 0);
                            IsGroup = new XElement("IsGroup", false);
                            ParentID = new XElement("ParentID", "00000000-0000-0000-0000-000000000000");
                            itemType = new XElement("itemType", "DataTagFlag");
                            Content = new XElement("Content", value);
                        
                        // The order is reversed from the input side: block ID first, tag ID
                        // second, an empty input name and the output's name, so the connection
                        // runs from the block to the tag.
                        XElement connection = Connection("OutputTag", iD.ToString(), newTag.UniqueID.ToString(), "", output.Name, connectionCounter2.ToString());
                        connectionCounter2++;
                        Connections.Add(connection);
                        designerItem.Add(comments);
                            designerItem.Add(Left);
                            designerItem.Add(Top);
                            designerItem.Add(Width);
                            designerItem.Add(Height);
                            designerItem.Add(ID);
                            designerItem.Add(zIndex);
                            designerItem.Add(IsGroup);
                            designerItem.Add(ParentID);
                            designerItem.Add(itemType);
                            designerItem.Add(Content);

                        if (newTag != null)
                        {
                            // Output tags are serialized with true, whatever the tag's own
                            // OffPageable value.
                            XElement pccTag = SerializeTagData(newTag, true);
                            designerItem.Add(pccTag);
                            Tags.Add(designerItem);
                        }
                    }
                }

                // Moves to the next column by the fixed 494 px step.
                CanvasX += CanvasWidth;

                // The row wraps after the fourth column, once X reaches 2276. The next row's top
                // is the lowest bottom plus 75; for example, a tallest bottom of 204 gives a next
                // row top of 279. max is then reset for the new row.
                if (CanvasX > 2000)
                {
                    CanvasX = 300;
                    CanvasHeight = max + SpacingY;
                    max = 0;

                    // Flushes the canvas when the new row's top plus the last block's height would
                    // pass 1500. The current block is already in the lists, so it lands on the
                    // finished canvas and the next block starts at (300, 100) on a new one.
                    if (CanvasHeight + BlockHeight > 1500)
                    {
                        // GenerateCanvas receives the filled lists. New lists are created
                        // afterwards instead of clearing these, so the lists already handed over
                        // stay intact.
                        CADnodeCanvases.Add(GenerateCanvas(canvasNum, Blocks, IOs, Tags, Connections));
                        canvasNum++;
                        Blocks = new List<XElement>();
                        IOs = new List<XElement>();
                        Tags = new List<XElement>();
                        Connections = new List<XElement>();

                        // Layout restarts at the first column and the first row top for the new
                        // canvas. max was already reset at the wrap.
                        CanvasX = 300;
                        CanvasHeight = 100;
                    }
                }
            }                    

            // The last canvas is always added after the loop, even with no blocks, which yields
            // one canvas built from empty lists.
            CADnodeCanvases.Add(GenerateCanvas(canvasNum, Blocks, IOs, Tags, Connections));

            // Holds every canvas produced, in order; the caller gets the whole element.
            return CADnodeCanvases;
        }
        #endregion                    
    }
}
