/*
 * Loads a saved drawing from XML into the node manager, then reconciles each tag item on the
 * canvases with whatever it is wired to. Open fetches the root element, clears the current state
 * and passes the root to openXML. openXML reads the file metadata and loads the definition named
 * by DingoItemDef. Only when LoadedDef's Version matches that number does it build the nodes,
 * canvases, panel data and Modbus settings. It then fixes adjoiner inheritance on every canvas in
 * ExistingCanvas, registers each canvas with MDBList, checks for duplicates, and runs
 * correctInheritedTagValues, which copies value types and scaling onto multi-tags, data tags and
 * alarm tags from the block inputs or outputs at the other end of their connections. OpenCompare
 * reads a separate compare file through openCompXML without clearing state or catching errors.
 */
using DraveZa_Library;
using DraveZa;
using DraveZa.View.DesignerCanvas;
using DraveZa.View.Resources;
using DraveZa.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Linq;
using System.Media;
using System.Printing;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Xceed.Wpf;

namespace DraveZa
{
	/// <summary>
	/// Holds the drawing's nodes, canvases, panel and Modbus data and the loaded definition; the
	/// members here rebuild that state from a saved XML file.
	/// </summary>
	public class NodeManager
	{
        /// <summary>
        /// Register bookkeeping for the drawing. openXML removes registers 1001, 1002 and 1003 from
        /// its usedRegs for each node whose PLINK_IA_Enabled is 0, registers every canvas with it,
        /// and then asks it to check for duplicates.
        /// </summary>
        public ModbusList MDBList { get; set; }
        /// <summary>
        /// Set by openXML to a new Block named from a Panel element whose PanelName is "Panel1".
        /// Panels with other names are read but not kept, and if several are named "Panel1" the
        /// last one wins.
        /// </summary>
        public Block Panel1;
		/// <summary>
		/// Keyed by int and filled by openXML through addNode. Canvases, panel data and Modbus
		/// settings are read only when this holds at least one node afterwards.
		/// </summary>
		public Dictionary<int, Node> Nodes;
        /// <summary>
        /// Replaced by a newly deserialized ModbusSettings when the file has a ModbusSettings
        /// element; otherwise left as it was.
        /// </summary>
        public ModbusSettings ourModbusSettings;
        /// <summary>
        /// After openBlockwareVersion runs, openXML compares this with the file's DingoItemDef
        /// number. The body of the drawing is read only when LoadedDef is non-null and its Version
        /// equals that number.
        /// </summary>
        public DingoItemDef LoadedDef;

