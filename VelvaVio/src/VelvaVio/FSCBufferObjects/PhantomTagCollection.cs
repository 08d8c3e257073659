/*
 * Keeps, for each of ten nodes, one list of PhantomTag objects per I/O kind: 24 digital inputs, 10
 * relay outputs, 8 analog inputs and 3 analog outputs. Each tag carries an address copied from the
 * source tag whose display name matches its kind and channel. After either constructor has filled
 * the lists, scanForOverrides walks every page of every node in an FSCNodeManager and finds the
 * I/O blocks. For each one it reads the channel number and follows the wiring to a data or alarm
 * tag item, then copies that item's label fields onto the channel's phantom tags through setLabel.
 * buildAllTags calls buildTag on every phantom tag held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel;
using BelviLia;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// All state lives in the four public nested lists. Callers read them, and scanForOverrides
    /// updates their tags in place. After a constructor returns, no reference to sourceTags is
    /// kept, and no reference to the node manager is kept after a scan.
    /// </summary>
    public class PhantomTagCollection
    {
        /// <summary>
        /// Digital-input phantom tags, one inner list per node. The outer index 0 to 9 is the node
        /// number set by the constructor loop and is later indexed with NodeNum. The
        /// single-argument constructor gives 48 entries per node, with channel n at 2n-2 (non-raw)
        /// and 2n-1 (raw). The justRaw constructor gives 24 entries, with channel n at n-1.
        /// </summary>
        public List<List<PhantomTag>> NodedDins = new List<List<PhantomTag>>();
        /// <summary>
        /// Relay-output phantom tags, laid out like NodedDins. The single-argument constructor
        /// gives 20 entries per node, with channel 10 at indices 18 and 19. The justRaw constructor
        /// gives 10.
        /// </summary>
        public List<List<PhantomTag>> NodedRouts = new List<List<PhantomTag>>();
        /// <summary>
        /// Analog-input phantom tags per node: 16 entries in the paired layout, where channel 8
        /// occupies indices 14 and 15, or 8 entries in the justRaw layout.
        /// </summary>
        public List<List<PhantomTag>> NodedAins = new List<List<PhantomTag>>();
        /// <summary>
        /// Analog-output phantom tags per node: 6 entries in the paired layout or 3 in the justRaw
        /// layout. A block channel of 3 therefore writes indices 4 and 5 in the paired layout.
        /// </summary>
        public List<List<PhantomTag>> NodedAouts = new List<List<PhantomTag>>();
        /// <summary>
        /// Channel counts per node for each kind. Only the constructors read them, as inclusive
        /// loop bounds starting at 1, so changing one resizes that kind's list for every node.
        /// </summary>
        private int DInTotal = 24;
        /// <summary>
        /// Every relay channel shares one address, so raising this count needs no further source
        /// tags.
        /// </summary>
        private int ROutTotal = 10;
        /// <summary>
        /// Analog inputs look up one source tag per channel. A channel added by raising this count
        /// keeps an empty address unless an AI tag with that number exists.
        /// </summary>
        private int AInTotal = 8;
        /// <summary>
        /// Analog outputs also look up one source tag per channel, by AO name and number.
        /// </summary>
        private int AOutTotal = 3;
        /// <summary>
        /// Builds the paired layout. For each node 0 to 9 and each channel, a non-raw tag is
        /// followed by a raw tag, both with the same channel, node and address. The address is
        /// found by matching DisplayName against a fixed name for the kind. With duplicates the
        /// last match in sourceTags wins, because the searches never break. With no match the
        /// address stays an empty string. sourceTags is scanned once per channel per node, for
        /// example 10 × 24 scans for the digital inputs alone.
        /// </summary>
        public PhantomTagCollection(List<Tag> sourceTags)
        {
            // The node count of 10 is fixed here and does not depend on the Totals fields. It
            // bounds the NodeNum values that scanForOverrides can index.
            for (int i = 0; i < 10; i++)
            {
                // New lists per node, so no two nodes share a list instance.
                List<PhantomTag> PhantomDin = new List<PhantomTag>();
                List<PhantomTag> PhantomRout = new List<PhantomTag>();
                List<PhantomTag> PhantomAin = new List<PhantomTag>();
                List<PhantomTag> PhantomAout = new List<PhantomTag>();
                // Channels are numbered from 1, so j = 1 becomes the first pair at indices 0 and 1
                // of PhantomDin.
                for (int j = 1; j <= DInTotal; j++)
                {
                    string NodedDINaddress = "";

                    // Channels 1 to 16 take the first bits tag's address and channels 17 to 24 the
                    // second's. For example, j = 16 stays in this branch and j = 17 falls to the
                    // else.
                    if (j <= 16)
                    {
                        //get DIN Bits1_Remote from sourcetags
                        foreach (Tag t in sourceTags)
                        {
                            // There is no break, so if several tags share this display name, the
                            // address of the last one in sourceTags is kept.
                            if (t.DisplayName == "FSC.System.IO.DINBits1_Remote")
                            {
                                // findAddress runs once per match, so with duplicates it runs more
                                // than once per channel.
                                NodedDINaddress = t.findAddress();
                            }
                        }

                    }
                    else
                    {
                        //get Din bits2 from sourcetags
                        foreach (Tag t in sourceTags)
                        {
                            // Same last-match-wins rule for the second bits tag that channels 17
                            // to 24 use.
                            if (t.DisplayName == "FSC.System.IO.DINBits2_Remote")
                            {
                                NodedDINaddress = t.findAddress();
                            }
                        }
                    }
                    // The three flags follow one pattern in both constructors. The first is true
                    // only for the raw copy, the second only for analog kinds and the third only
                    // for input kinds. Here that is non-raw, digital, input.
                    PhantomTag nonRawTag = new PhantomTag(false, false, true, j, i, NodedDINaddress);
                    PhantomDin.Add(nonRawTag);
                    // The raw copy takes the odd index of the pair. scanForOverrides labels both
                    // entries of a pair with the same values, and its LabelSet checks read only
                    // the even, non-raw entry.
                    PhantomTag rawTag = new PhantomTag(true, false, true, j, i, NodedDINaddress);
                    PhantomDin.Add(rawTag);


                }

                // All relay channels of a node resolve to the same DOUTBits tag, so only the
                // channel number passed to PhantomTag differs between them.
                for (int j = 1; j <= ROutTotal; j++)
                {
                    //get Dout Bits from sourcetags
                    string NodedDOUTaddress = "";
                    // This full scan repeats for every channel and gives the same result each
                    // time, since the name does not depend on j.
                    foreach (Tag t in sourceTags)
                    {
                        if (t.DisplayName == "FSC.System.IO.DOUTBits_Remote")
                        {
                            NodedDOUTaddress = t.findAddress();
                        }
                    }
                    // Flags: non-raw, digital, output. The third flag is false for both output
                    // kinds.
                    PhantomTag nonRawTag = new PhantomTag(false, false, false, j, i, NodedDOUTaddress);
                    PhantomRout.Add(nonRawTag);
                    PhantomTag rawTag = new PhantomTag(true, false, false, j, i, NodedDOUTaddress);
                    PhantomRout.Add(rawTag);
                }

                // Analog inputs pick their tag per channel by building the name from j. For
                // example, j = 3 looks for FSC.System.IO.AI3_Remote, and a missing AI3 tag leaves
                // that channel's address empty.
                for(int j=1; j <= AInTotal; j++)
                {
                    string NodedAINaddress = "";
                    foreach(Tag t in sourceTags)
                    {
                        // j.ToString() has no padding, so channel 3 matches AI3 and not AI03.
                        if(t.DisplayName == "FSC.System.IO.AI" + j.ToString() + "_Remote")
                        {
                            NodedAINaddress = t.findAddress();
                        }
                    }
                    // Flags: non-raw, analog, input.
                    PhantomTag nonRawTag = new PhantomTag(false, true, true, j, i, NodedAINaddress);
                    PhantomAin.Add(nonRawTag);
                    PhantomTag rawTag = new PhantomTag(true, true, true, j, i, NodedAINaddress);
                    PhantomAin.Add(rawTag);

                }
                // Analog outputs use the same per-channel pattern with AO names. For example, j =
                // 2 looks for FSC.System.IO.AO2_Remote.
                for (int j = 1; j <= AOutTotal; j++)
                {
                    string NodedAOUTaddress = "";
                    foreach (Tag t in sourceTags)
                    {
                        if (t.DisplayName == "FSC.System.IO.AO" + j.ToString() + "_Remote")
                        {
                            NodedAOUTaddress = t.findAddress();
                        }
                    }
                    // Flags: non-raw, analog, output.
                    PhantomTag nonRawTag = new PhantomTag(false, true, false, j, i, NodedAOUTaddress);
                    PhantomAout.Add(nonRawTag);
                    PhantomTag rawTag = new PhantomTag(true, true, false, j, i, NodedAOUTaddress);
                    PhantomAout.Add(rawTag);
                }

                // Appending in node order keeps each outer list index equal to i, which
                // scanForOverrides relies on when it indexes by NodeNum.
                NodedDins.Add(PhantomDin);
                NodedRouts.Add(PhantomRout);
                NodedAins.Add(PhantomAin);
                NodedAouts.Add(PhantomAout);

            }
        }

        /// <summary>
        /// Builds the same four per-node lists but adds only the raw tag for each channel, so each
        /// inner list is half the size and channel n sits at index n-1. The justRaw value is never
        /// read; calling this overload is what selects the layout. Address lookup matches the
        /// single-argument constructor exactly, including last-match-wins and the empty default.
        /// </summary>
        public PhantomTagCollection(List<Tag> sourceTags, bool justRaw)
        {
            // Ten nodes, as in the other constructor, so the outer lists have the same shape
            // either way.
            for (int i = 0; i < 10; i++)
            {
                List<PhantomTag> PhantomDin = new List<PhantomTag>();
                List<PhantomTag> PhantomRout = new List<PhantomTag>();
                List<PhantomTag> PhantomAin = new List<PhantomTag>();
                List<PhantomTag> PhantomAout = new List<PhantomTag>();
                for (int j = 1; j <= DInTotal; j++)
                {
                    string NodedDINaddress = "";

                    // Same split as the paired constructor: channels 1 to 16 use the first bits
                    // tag and 17 to 24 the second.
                    if (j <= 16)
                    {
                        //get DIN Bits1_Remote from sourcetags
                        foreach (Tag t in sourceTags)
                        {
                            if (t.DisplayName == "FSC.System.IO.DINBits1_Remote")
                            {
                                NodedDINaddress = t.findAddress();
                            }
                        }

                    }
                    else
                    {
                        //get Din bits2 from sourcetags
                        foreach (Tag t in sourceTags)
                        {
                            if (t.DisplayName == "FSC.System.IO.DINBits2_Remote")
                            {
                                NodedDINaddress = t.findAddress();
                            }
                        }
                    }
                    // Only the raw tag is added, so channel j lands at index j-1. For example,
                    // channel 5 is at index 4 here, whereas the paired layout puts it at indices 8
                    // and 9.
                    PhantomTag rawTag = new PhantomTag(true, false, true, j, i, NodedDINaddress);
                    PhantomDin.Add(rawTag);


                }

                // All ten relay channels again share the DOUTBits address.
                for (int j = 1; j <= ROutTotal; j++)
                {
                    //get Dout Bits from sourcetags
                    string NodedDOUTaddress = "";
                    foreach (Tag t in sourceTags)
                    {
                        if (t.DisplayName == "FSC.System.IO.DOUTBits_Remote")
                        {
                            NodedDOUTaddress = t.findAddress();
                        }
                    }
                    // Raw, digital, output, giving ten entries per node.
                    PhantomTag rawTag = new PhantomTag(true, false, false, j, i, NodedDOUTaddress);
                    PhantomRout.Add(rawTag);
                }

                // Per-channel AI name lookup, the same as in the paired constructor.
                for (int j = 1; j <= AInTotal; j++)
                {
                    string NodedAINaddress = "";
                    foreach (Tag t in sourceTags)
                    {
                        if (t.DisplayName == "FSC.System.IO.AI" + j.ToString() + "_Remote")
                        {
                            NodedAINaddress = t.findAddress();
                        }
                    }
                    // Raw, analog, input.
                    PhantomTag rawTag = new PhantomTag(true, true, true, j, i, NodedAINaddress);
                    PhantomAin.Add(rawTag);

                }
                // Per-channel AO name lookup, three channels.
                for (int j = 1; j <= AOutTotal; j++)
                {
                    string NodedAOUTaddress = "";
                    foreach (Tag t in sourceTags)
                    {
                        if (t.DisplayName == "FSC.System.IO.AO" + j.ToString() + "_Remote")
                        {
                            NodedAOUTaddress = t.findAddress();
                        }
                    }
                    // Raw, analog, output.
                    PhantomTag rawTag = new PhantomTag(true, true, false, j, i, NodedAOUTaddress);
                    PhantomAout.Add(rawTag);
                }

                // The outer index again equals node number i.
                NodedDins.Add(PhantomDin);
                NodedRouts.Add(PhantomRout);
                NodedAins.Add(PhantomAin);
                NodedAouts.Add(PhantomAout);
            }
        }
        /// <summary>
        /// Copies label data from the designer's tag items onto the phantom tags of the channels
        /// that I/O blocks use. For every page canvas it converts each Block item to a VisualBlock
        /// and reads the channel number of DIN, DOUT, AIN and AOUT blocks. It then follows the
        /// block's value output forward with recursiveTagCheck to a DataTagFlag or AlarmTagFlag
        /// item and calls setLabel on both entries of that channel's pair. For DOUT and AOUT blocks
        /// whose pair still has LabelSet false, it also searches backwards from the command input.
        /// </summary>
        public void scanForOverrides(FSCNodeManager Nodes)
        {
            // The node keys are used only to reach the pages. The list index comes from each
            // canvas's own Node value, not from i.
            foreach (int i in Nodes.Nodes.Keys)
            {
                foreach (int j in Nodes.Nodes[i].NodePages.Keys)
                {
                    // Reassigned for each block before use. The DOUT and AOUT fallback passes rely
                    // on it still holding that same block's connectors from the forward pass.
                    List<Connector> conns = new List<Connector>();

                    DesignerCanvas nodeCan = Nodes.Nodes[i].NodePages[j];
                    // NodeNum indexes outer lists that hold exactly ten entries, so it must be
                    // between 0 and 9 or the list access throws ArgumentOutOfRangeException.
                    int NodeNum = nodeCan.canVMod.Node;

                    // OfType skips any canvas child that is not a DesignerItem.
                    foreach (DesignerItem di in nodeCan.Children.OfType<DesignerItem>())
                    {
                        // Only Block items are converted. Tag items, adjoiner dots and off-page
                        // connectors are reached through the wiring instead.
                        if (di.itemType == "Block")
                        {
                            // The four qName tests below are separate ifs, but a block can match
                            // at most one because qName holds a single value.
                            VisualBlock vb = nodeCan.canVMod.BlockVMtoVisualBlockConverter(di, GlobalVariables.LoadedItemDef);

                            // Digital-input blocks: the forward pass only, writing to NodedDins.
                            if(vb.qName == "blckDIN")
                            {
                                // phantomNum stays 0 if the block has no bInChannelDI input. Then
                                // 2*0-2 = -2 and every write below is skipped. If several inputs
                                // share the name, the last one wins.
                                int phantomNum = 0;
                                foreach (Input i1 in vb.Inputs)
                                {
                                    if (i1.Name == "bInChannelDI")
                                    {
                                        // Convert.ToInt16 on a null value gives 0, which skips the
                                        // writes. A non-numeric string throws FormatException. The
                                        // short result widens to int.
                                        phantomNum = Convert.ToInt16(i1.Value);
                                    }
                                }

                                // A new list per block, which GetConnectors fills with this
                                // block's connectors.
                                conns = new List<Connector>();
                                nodeCan.GetConnectors(di, conns);

                                foreach (Connector con in conns)
                                {
                                    // A connector can hold several connections, and each one is
                                    // tested.
                                    foreach (Connection conn in con.conVMod.ConnectionsLt)
                                    {
                                        // Only connections leaving this block from its
                                        // bOutDBDCurrValue output are followed. Incoming wires and
                                        // other outputs are ignored.
                                        if (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == di && conn.connVMod.OutputNameTxT == "bOutDBDCurrValue")
                                        {
                                            // Follows the wire forward through at most eleven
                                            // nested adjoiner dots and returns the connection
                                            // ending on a tag item, or null.
                                            Connection tag = recursiveTagCheck(conn, 10);

                                            if (tag != null)
                                            {
                                                // Data tags supply description, label, on and off
                                                // states and scaling. Alarm tags supply description
                                                // or label and on and off states, with a fixed
                                                // scaling text.
                                                if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null)
                                                {
                                                    // Data tag: both entries of the pair receive the
                                                    // same label.
                                                    if(tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                    {
                                                        // Guards against a missing or zero channel. Channel
                                                        // 1 gives indices 0 and 1, channel 24 gives 46 and
                                                        // 47, and channel 0 gives -2 and is skipped. Only
                                                        // the lower bound is tested, so a channel above 24
                                                        // throws ArgumentOutOfRangeException here.
                                                        if (2 * phantomNum - 2 >= 0)
                                                        {
                                                            // Digital argument order: description, label, four
                                                            // empty fields, on state, off state, three empty
                                                            // fields, scaling. Analog blocks fill those four
                                                            // empty fields with data and display ranges, and the
                                                            // last three with digit counts and units.
                                                            NodedDins[NodeNum][2 * phantomNum - 2].setLabel(
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataDescription,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataLabel,
                                                            "", "", "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OnState,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OffState,
                                                            "", "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.scaling
                                                            );

                                                            // The odd, raw entry gets identical values, so both
                                                            // copies of the channel carry the same label.
                                                            NodedDins[NodeNum][2 * phantomNum - 1].setLabel(
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataDescription,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataLabel,
                                                            "", "", "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OnState,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OffState,
                                                            "", "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.scaling
                                                            );
                                                        }
                                                    }
                                                    // A separate if rather than else. itemType has one
                                                    // value, so at most one of the two branches runs for
                                                    // a given tag.
                                                    if(tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                    {
                                                        // With a non-empty alarm description, the
                                                        // description fills both the first and second
                                                        // fields. Otherwise the second field takes dataLabel
                                                        // and the first gets the null or empty description
                                                        // unchanged.
                                                        if(tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription != null && tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription != "")
                                                        {
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                // Alarm labels always pass the fixed scaling text
                                                                // "Scale to Integer" and leave every range and unit
                                                                // field empty.
                                                                NodedDins[NodeNum][2 * phantomNum - 2].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                // Same values on the raw entry of the pair.
                                                                NodedDins[NodeNum][2 * phantomNum - 1].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // The description is null or empty here, so
                                                            // dataLabel supplies the second field instead.
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedDins[NodeNum][2 * phantomNum - 2].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataLabel,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                // The raw entry mirrors the even entry once more.
                                                                NodedDins[NodeNum][2 * phantomNum - 1].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataLabel,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Relay-output blocks follow the same output name as DIN blocks,
                            // bOutDBDCurrValue, but write NodedRouts. Channel n is at 2n-2 and
                            // 2n-1, for example channel 10 at 18 and 19, and a channel above 10
                            // throws on the access.
                            if (vb.qName == "blckDOUT")
                            {
                                // Read from bInChannelDO. It is 0 when absent, which skips both
                                // the forward writes and the fallback, since both guards test 2n-2
                                // >= 0.
                                int phantomNum = 0;
                                foreach (Input i1 in vb.Inputs)
                                {
                                    if (i1.Name == "bInChannelDO")
                                    {
                                        phantomNum = Convert.ToInt16(i1.Value);
                                    }
                                }

                                // These connectors are used twice: by the forward pass just below
                                // and, if needed, by the backward fallback after it.
                                conns = new List<Connector>();
                                nodeCan.GetConnectors(di, conns);

                                foreach (Connector con in conns)
                                {
                                    foreach (Connection conn in con.conVMod.ConnectionsLt)
                                    {
                                        // Outgoing wires from this block's value output only, as
                                        // for DIN.
                                        if (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == di && conn.connVMod.OutputNameTxT == "bOutDBDCurrValue")
                                        {
                                            // Same forward search with depth 10 as the other block
                                            // kinds.
                                            Connection tag = recursiveTagCheck(conn, 10);
                                            if (tag != null)
                                            {
                                                if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null)
                                                {
                                                    if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                    {
                                                        if (2 * phantomNum - 2 >= 0)
                                                        {
                                                            // Same digital argument order as DIN: on and off
                                                            // states in positions 7 and 8, with ranges, digits
                                                            // and units empty.
                                                            NodedRouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataDescription,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataLabel,
                                                            "", "", "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OnState,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OffState,
                                                            "", "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.scaling
                                                            );

                                                            NodedRouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataDescription,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataLabel,
                                                            "", "", "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OnState,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.OffState,
                                                            "", "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.scaling
                                                            );
                                                        }
                                                        
                                                    }

                                                    // Alarm-tag forward match for a relay output, using
                                                    // the same description-or-label choice as DIN.
                                                    if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                    {
                                                        // A non-empty description is used for both the
                                                        // description and label fields.
                                                        if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription != null && tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription != "")
                                                        {
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedRouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedRouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Empty or null description: dataLabel fills the
                                                            // second field.
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedRouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataLabel,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedRouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataLabel,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Fallback when no forward write happened. The first clause
                                // short-circuits, so a channel of 0 never reaches index -2. Only
                                // the even entry's LabelSet is read, and both entries are written
                                // together, so it stands for the whole pair.
                                if(2 * phantomNum - 2 >= 0 && NodedRouts[NodeNum][2 * phantomNum - 2].LabelSet == false)
                                {
                                    // Reuses the connectors collected for this block in the
                                    // forward pass.
                                    foreach (Connector con in conns)
                                    {
                                        foreach (Connection conn in con.conVMod.ConnectionsLt)
                                        {
                                            // Here the block is the sink. Only connections
                                            // arriving at its bInOutCommand input are walked
                                            // backwards.
                                            if (conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI == di && conn.connVMod.InputNameTxT == "bInOutCommand")
                                            {
                                                // Data tags take priority: the alarm search runs
                                                // only when the data-tag search returns null.
                                                DesignerItem DI = null;
                                                DI = recursiveBackwardDataTagSearch(conn);
                                                if (DI == null)
                                                {
                                                    DI = recursiveBackwardAlarmTagSearch(conn);
                                                }

                                                // DI is null when neither backward search reached a
                                                // tag, for example when the command comes from
                                                // another block. The pair is then left as it was.
                                                if (DI != null)
                                                {
                                                    // Digital argument order again, with the same fields
                                                    // as the forward DataTagFlag case but read from the
                                                    // item found upstream.
                                                    if (DI.itemType == "DataTagFlag")
                                                    {
                                                        // Always true once the outer fallback guard has
                                                        // passed, since phantomNum has not changed.
                                                        if (2 * phantomNum - 2 >= 0)
                                                        {
                                                            NodedRouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                            DI.dt.dataDescription,
                                                            DI.dt.dataLabel,
                                                            "", "", "", "",
                                                            DI.dt.OnState,
                                                            DI.dt.OffState,
                                                            "", "", "",
                                                            DI.dt.scaling
                                                            );

                                                            NodedRouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                            DI.dt.dataDescription,
                                                            DI.dt.dataLabel,
                                                            "", "", "", "",
                                                            DI.dt.OnState,
                                                            DI.dt.OffState,
                                                            "", "", "",
                                                            DI.dt.scaling
                                                            );
                                                        }
                                                    }

                                                    // The data search returns only DataTagFlag items and
                                                    // the alarm search only AlarmTagFlag items, so at
                                                    // most one of these two ifs matches a non-null DI.
                                                    if (DI.itemType == "AlarmTagFlag")
                                                    {
                                                        // Same description-or-label choice as in the forward
                                                        // alarm case.
                                                        if (DI.at.dataDescription != null && DI.at.dataDescription != "")
                                                        {
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedRouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                                DI.at.dataDescription,
                                                                DI.at.dataDescription,
                                                                "", "", "", "",
                                                                DI.at.onState,
                                                                DI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedRouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                                DI.at.dataDescription,
                                                                DI.at.dataDescription,
                                                                "", "", "", "",
                                                                DI.at.onState,
                                                                DI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Null or empty description: the second field falls
                                                            // back to dataLabel.
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedRouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                                DI.at.dataDescription,
                                                                DI.at.dataLabel,
                                                                "", "", "", "",
                                                                DI.at.onState,
                                                                DI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedRouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                                DI.at.dataDescription,
                                                                DI.at.dataLabel,
                                                                "", "", "", "",
                                                                DI.at.onState,
                                                                DI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                                
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Analog-input blocks follow bOutCurrValue, not bOutDBDCurrValue, and
                            // write NodedAins. Channel 8 maps to indices 14 and 15. Analog inputs
                            // get no backward fallback.
                            if(vb.qName == "blckAIN")
                            {
                                // Read from bInChannelAI. It is 0 when absent, so nothing is
                                // written.
                                int phantomNum = 0;
                                foreach (Input i1 in vb.Inputs)
                                {
                                    if (i1.Name == "bInChannelAI")
                                    {
                                        phantomNum = Convert.ToInt16(i1.Value);
                                    }
                                }

                                // Connectors of this block only, collected fresh.
                                conns = new List<Connector>();
                                nodeCan.GetConnectors(di, conns);

                                foreach (Connector con in conns)
                                {
                                    foreach (Connection conn in con.conVMod.ConnectionsLt)
                                    {
                                        // Outgoing wires from this block's bOutCurrValue output
                                        // only.
                                        if (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == di && conn.connVMod.OutputNameTxT == "bOutCurrValue")
                                        {
                                            // Forward search through adjoiner dots, depth 10.
                                            Connection tag = recursiveTagCheck(conn, 10);
                                            if (tag != null)
                                            {
                                                if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null)
                                                {
                                                    if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                    {
                                                        if (2 * phantomNum - 2 >= 0)
                                                        {
                                                            // Analog argument order: description, label,
                                                            // dataFrom, dataTo, displayFrom, displayTo, two
                                                            // empty state fields, digits before and after the
                                                            // decimal point, units, scaling. Positions 7 and 8
                                                            // hold on and off states only for digital and alarm
                                                            // labels.
                                                            NodedAins[NodeNum][2 * phantomNum - 2].setLabel(
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataDescription,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataLabel,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataFrom,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataTo,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.displayFrom,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.displayTo,
                                                            "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.digitsbeforeDP,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.digitsafterDP,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.Units,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.scaling
                                                            );

                                                            // The raw entry receives the same range and unit
                                                            // fields.
                                                            NodedAins[NodeNum][2 * phantomNum - 1].setLabel(
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataDescription,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataLabel,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataFrom,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataTo,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.displayFrom,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.displayTo,
                                                            "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.digitsbeforeDP,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.digitsafterDP,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.Units,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.scaling
                                                            );
                                                        }
                                                    }

                                                    // An alarm tag wired to an analog block still uses
                                                    // the digital-style order: on and off states, no
                                                    // ranges or units, and the fixed "Scale to Integer".
                                                    if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                    {
                                                        // A non-empty description doubles as the label
                                                        // field.
                                                        if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription != null && tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription != "")
                                                        {
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedAins[NodeNum][2 * phantomNum - 2].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedAins[NodeNum][2 * phantomNum - 1].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                               
                                                        }
                                                        else
                                                        {
                                                            // Null or empty description: dataLabel supplies the
                                                            // second field.
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedAins[NodeNum][2 * phantomNum - 2].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataLabel,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedAins[NodeNum][2 * phantomNum - 1].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataLabel,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Analog-output blocks get a forward pass on bOutCurrValue into
                            // NodedAouts, then a backward fallback on bInOutputCommandA like the
                            // relay-output one. Channel 3 maps to indices 4 and 5, and a channel
                            // above 3 throws on the list access.
                            if(vb.qName == "blckAOUT")
                            {
                                // Read from bInChannelAO. It is 0 when absent, which skips both
                                // passes.
                                int phantomNum = 0;
                                foreach (Input i1 in vb.Inputs)
                                {
                                    if (i1.Name == "bInChannelAO")
                                    {
                                        phantomNum = Convert.ToInt16(i1.Value);
                                    }
                                }

                                // Filled once and shared by the forward pass and the fallback
                                // below.
                                conns = new List<Connector>();
                                nodeCan.GetConnectors(di, conns);

                                foreach (Connector con in conns)
                                {
                                    foreach (Connection conn in con.conVMod.ConnectionsLt)
                                    {
                                        // Outgoing wires from bOutCurrValue, the same output name
                                        // the AIN branch uses.
                                        if (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == di && conn.connVMod.OutputNameTxT == "bOutCurrValue")
                                        {
                                            Connection tag = recursiveTagCheck(conn, 10);
                                            if (tag != null)
                                            {
                                                if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null)
                                                {
                                                    if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                    {
                                                        if (2 * phantomNum - 2 >= 0)
                                                        {
                                                            // A forward data-tag hit passes the full analog
                                                            // order, including ranges, digit counts and units.
                                                            NodedAouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataDescription,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataLabel,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataFrom,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataTo,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.displayFrom,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.displayTo,
                                                            "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.digitsbeforeDP,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.digitsafterDP,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.Units,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.scaling
                                                            );

                                                            NodedAouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataDescription,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataLabel,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataFrom,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.dataTo,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.displayFrom,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.displayTo,
                                                            "", "",
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.digitsbeforeDP,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.digitsafterDP,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.Units,
                                                            tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.scaling
                                                            );
                                                        }
                                                        
                                                    }

                                                    // A forward alarm-tag hit on an analog output uses
                                                    // the digital-style order with "Scale to Integer".
                                                    if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                    {
                                                        // The description fills both fields when it is
                                                        // non-empty.
                                                        if (tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription != null && tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription != "")
                                                        {
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedAouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedAouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Null or empty description: dataLabel fills the
                                                            // second field.
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedAouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataLabel,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedAouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataDescription,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.dataLabel,
                                                                "", "", "", "",
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.onState,
                                                                tag.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                               
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Runs only when the pair's even entry still has LabelSet false.
                                // The first clause short-circuits, so channel 0 never indexes -2.
                                if (2 * phantomNum - 2 >= 0 && NodedAouts[NodeNum][2 * phantomNum - 2].LabelSet == false)
                                {
                                    // Reuses this block's connectors from the forward pass.
                                    foreach (Connector con in conns)
                                    {
                                        foreach (Connection conn in con.conVMod.ConnectionsLt)
                                        {
                                            // The command input name here is bInOutputCommandA,
                                            // not the bInOutCommand used by relay outputs.
                                            if (conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI == di && conn.connVMod.InputNameTxT == "bInOutputCommandA")
                                            {
                                                DesignerItem DI = null;
                                                // Data tags are tried first, and the alarm search
                                                // runs only when this returns null.
                                                DI = recursiveBackwardDataTagSearch(conn);
                                                if (DI == null)
                                                {
                                                    DI = recursiveBackwardAlarmTagSearch(conn);
                                                }

                                                // A null DI means neither backward search reached a
                                                // tag, and the pair stays as it was.
                                                if (DI != null)
                                                {
                                                    if (DI.itemType == "DataTagFlag")
                                                    {
                                                        if (2 * phantomNum - 2 >= 0)
                                                        {
                                                            // A backward data-tag hit on an analog output passes
                                                            // the full analog order with ranges, digits and
                                                            // units, unlike the relay-output fallback, which
                                                            // passes the digital order.
                                                            NodedAouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                            DI.dt.dataDescription,
                                                            DI.dt.dataLabel,
                                                            DI.dt.dataFrom,
                                                            DI.dt.dataTo,
                                                            DI.dt.displayFrom,
                                                            DI.dt.displayTo,
                                                            "", "",
                                                            DI.dt.digitsbeforeDP,
                                                            DI.dt.digitsafterDP,
                                                            DI.dt.Units,
                                                            DI.dt.scaling
                                                            );

                                                            NodedAouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                            DI.dt.dataDescription,
                                                            DI.dt.dataLabel,
                                                            DI.dt.dataFrom,
                                                            DI.dt.dataTo,
                                                            DI.dt.displayFrom,
                                                            DI.dt.displayTo,
                                                            "", "",
                                                            DI.dt.digitsbeforeDP,
                                                            DI.dt.digitsafterDP,
                                                            DI.dt.Units,
                                                            DI.dt.scaling
                                                            );
                                                        }
                                                            
                                                    }

                                                    // Alarm fallback for analog outputs: on and off
                                                    // states with the fixed scaling text, and no ranges.
                                                    if (DI.itemType == "AlarmTagFlag")
                                                    {
                                                        // Same non-empty-description test as every other
                                                        // alarm case.
                                                        if (DI.at.dataDescription != null && DI.at.dataDescription != "")
                                                        {
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedAouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                                DI.at.dataDescription,
                                                                DI.at.dataDescription,
                                                                "", "", "", "",
                                                                DI.at.onState,
                                                                DI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedAouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                                DI.at.dataDescription,
                                                                DI.at.dataDescription,
                                                                "", "", "", "",
                                                                DI.at.onState,
                                                                DI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
                                                            }
                                                               
                                                        }
                                                        else
                                                        {
                                                            // Null or empty description: dataLabel fills the
                                                            // second field.
                                                            if (2 * phantomNum - 2 >= 0)
                                                            {
                                                                NodedAouts[NodeNum][2 * phantomNum - 2].setLabel(
                                                                DI.at.dataDescription,
                                                                DI.at.dataLabel,
                                                                "", "", "", "",
                                                                DI.at.onState,
                                                                DI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );

                                                                NodedAouts[NodeNum][2 * phantomNum - 1].setLabel(
                                                                DI.at.dataDescription,
                                                                DI.at.dataLabel,
                                                                "", "", "", "",
                                                                DI.at.onState,
                                                                DI.at.offState,
                                                                "", "", "",
                                                                "Scale to Integer"
                                                                );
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
        }

        /// <summary>
        /// Calls buildTag on every phantom tag in a fixed order: digital inputs, relay outputs,
        /// analog inputs, then analog outputs. Within each kind it goes from node 0 to 9 and then
        /// in list order, so each non-raw tag comes before its raw copy in the paired layout.
        /// </summary>
        public void buildAllTags(FSCNodeManager Nodes)
        {
            // Outer lists are walked in node order, which is the order the constructors appended
            // them.
            foreach (List<PhantomTag> nodeTags in NodedDins)
            {
                foreach (PhantomTag pt in nodeTags)
                {
                    pt.buildTag();
                }
            }

            foreach (List<PhantomTag> nodeTags in NodedRouts)
            {
                foreach (PhantomTag pt in nodeTags)
                {
                    pt.buildTag();
                }
            }

            foreach (List<PhantomTag> nodeTags in NodedAins)
            {
                foreach (PhantomTag pt in nodeTags)
                {
                    pt.buildTag();
                }
            }

            foreach (List<PhantomTag> nodeTags in NodedAouts)
            {
                foreach (PhantomTag pt in nodeTags)
                {
                    pt.buildTag();
                }
            }
        }

        /// <summary>
        /// Walks a connection backwards to the DataTagFlag item feeding it. When the source
        /// connector has no parent item, it continues from that connector's branchConnectionSource
        /// and repeats, with no depth limit. A DataTagFlag source is returned. An OffPageConnector
        /// is resolved one step through offscreenBlock.Source, and the item there is returned only
        /// if it is a DataTagFlag. Any other source gives null, so a tag that sits behind another
        /// block is not found.
        /// </summary>
        DesignerItem recursiveBackwardDataTagSearch(Connection conn)
        {
            Connection input = conn;
            DesignerItem ultimateSource = null;
            // A source connector with no parent item is passed over by restarting the search from
            // its branchConnectionSource connection.
            if (input.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
            {
                input = input.connVMod.SourceCt.conVMod.branchConnectionSource;
                ultimateSource = recursiveBackwardDataTagSearch(input);
            }

            else if (input.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
            {
                ultimateSource = input.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
            }
            else
            {
                // The off-page hop is a single step. If the linked source is anything but a
                // DataTagFlag, for example another connector or a block, null is returned without
                // searching further.
                if (input.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                {
                    DesignerItem other = input.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.Source;
                    if (other != null)
                    {
                        if (other.itemType == "DataTagFlag")
                        {
                            ultimateSource = other;
                        }
                    }
                }
            }
            // A null result means no data tag was reached, and scanForOverrides then tries
            // recursiveBackwardAlarmTagSearch on the same connection.
            return ultimateSource;
        }

        /// <summary>
        /// Mirror of recursiveBackwardDataTagSearch that accepts only AlarmTagFlag items. It uses
        /// the same unbounded branch-following and the same single off-page hop.
        /// </summary>
        DesignerItem recursiveBackwardAlarmTagSearch(Connection conn)
        {
            Connection input = conn;
            DesignerItem ultimateSource = null;
            // A missing parent item again sends the search on to branchConnectionSource.
            if (input.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
            {
                input = input.connVMod.SourceCt.conVMod.branchConnectionSource;
                ultimateSource = recursiveBackwardAlarmTagSearch(input);
            }

            else if (input.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
            {
                ultimateSource = input.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
            }
            else
            {
                // One off-page step only, and the item there must itself be an AlarmTagFlag.
                if (input.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                {
                    DesignerItem other = input.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.Source;
                    if (other != null)
                    {
                        if (other.itemType == "AlarmTagFlag")
                        {
                            ultimateSource = other;
                        }
                    }
                }
            }
            // Null when the chain ends on anything other than an alarm tag.
            return ultimateSource;
        }

        /// <summary>
        /// Follows a connection forward to the connection that ends on a tag item. If the sink item
        /// is a DataTagFlag or AlarmTagFlag, toCheck itself is returned. For an AdjoinerDot, the
        /// dot's connections are searched in four passes, each returning its first hit: an
        /// IO-prefixed data tag, any data tag, any alarm tag, then other dots while depth is above
        /// 0. With depth 10, the dot reached at depth 0 has its tags checked but does not recurse,
        /// so at most eleven dots are examined.
        /// </summary>
        Connection recursiveTagCheck(Connection toCheck, int depth)
        {
            Connection returnable = null;
            // A null sink item skips every branch and returns null.
            if (toCheck.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null)
            {
                if (toCheck.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType != "DataTagFlag" && toCheck.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType != "AlarmTagFlag")
                {
                    // Sinks that are neither tags nor dots, such as another block, end the search
                    // with null.
                    if (toCheck.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                    {


                        List<Connector> allConns = new List<Connector>();
                        // The explicit cast throws InvalidCastException if the dot's parent is of
                        // another type. A null parent casts to null, which leaves allConns empty
                        // and makes the search return null.
                        DesignerCanvas dc = (DesignerCanvas)toCheck.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Parent;
                        if (dc != null)
                        {
                            dc.GetConnectors(toCheck.connVMod.SinkCt.conVMod.ParentDesignerItemDI, allConns);
                        }



                        // First pass: a data tag whose DisplayName starts with "IO" beats any
                        // other data tag on the same dot. Substring(0, 2) throws
                        // ArgumentOutOfRangeException for a display name shorter than two
                        // characters.
                        foreach (Connector con in allConns)
                        {
                            foreach (Connection conn in con.conVMod.ConnectionsLt)
                            {
                                if (conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag" && conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.DisplayName.Substring(0, 2) == "IO")
                                {
                                    returnable = conn;
                                    return returnable;
                                }
                            }
                        }

                        // Second pass: any data tag, taken in connector order and then connection
                        // order.
                        foreach (Connector con in allConns)
                        {
                            foreach (Connection conn in con.conVMod.ConnectionsLt)
                            {
                                if (conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                {
                                    returnable = conn;
                                    return returnable;
                                }
                            }
                        }

                        // Third pass: an alarm tag is chosen only when no data tag is wired to
                        // this dot.
                        foreach (Connector con in allConns)
                        {
                            foreach (Connection conn in con.conVMod.ConnectionsLt)
                            {
                                if (conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                {
                                    returnable = conn;
                                    return returnable;
                                }
                            }
                        }

                        // Last pass recurses into neighbouring dots depth-first, and the first
                        // non-null result wins. A tag two dots away along an earlier connection
                        // therefore beats one a single dot away along a later connection. conn !=
                        // toCheck stops the search from re-entering this same dot through the wire
                        // it arrived on.
                        foreach (Connector con in allConns)
                        {
                            foreach (Connection conn in con.conVMod.ConnectionsLt)
                            {
                                if (conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot" && conn != toCheck && depth > 0)
                                {
                                    // Each level lowers depth by one, which bounds the recursion
                                    // even if dots are wired in a loop.
                                    Connection found = recursiveTagCheck(conn, depth - 1);
                                    if (found != null)
                                    {
                                        return found;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The sink is already a tag item, so the connection itself is the answer.
                    // Callers read that item through its SinkCt.
                    returnable = toCheck;
                }
            }
            // Null when no tag was found within the depth limit or the sink was some other kind of
            // item.
            return returnable;
        }
    }
}
