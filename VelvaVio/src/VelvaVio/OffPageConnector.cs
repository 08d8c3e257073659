/*
 * Links same-named off-page items across design canvases: each OffPageConnector groups the
 * DesignerItems sharing one name, and OffPageConnectorList keeps those groups plus a list of their
 * names. resolveOffpages searches every canvas for the one wire feeding the group, follows
 * AdjoinerDot junctions back to the driving block, and writes that output onto each wire leaving
 * the group's connector items. ResolveOffpageConnections turns its status codes into checker
 * errors. colorOffpages repeats the source search to set border brushes. Both write the shared
 * Source, SourceBlock and SourceOut fields, so whichever ran last decides their values.
 */
using System;
using VelvaVio.View.DesignerCanvas;
using VelvaVio;
using System.Collections.Generic;
using DraveZa_Library;
using System.Windows.Media;
using System.Windows.Controls;

namespace VelvaVio
{
    /// <summary>
    /// One instance per name group; each item in theseOffpages points back to it through
    /// offscreenBlock, which the constructor and addItem set and removeItem relies on.
    /// </summary>
    public class OffPageConnector
    {
        public string Name { get; set; }
        /// <summary>
        /// The group member whose inbound wire was taken as the feed, or null when none was found;
        /// removeItem clears it when that member leaves the group.
        /// </summary>
        public DesignerItem Source;
        /// <summary>
        /// The block at the far end of the feed after walking back past AdjoinerDot junctions; null
        /// when the walk ends at a dot with no branch source or uses up its hop limit.
        /// </summary>
        public DesignerItem SourceBlock;
        /// <summary>
        /// The output taken from the feeding wire, or from the last branch wire walked;
        /// resolveOffpages copies it onto outbound wires, and only a non-null value starts that
        /// copy.
        /// </summary>
        public BlockItem SourceOut;
        /// <summary>
        /// Border brush kept in step with the item's visible border by colorOffpages. The
        /// initializer can use converter because the static field is set up before any instance is
        /// built.
        /// </summary>
        public Brush defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
        public DesignerItem thisItem;

        /// <summary>
        /// Members of the group, possibly on different canvases; ResolveOffpageConnections reports
        /// errors against element 0, so a group checked there needs at least one member.
        /// </summary>
        public List<DesignerItem> theseOffpages = new List<DesignerItem>();

        /// <summary>
        /// One converter shared by all instances for turning the ARGB strings below into brushes.
        /// </summary>
        public static BrushConverter converter = new BrushConverter();

        /// <summary>
        /// Registers the group in list: the name goes into offpageconnectorNames only if it is
        /// absent, but the connector is appended to offPageConnectors either way. A repeated name
        /// therefore leaves two entries with that Name, and getOFFpageConnector then returns the
        /// later one.
        /// </summary>
        public OffPageConnector(DesignerItem thisblock, String name, OffPageConnectorList list)
        {
            theseOffpages.Add(thisblock);
            // Back-reference from the item to its group, used by removeItem and by colorOffpages
            // when it sets the brush.
            thisblock.offscreenBlock = this;
            thisItem = thisblock;
            if (!list.offpageconnectorNames.Contains(name))
            {
                this.Name = name;
                list.offpageconnectorNames.Add(name);
                list.offPageConnectors.Add(this);
            }
            else
            {
                this.Name = name;
                list.offPageConnectors.Add(this);
            }

        }

        /// <summary>
        /// Joins an item to an existing group; unlike the constructor it does not touch any
        /// OffPageConnectorList.
        /// </summary>
        public void addItem(DesignerItem thisblock)
        {
            theseOffpages.Add(thisblock);
            thisblock.offscreenBlock = this;
        }