        /// <summary>
        /// Walks every designer item on every canvas in ExistingCanvas and copies type and scaling
        /// data onto its tag objects from the BlockItem at the far end of each connection. Within
        /// each canvas, a first pass handles multi-tags and data tags, and a second pass handles
        /// alarm tags and then copies the data-tag scaling fields again. openXML calls this last,
        /// after adjoiner inheritance has been fixed, so the branch connections it follows are
        /// already in place.
        /// </summary>
        private void correctInheritedTagValues()
        {
            try
            {
                foreach (DesignerCanvas  can in ExistingCanvas)
                {
                    foreach (DesignerItem item in can.Children.OfType<DesignerItem>())
                    {
                        // A multi-tag fans one tag block out to several block inputs. Its
                        // ItemToTagList keys are used both as BlockItem itemIDs and as indexes
                        // into the destination block's Inputs list.
                        if (item.MultiTag != null) 
                        {
                            List<Connector> connectors = new List<Connector>();
                            ((DesignerCanvas)item.Parent).GetConnectors(item, connectors);
                            foreach (Connector cto in connectors)
                            {
                                foreach (Connection c in cto.conVMod.ConnectionsLt)
                                {
                                    // Only wires leaving the multi-tag's TagBlock are handled
                                    // here; the sink end is the block input that the tag feeds.
                                    if (c.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item.MultiTag.TagBlock)
                                    {
                                        // Only the wire whose input BlockItem has the first key's
                                        // itemID stays visible; every other matching wire gets
                                        // HideConnection set. If ItemToTagList is empty while a
                                        // wire matches, indexing [0] throws
                                        // ArgumentOutOfRangeException.
                                        if (c.connVMod.InputBi.itemID != item.MultiTag.ItemToTagList.Keys.ToList()[0])
                                        {
                                            c.connVMod.HideConnection = true;
                                        }
                                        DesignerItem dest = c.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                                        BlockItem destBi = c.connVMod.InputBi;
                                        // Each tag is renamed from the block number, the block's
                                        // display name and the short name of Inputs[key]. If
                                        // several wires match, later wires overwrite the names.
                                        // Example: DisplayName "PID (A/B)" loses "(", ")" and "/"
                                        // and becomes "PID AB" before it is passed to GetTagName.
                                        foreach (int key in item.MultiTag.ItemToTagList.Keys)
                                        {
                                            if (dest.itemType == "Block")
                                            {
                                                BlockVM bvmtemp = (BlockVM)dest.Content;
                                                string name = GetTagName((uint)bvmtemp.blockNumber, bvmtemp.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), bvmtemp.Inputs[key].shortName);
                                                item.MultiTag.ItemToTagList[key].DisplayName = name;
                                            }
                                        }
                                        // Every tag in the list gets the same result from this one
                                        // wire. For a Block sink, the input's DefaultTagType
                                        // decides; for any other sink, the item's own valType
                                        // decides. Any value other than "BIT" becomes "register",
                                        // and item.valType follows the tag.
                                        foreach (Tag t in item.MultiTag.ItemToTagList.Values)
                                        {
                                            if (dest.itemType == "Block")
                                            {
                                                if (destBi.DefaultTagType == "BIT")
                                                {
                                                    t.valueType = "BIT";
                                                    item.valType = "BIT";
                                                }
                                                else
                                                {
                                                    t.valueType = "register";
                                                    item.valType = "register";
                                                }
                                            }
                                            else
                                            {
                                                if (dest.valType == "BIT")
                                                {
                                                    t.valueType = "BIT";
                                                    item.valType = "BIT";
                                                }
                                                else
                                                {
                                                    t.valueType = "register";
                                                    item.valType = "register";
                                                }
                                            }

                                            // The scaling and type fields are read from the input
                                            // at this wire's sink end, so all tags of the
                                            // multi-tag end up with identical conversion settings.
                                            t.internalType = c.connVMod.InputBi.InternalType;
                                            t.internalDecPt = c.connVMod.InputBi.InternalDecPt;
                                            t.tagReadDivisor = c.connVMod.InputBi.TagReadDivisor;
                                            t.tagWriteMultiplier = c.connVMod.InputBi.TagWriteMultiplier;
                                            t.defaultTagType = c.connVMod.InputBi.DefaultTagType;
                                            t.defaultTagDecPt = c.connVMod.InputBi.DefaultTagDecPt;
                                            // Maps the default type onto the index pair: UINT16
                                            // gives 0/0, SINT16 gives 0/1, SINT32 gives 1/1 and
                                            // FLOAT gives 2/0. BIT, and any type not listed,
                                            // leaves valTypeIndex and signIndex as they were.
                                            switch (t.defaultTagType)
                                            {
                                                case "UINT16":
                                                    t.valTypeIndex = 0;
                                                    t.signIndex = 0;
                                                    break;
                                                case "SINT16":
                                                    t.valTypeIndex = 0;
                                                    t.signIndex = 1;
                                                    break;
                                                case "SINT32":
                                                    t.valTypeIndex = 1;
                                                    t.signIndex = 1;
                                                    break;
                                                case "FLOAT":
                                                    t.valTypeIndex = 2;
                                                    t.signIndex = 0;
                                                    break;
                                                case "BIT":
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The itemType of item.dt.TagBlock is read directly, so TagBlock must be
                        // non-null whenever dt is set.
                        if (item.dt != null && item.dt.TagBlock.itemType == "DataTagFlag")
                        {
                            List<Connector> connectors = new List<Connector>();
                            ((DesignerCanvas)item.Parent).GetConnectors(item, connectors);
                            foreach (Connector cto in connectors)
                            {
                                foreach (Connection c in cto.conVMod.ConnectionsLt)
                                {
                                    // The sink end is the tag block, so the tag is fed by this
                                    // wire, and its settings come from the output upstream.
                                    if (c.connVMod.SinkCt.conVMod.ParentDesignerItemDI == item.dt.TagBlock)
                                    {
                                        Connection found = c;
                                        // When the wire starts at a bare branch point or an
                                        // AdjoinerDot, the code follows branchConnection upstream
                                        // until it reaches a wire whose source is a real item.
                                        // Example: tag fed from dot A, A branched from dot B, and
                                        // B branched from block X's output; found ends on the wire
                                        // out of X, so dest is X and destBi is that wire's
                                        // OutputBi.
                                        if (c.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || c.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                        {
                                            found = c.connVMod.SourceCt.conVMod.branchConnection;
                                            // The AdjoinerDot test is made only when the source
                                            // has an item.
                                            if (found != null)
                                                if ((found.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null && found.connVMod.SourceCt.conVMod.branchConnection != null) || (found.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null && found.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot"))
                                                    do
                                                    {
                                                        found = found.connVMod.SourceCt.conVMod.branchConnection;
                                                    } while (found != null && (found.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || found.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot"));
                                            // If the walk runs off the end, the code falls back to
                                            // the original wire, so found is never null below.
                                            if (found == null)
                                                found = c;
                                        }
                                        DesignerItem dest = found.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                        BlockItem destBi = found.connVMod.OutputBi;
                                        // Block source with an OutputBi: its DefaultTagType picks
                                        // BIT or register. Block source without an OutputBi:
                                        // valueType is left unchanged. Other source item: valType
                                        // "BIT" gives BIT, the literal string "null" leaves the
                                        // value alone, and anything else gives register. A null
                                        // dest changes nothing.
                                        if (dest != null && dest.itemType == "Block")
                                        {
                                            if (destBi != null)
                                            {
                                                if (destBi.DefaultTagType == "BIT")
                                                {
                                                    item.dt.valueType = "BIT";
                                                    item.valType = "BIT";
                                                }
                                                else
                                                {
                                                    item.dt.valueType = "register";
                                                    item.valType = "register";
                                                }
                                            }
                                        }
                                        else if (dest != null)
                                        {
                                            if (dest.valType == "BIT")
                                            {
                                                item.dt.valueType = "BIT";
                                                item.valType = "BIT";
                                            }
                                            else if (dest.valType != "null")
                                            {
                                                item.dt.valueType = "register";
                                                item.valType = "register";
                                            }
                                        }
                                       
                                        // When the chosen wire has no OutputBi, only internalType
                                        // is overwritten, with "derp"; the other five fields keep
                                        // their previous values.
                                        if (found.connVMod.OutputBi != null)
                                        {
                                            item.dt.internalType = found.connVMod.OutputBi.InternalType;
                                            item.dt.internalDecPt = found.connVMod.OutputBi.InternalDecPt;
                                            item.dt.tagReadDivisor = found.connVMod.OutputBi.TagReadDivisor;
                                            item.dt.tagWriteMultiplier = found.connVMod.OutputBi.TagWriteMultiplier;
                                            item.dt.defaultTagType = found.connVMod.OutputBi.DefaultTagType;
                                            item.dt.defaultTagDecPt = found.connVMod.OutputBi.DefaultTagDecPt;
                                        }
                                        else
                                        {
                                            item.dt.internalType = "derp";
                                        }
                                        // Uses the same type-to-index mapping as the multi-tag
                                        // case, applied to whatever defaultTagType holds after the
                                        // copy above.
                                        switch (item.dt.defaultTagType)
                                        {
                                            case "BIT":
                                                break;
                                            case "UINT16":
                                                item.dt.valTypeIndex = 0;
                                                item.dt.signIndex = 0;
                                                break;
                                            case "SINT16":
                                                item.dt.valTypeIndex = 0;
                                                item.dt.signIndex = 1;
                                                break;
                                            case "SINT32":
                                                item.dt.valTypeIndex = 1;
                                                item.dt.signIndex = 1;
                                                break;
                                            case "FLOAT":
                                                item.dt.valTypeIndex = 2;
                                                item.dt.signIndex = 0;
                                                break;
                                            
                                        }
                                    }
                                    else if (c.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item.dt.TagBlock)
                                    {
                                        // The tag block is the source end: the tag drives this
                                        // wire, so its settings come from the input at the sink.
                                        // dest.itemType is read without a check, so the sink item
                                        // must exist.
                                        DesignerItem dest = c.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                                        BlockItem destBi = c.connVMod.InputBi;
                                        if (dest.itemType == "Block")
                                        {
                                            // A Block sink with no InputBi leaves valueType
                                            // unchanged. For a non-Block sink, any valType other
                                            // than "BIT", including the string "null", gives
                                            // register; this differs from the upstream case above.
                                            if (destBi == null) { }
                                            else if (destBi.DefaultTagType == "BIT")
                                            {
                                                item.dt.valueType = "BIT";
                                                item.valType = "BIT";
                                            }
                                            else
                                            {
                                                item.dt.valueType = "register";
                                                item.valType = "register";
                                            }
                                        }
                                        else
                                        {
                                            if (dest.valType == "BIT")
                                            {
                                                item.dt.valueType = "BIT";
                                                item.valType = "BIT";
                                            }
                                            else
                                            {
                                                item.dt.valueType = "register";
                                                item.valType = "register";
                                            }
                                        }

                                        // With no InputBi, the scaling fields keep their earlier
                                        // values, and the switch below still runs on the existing
                                        // defaultTagType.
                                        if (c.connVMod.InputBi != null)
                                        {
                                        item.dt.internalType = c.connVMod.InputBi.InternalType;
                                        item.dt.internalDecPt = c.connVMod.InputBi.InternalDecPt;
                                        item.dt.tagReadDivisor = c.connVMod.InputBi.TagReadDivisor;
                                        item.dt.tagWriteMultiplier = c.connVMod.InputBi.TagWriteMultiplier;
                                        item.dt.defaultTagType = c.connVMod.InputBi.DefaultTagType;
                                        item.dt.defaultTagDecPt = c.connVMod.InputBi.DefaultTagDecPt;
                                        }
                                        switch (item.dt.defaultTagType)
                                        {
                                            case "BIT":
                                                break;
                                            case "UINT16":
                                                item.dt.valTypeIndex = 0;
                                                item.dt.signIndex = 0;
                                                break;
                                            case "SINT16":
                                                item.dt.valTypeIndex = 0;
                                                item.dt.signIndex = 1;
                                                break;
                                            case "SINT32":
                                                item.dt.valTypeIndex = 1;
                                                item.dt.signIndex = 1;
                                                break;
                                            case "FLOAT":
                                                item.dt.valTypeIndex = 2;
                                                item.dt.signIndex = 0;
                                                break;
                                        }
                                    }
                                }
                            }
 
                            // Called once per data tag after all of its wires have been handled,
                            // even when no wire touched the tag block.
                            item.dt.resolveTreatAs();
                        }
                    }
                    // Second pass over the same canvas. It starts only after the first pass has
                    // finished every item on the canvas.
                    foreach (DesignerItem item in can.Children.OfType<DesignerItem>())
                    {
                        // As with data tags, at.TagBlock must be non-null when at is set.
                        if (item.at != null && item.at.TagBlock.itemType == "AlarmTagFlag")
                        {
                                List<Connector> connectors = new List<Connector>();
                                ((DesignerCanvas)item.Parent).GetConnectors(item, connectors);
                                foreach (Connector cto in connectors)
                                {
                                    foreach (Connection c in cto.conVMod.ConnectionsLt)
                                    {if (c.connVMod.SinkCt.conVMod.ParentDesignerItemDI == item.at.TagBlock)
                                        {
                                            // Same upstream walk through branch points and
                                            // AdjoinerDots as for data tags, with the same
                                            // fallback to the original wire.
                                            Connection found = c;
                                            if (c.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || c.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                            {
                                                found = c.connVMod.SourceCt.conVMod.branchConnection;
                                                if (found != null)
                                                    if ((found.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null && found.connVMod.SourceCt.conVMod.branchConnection != null) || (found.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null && found.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot"))
                                                        do
                                                        {
                                                            found = found.connVMod.SourceCt.conVMod.branchConnection;
                                                        } while (found != null && (found.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || found.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot"));
                                                if (found == null)
                                                    found = c;
                                            }

                                            if (found.connVMod.OutputBi != null)
                                            {
                                            item.at.internalType = found.connVMod.OutputBi.InternalType;
                                            item.at.internalDecPt = found.connVMod.OutputBi.InternalDecPt;
                                            item.at.tagReadDivisor = found.connVMod.OutputBi.TagReadDivisor;
                                            item.at.tagWriteMultiplier = found.connVMod.OutputBi.TagWriteMultiplier;
                                            item.at.defaultTagType = found.connVMod.OutputBi.DefaultTagType;
                                            item.at.defaultTagDecPt = found.connVMod.OutputBi.DefaultTagDecPt;
                                            // Alarm tags store the default type itself as valType
                                            // (for example "SINT16"), not the BIT/register pair.
                                            // The item copies that value, and digitsafterDP is
                                            // reset to "0". With no OutputBi, nothing on the alarm
                                            // tag changes.
                                            item.at.valType = item.at.defaultTagType;
                                            item.valType = item.at.valType;
                                            item.at.digitsafterDP = "0";
                                            }
                                        }
                                        else if (c.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item.at.TagBlock)
                                        {
                                            // The tag block drives this wire, so its settings come
                                            // from the sink's InputBi.
                                            item.at.internalType = c.connVMod.InputBi.InternalType;
                                            item.at.internalDecPt = c.connVMod.InputBi.InternalDecPt;
                                            item.at.tagReadDivisor = c.connVMod.InputBi.TagReadDivisor;
                                            item.at.tagWriteMultiplier = c.connVMod.InputBi.TagWriteMultiplier;
                                            item.at.defaultTagType = c.connVMod.InputBi.DefaultTagType;
                                            item.at.defaultTagDecPt = c.connVMod.InputBi.DefaultTagDecPt;
                                            item.at.valType = item.at.defaultTagType;
                                            item.valType = item.at.valType;
                                            item.at.digitsafterDP = "0";
                                        }
                                    }
                            }
                        }
                        // Copies the six scaling fields onto data tags a second time using the
                        // same wire choice as the first pass. It does not touch valueType,
                        // valTypeIndex or signIndex, and it does not call resolveTreatAs again, so
                        // those keep what the first pass set.
                        if (item.dt != null && item.dt.TagBlock.itemType == "DataTagFlag")
                        {


                            List<Connector> connectors = new List<Connector>();
                            ((DesignerCanvas)item.Parent).GetConnectors(item, connectors);
                            foreach (Connector cto in connectors)
                            {
                                foreach (Connection c in cto.conVMod.ConnectionsLt)
                                {
                                    if (c.connVMod.SinkCt.conVMod.ParentDesignerItemDI == item.dt.TagBlock)
                                    {
                                        
                                        Connection found = c;
                                        if (c.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || c.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                        {
                                            found = c.connVMod.SourceCt.conVMod.branchConnection;
                                            if (found != null)
                                                if ((found.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null && found.connVMod.SourceCt.conVMod.branchConnection != null) || (found.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null && found.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot"))
                                                    do
                                                    {
                                                        found = found.connVMod.SourceCt.conVMod.branchConnection;
                                                    } while (found != null && (found.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || found.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot"));
                                            if (found == null)
                                                found = c;
                                        }
                                        // Without an OutputBi on the chosen wire, the fields are
                                        // left as they are here; no "derp" marker is written in
                                        // this pass.
                                        if (found.connVMod.OutputBi != null)
                                        {
                                            item.dt.internalType = found.connVMod.OutputBi.InternalType;
                                            item.dt.internalDecPt = found.connVMod.OutputBi.InternalDecPt;
                                            item.dt.tagReadDivisor = found.connVMod.OutputBi.TagReadDivisor;
                                            item.dt.tagWriteMultiplier = found.connVMod.OutputBi.TagWriteMultiplier;
                                            item.dt.defaultTagType = found.connVMod.OutputBi.DefaultTagType;
                                            item.dt.defaultTagDecPt = found.connVMod.OutputBi.DefaultTagDecPt;
                                        }
                                    }
                                    else if (c.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item.dt.TagBlock)
                                    {
                                        if (c.connVMod.InputBi != null)
                                        {
                                        item.dt.internalType = c.connVMod.InputBi.InternalType;
                                        item.dt.internalDecPt = c.connVMod.InputBi.InternalDecPt;
                                        item.dt.tagReadDivisor = c.connVMod.InputBi.TagReadDivisor;
                                        item.dt.tagWriteMultiplier = c.connVMod.InputBi.TagWriteMultiplier;
                                        item.dt.defaultTagType = c.connVMod.InputBi.DefaultTagType;
                                        item.dt.defaultTagDecPt = c.connVMod.InputBi.DefaultTagDecPt;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    
                }
                
            }
            catch (Exception o)
            {
                // Any exception goes up to the caller; when the call comes through Open, the
                // caller shows it in a message box.
                throw o;
            }
        }



        /// <summary>
        /// Rebuilds the drawing from a parsed root element. It reads the metadata, loads the
        /// definition named by DingoItemDef, and then reads the body only when LoadedDef's Version
        /// matches that number. The closing steps (adjoiner fix, Modbus registration, duplicate
        /// check and tag correction) run whether or not the version matched, over whatever canvases
        /// ExistingCanvas holds.
        /// </summary>
        private void openXML(XElement root)
                {
                    try
                    {
                        // Cleared before the null check, so even a null root leaves the drawing
                        // marked as unchanged.
                        DrawFileInfo.ChangesMade = false;
                        if (root == null)
                            return;
                        // If both version elements exist, the second one wins; if neither exists,
                        // the recorded version is the empty string.
                        string madeWith = "";
                        if (root.Element("CreatedwithDraveZaversion") != null)
                            madeWith = root.Element("CreatedwithDraveZaversion").Value;
                        if (root.Element("CreatedwithMIRINIADrawversion") != null)
                            madeWith = root.Element("CreatedwithMIRINIADrawversion").Value;
                        DrawFileInfo.MadeWithMiriniaDrawVersion = madeWith;
                        if (root.Element("CreatedOnDate") != null)
                            DrawFileInfo.MadeOnDate = root.Element("CreatedOnDate").Value;
                        if (root.Element("LastRevisionDate") != null)
                            DrawFileInfo.RevisedOnDate = root.Element("LastRevisionDate").Value;
                        // DingoItemDef is required: Element returns null when it is absent, and
                        // reading .Value then throws NullReferenceException. Value is never null,
                        // so emptiness is what matters in the checks below.
                        string firmware = root.Element("DingoItemDef").Value;
                        string firmwareSpec = null;
                        if (root.Element("FirmwareSpec") != null)
                        {
                            firmwareSpec = root.Element("FirmwareSpec").Value;
                        }
                        // A missing or empty FirmwareSpec falls back to spec "1". An empty
                        // DingoItemDef skips loading a definition altogether.
                        if (firmware != null && firmware != "" && firmwareSpec != null && firmwareSpec != "")
                        {
                            openBlockwareVersion(firmware, firmwareSpec);
                        }
                        else if (firmware != null && firmware != "")
                        {
                            openBlockwareVersion(firmware, "1");
                        }
                        // && short-circuits, so the number is parsed only when LoadedDef is set. A
                        // non-numeric value throws FormatException, and a value outside the Int16
                        // range throws OverflowException.
                        if (LoadedDef != null && LoadedDef.Version == Convert.ToInt16(firmware))
                        {
                            if (root.Element("DrawingNotes") != null)
                                DrawFileInfo.DrawingNotes = root.Element("DrawingNotes").Value;
                            // Each option board present must parse as Int16; absent boards keep
                            // their previous values.
                            if (root.Element("OptionBoard1") != null)
                                DrawFileInfo.OptionBoard1 = Convert.ToInt16(root.Element("OptionBoard1").Value);
                            if (root.Element("OptionBoard2") != null)
                                DrawFileInfo.OptionBoard2 = Convert.ToInt16(root.Element("OptionBoard2").Value);
                            if (root.Element("OptionBoard3") != null)
                                DrawFileInfo.OptionBoard3 = Convert.ToInt16(root.Element("OptionBoard3").Value);
                            if (root.Element("BlockwareID") != null)
                                DrawFileInfo.BlockwareID = root.Element("BlockwareID").Value;
                            if (root.Element("BlockwareRevision") != null)
                                DrawFileInfo.BlockwareVer = root.Element("BlockwareRevision").Value;
                            if (root.Element("BlockwareDescription") != null)
                                DrawFileInfo.BlockwareDes = root.Element("BlockwareDescription").Value;
                            // JobName acts as a marker: when it is present, JobNumber,
                            // CustomerName, OriginalAuthor and RevisionAuthor must also exist, or
                            // .Value throws.
                            if (root.Element("JobName") != null)
                            {
                                DrawFileInfo.JobName = root.Element("JobName").Value;
                                DrawFileInfo.JobNumber = root.Element("JobNumber").Value;
                                DrawFileInfo.CustomerName = root.Element("CustomerName").Value;
                                DrawFileInfo.OrigAuthor = root.Element("OriginalAuthor").Value;
                                DrawFileInfo.RevAuthor = root.Element("RevisionAuthor").Value;
                            }
                            // Both IDs start equal. Example: GlobalID "12" sets oldglobalID and
                            // newglobalID to 12. A value above 65535 or below 0 throws
                            // OverflowException.
                            if (root.Element("GlobalID") != null)
                            {
                                DrawFileInfo.oldglobalID = Convert.ToUInt16(root.Element("GlobalID").Value);
                                DrawFileInfo.newglobalID = DrawFileInfo.oldglobalID;
                            }

                            // Panel elements without a PanelName are skipped.
                            foreach (XElement pan in root.Elements("Panels").Elements("Panel"))
                            {
                                if (pan.Element("PanelName") != null)
                                {
                                    Block pn = new Block();
                                    pn.Name = pan.Element("PanelName").Value.ToString();
                                    if (pn.Name == "Panel1")
                                    {
                                        Panel1 = pn;
                                    }
                                }
                            }

                            // NodeNumber and Description are required in each Node. BlockIncrement
                            // is required whenever NextBlockNum is present.
                            foreach (XElement nd in root.Elements("Nodes").Elements("Node"))
                            {
                                Node temp = new Node(this);
                                temp.NodeNumber = Convert.ToInt16(nd.Element("NodeNumber").Value);
                                temp.Description = nd.Element("Description").Value;
                                if (nd.Element("PLINK_IA_Enabled") != null)
                                {
                                    temp.PLINK_IA_Enabled = Convert.ToByte(nd.Element("PLINK_IA_Enabled").Value);
                                }
                                if (nd.Element("NextBlockNum") != null)
                                {
                                    temp.nextBlocknum = Convert.ToInt16(nd.Element("NextBlockNum").Value);
                                    temp.nextBlockincrement = Convert.ToInt16(nd.Element("BlockIncrement").Value);
                                }
                                // A node with PLINK_IA_Enabled equal to 0 frees registers 1001 to
                                // 1003 in the Modbus list. Removing a register that is not in the
                                // list does nothing.
                                if (temp.PLINK_IA_Enabled == 0)
                                {
                                    MDBList.usedRegs.Remove(1001);
                                    MDBList.usedRegs.Remove(1002);
                                    MDBList.usedRegs.Remove(1003);
                                }
                                this.addNode(temp);
                            }
                            // Canvases, panel data and Modbus settings are read only when at least
                            // one node was loaded.
                            if (Nodes.Count != 0)
                            {
                                // Each canvas is built with this manager, filled from its XML, and
                                // then passed to addCanvas and addTab in that order.
                                foreach (XElement cans in root.Elements("Canvases").Elements("Canvas"))
                                {
                                    DesignerCanvas tempA = new DesignerCanvas(this);
                                    tempA.canVMod.Open(cans, tempA);
                                    addCanvas(tempA);
                                    addTab(tempA);
                                }
                                if (Nodes[0].NodePages.ContainsKey(0))
                                {
                                }
                                // panelVM is replaced only when the file carries PanelData;
                                // otherwise the existing view model stays.
                                if (root.Element("PanelData") != null)
                                {
                                    XElement data = root.Element("PanelData");
                                    panelVM = new PanelDataScreenViewModel(this);
                                    panelVM.DeSerialize(data);
                                }
                                if (root.Element("ModbusSettings") != null)
                                {
                                    XElement data = root.Element("ModbusSettings");
                                    ourModbusSettings = new ModbusSettings();
                                    ourModbusSettings.DeSerialize(data);
                                }
                            }
                            // Title blocks restore their node page only after every canvas has
                            // been loaded.
                            foreach (DesignerCanvas can in ExistingCanvas)
                            {
                                foreach (DesignerItem item in can.Children.OfType<DesignerItem>())
                                {
                                    if (item.itemType != null)
                                    {
                                        if (item.itemType == "TitleBlock")
                                        {
                                            ((TitleBlock)item.Content).restoreNodePage();
                                        }
                                    }
                                }
                            }
                            // Off-page references are resolved before they are colored.
                            resolveOffpages();
                            colorOffpages();
                        }
                        // Runs even when the version check failed, over whatever canvases are
                        // present in ExistingCanvas.
                        foreach (DesignerCanvas can in ExistingCanvas)
                        {
                            can.canVMod.fixAdjornerInheritance(can);
                            MDBList.addCanvas(can);
                        }
                        // Duplicate checking runs only after every canvas has been added to the
                        // Modbus list.
                        MDBList.checkForDuplicates();
                        // Tag correction runs last, so it sees the fixed adjoiner inheritance and
                        // the fully loaded canvases.
                        correctInheritedTagValues();
                    }
                    catch (Exception o) { throw o; }
                }

        /// <summary>
        /// Entry point for opening a saved file. State is cleared only after a root element has
        /// been obtained, so a null root leaves the current drawing in place. Any failure while
        /// loading is shown to the user rather than thrown.
        /// </summary>
        public void Open()
        {
            try
            {
                XElement root = LoadSerializedDataFromFile();
                if (root != null)
                {
                    // Cleanup must come before openXML, because openXML adds nodes and canvases to
                    // the existing collections.
                    cleanupNodeManager();
                    openXML(root);
                }
            }
            catch (Exception e)
            {
                // Every exception is reported as a version incompatibility, with the exception
                // text and stack trace, in a dialog owned by the main window.
                MessageBox.Show(System.Windows.Application.Current.MainWindow, "This save file is from an incompatible version\n" + e.ToString() + "\n" + e.StackTrace, "Can't Open", MessageBoxButton.OK);

            }
        }



        /// <summary>
        /// Loads the compare file and passes its root to openCompXML. Unlike Open, it does not
        /// clear state first and does not catch exceptions.
        /// </summary>
        public void OpenCompare()
        {
            XElement root = LoadSerializedDataFromCompFile();
            if (root != null)
            {
                openCompXML(root);
            }
        }



        /// <summary>
        /// Iterated by openXML and correctInheritedTagValues without a null check, so it must be
        /// assigned before either runs.
        /// </summary>
        private List<DesignerCanvas> ExistingCanvas;
        /// <summary>
        /// Replaced by openXML with a new view model deserialized from PanelData when that element
        /// is present.
        /// </summary>
        public PanelDataScreenViewModel panelVM;
	}
}
