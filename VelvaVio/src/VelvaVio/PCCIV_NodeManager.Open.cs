/*
 * Loads a saved drawing from XML into the node manager, then repairs tag settings that depend on
 * wiring. Open gets the root element from LoadSerializedDataFromFile, clears the current state
 * with cleanupNodeManager and passes the root to openXML. openXML reads header values into
 * DrawFileInfo, loads the matching item definition, then reads nodes, canvases, panel data and
 * Modbus settings in that order. Once the canvases exist, it fixes adjoiner inheritance, registers
 * each sheet with MDBList and calls correctInheritedTagValues last. That method walks each tag
 * item's connections and copies value types and scaling fields from the block pins it is wired to.
 * OpenCompare loads a comparison file without calling cleanupNodeManager and without catching
 * exceptions.
 */
using DraveZa_Library;
using ColorFont;
using Microsoft.Win32;
using Modbus;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.View.Resources;
using VelvaVio.ViewModel;
using System;
using System.Diagnostics;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace VelvaVio

{
    public partial class PCCIV_NodeManager
        

    {
        /// <summary>
        /// Makes three kinds of tag items (multi-tags, data tag flags and alarm tag flags) take
        /// their value type, scaling and default type from the block pins they are wired to. It
        /// must run after every canvas and connection has been loaded, as openXML does. For each
        /// sheet it makes two passes over the items. The first pass sets value types, type indexes
        /// and treat-as for multi-tags and data tags. The second pass copies scaling fields into
        /// alarm tags and copies them again into data tags.
        /// </summary>
        private void correctInheritedTagValues()
        {
            // Sheets are handled one at a time, and the second pass over a sheet starts only after
            // the first pass over that sheet has finished.
            foreach (DesignerCanvas sheet in ExistingCanvas)
            {
                foreach (DesignerItem item in sheet.Children.OfType<DesignerItem>())
                {
                    // Multi-tag branch: every tag in ItemToTagList is updated from the wires that
                    // leave the multi-tag's TagBlock.
                    if (item.MultiTag != null)
                    {
                        // GetConnectors fills this list with the connectors that belong to the
                        // item on its parent canvas. Every wire on those connectors is then
                        // checked.
                        List<Connector> Cns = new List<Connector>();
                        (item.Parent as DesignerCanvas).GetConnectors(item, Cns);
                        foreach (Connector connector in Cns)
                        {
                            foreach (Connection wire in connector.conVMod.ConnectionsLt)
                            {
                                // Only wires whose source connector sits on the multi-tag's
                                // TagBlock are used, so the block on the sink end is the one that
                                // decides the values.
                                if (wire.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item.MultiTag.TagBlock)
                                {
                                    // A wire whose input pin does not match the first key of
                                    // ItemToTagList is hidden but is still processed below.
                                    // ItemToTagList must hold at least one key here, or the index
                                    // throws. Each matching wire rewrites every tag, so with
                                    // several wires the last one enumerated sets the final values.
                                    if (wire.connVMod.InputBi.itemID != item.MultiTag.ItemToTagList.Keys.ToList()[0])
                                        wire.connVMod.HideConnection = true;
                                    // The sink item is the block this multi-tag feeds.
                                    DesignerItem other = wire.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                                    // The input pin on the sink end supplies the default tag type
                                    // and the scaling copied below.
                                    BlockItem PrimaryInput = wire.connVMod.InputBi;

                                    //use the other item to update display names and valtypes in this item
                                    foreach (int key in item.MultiTag.ItemToTagList.Keys)
                                    {
                                        // Display names are rebuilt only when the sink is a Block.
                                        // For other sink types the names are left as they are.
                                        if (other.itemType == "Block")
                                        {
                                            BlockVM othervm = (BlockVM)other.Content;
                                            // Each key is used as an index into the sink block's
                                            // Inputs, so keys must be valid input positions on
                                            // that block. Parentheses and slashes are removed from
                                            // the block name first: "PID (A/B)" becomes "PID AB"
                                            // before it is passed to GetTagName with the block
                                            // number and the input's short name.
                                            string qualTagname = GetTagName((uint)othervm.blockNumber, othervm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), othervm.Inputs[key].shortName);
                                            item.MultiTag.ItemToTagList[key].DisplayName = qualTagname;
                                        }
                                    }
                                    // Every tag in the list gets the same value type, and
                                    // item.valType takes the same value, so the item matches its
                                    // tags.
                                    foreach (Tag t in item.MultiTag.ItemToTagList.Values)
                                    {
                                        if (other.itemType == "Block")
                                        {
                                            // For a Block sink, the input pin's default tag type
                                            // decides: "BIT" gives BIT, and any other type gives
                                            // register.
                                            if (PrimaryInput.DefaultTagType == "BIT")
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
                                        else if (other.valType == "BIT")
                                        {
                                            t.valueType = "BIT";
                                            item.valType = "BIT";
                                        }
                                        else
                                        {
                                            t.valueType = "register";
                                            item.valType = "register";
                                        }

                                        // The scaling and default-type fields come from the wire's
                                        // input pin. This is the same pin as PrimaryInput.
                                        t.internalType = wire.connVMod.InputBi.InternalType;
                                        t.internalDecPt = wire.connVMod.InputBi.InternalDecPt;
                                        t.tagReadDivisor = wire.connVMod.InputBi.TagReadDivisor;
                                        t.tagWriteMultiplier = wire.connVMod.InputBi.TagWriteMultiplier;
                                        t.defaultTagType = wire.connVMod.InputBi.DefaultTagType;
                                        t.defaultTagDecPt = wire.connVMod.InputBi.DefaultTagDecPt;
                                        // Maps the default type onto the type and sign indexes.
                                        // For example, "SINT32" gives Long_integer and signed.
                                        // "BIT" and any unlisted string leave both indexes as they
                                        // were.
                                        switch (t.defaultTagType)
                                        {
                                            // UINT16 uses the short type index with the unsigned
                                            // sign index. SINT16 below uses the same type index
                                            // with the signed sign index.
                                            case "UINT16":
                                                t.valTypeIndex = (int)TagValType.short_signed;
                                                t.signIndex = (int)TagSignType.unsigned;
                                                break;
                                            case "SINT16":
                                                t.valTypeIndex = (int)TagValType.short_signed;
                                                t.signIndex = (int)TagSignType.signed;
                                                break;
                                            case "SINT32":
                                                t.valTypeIndex = (int)TagValType.Long_integer;
                                                t.signIndex = (int)TagSignType.signed;
                                                break;
                                            case "FLOAT":
                                                t.valTypeIndex = (int)TagValType.Float;
                                                t.signIndex = (int)TagSignType.unsigned;
                                                break;
                                            case "BIT":
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    // Data tag flag branch. A wire can end at the flag's TagBlock (the tag is fed
                    // from a source) or start at it (the tag drives a sink), and each direction
                    // reads the opposite end.
                    if (item.dt != null && item.dt.TagBlock.itemType == "DataTagFlag")
                    {
                        List<Connector> Cns = new List<Connector>();
                        (item.Parent as DesignerCanvas).GetConnectors(item, Cns);
                        foreach (Connector connector in Cns)
                        {
                            foreach (Connection wire in connector.conVMod.ConnectionsLt)
                            {
                                // tracedWire can be replaced below by the wire that comes from the
                                // real source, while the original wire stays the loop variable.
                                Connection tracedWire = wire;
                                // Case where the tag is fed: the wire's sink is the flag's
                                // TagBlock.
                                if (tracedWire.connVMod.SinkCt.conVMod.ParentDesignerItemDI == item.dt.TagBlock)
                                {                                    
                                    // If the source end has no parent item or is an adjoiner dot,
                                    // the wire is a branch. The branch source connection is
                                    // followed back through adjoiners to reach the wire that
                                    // leaves the actual source item.
                                    if (tracedWire.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tracedWire.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                    {
                                        Connection temp = tracedWire.connVMod.SourceCt.conVMod.branchConnectionSource;
                                        // With no branch source connection, tracedWire stays as
                                        // the original wire.
                                        if (temp != null)
                                        {
                                            temp = temp.connVMod.traceBackAdjoiner();
                                            tracedWire = temp;
                                        }
                                    }
                                    DesignerItem other = tracedWire.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    // The source block's output pin supplies the type and scaling
                                    // for a fed tag.
                                    BlockItem sourceOutput = tracedWire.connVMod.OutputBi;
  
                                    if (other.itemType == "Block")
                                    {
                                        // For a Block source with no output pin on the wire, the
                                        // value types are left unchanged.
                                        if (sourceOutput != null)
                                        {
                                            if (sourceOutput.DefaultTagType == "BIT")
                                            {
                                                item.dt.valueType = "BIT";
                                                item.valType = "BIT";
                                            }
                                            else
                                            {
                                                // The register branches also set dt.valType to match
                                                // valueType. The BIT branches leave dt.valType as it
                                                // was.
                                                item.dt.valueType = "register";
                                                item.dt.valType = item.dt.valueType;
                                                item.valType = "register";
                                            }
                                        }
                                    }
                                    else if (other.valType == "BIT")
                                    {
                                        item.dt.valueType = "BIT";
                                        item.valType = "BIT";
                                    }
                                    else if (other.valType == "null")
                                    {
                                        //dont force with incomplete blocks
                                    }
                                    else
                                    {
                                        // Any other non-block source valType gives register. The
                                        // "null" marker case above leaves everything alone.
                                        item.dt.valueType = "register";
                                        item.dt.valType = item.dt.valueType;
                                        item.valType = "register";
                                    }

                                    // Scaling is copied only when an output pin is known.
                                    // Otherwise internalType is marked "error" and the other
                                    // fields keep their previous values.
                                    if (tracedWire.connVMod.OutputBi != null)
                                    {
                                        item.dt.internalType = tracedWire.connVMod.OutputBi.InternalType;
                                        item.dt.internalDecPt = tracedWire.connVMod.OutputBi.InternalDecPt;
                                        item.dt.tagReadDivisor = tracedWire.connVMod.OutputBi.TagReadDivisor;
                                        item.dt.tagWriteMultiplier = tracedWire.connVMod.OutputBi.TagWriteMultiplier;
                                        item.dt.defaultTagType = tracedWire.connVMod.OutputBi.DefaultTagType;
                                        item.dt.defaultTagDecPt = tracedWire.connVMod.OutputBi.DefaultTagDecPt;
                                    }
                                    else { item.dt.internalType = "error"; }

                                    // Uses the same default-type mapping as the multi-tag branch.
                                    // If no output pin was found, defaultTagType still holds its
                                    // earlier value and is mapped from that.
                                    switch (item.dt.defaultTagType)
                                    {
                                        case "BIT":
                                            break;
                                        case "UINT16":
                                            item.dt.valTypeIndex = (int)TagValType.short_signed;
                                            item.dt.signIndex = (int)TagSignType.unsigned;
                                            break;
                                        case "SINT16":
                                            item.dt.valTypeIndex = (int)TagValType.short_signed;
                                            item.dt.signIndex = (int)TagSignType.signed;
                                            break;
                                        case "SINT32":
                                            item.dt.valTypeIndex = (int)TagValType.Long_integer;
                                            item.dt.signIndex = (int)TagSignType.signed;
                                            break;
                                        case "FLOAT":
                                            item.dt.valTypeIndex = (int)TagValType.Float;
                                            item.dt.signIndex = (int)TagSignType.unsigned;
                                            break;
                                    }
                                }

                               else if (tracedWire.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item.dt.TagBlock)
                                {
                                    
                                    // Case where the tag drives something: the wire starts at the
                                    // TagBlock, so the sink item and its input pin are read
                                    // instead.
                                    DesignerItem other = tracedWire.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                                    BlockItem sinktag = tracedWire.connVMod.InputBi;
                                    if (other.itemType == "Block")
                                    {
                                        // A Block sink with no input pin on the wire leaves the
                                        // value types unchanged.
                                        if (sinktag == null) { }
                                        else if (sinktag.DefaultTagType == "BIT")
                                        {
                                            item.dt.valueType = "BIT";
                                            item.valType = "BIT";
                                        }
                                        else
                                        {
                                            item.dt.valueType = "register";
                                            item.dt.valType = item.dt.valueType;
                                            item.valType = "register";
                                        }
                                    }
                                    else if (other.valType == "BIT")
                                    {
                                        item.dt.valueType = "BIT";
                                        item.valType = "BIT";
                                    }
                                    else
                                    {
                                        item.dt.valueType = "register";
                                        item.dt.valType = item.dt.valueType;
                                        item.valType = "register";
                                    }

                                    // Scaling comes from the sink's input pin. Without one,
                                    // internalType is set to "error".
                                    if (tracedWire.connVMod.InputBi != null)
                                    {
                                        item.dt.internalType = tracedWire.connVMod.InputBi.InternalType;
                                        item.dt.internalDecPt = tracedWire.connVMod.InputBi.InternalDecPt;
                                        item.dt.tagReadDivisor = tracedWire.connVMod.InputBi.TagReadDivisor;
                                        item.dt.tagWriteMultiplier = tracedWire.connVMod.InputBi.TagWriteMultiplier;
                                        item.dt.defaultTagType = tracedWire.connVMod.InputBi.DefaultTagType;
                                        item.dt.defaultTagDecPt = tracedWire.connVMod.InputBi.DefaultTagDecPt;
                                    }
                                    else { item.dt.internalType = "error"; }

                                    // Same mapping of default type onto type and sign indexes as
                                    // in the fed case.
                                    switch (item.dt.defaultTagType)
                                    {
                                        case "BIT":
                                            break;
                                        case "UINT16":
                                            item.dt.valTypeIndex = (int)TagValType.short_signed;
                                            item.dt.signIndex = (int)TagSignType.unsigned;
                                            break;
                                        case "SINT16":
                                            item.dt.valTypeIndex = (int)TagValType.short_signed;
                                            item.dt.signIndex = (int)TagSignType.signed;
                                            break;
                                        case "SINT32":
                                            item.dt.valTypeIndex = (int)TagValType.Long_integer;
                                            item.dt.signIndex = (int)TagSignType.signed;
                                            break;
                                        case "FLOAT":
                                            item.dt.valTypeIndex = (int)TagValType.Float;
                                            item.dt.signIndex = (int)TagSignType.unsigned;
                                            break;
                                    }


                                }
                            }
                        }
                        // Runs once per data tag flag item after all of its wires have been
                        // handled, including when no wire matched either direction. It therefore
                        // sees the values from this first pass, not the copies made in the second
                        // pass below.
                        item.dt.resolveTreatAs();
                    }


                }

                //"Datatags" with DataFlagTags attached need data from those DataFlagTags
                foreach (DesignerItem item in sheet.Children.OfType<DesignerItem>())
                {
                    // Alarm tag flag branch: copies scaling and default type from the connected
                    // pin. The value type is set to the default type string itself, not to BIT or
                    // register.
                    if (item.at != null && item.at.TagBlock.itemType == "AlarmTagFlag")
                    {
                        List<Connector> Cns = new List<Connector>();
                        (item.Parent as DesignerCanvas).GetConnectors(item, Cns);
                        foreach (Connector connector in Cns)
                        {
                            foreach (Connection wire in connector.conVMod.ConnectionsLt)
                            {
                                // Case where the alarm tag is fed: the wire ends at its TagBlock,
                                // and the output pin on the source side supplies the values.
                                if (wire.connVMod.SinkCt.conVMod.ParentDesignerItemDI == item.at.TagBlock)
                                {
                                    Connection tracedWire = wire;
                                    // Branches through adjoiner dots are traced back by calling
                                    // traceBackAdjoiner on the wire itself. The first-pass data
                                    // tag code goes through branchConnectionSource instead.
                                    if (tracedWire.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tracedWire.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                    {
                                        tracedWire = wire.connVMod.traceBackAdjoiner();
                                    }

                                    if (tracedWire.connVMod.OutputBi != null)
                                    {
                                        item.at.internalType = tracedWire.connVMod.OutputBi.InternalType;
                                        item.at.internalDecPt = tracedWire.connVMod.OutputBi.InternalDecPt;
                                        item.at.tagReadDivisor = tracedWire.connVMod.OutputBi.TagReadDivisor;
                                        item.at.tagWriteMultiplier = tracedWire.connVMod.OutputBi.TagWriteMultiplier;
                                        item.at.defaultTagType = tracedWire.connVMod.OutputBi.DefaultTagType;
                                        item.at.defaultTagDecPt = tracedWire.connVMod.OutputBi.DefaultTagDecPt;
                                    }
                                    else { item.at.internalType = "error"; }
                                    // valType takes the raw default type, for example "SINT16",
                                    // and the item takes the same value. The number of digits
                                    // after the decimal point is reset to "0" each time.
                                    item.at.valType = item.at.defaultTagType;
                                    item.valType = item.at.valType;
                                    item.at.digitsafterDP = "0";
                                }
                                else if (wire.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item.at.TagBlock)
                                {
                                    if (wire.connVMod.InputBi != null)
                                    {
                                        item.at.internalType = wire.connVMod.InputBi.InternalType;
                                        item.at.internalDecPt = wire.connVMod.InputBi.InternalDecPt;
                                        item.at.tagReadDivisor = wire.connVMod.InputBi.TagReadDivisor;
                                        item.at.tagWriteMultiplier = wire.connVMod.InputBi.TagWriteMultiplier;
                                        item.at.defaultTagType = wire.connVMod.InputBi.DefaultTagType;
                                        item.at.defaultTagDecPt = wire.connVMod.InputBi.DefaultTagDecPt;
                                    }
                                    else { item.at.internalType = "error"; }
                                    // As in the fed case, the value type follows the default type
                                    // and the decimal digits are reset.
                                    item.at.valType = item.at.defaultTagType;
                                    item.valType = item.at.valType;
                                    item.at.digitsafterDP = "0";
                                }
                            }
                        }
                    }
                    // Second pass for data tag flags: only the scaling and default-type fields are
                    // copied again, overwriting what the first pass stored. The value type, type
                    // indexes and treat-as are not recomputed here.
                    if (item.dt != null && item.dt.TagBlock.itemType == "DataTagFlag")
                    {
                        List<Connector> Cns = new List<Connector>();
                        (item.Parent as DesignerCanvas).GetConnectors(item, Cns);
                        foreach (Connector connector in Cns)
                        {
                            foreach (Connection wire in connector.conVMod.ConnectionsLt)
                            {
                                if (wire.connVMod.SinkCt.conVMod.ParentDesignerItemDI == item.dt.TagBlock)
                                {
                                    Connection tracedWire = wire;
                                    // Traced with traceBackAdjoiner on the wire, which matches the
                                    // alarm tag code above rather than the first data-tag pass.
                                    if (tracedWire.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tracedWire.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                    {
                                        tracedWire = wire.connVMod.traceBackAdjoiner();
                                    }

                                    // A missing output pin marks internalType "error", and the
                                    // other fields keep what the first pass set.
                                    if (tracedWire.connVMod.OutputBi != null)
                                    {
                                        item.dt.internalType = tracedWire.connVMod.OutputBi.InternalType;
                                        item.dt.internalDecPt = tracedWire.connVMod.OutputBi.InternalDecPt;
                                        item.dt.tagReadDivisor = tracedWire.connVMod.OutputBi.TagReadDivisor;
                                        item.dt.tagWriteMultiplier = tracedWire.connVMod.OutputBi.TagWriteMultiplier;
                                        item.dt.defaultTagType = tracedWire.connVMod.OutputBi.DefaultTagType;
                                        item.dt.defaultTagDecPt = tracedWire.connVMod.OutputBi.DefaultTagDecPt;
                                    }
                                    else { item.dt.internalType = "error"; }
                                }
                                else if (wire.connVMod.SourceCt.conVMod.ParentDesignerItemDI == item.dt.TagBlock)
                                {
                                    // For a wire starting at the TagBlock, the sink's input pin
                                    // supplies the fields.
                                    if (wire.connVMod.InputBi != null)
                                    {
                                        item.dt.internalType = wire.connVMod.InputBi.InternalType;
                                        item.dt.internalDecPt = wire.connVMod.InputBi.InternalDecPt;
                                        item.dt.tagReadDivisor = wire.connVMod.InputBi.TagReadDivisor;
                                        item.dt.tagWriteMultiplier = wire.connVMod.InputBi.TagWriteMultiplier;
                                        item.dt.defaultTagType = wire.connVMod.InputBi.DefaultTagType;
                                        item.dt.defaultTagDecPt = wire.connVMod.InputBi.DefaultTagDecPt;
                                    }
                                    else { item.dt.internalType = "error"; }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds the drawing from a parsed XML root. Header values go into DrawFileInfo, and
        /// nodes, canvases and settings are loaded only when the loaded item definition matches the
        /// file. Post-load fixes run whether or not they matched.
        /// </summary>
        private void openXML(XElement root)
        {
            
            // The change flag is cleared first, so loading the file alone does not count as
            // unsaved changes.
            DrawFileInfo.ChangesMade = false;
            // A null root leaves everything untouched except the cleared change flag.
            if (root == null)
                return;
            string nodeMan_DrawVersion = "";
            if (root.Element("CreatedwithDraveZaversion") != null) nodeMan_DrawVersion = root.Element("CreatedwithDraveZaversion").Value;
            // When both version elements are present, the second one read wins.
            if (root.Element("CreatedwithFSCDrawversion") != null) nodeMan_DrawVersion = root.Element("CreatedwithFSCDrawversion").Value;
            string[] parts = nodeMan_DrawVersion.Split('.');
            if (parts.Length == 4 && parts.All(part => int.TryParse(part, out _)))
            {
                DrawFileInfo.DrawVersion = ( int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
            }
            if (DrawFileInfo.DrawVersion.Major < 0 ||
                (DrawFileInfo.DrawVersion.Major == 0 && DrawFileInfo.DrawVersion.Minor < 1) ||
                (DrawFileInfo.DrawVersion.Major == 0 && DrawFileInfo.DrawVersion.Minor == 1 && DrawFileInfo.DrawVersion.Build < 0) ||
                 (DrawFileInfo.DrawVersion.Major == 0 && DrawFileInfo.DrawVersion.Minor == 1 && DrawFileInfo.DrawVersion.Build == 0 && DrawFileInfo.DrawVersion.Revision <= 31))
            {
                _ = MessageBox.Show("Since version 0.1.0.31 of PC4Draw, block size and connection control have changed.\nAlthough opening this old file will retain all blockware logic and parameters, blocks and connections may look messy.\nPlease use a version that begins with 0.0. if you wish to retain the old block dimensions.", "Old File Warning", MessageBoxButton.OK);
            }
            if (root.Element("CreatedOnDate") != null) DrawFileInfo.MadeOnDate = root.Element("CreatedOnDate").Value;
            if (root.Element("LastRevisionDate") != null) DrawFileInfo.RevisedOnDate = root.Element("LastRevisionDate").Value;
            // A file without a RuleSet element gets rule set 0.
            if (root.Element("RuleSet") != null)
                DrawFileInfo.RuleSet = Convert.ToInt16(root.Element("RuleSet").Value);
            else
                DrawFileInfo.RuleSet = 0;
            // DingoItemDef is read without a presence check, so a file that lacks it raises an
            // exception, which Open reports.
            string itemdefVersion = root.Element("DingoItemDef").Value;
            string firmwareVerVersion = null;
            if (root.Element("FirmwareSpec") != null) firmwareVerVersion = root.Element("FirmwareSpec").Value;
            // openBlockwareVersion receives the firmware spec when the file has one. Otherwise it
            // receives "1". With an empty item definition version, no definition is opened.
            if(itemdefVersion!=null && itemdefVersion != "" && firmwareVerVersion != null && firmwareVerVersion != "")
            {
                openBlockwareVersion(itemdefVersion,firmwareVerVersion);
            }
            else if (itemdefVersion != null && itemdefVersion != "")
            {
                openBlockwareVersion(itemdefVersion, "1");
            }

            // Everything up to the offpage and check calls is read only when a definition is
            // loaded and its version equals the file's item definition version. When they differ,
            // nodes and canvases are not read from the file, but the loops after this block still
            // run.
            if (LoadedDef != null && LoadedDef.Version == Convert.ToInt16(itemdefVersion))
            {
                if (root.Element("DrawingNotes") != null)
                {
                    DrawFileInfo.DrawingNotes = root.Element("DrawingNotes").Value;
                }
                if (root.Element("OptionBoard1") != null)
                {
                    DrawFileInfo.OptionBoard1 = Convert.ToInt16(root.Element("OptionBoard1").Value);
                }
                if (root.Element("OptionBoard2") != null)
                {
                    DrawFileInfo.OptionBoard2 = Convert.ToInt16(root.Element("OptionBoard2").Value);
                }
                if (root.Element("OptionBoard3") != null)
                {
                    DrawFileInfo.OptionBoard3 = Convert.ToInt16(root.Element("OptionBoard3").Value);
                }
                if (root.Element("BlockwareID") != null)
                {
                    DrawFileInfo.BlockwareID = root.Element("BlockwareID").Value;
                }
                if (root.Element("BlockwareRevision") != null)
                {
                    DrawFileInfo.BlockwareVer = root.Element("BlockwareRevision").Value;
                }
                if (root.Element("BlockwareDescription") != null)
                {
                    DrawFileInfo.BlockwareDes = root.Element("BlockwareDescription").Value;
                }
                // JobNumber, CustomerName and both author elements are read only when JobName
                // exists, and they must all be present then.
                if (root.Element("JobName") != null)
                {
                    DrawFileInfo.JobName = root.Element("JobName").Value;
                    DrawFileInfo.JobNumber = root.Element("JobNumber").Value;
                    DrawFileInfo.CustomerName = root.Element("CustomerName").Value;
                    DrawFileInfo.OrigAuthor = root.Element("OriginalAuthor").Value;
                    DrawFileInfo.RevAuthor = root.Element("RevisionAuthor").Value;
                }
                // The old and new global IDs start equal after loading.
                if (root.Element("GlobalID") != null)
                {
                    DrawFileInfo.oldglobalID = Convert.ToUInt16(root.Element("GlobalID").Value);
                    DrawFileInfo.newglobalID = DrawFileInfo.oldglobalID;
                }

                // Each panel with a name creates a Block, but only the one named "Panel1" is
                // stored, in Panel1.
                foreach (XElement xE in root.Elements("Panels").Elements("Panel"))
                {
                    if (xE.Element("PanelName") != null)
                    {
                        Block addedPanel = new Block();
                        addedPanel.Name = xE.Element("PanelName").Value.ToString();
                        if (addedPanel.Name == "Panel1")
                        {
                            Panel1 = addedPanel;
                        }
                    }
                }

                // Node elements are first looked for under the name PCCIV_Node, and the generic
                // Node name is used when none are found.
                IEnumerable<XElement> xmlAllNodes = root.Elements("Nodes").Elements("PCCIV_Node");
                if (xmlAllNodes.Count() == 0) xmlAllNodes = root.Elements("Nodes").Elements("Node");
                foreach (XElement xE in xmlAllNodes)
                {
                    PCCIV_Node addedNode = new PCCIV_Node(this);
                    addedNode.NodeNumber = Convert.ToInt16(xE.Element("NodeNumber").Value.ToString());
                    addedNode.Description = xE.Element("Description").Value.ToString();
                    if (xE.Element("PLINK_IA_Enabled") != null)
                    {
                        addedNode.PLINK_IA_Enabled = Convert.ToByte(xE.Element("PLINK_IA_Enabled").Value.ToString());
                    }
                    // BlockIncrement is read only when NextBlockNum exists, so both must be
                    // present together.
                    if (xE.Element("NextBlockNum") != null)
                    {
                        addedNode.nextBlocknum = Convert.ToInt16(xE.Element("NextBlockNum").Value.ToString());
                        addedNode.nextBlockincrement = Convert.ToInt16(xE.Element("BlockIncrement").Value.ToString());
                    }
                    //must disable
                    if (addedNode.PLINK_IA_Enabled == 0)
                    {
                        // Registers 1001 to 1003 are removed from the used-register list whenever
                        // a loaded node has PLINK_IA_Enabled equal to 0. One such node is enough.
                        MDBList.usedRegs.Remove(1001);
                        MDBList.usedRegs.Remove(1002);
                        MDBList.usedRegs.Remove(1003);
                    }
                    // addNode registers the node with the manager, and Nodes.Count below depends
                    // on it.
                    addNode(addedNode);
                }
                // Canvases, panel data and Modbus settings are read only when at least one node
                // was loaded.
                if (Nodes.Count != 0)
                {
                    foreach (XElement xE in root.Elements("Canvases").Elements("Canvas"))
                    {
                        DesignerCanvas DesignerCanvas1 = new DesignerCanvas(this);
                        // Each canvas rebuilds its own items and connections from its XML element,
                        // and is added to the canvas list and given a tab.
                        DesignerCanvas1.canVMod.Open(xE, DesignerCanvas1, ControllerType.PCC4);
                        addCanvas(DesignerCanvas1);
                        addTab(DesignerCanvas1);
                    }

                    Nodes[0].NodePages.ContainsKey(0);

                    if(root.Element("PanelData") != null) 
                    {
                        XElement pd = root.Element("PanelData");
                        // A new panel view model is created only when the file has panel data.
                        // Otherwise panelVM keeps its current value.
                        panelVM = new PanelDataScreenViewModel(this);
                        panelVM.DeSerialize(pd);
                    }

                    if (root.Element("ModbusSettings") != null)
                    {
                        XElement modset = root.Element("ModbusSettings");
                        // Likewise, Modbus settings are replaced only when the element exists.
                        ourModbusSettings = new ModbusSettings();
                        ourModbusSettings.DeSerialize(modset);
                    }
                }
                // Title blocks restore their node page only after all canvases are loaded, since
                // the page they refer to must already exist.
                foreach(DesignerCanvas sheet in this.ExistingCanvas)
                {
                    foreach(DesignerItem item in sheet.Children.OfType<DesignerItem>())
                    {
                        if(item.itemType == "TitleBlock")
                        {
                            TitleBlock titleBlock = (TitleBlock)item.Content;
                            titleBlock.restoreNodePage();
                        }
                    }
                }
                // Offpage links are resolved before they are coloured, then quickCheck runs on the
                // completed drawing.
                resolveOffpages();
                colorOffpages();
                quickCheck();
            }
            // Runs even when the definition versions did not match. It works on whatever
            // ExistingCanvas holds at this point.
            foreach (DesignerCanvas sheet in ExistingCanvas)
            {
                // Adjoiner inheritance is fixed on each sheet before the sheet is added to
                // MDBList, and before correctInheritedTagValues reads connection data across
                // adjoiners.
                sheet.canVMod.fixAdjornerInheritance(sheet);
                MDBList.addCanvas(sheet);
            }
            // Duplicates are checked only after every sheet has been added, so they are found
            // across sheets.
            MDBList.checkForDuplicates();
            // Called last, because it needs every connection, pin and tag on every canvas in
            // place.
            correctInheritedTagValues();

        }

        /// <summary>
        /// Reads a drawing file and replaces the current drawing with it.
        /// </summary>
        public void Open()
        {
            try
            {
                // A null root leaves the current drawing untouched and skips the cleanup.
                XElement root = LoadSerializedDataFromFile();
                if (root != null)
                {
                    // The current state is cleared before parsing, so an exception partway through
                    // openXML leaves a partly loaded drawing.
                    cleanupNodeManager();
                    openXML(root);
                }
            }
            catch (Exception err)
            {
                // Any exception from loading or parsing is shown to the user with its text and
                // stack trace, and is not passed on to the caller.
                _=MessageBox.Show(Application.Current.MainWindow, "This save file is from an incompatible version\n"+err.ToString()+"\n"+err.StackTrace, "Can't Open", MessageBoxButton.OK);
            }
        }


        /// <summary>
        /// Loads a second file for comparison. The current drawing is not cleaned up here, and
        /// exceptions are not caught.
        /// </summary>
        public void OpenCompare()
        {
            // A null root skips openCompXML.
            XElement root = LoadSerializedDataFromCompFile();
            if (root != null)
            {
                openCompXML(root);

            }
        }
    }
}