        /// <summary>
        /// Detaches an item and, once the group has neither a source nor members, unregisters it
        /// from the connector list of the canvas's target controller. The item's Parent is read as
        /// a DesignerCanvas, so it is expected to still sit on one.
        /// </summary>
        public void removeItem(DesignerItem thisblock)
        {
            DesignerCanvas thisDC = (DesignerCanvas)thisblock.Parent;

            theseOffpages.Remove(thisblock);

            // If the leaving item was the feed, the group has no source until the next resolve or
            // color pass finds one.
            if (thisblock == Source)
            {
                Source = null;
                SourceBlock = null;
            }

            // Reaches the group through the item's offscreenBlock, which is this group once the
            // constructor or addItem has run. Example: the last member leaves while Source is
            // null, the count is 0, and the group is removed below.
            if(thisblock.offscreenBlock.Source == null && thisblock.offscreenBlock.theseOffpages.Count == 0)
            {
                // Only PCC4 and FSC targets are handled; for any other target nothing is removed.
                if (thisDC.canVMod.TargetController == ControllerType.PCC4)
                {
                    thisDC.canVMod.pcc4NMtoUse.offpageconnectors.offPageConnectors.Remove(thisblock.offscreenBlock);
                    // The name removed is the item's OffPageName; List.Remove drops only the first
                    // matching entry.
                    thisDC.canVMod.pcc4NMtoUse.offpageconnectors.offpageconnectorNames.Remove(thisblock.OffPageName);
                }
                if (thisDC.canVMod.TargetController == ControllerType.FSC)
                {
                    thisDC.canVMod.fscNMtoUse.OffpageConnectors.offPageConnectors.Remove(thisblock.offscreenBlock);
                    thisDC.canVMod.fscNMtoUse.OffpageConnectors.offpageconnectorNames.Remove(thisblock.OffPageName);
                }
            }
        }

