/*
 * Groups designer items that share an off-page name into one connector. It finds which of those
 * items carries the incoming signal and copies that signal's block output onto the wires leaving
 * the others, so values cross canvases. OffPageConnectorList holds every connector plus a list of
 * registered names; the OffPageConnector constructor registers itself there, and
 * addItem/removeItem keep each item's offscreenBlock pointing back at its connector.
 * resolveOffpageConnections runs resolveOffpages on each connector and turns its short result code
 * into error entries and optional message boxes, while colorAllOffpages runs colorOffpages to
 * recompute the source and set border brushes. Both passes write Source, SourceBlock and SourceOut
 * on the connector and OutputBi on connections, so the pass run last decides those values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.CompilerServices;
using DraveZa_Library;

namespace DraveZa
{
	/// <summary>
	/// One named off-page link: the designer items that share the name, and the source found by the
	/// last resolve or color pass. Source is one of those items, SourceBlock is the real block
	/// feeding it once AdjoinerDot items are skipped, and SourceOut is the block output taken from
	/// that wire.
	/// </summary>
	public class OffPageConnector
	{
		/// <summary>
		/// Lookups in OffPageConnectorList compare this with ==, so names differing only in case
		/// count as different connectors.
		/// </summary>
		public string Name { get; set; }
        /// <summary>
        /// Border brush for this connector; the color pass overwrites it with the same brush it
        /// gives the item border, so it mirrors the last coloring.
        /// </summary>
        public Brush defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
        /// <summary>
        /// Every designer item that shares this connector; the constructor puts its item first,
        /// addItem appends and removeItem takes out. The resolve and color passes scan only these
        /// items.
        /// </summary>
        public List<View.DesignerCanvas.DesignerItem> theseOffpages = new List<View.DesignerCanvas.DesignerItem>();
        
        //The following items make up the "Source" of an off-screen tag
        public View.DesignerCanvas.DesignerItem Source; //The source Block item (either a digital tag or analog tag)
        public View.DesignerCanvas.DesignerItem SourceBlock; //The source block just before the Source item
        public BlockItem SourceOut; //The actual block out of the SourceBlock object
        /// <summary>
        /// The item passed to the constructor; removeItem does not change it, so it can still refer
        /// to an item no longer in theseOffpages.
        /// </summary>
        public View.DesignerCanvas.DesignerItem thisItem;

        /// <summary>
        /// Makes a new Off-Page connector
        /// </summary>
        /// <param name="thisBlock">The block to be attached to the offpage connector</param>
        /// <param name="name">The name of this connector</param>
        /// <param name="list">The Offpage connector list that the new offpage connector will be added to</param>
		public OffPageConnector(View.DesignerCanvas.DesignerItem thisblock, string name, OffPageConnectorList list)
		{
            // The item is linked both ways: it joins theseOffpages and its offscreenBlock points
            // here, which removeItem and the color pass rely on. Both branches below add the
            // connector to the list, so two connectors with one name can coexist; only the names
            // list stays free of duplicates, e.g. a second "Pump" connector adds no second "Pump"
            // string.
            this.theseOffpages.Add(thisblock);
            thisblock.offscreenBlock = this;
            this.thisItem = thisblock;
            //Checks to see if the name already exists in the offpage connector list
			if (list.offpageconnectorNames.Contains(name))
			{
                //if the name does exist, then only the modified name is added.
				this.Name = name;
				list.offpageconnectors.Add(this);
			}
			else
			{
                //If the name doesn't exist, then add both the modified name and original name.
				this.Name = name;
				list.offpageconnectorNames.Add(name);
				list.offpageconnectors.Add(this);
			}
		}

        //Add another Offpage Connector
        public void addItem(View.DesignerCanvas.DesignerItem thisblock)
        {
            // Same two-way link as the constructor but with no name or list handling, so the
            // caller must already hold this connector, for instance from getOFFpageConnector.
            // Adding the same item twice puts it in the list twice.
            this.theseOffpages.Add(thisblock);
            thisblock.offscreenBlock = this;
        }

        //Remove an offpage connector
        public void removeItem(View.DesignerCanvas.DesignerItem thisblock)
        {
            // The canvas is read first because it is the route to the owning list through
            // canVMod.NMtoUse. The cast throws if the item's parent is not a DesignerCanvas.
            // List.Remove drops only the first occurrence and does nothing if the item is absent.
            View.DesignerCanvas.DesignerCanvas newCan = (View.DesignerCanvas.DesignerCanvas)thisblock.Parent;
            
            this.theseOffpages.Remove(thisblock);

            //Check to see if the removed item is the source. If so, null the Source data
            if (thisblock == Source)
            {
                // Clearing both fields keeps a removed item from still being treated as the
                // source; SourceOut keeps its value.
                Source = null;
                SourceBlock = null;
            }

            //If all the offpages are deleted, remove the off screen connector
            if(thisblock.offscreenBlock.Source == null && thisblock.offscreenBlock.theseOffpages.Count == 0)
            {
                newCan.canVMod.NMtoUse.offpageconnectors.offpageconnectors.Remove(thisblock.offscreenBlock);
                // The name removed is the item's OffPageName rather than this.Name; List.Remove
                // drops its first match and does nothing if there is none.
                newCan.canVMod.NMtoUse.offpageconnectors.offpageconnectorNames.Remove(thisblock.OffPageName);
            }
        }
        
        //Colors off pages companionly and the accurate color (connected or uncon)
        public void colorOffpages(System.Collections.Generic.List<View.DesignerCanvas.DesignerCanvas> dcs)
        {
            // Each canvas gets two passes over the items before the next canvas: the first finds
            // the source from wires entering an OffPageConnector item, the second copies SourceOut
            // onto wires leaving those items on that canvas. Source is not cleared first, so if no
            // entering wire is found the value from an earlier pass stays.
            foreach (View.DesignerCanvas.DesignerCanvas blocks in dcs)
            {
                foreach (View.DesignerCanvas.DesignerItem di in this.theseOffpages)
                {
                    // Only items of type OffPageConnector are looked at in this method; data and
                    // alarm tag flags in the list are skipped.
                    if (di.itemType == "OffPageConnector")
                    {
                        List<View.DesignerCanvas.Connector> conList = new List<View.DesignerCanvas.Connector>();
                        // GetConnectors fills conList with the item's connectors as this canvas
                        // sees them; every item is asked of every canvas.
                        blocks.GetConnectors(di, conList);
                        foreach (View.DesignerCanvas.Connector con in conList)
                        {
                            foreach (View.DesignerCanvas.Connection corn in con.conVMod.ConnectionsLt)
                            {
                                // A wire whose source connector belongs to another item is
                                // entering this item, so this item is a candidate source. If
                                // several wires enter, each one overwrites SourceOut, SourceBlock
                                // and Source, so the last wire scanned wins.
                                if (corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di)
                                {
                                    this.SourceOut = corn.connVMod.OutputBi;
                                    this.SourceBlock = corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    // tempCon moves along the chain so each step reads
                                    // branchConnection from the wire just reached rather than from
                                    // corn again.
                                    View.DesignerCanvas.Connection tempCon = corn;
                                    // Walks back over AdjoinerDot junctions and parentless
                                    // connectors: each step follows branchConnection to the wire
                                    // feeding the junction and takes its source item and OutputBi.
                                    // Example: block B feeds a dot that feeds this item; the first
                                    // read finds the dot, one step lands on B with B's output. A
                                    // missing branchConnection ends the walk with SourceBlock
                                    // null.
                                    while (SourceBlock == null || SourceBlock.itemType == "AdjoinerDot")
                                    {
                                        if (tempCon.connVMod.SourceCt.conVMod.branchConnection != null)
                                        {
                                            SourceBlock = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            SourceOut = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.OutputBi;
                                            tempCon = tempCon.connVMod.SourceCt.conVMod.branchConnection;
                                        }
                                        else
                                        {
                                            SourceBlock = null;
                                            break;
                                        }
                                    }
                                    // The item becomes the source only if the walk reached a real
                                    // block; a dead end leaves Source null but the item is still
                                    // marked below.
                                    if (SourceBlock != null)
                                        this.Source = di;
                                    else
                                        this.Source = null;
                                    // The mark is set for any entering wire, even a dead-end one,
                                    // so the coloring below can tell an item with an input but no
                                    // real block from one that only sends. This class never resets
                                    // it.
                                    di.isOffscreenSource = true;
                                }
                            }
                        }
                    }
                }
                // Second pass on the same canvas: every wire leaving an OffPageConnector item gets
                // the current SourceOut, with no type check here, unlike resolveOffpages. If
                // SourceOut is null, null is written.
                foreach (View.DesignerCanvas.DesignerItem di in this.theseOffpages)
                {
                    if (di.itemType == "OffPageConnector")
                    {
                        List<View.DesignerCanvas.Connector> conList = new List<View.DesignerCanvas.Connector>();
                        blocks.GetConnectors(di, conList);
                        foreach (View.DesignerCanvas.Connector con in conList)
                        {
                            foreach (View.DesignerCanvas.Connection corn in con.conVMod.ConnectionsLt)
                            {
                                if (corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == di)
                                    corn.connVMod.OutputBi = SourceOut;
                            }
                        }
                    }
                }
            }

            // Coloring runs after all canvases are scanned, so it uses the final Source. For a
            // leaving wire the brush depends on whether the source sits on a canvas with the same
            // Node; for an entering wire, on whether a source was found and the item was marked.
            foreach(View.DesignerCanvas.DesignerCanvas dc in dcs)
            {
                foreach (View.DesignerCanvas.DesignerItem di in this.theseOffpages)
                {
                    if (di.itemType == "OffPageConnector")
                    {
                        List<View.DesignerCanvas.Connector> conList = new List<View.DesignerCanvas.Connector>();
                        dc.GetConnectors(di, conList);
                        foreach (View.DesignerCanvas.Connector con in conList)
                        {
                            foreach (View.DesignerCanvas.Connection corn in con.conVMod.ConnectionsLt)
                            {
                                if (corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == di)
                                {
                                    if (Source != null)
                                    {
                                        // Both casts take the item's Parent as a DesignerCanvas.
                                        // Items whose canvases carry different Node values get
                                        // LightSlateGray, the same Node gets the default string,
                                        // and either way the connector's defaultBrush is set to
                                        // match. If Source is null, a leaving wire changes no
                                        // color.
                                        View.DesignerCanvas.DesignerCanvas disCan = (View.DesignerCanvas.DesignerCanvas)di.Parent;
                                        View.DesignerCanvas.DesignerCanvas souCan = (View.DesignerCanvas.DesignerCanvas)Source.Parent;
                                        if (disCan.canVMod.Node != souCan.canVMod.Node)
                                        {
                                            ((System.Windows.Controls.Border)di.Content).BorderBrush = Brushes.LightSlateGray;
                                            di.offscreenBlock.defaultBrush = Brushes.LightSlateGray;
                                        }
                                        else
                                        {
                                            ((System.Windows.Controls.Border)di.Content).BorderBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                            di.offscreenBlock.defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                        }
                                    }
                                    
                                }
                                else if(Source==null && di.isOffscreenSource)
                                {
                                    ((System.Windows.Controls.Border)di.Content).BorderBrush = (Brush)converter.ConvertFromString("#FF910808");
                                    // An entering wire on a marked item with no resolved source
                                    // gets the second brush string, both on the border just set
                                    // and here as the connector's defaultBrush.
                                    di.offscreenBlock.defaultBrush = (Brush)converter.ConvertFromString("#FF910808");
                                }
                                else
                                {
                                    ((System.Windows.Controls.Border)di.Content).BorderBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                    // Any other entering wire resets border and defaultBrush to
                                    // the default string. The check runs per wire, so an item with
                                    // several wires ends with the color chosen for its last one.
                                    di.offscreenBlock.defaultBrush = (Brush)converter.ConvertFromString("#FF0E1DB4");
                                }
                            }
                        }
                    }
                }
            }
        }

        //Resolves the Offscreen Source, finds the accurate digital or analog source and links the Offpage to it
        public short resolveOffpages(System.Collections.Generic.List<View.DesignerCanvas.DesignerCanvas> dcs)
        {
            // Returns 0 when no source was found, 1 when a second item in the group also has a
            // source wire, 2 when a source is set at the end, and 3 when the source output and a
            // receiving wire disagree on being "BIT". The flag records that the first source has
            // been taken; it persists across canvases, so source wires on two canvases also give
            // 1.
            bool flag = false;
            // Only Source is cleared; SourceBlock and SourceOut keep their earlier values until a
            // new source overwrites them, and the type pass at the end of each canvas runs
            // whenever SourceOut is non-null.
            this.Source = null;

            foreach (View.DesignerCanvas.DesignerCanvas blocks in dcs)
            {

                // Items are checked in list order and the first wire that counts as a source wins.
                // Later source wires on the same item are ignored while Source still points to it,
                // and any on a different item end the method with 1 at once. Example: items A and
                // B both have entering wires; A sets the flag, B returns 1.
                foreach (View.DesignerCanvas.DesignerItem di in this.theseOffpages)
                {
                    // The three item types are handled by three separate if blocks;
                    // OffPageConnector and AlarmTagFlag items count only wires entering them,
                    // while DataTagFlag items also count wires leaving them.
                    if (di.itemType == "OffPageConnector")
                    {
                        List<View.DesignerCanvas.Connector> conList = new List<View.DesignerCanvas.Connector>();
                        blocks.GetConnectors(di, conList);
                        foreach (View.DesignerCanvas.Connector con in conList)
                        {
                            foreach (View.DesignerCanvas.Connection corn in con.conVMod.ConnectionsLt)
                            {
                                if (corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di)
                                {
                                    // An entering wire from a real item is recorded as the source
                                    // and walked back over AdjoinerDot items as in colorOffpages.
                                    // Unlike there, a dead end also clears Source, so the result
                                    // can become 0.
                                    if (corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null)
                                    {
                                        if (!flag)
                                        {
                                            this.SourceOut = corn.connVMod.OutputBi;
                                            this.Source = di;
                                            this.SourceBlock = corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            View.DesignerCanvas.Connection tempCon = corn;
                                            // Stops at the first item that is not an AdjoinerDot,
                                            // or with both SourceBlock and Source null when no
                                            // branchConnection is left.
                                            while (SourceBlock.itemType == "AdjoinerDot")
                                            {
                                                if (tempCon.connVMod.SourceCt.conVMod.branchConnection != null)
                                                {
                                                    SourceBlock = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                    SourceOut = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.OutputBi;
                                                    tempCon = tempCon.connVMod.SourceCt.conVMod.branchConnection;
                                                }
                                                else
                                                {
                                                    SourceBlock = null;
                                                    this.Source = null;
                                                    break;
                                                }
                                            }
                                            di.isOffscreenSource = true;
                                            flag = true;
                                        }
                                        else if (di != this.Source)
                                        {
                                            return 1;
                                        }

                                        // After an entering wire from a real item, the code below
                                        // handles only parentless source connectors, so it is
                                        // skipped.
                                        continue;
                                    }

                                    // The wire starts at a connector with no parent item. Follow
                                    // branchConnection until a real, non-dot item is found. A null
                                    // branchConnection ends the walk and the wire gives no source.
                                    // 
                                    View.DesignerCanvas.Connection tempCon2 = corn;
                                    // Example: a wire starts at a bare connector whose
                                    // branchConnection leads to a wire from block C; the loop
                                    // steps once and stops on that wire, so C becomes SourceBlock
                                    // below.
                                    while (tempCon2 != null && (tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot"))
                                        tempCon2 = tempCon2.connVMod.SourceCt.conVMod.branchConnection;
                                    if (tempCon2 == null)
                                        continue;

                                    if (!flag)
                                    {
                                        this.SourceOut = tempCon2.connVMod.OutputBi;
                                        this.SourceBlock = tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                        // SourceBlock here is never an AdjoinerDot, because the
                                        // walk above stopped on a non-dot item, so the loop below
                                        // does not run.
                                        View.DesignerCanvas.Connection tempCon3 = corn;
                                        while (SourceBlock.itemType == "AdjoinerDot")
                                        {
                                            if (tempCon3.connVMod.SourceCt.conVMod.branchConnection != null)
                                            {
                                                SourceBlock = tempCon3.connVMod.SourceCt.conVMod.branchConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                SourceOut = tempCon3.connVMod.SourceCt.conVMod.branchConnection.connVMod.OutputBi;
                                                tempCon3 = tempCon3.connVMod.SourceCt.conVMod.branchConnection;
                                            }
                                            else
                                            {
                                                SourceBlock = null;
                                                break;
                                            }
                                        }

                                        // A source found this way keeps Source set, unlike the
                                        // dead-end case above, because tempCon2 reached a real
                                        // item.
                                        this.Source = di;
                                        di.isOffscreenSource = true;
                                        flag = true;
                                    }
                                    else if (di != this.Source)
                                    {
                                        return 1;
                                    }
                                }
                            }
                        }
                    }
                    // A DataTagFlag item treats an entering wire like an OffPageConnector does,
                    // with the same first-wins rule and 1 for a second item.
                    if (di.itemType == "DataTagFlag")
                    {
                        List<View.DesignerCanvas.Connector> conList = new List<View.DesignerCanvas.Connector>();
                        blocks.GetConnectors(di, conList);
                        foreach (View.DesignerCanvas.Connector con in conList)
                        {
                            foreach (View.DesignerCanvas.Connection corn in con.conVMod.ConnectionsLt)
                            {
                                if (corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di)
                                {
                                    if (!(corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null))
                                    {
                                        if (!flag)
                                        {
                                            this.SourceOut = corn.connVMod.OutputBi;
                                            this.Source = di;
                                            this.SourceBlock = corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            View.DesignerCanvas.Connection tempCon = corn;
                                            while (SourceBlock.itemType == "AdjoinerDot")
                                            {
                                                if (tempCon.connVMod.SourceCt.conVMod.branchConnection != null)
                                                {
                                                    SourceBlock = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                    SourceOut = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.OutputBi;
                                                    tempCon = tempCon.connVMod.SourceCt.conVMod.branchConnection;
                                                }
                                                else
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }
                                            di.isOffscreenSource = true;
                                            flag = true;
                                        }
                                        else if (di != this.Source)
                                        {
                                            return 1;
                                        }
                                    }
                                    else
                                    {
                                        // Same walk as in the OffPageConnector case: follow
                                        // branchConnection until a wire starting at a real,
                                        // non-dot item.
                                        View.DesignerCanvas.Connection tempCon2 = corn;
                                        while (tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                            tempCon2 = tempCon2.connVMod.SourceCt.conVMod.branchConnection;

                                        // As above, the AdjoinerDot loop that follows does not
                                        // run, since tempCon2 ends on a non-dot item.
                                        if (!flag)
                                        {
                                            this.SourceOut = tempCon2.connVMod.OutputBi;
                                            this.SourceBlock = tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            View.DesignerCanvas.Connection tempCon3 = corn;
                                            while (SourceBlock.itemType == "AdjoinerDot")
                                            {
                                                if (tempCon3.connVMod.SourceCt.conVMod.branchConnection != null)
                                                {
                                                    SourceBlock = tempCon3.connVMod.SourceCt.conVMod.branchConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                    SourceOut = tempCon3.connVMod.SourceCt.conVMod.branchConnection.connVMod.OutputBi;
                                                    tempCon3 = tempCon3.connVMod.SourceCt.conVMod.branchConnection;
                                                }
                                                else
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }

                                            this.Source = di;
                                            di.isOffscreenSource = true;
                                            flag = true;
                                        }
                                        else if (di != this.Source)
                                        {
                                            return 1;
                                        }
                                    }
                                    // Entering wires end here; the code below handles only wires
                                    // whose source connector belongs to this item, that is, wires
                                    // leaving the tag flag.
                                    continue;
                                }
                                // A wire leaving a DataTagFlag also makes it the source: SourceOut
                                // becomes the wire's InputBi and SourceBlock the item at the sink
                                // end. Example: tag flag T is wired out to block D; T becomes
                                // Source, D becomes SourceBlock and D's input BlockItem becomes
                                // SourceOut. Wires with no sink item are ignored.
                                if (corn.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null)
                                {
                                    if (!flag)
                                    {
                                        this.SourceOut = corn.connVMod.InputBi;
                                        this.Source = di;
                                        this.SourceBlock = corn.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                                        View.DesignerCanvas.Connection tempCon = corn;
                                        while (SourceBlock.itemType == "AdjoinerDot")
                                        {
                                            if (tempCon.connVMod.SourceCt.conVMod.branchConnection != null)
                                            {
                                                SourceBlock = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                SourceOut = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.OutputBi;
                                                tempCon = tempCon.connVMod.SourceCt.conVMod.branchConnection;
                                            }
                                            else
                                            {
                                                SourceBlock = null;
                                                break;
                                            }
                                        }
                                        di.isOffscreenSource = true;
                                        flag = true;
                                    }
                                    else if (di != this.Source)
                                    {
                                        return 1;
                                    }
                                }
                            }
                        }
                    }
                    // AlarmTagFlag items are treated like DataTagFlag items for entering wires
                    // only; a wire leaving an alarm tag flag never makes it a source.
                    if (di.itemType == "AlarmTagFlag")
                    {
                        List<View.DesignerCanvas.Connector> conList = new List<View.DesignerCanvas.Connector>();
                        blocks.GetConnectors(di, conList);
                        foreach (View.DesignerCanvas.Connector con in conList)
                        {
                            foreach (View.DesignerCanvas.Connection corn in con.conVMod.ConnectionsLt)
                            {
                                if (corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di)
                                {
                                    if (!(corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null))
                                    {
                                        if (!flag)
                                        {
                                            this.SourceOut = corn.connVMod.OutputBi;
                                            this.Source = di;
                                            this.SourceBlock = corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            View.DesignerCanvas.Connection tempCon = corn;
                                            while (SourceBlock.itemType == "AdjoinerDot")
                                            {
                                                if (tempCon.connVMod.SourceCt.conVMod.branchConnection != null)
                                                {
                                                    SourceBlock = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                    SourceOut = tempCon.connVMod.SourceCt.conVMod.branchConnection.connVMod.OutputBi;
                                                    tempCon = tempCon.connVMod.SourceCt.conVMod.branchConnection;
                                                }
                                                else
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }
                                            di.isOffscreenSource = true;
                                            flag = true;
                                        }
                                        else if (di != this.Source)
                                        {
                                            return 1;
                                        }
                                    }
                                    else
                                    {
                                        View.DesignerCanvas.Connection tempCon2 = corn;
                                        while (tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                            tempCon2 = tempCon2.connVMod.SourceCt.conVMod.branchConnection;

                                        if (!flag)
                                        {
                                            this.SourceOut = tempCon2.connVMod.OutputBi;
                                            this.SourceBlock = tempCon2.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                            View.DesignerCanvas.Connection tempCon3 = corn;
                                            while (SourceBlock.itemType == "AdjoinerDot")
                                            {
                                                if (tempCon3.connVMod.SourceCt.conVMod.branchConnection != null)
                                                {
                                                    SourceBlock = tempCon3.connVMod.SourceCt.conVMod.branchConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                                    SourceOut = tempCon3.connVMod.SourceCt.conVMod.branchConnection.connVMod.OutputBi;
                                                    tempCon3 = tempCon3.connVMod.SourceCt.conVMod.branchConnection;
                                                }
                                                else
                                                {
                                                    SourceBlock = null;
                                                    break;
                                                }
                                            }

                                            this.Source = di;
                                            di.isOffscreenSource = true;
                                            flag = true;
                                        }
                                        else if (di != this.Source)
                                        {
                                            return 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Type pass for this canvas once a source output is known: each wire leaving an
                // OffPageConnector item takes SourceOut as its OutputBi unless the two sides
                // differ on "BIT".
                if (this.SourceOut != null)
                {
                    foreach (View.DesignerCanvas.DesignerItem di in this.theseOffpages)
                    {
                        if (di.itemType == "OffPageConnector")
                        {
                            List<View.DesignerCanvas.Connector> conList = new List<View.DesignerCanvas.Connector>();
                            blocks.GetConnectors(di, conList);
                            foreach (View.DesignerCanvas.Connector con in conList)
                            {
                                foreach (View.DesignerCanvas.Connection corn in con.conVMod.ConnectionsLt)
                                {
                                    if (corn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == di)
                                    {
                                        if (corn.connVMod.InputBi != null)
                                        {
                                            // Example: a receiving wire whose InputBi is "BIT"
                                            // accepts a "BIT" source and returns 3 for any other
                                            // type; a non-"BIT" receiver accepts any non-"BIT"
                                            // source. A wire with no InputBi takes SourceOut
                                            // unchecked. Returning 3 stops the method, so wires
                                            // not yet reached keep their old OutputBi.
                                            if (corn.connVMod.InputBi.InternalType == "BIT")
                                            {
                                                if (SourceOut.InternalType != "BIT")
                                                {
                                                    return 3;
                                                }
                                                else
                                                    corn.connVMod.OutputBi = SourceOut;
                                            }
                                            else if (SourceOut.InternalType == "BIT")
                                            {
                                                return 3;
                                            }
                                            else
                                                corn.connVMod.OutputBi = SourceOut;
                                        }
                                        else
                                            corn.connVMod.OutputBi = SourceOut;
                                    }
                                }
                            }
                        }
                    }

                }


            }
            // Source is cleared at the start of this method, so only a source found in this call
            // counts as resolved.
            if (this.Source == null)
                return 0;
            else
                return 2;
        }



		/// <summary>
		/// Shared by every connector for parsing color strings; as a static field it is set before
		/// the instance initializer of defaultBrush runs. Each ConvertFromString call yields a new
		/// brush object.
		/// </summary>
		public static BrushConverter converter = new BrushConverter();
	}

	/// <summary>
	/// Registry of connectors: offpageconnectors can hold several with the same Name, while
	/// offpageconnectorNames gets a name from the OffPageConnector constructor and loses it in
	/// removeItem.
	/// </summary>
	public class OffPageConnectorList
	{
		public List<OffPageConnector> offpageconnectors;
		public List<string> offpageconnectorNames;

		public OffPageConnectorList()
		{
			// Both lists start empty; getOFFpageConnector then returns null and both resolve
			// overloads return true.
			offpageconnectors = new List<OffPageConnector>();
			offpageconnectorNames = new List<string>();
		}

		public OffPageConnector getOFFpageConnector(string name)
		{
			OffPageConnector ret = null;
			// The loop has no break, so with duplicate names the last connector in list order is
			// returned; e.g. two connectors added as "Valve" give back the second. Null if none
			// match.
			foreach(OffPageConnector or in offpageconnectors)
			{
				if (or.Name == name)
					ret = or;
			}
			return ret;
		}
        //This is used during the rename process on a block name
        public void setOffpageConnector(OffPageConnector toSet)
        {
            // ToList takes a copy so Remove can run inside the loop without the enumerator
            // throwing. Every connector with the same Name is dropped, including toSet itself if
            // present, then toSet is appended once at the end. The names list is left as is.
            foreach(OffPageConnector or in offpageconnectors.ToList())
            {
                if(toSet.Name==or.Name)
                {
                    this.offpageconnectors.Remove(or);
                }
            }
            this.offpageconnectors.Add(toSet);
        }

        //This does the resolving of all the offpage connectors (used all throughout the program)
        public bool resolveOffpageConnections(List<View.DesignerCanvas.DesignerCanvas> dcs, bool showError, ErrorChecker eChecker)
        {
            // Every connector is resolved even after an error, and each error is logged in
            // eChecker and, when showError is true, shown as a modal box, so several boxes can
            // appear in one call. Code 2 adds nothing and leaves ret unchanged.
            bool ret = true;
            foreach(OffPageConnector or in offpageconnectors)
            {
                
				// resolveOffpages also writes Source, SourceBlock, SourceOut and the OutputBi of
				// leaving wires, so this check changes the diagram as well as testing it.
				short flag = or.resolveOffpages(dcs);
				if (flag == 0)
                {
                    ret = false;
                    eChecker.addError("Unconnected Offpage", "The offpage connector \"" + or.Name + "\" has no source.");
                    if (showError)
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "The offpage connector \"" + or.Name + "\" has no source.", "Unconnected Offpage", System.Windows.MessageBoxButton.OK);
                }

				if (flag == 1)
                {
                    ret = false;
                    eChecker.addError("Over-Sourced Offpage", "The offpage connector \"" + or.Name + "\" has more than one source.");
                    if (showError)
						System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "The offpage connector \"" + or.Name + "\" has more than one source.", "Over-Sourced Offpage", System.Windows.MessageBoxButton.OK);
                }
                if (flag == 3)
                {
                    ret = false;
                    eChecker.addError("Mismatched Offpage Value Types", "The offpage connector \"" + or.Name + "\" is linking an analog to a digital.");
                    if (showError)
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "The offpage connector \"" + or.Name + "\" is linking an analog to a digital..", "Mismatched Offpage Value Types", System.Windows.MessageBoxButton.OK);
                }
            }
            return ret;
            
        }
        //Same as above function but without the Extra parameter "eChecker"
        public bool resolveOffpageConnections(List<View.DesignerCanvas.DesignerCanvas> dcs, bool showError)
        {
            // Same codes as the overload above, but nothing is logged and the loop stops at the
            // first 0 or 1; a 3 sets ret false and moves on to the next connector, so more than
            // one box can still appear when showError is true.
            bool ret = true;
            foreach (OffPageConnector or in offpageconnectors)
            {

                short flag = or.resolveOffpages(dcs);
                if (flag == 0)
                {
                    ret = false;
                    if (showError)
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "The offpage connector \"" + or.Name + "\" has no source.", "Unconnected Offpage", System.Windows.MessageBoxButton.OK);
                    break;
                }

                if (flag == 1)
                {
                    ret = false;
                    if (showError)
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "The offpage connector \"" + or.Name + "\" has more than one source.", "Over-Sourced Offpage", System.Windows.MessageBoxButton.OK);
                    break;
                }
                if (flag == 3)
                {
                    ret = false;
                    if (showError)
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "The offpage connector \"" + or.Name + "\" is linking an analog to a digital..", "Mismatched Offpage Value Types", System.Windows.MessageBoxButton.OK);
                }
            }
            return ret;

        }
        

        public void colorAllOffpages(System.Collections.Generic.List<View.DesignerCanvas.DesignerCanvas> dcs)
        {
            // Colors connectors in list order; each call also recomputes that connector's source
            // and copies SourceOut onto its leaving wires, as colorOffpages does.
            foreach(OffPageConnector op in offpageconnectors)
            {
                op.colorOffpages(dcs);
            }
        }
	}
}