        /// <summary>
        /// Recomputes the feed on each canvas and pushes SourceOut onto outbound wires, then in a
        /// second sweep over all canvases sets each connector item's border. Source is not cleared
        /// first, so when no inbound wire is found the value from an earlier call stays.
        /// </summary>
        public void colorOffpages(List<DesignerCanvas> dcs)
        {
            foreach (DesignerCanvas thisdc in dcs)
            {
                foreach (DesignerItem thisitem in theseOffpages)
                {
                    if (thisitem.itemType == "OffPageConnector")
                    {
                        List<Connector> inConns = new List<Connector>();
                        // A fresh list per item, filled by GetConnectors for this canvas, keeps
                        // one item's connectors out of the next item's scan.
                        thisdc.GetConnectors(thisitem, inConns);

                        foreach (Connector c in inConns)
                        {
                            foreach (Connection thisconn in c.conVMod.ConnectionsLt)
                            {
                                // A connection whose source connector belongs to another item is
                                // an inbound wire. Each such wire overwrites SourceOut and
                                // SourceBlock, so here the last one scanned wins, unlike
                                // resolveOffpages where the first wins.
                                if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != thisitem)
                                {
                                    SourceOut = thisconn.connVMod.OutputBi;
                                    SourceBlock = thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    Connection loopConn = thisconn;
                                    if (SourceBlock != null)
                                    {
                                        // Walk back through junctions: each hop moves to the
                                        // branch connection feeding the dot and takes its source
                                        // block and output. Example: block X, then two dots, then
                                        // this item takes two hops and leaves SourceBlock = X with
                                        // limit = 8.
                                        int limit = 10;
                                        while (SourceBlock != null && SourceBlock.itemType == "AdjoinerDot" && limit > 0)
                                        {
                                            if (loopConn.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                                            {
                                                SourceBlock = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                SourceOut = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.OutputBi;
                                                loopConn = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                                                limit--;
                                            }
                                            else
                                            {
                                                // A dot with no branch source has no block behind
                                                // it, so the feed counts as missing.
                                                SourceBlock = null;
                                                break;
                                            }

                                        }

                                        // limit reaches 0 only when the tenth hop is taken, and
                                        // SourceBlock is cleared then whatever that hop found. The
                                        // break leaves the connection loop, so the Source update
                                        // below is skipped for this wire.
                                        if (limit == 0)
                                        {
                                            SourceBlock = null;
                                            break;
                                        }
                                    }

                                    // Both branches mark the item as a source candidate; with
                                    // Source null the second sweep gives it the #FF910808 border.
                                    if (SourceBlock != null)
                                    {
                                        Source = thisitem;
                                        thisitem.isOffscreenSource = true;
                                    }
                                    else
                                    {
                                        Source = null;
                                        thisitem.isOffscreenSource = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Outbound wires start at the item's own connector. They all receive SourceOut,
                // which may be null or left from another wire when no feed resolved.
                foreach (DesignerItem thisItem in theseOffpages)
                {
                    if (thisItem.itemType == "OffPageConnector")
                    {
                        List<Connector> outConns = new List<Connector>();
                        thisdc.GetConnectors(thisItem, outConns);

                        foreach (Connector c in outConns)
                        {
                            foreach (Connection thisconn in c.conVMod.ConnectionsLt)
                            {
                                //set outbound connections to the source.
                                if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == thisItem)
                                {
                                    thisconn.connVMod.OutputBi = SourceOut;
                                }
                            }
                        }
                    }
                }
            }
            // Second sweep, run only after every canvas was scanned, so Source is settled for this
            // call before any border is set.
            foreach (DesignerCanvas thisdc in dcs)
            {
                foreach (DesignerItem thisItem in theseOffpages)
                {
                    if (thisItem.itemType == "OffPageConnector")
                    {
                        List<Connector> listInConns = new List<Connector>();
                        thisdc.GetConnectors(thisItem, listInConns);

                        foreach (Connector c in listInConns)
                        {
                            foreach (Connection thisconn in c.conVMod.ConnectionsLt)
                            {
                                if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == thisItem)
                                {
                                    if (Source != null)
                                    {
                                        DesignerCanvas thisDC = (DesignerCanvas)thisItem.Parent;
                                        DesignerCanvas SourceDC = (DesignerCanvas)Source.Parent;

                                        // Compares the Node of the two canvases. A member on a
                                        // different node than the feed gets LightSlateGray, one on
                                        // the same node gets the default #FF0E1DB4.
                                        if (thisDC.canVMod.Node != SourceDC.canVMod.Node)
                                        {
                                            ((Border)thisItem.Content).BorderBrush = (Brush)Brushes.LightSlateGray;
                                            thisItem.offscreenBlock.defaultBrush = Brushes.LightSlateGray;
                                        }
                                        else
                                        {
                                            ((Border)thisItem.Content).BorderBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                            thisItem.offscreenBlock.defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                        }

                                    }
                                }
                                else
                                {
                                    // Inbound side: a member marked as a source candidate while no
                                    // feed resolved gets #FF910808; every other inbound case gets
                                    // #FF0E1DB4, which replaces an earlier #FF910808.
                                    if (Source == null && thisItem.isOffscreenSource)
                                    {
                                        ((Border)thisItem.Content).BorderBrush = (Brush)converter.ConvertFromString("#FF910808");
                                        thisItem.offscreenBlock.defaultBrush = (Brush)converter.ConvertFromString("#FF910808");
                                    }
                                    else
                                    {
                                        ((Border)thisItem.Content).BorderBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                        thisItem.offscreenBlock.defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// returns 0 if error is unconnected source
        /// returns 1 if an error is over-sourced source
        /// returns 2 if able to resolve
        /// returns 3 if the value types of source and sink do not match
        /// </summary>
        public int resolveOffpages(List<DesignerCanvas> dcs)
        {
            // resolved is shared across all pages and items. The first inbound wire found anywhere
            // in the group wins, and any inbound wire on a second item returns 1 at once. Source
            // is cleared first, so a Source from an earlier call does not survive when nothing is
            // found now.
            bool resolved = false;
            // Example codes: one wire into member A on page 1 gives 2; no wire into any member
            // gives 0; wires into A and into member B give 1.
            Source = null;


            // Canvas by canvas: members are first checked for feeds, then outbound wires on that
            // same canvas are updated before the next canvas is scanned.
            foreach (DesignerCanvas thisdc in dcs)
            {
                foreach (DesignerItem thisitem in theseOffpages)
                {
                    // Connector items accept only inbound wires as feeds.
                    if (thisitem.itemType == "OffPageConnector")
                    {
                        List<Connector> inConns = new List<Connector>();
                        thisdc.GetConnectors(thisitem, inConns);
                        foreach (Connector c in inConns)
                        {
                            foreach (Connection thisconn in c.conVMod.ConnectionsLt)
                            {
                                // Inbound wire. If its source connector has a parent item, the
                                // block is read directly; otherwise the wire starts at a junction
                                // and traceBackAdjoiner supplies the feeding connection.
                                if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != thisitem)
                                {
                                    if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null)
                                    {
                                        if (!resolved)
                                        {
                                            SourceOut = thisconn.connVMod.OutputBi;
                                            // Source is set before the walk, so it stays set even
                                            // if the walk breaks out below.
                                            Source = thisitem;
                                            SourceBlock = thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            Connection loopConn = thisconn;
                                            if (SourceBlock != null)
                                            {
                                                int limit = 10;
                                                while (SourceBlock != null && SourceBlock.itemType == "AdjoinerDot" && limit > 0)
                                                {
                                                    if (loopConn.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                                                    {
                                                        SourceBlock = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                        SourceOut = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.OutputBi;
                                                        loopConn = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                                                        limit--;
                                                    }
                                                    else
                                                    {
                                                        SourceBlock = null;
                                                        break;
                                                    }

                                                }

                                                // On limit 0, SourceBlock is cleared and break
                                                // leaves this connector's connection loop before
                                                // resolved is set, so a later inbound wire can still
                                                // be taken as the feed.
                                                if (limit == 0)
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }
                                            thisitem.isOffscreenSource = true;
                                            resolved = true;
                                        }
                                        else
                                        {
                                            // A second wire into the member that already holds
                                            // Source is skipped instead of counting as
                                            // over-sourcing.
                                            if (thisitem == Source)
                                            {
                                                continue;
                                            }
                                            return 1;
                                        }
                                    }
                                    else
                                    {
                                        // traceBackAdjoiner runs whether or not a feed is already
                                        // resolved; its result gives SourceOut and SourceBlock,
                                        // while the dot walk below starts from thisconn.
                                        Connection sourceConn = thisconn.connVMod.traceBackAdjoiner();
                                        if (!resolved)
                                        {
                                            SourceOut = sourceConn.connVMod.OutputBi;
                                            SourceBlock = sourceConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            Connection loopConn = thisconn;
                                            if (SourceBlock != null)
                                            {
                                                int limit = 10;
                                                while (SourceBlock != null && SourceBlock.itemType == "AdjoinerDot" && limit > 0)
                                                {
                                                    if (loopConn.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                                                    {
                                                        SourceBlock = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                        SourceOut = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.OutputBi;
                                                        loopConn = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                                                        limit--;
                                                    }
                                                    else
                                                    {
                                                        SourceBlock = null;
                                                        break;
                                                    }

                                                }

                                                if (limit == 0)
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }
                                            // In this branch Source is set only after the walk, so
                                            // a break on limit 0 leaves it as it was.
                                            Source = thisitem;
                                            thisitem.isOffscreenSource = true;
                                            resolved = true;
                                        }
                                        else
                                        {
                                            if (thisitem == Source)
                                            {
                                                continue;
                                            }
                                            return 1;
                                        }

                                    }
                                }
                            }

                        }
                    }

                    // Data tag flags treat inbound wires like connector items and also count a
                    // wire leaving the flag as a feed.
                    if (thisitem.itemType == "DataTagFlag")
                    {
                        List<Connector> inConns = new List<Connector>();
                        thisdc.GetConnectors(thisitem, inConns);
                        foreach (Connector c in inConns)
                        {
                            foreach (Connection thisconn in c.conVMod.ConnectionsLt)
                            {
                                if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != thisitem)
                                {
                                    if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null)
                                    {
                                        if (!resolved)
                                        {
                                            SourceOut = thisconn.connVMod.OutputBi;
                                            Source = thisitem;
                                            SourceBlock = thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            Connection loopConn = thisconn;
                                            if (SourceBlock != null)
                                            {
                                                int limit = 10;
                                                while (SourceBlock != null && SourceBlock.itemType == "AdjoinerDot" && limit > 0)
                                                {
                                                    if (loopConn.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                                                    {
                                                        SourceBlock = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                        SourceOut = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.OutputBi;
                                                        loopConn = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                                                        limit--;
                                                    }
                                                    else
                                                    {
                                                        SourceBlock = null;
                                                        break;
                                                    }

                                                }

                                                if (limit == 0)
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }
                                            thisitem.isOffscreenSource = true;
                                            resolved = true;
                                        }
                                        else
                                        {
                                            if (thisitem == Source)
                                            {
                                                continue;
                                            }
                                            return 1;
                                        }
                                    }
                                    else
                                    {
                                        Connection sourceConn = thisconn.connVMod.traceBackAdjoiner();
                                        if (!resolved)
                                        {
                                            SourceOut = sourceConn.connVMod.OutputBi;
                                            SourceBlock = sourceConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            Connection loopConn = thisconn;
                                            if (SourceBlock != null)
                                            {
                                                int limit = 10;
                                                while (SourceBlock != null && SourceBlock.itemType == "AdjoinerDot" && limit > 0)
                                                {
                                                    if (loopConn.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                                                    {
                                                        SourceBlock = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                        SourceOut = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.OutputBi;
                                                        loopConn = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                                                        limit--;
                                                    }
                                                    else
                                                    {
                                                        SourceBlock = null;
                                                        break;
                                                    }

                                                }

                                                if (limit == 0)
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }
                                            Source = thisitem;
                                            thisitem.isOffscreenSource = true;
                                            resolved = true;
                                        }
                                        else
                                        {
                                            if (thisitem == Source)
                                            {
                                                continue;
                                            }
                                            return 1;
                                        }

                                    }
                                }
                                else if(thisconn.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null)
                                {
                                    // Wire leaving the flag toward a block: the sink end becomes
                                    // SourceBlock and its InputBi becomes SourceOut, so the flag's
                                    // target feeds the group. The dot walk still follows the
                                    // branch source of the wire's source connector.
                                    if (!resolved)
                                    {
                                        SourceOut = thisconn.connVMod.InputBi;
                                        Source = thisitem;
                                        SourceBlock = thisconn.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                                        Connection loopConn = thisconn;
                                        if (SourceBlock != null)
                                        {
                                            int limit = 10;
                                            while (SourceBlock != null && SourceBlock.itemType == "AdjoinerDot" && limit > 0)
                                            {
                                                if (loopConn.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                                                {
                                                    SourceBlock = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                    SourceOut = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.OutputBi;
                                                    loopConn = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                                                    limit--;
                                                }
                                                else
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }

                                            }

                                            if (limit == 0)
                                            {
                                                SourceBlock = null;
                                                break;
                                            }
                                        }
                                        thisitem.isOffscreenSource = true;
                                        resolved = true;
                                    }
                                    else
                                    {
                                        if (thisitem == Source)
                                        {
                                            continue;
                                        }
                                        // Any second feed on a different member, whether it enters
                                        // or leaves the flag, ends the method with 1.
                                        return 1;
                                    }
                                }
                            }
                        }
                    }


                    // Alarm tag flags accept only inbound wires, with the same rules as connector
                    // items.
                    if (thisitem.itemType == "AlarmTagFlag")
                    {
                        List<Connector> alarmConnections = new List<Connector>();
                        thisdc.GetConnectors(thisitem, alarmConnections);

                        foreach (Connector c in alarmConnections)
                        {
                            foreach (Connection thisconn in c.conVMod.ConnectionsLt)
                            {
                                if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != thisitem)
                                {
                                    if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null)
                                    {
                                        if (!resolved)
                                        {
                                            SourceOut = thisconn.connVMod.OutputBi;
                                            Source = thisitem;
                                            SourceBlock = thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            Connection loopConn = thisconn;
                                            if (SourceBlock != null)
                                            {
                                                int limit = 10;
                                                while (SourceBlock != null && SourceBlock.itemType == "AdjoinerDot" && limit > 0)
                                                {
                                                    if (loopConn.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                                                    {
                                                        SourceBlock = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                        SourceOut = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.OutputBi;
                                                        loopConn = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                                                        limit--;
                                                    }
                                                    else
                                                    {
                                                        SourceBlock = null;
                                                        break;
                                                    }

                                                }

                                                if (limit == 0)
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }
                                            thisitem.isOffscreenSource = true;
                                            resolved = true;
                                        }
                                        else
                                        {
                                            if (thisitem == Source)
                                            {
                                                continue;
                                            }
                                            return 1;
                                        }
                                    }
                                    else
                                    {
                                        Connection sourceConn = thisconn.connVMod.traceBackAdjoiner();
                                        if (!resolved)
                                        {
                                            SourceOut = sourceConn.connVMod.OutputBi;
                                            SourceBlock = sourceConn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            Connection loopConn = thisconn;
                                            if (SourceBlock != null)
                                            {
                                                int limit = 10;
                                                while (SourceBlock != null && SourceBlock.itemType == "AdjoinerDot" && limit > 0)
                                                {
                                                    if (loopConn.connVMod.SourceCt.conVMod.branchConnectionSource != null)
                                                    {
                                                        SourceBlock = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                        SourceOut = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource.connVMod.OutputBi;
                                                        loopConn = loopConn.connVMod.SourceCt.conVMod.branchConnectionSource;
                                                        limit--;
                                                    }
                                                    else
                                                    {
                                                        SourceBlock = null;
                                                        break;
                                                    }

                                                }

                                                if (limit == 0)
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }
                                            Source = thisitem;
                                            thisitem.isOffscreenSource = true;
                                            resolved = true;
                                        }
                                        else
                                        {
                                            if (thisitem == Source)
                                            {
                                                continue;
                                            }
                                            return 1;
                                        }

                                    }
                                }
                            }

                        }
                    }
                }

                // Runs inside the canvas loop with SourceOut as it stands after this canvas.
                // SourceOut is not reset at the start, so on canvases scanned before the feed is
                // found it holds the value from an earlier call.
                if (SourceOut != null)
                {
                    foreach (DesignerItem thisItem in theseOffpages)
                    {
                        if (thisItem.itemType == "OffPageConnector")
                        {
                            List<Connector> outConns = new List<Connector>();
                            thisdc.GetConnectors(thisItem, outConns);

                            foreach (Connector c in outConns)
                            {
                                foreach (Connection thisconn in c.conVMod.ConnectionsLt)
                                {
                                    //set outbound connections to the source.
                                    if (thisconn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == thisItem)
                                    {
                                        // Type check only where the wire's sink has an input.
                                        // InternalType "BIT" or "Bit" marks digital. Example:
                                        // SourceOut "Bit" into a "BIT" input passes, but any other
                                        // SourceOut type into that input returns 3 before this
                                        // wire is assigned.
                                        if(thisconn.connVMod.InputBi != null)
                                        {
                                            if(thisconn.connVMod.InputBi.InternalType == "BIT" || thisconn.connVMod.InputBi.InternalType == "Bit")
                                            {
                                                //We want the outgoing offpage to be digital
                                                if (SourceOut.InternalType != "BIT" && SourceOut.InternalType != "Bit")
                                                {
                                                    //we're connecting analog to digital, throw an error
                                                    return 3;
                                                }
                                            }
                                            else
                                            {
                                                // The sink input is not digital, so a digital
                                                // SourceOut is rejected.
                                                if (SourceOut.InternalType == "BIT" || SourceOut.InternalType == "Bit")
                                                {
                                                    //we're connecting digital to analog, throw an error
                                                    return 3;
                                                }
                                            }
                                        }
                                        // Wires whose sink has no InputBi receive SourceOut
                                        // without a type check.
                                        thisconn.connVMod.OutputBi = SourceOut;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when no over-sourcing or type clash ended the scan. SourceBlock is not
            // consulted, so a feed whose dot walk ended without a block still returns 2 once
            // Source was set.
            if (Source == null)
            {

                return 0;
            }
            else
            {
                return 2;
            }
        }

    }
    /// <summary>
    /// Registry of groups: offPageConnectors holds the group objects and offpageconnectorNames
    /// their names. The OffPageConnector constructor and removeItem keep the two lists in step, not
    /// this class.
    /// </summary>
    public class OffPageConnectorList
    {
        public List<OffPageConnector> offPageConnectors;
        public List<string> offpageconnectorNames;

        public OffPageConnectorList()
        {
            offPageConnectors = new List<OffPageConnector>();
            offpageconnectorNames = new List<string>();
        }

        /// <summary>
        /// Linear search with no early exit, so with repeated names the last match in list order is
        /// returned; null when nothing matches.
        /// </summary>
        public OffPageConnector getOFFpageConnector(string name)
        {
            OffPageConnector OPC = null;
            foreach (OffPageConnector temp in offPageConnectors)
            {
                if (temp.Name == name)
                {
                    OPC = temp;
                }
            }
            return OPC;
        }
        /// <summary>
        /// Replaces every entry with the same Name by toSet, appended at the end. It iterates over
        /// a copy because removing from the list being enumerated would throw.
        /// offpageconnectorNames is left unchanged.
        /// </summary>
        public void setOffpageConnector(OffPageConnector toSet)
        {
            foreach (OffPageConnector temp in new List<OffPageConnector>(offPageConnectors))
            {
                if(toSet.Name == temp.Name)
                {
                    offPageConnectors.Remove(temp);
                }
            }
            offPageConnectors.Add(toSet);
        }


        /// <summary>
        /// Resolves every group and records one checker error per failing group without stopping at
        /// the first failure; code 2 adds nothing. Returns false if any group failed.
        /// </summary>
        public bool ResolveOffpageConnections(List<DesignerCanvas> designerCanvases, FSCErrorChecker errorChecker)
        {
            bool noErrors = true;
            foreach (OffPageConnector offpageConnector in offPageConnectors)
            {
                int resolvable = offpageConnector.resolveOffpages(designerCanvases);

                if (resolvable == 0)
                {
                    noErrors = false;
                    // Errors point at the group's first member so the checker can locate it on a
                    // canvas.
                    errorChecker.AddError("Unconnected Offpage", "The offpage connector \"" + offpageConnector.Name + "\" has no source.", offpageConnector.theseOffpages[0]);
                }
                else if (resolvable == 1)
                {
                    noErrors = false;
                    errorChecker.AddError("Over-Sourced Offpage", "The offpage connector \"" + offpageConnector.Name + "\" has more than one source.", offpageConnector.theseOffpages[0]);
                }
                else if (resolvable == 3)
                {
                    noErrors = false;
                    errorChecker.AddError("Mismatched Offpage Value Types", "The offpage connector \"" + offpageConnector.Name + "\" is linking an analog to a digital.", offpageConnector.theseOffpages[0]);
                }
            }
            return noErrors;
        }

        /// <summary>
        /// Same mapping of codes to errors as the FSC overload, reported to the PCC4 checker.
        /// </summary>
        public bool ResolveOffpageConnections(List<DesignerCanvas> designerCanvases, PCC4ErrorChecker errorChecker)
        {
            bool noErrors = true;
            foreach (OffPageConnector offpageConnector in offPageConnectors)
            {
                int resolvable = offpageConnector.resolveOffpages(designerCanvases);

                if (resolvable == 0)
                {
                    noErrors = false;
                    errorChecker.AddError("Unconnected Offpage", "The offpage connector \"" + offpageConnector.Name + "\" has no source.", offpageConnector.theseOffpages[0]);
                }
                else if (resolvable == 1)
                {
                    noErrors = false;
                    errorChecker.AddError("Over-Sourced Offpage", "The offpage connector \"" + offpageConnector.Name + "\" has more than one source.", offpageConnector.theseOffpages[0]);
                }
                else if (resolvable == 3)
                {
                    noErrors = false;
                    errorChecker.AddError("Mismatched Offpage Value Types", "The offpage connector \"" + offpageConnector.Name + "\" is linking an analog to a digital.", offpageConnector.theseOffpages[0]);
                }
            }
            return noErrors;
        }

        /// <summary>
        /// Calls colorOffpages on each registered group in list order; each group writes only its
        /// own fields and its members' borders.
        /// </summary>
        public void colorAllOffpages(List<DesignerCanvas> dcs)
        {
            foreach (OffPageConnector offpageConnector in offPageConnectors)
            {
                offpageConnector.colorOffpages(dcs);
            }
        }

    }

}
