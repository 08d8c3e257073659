using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VelvaVio.ViewModel;
using DraveZa_Library;
using VelvaVio.View;
using VelvaVio.View.DesignerCanvas;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using System.Windows;

namespace VelvaVio
{
    /// <summary>
    /// MultiTag class is used to create a Multi-Element tag - an element that contains more than one tag
    /// The tag, in this context, is the portion that is used in the file generation
    /// </summary>
    public class MultiTag
    {
        // Guid == Unique ID of DesinerItem
        private Guid uniqueid;

        // List of related Tags
        private Dictionary<int, Tag> itemtoTag;

        // the TagBlock IS the 'parent' object 
        public DesignerItem TagBlock { get; set; }

        // Modified Name of Tag becomes Modified Name of Designer Item, this is the public facing aspect - other aspects can be improved
        private string name = "";
        /// <summary>
        /// A null value is ignored entirely, and any '&amp;' becomes '_' before storing. The
        /// caption is rebuilt only when a TagBlock is attached. The change test compares the raw
        /// value, so "A&amp;B" counts as a change even when the stored name is already "A_B".
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (value != null)
                {
                    //Save New Name to variable for easier access
                    string newname = value;
                    //Change modified name to remove any ampersands which create compilation error in Blockware gobal tag
                    newname = newname.Replace('&', '_');
                    //Save Old Name to variable for easier access
                    string oldname = name;
                    bool changesMade = false;
                    if ((value != oldname) && TagBlock != null)
                        changesMade = true;

                    if (changesMade)
                    {
                        // --- our Design "Tag"'s XAML
                        //The Design Name (Tag.Name) is an 'Attached Property' in the Grid's Child Border
                        string grid = System.Windows.Markup.XamlWriter.Save(TagBlock.Content);

                        // The tests run in order and the first match wins: any text starting with
                        // Tag, then the old name, then the old name padded with single spaces
                        // (written back without the padding), then any Text attribute.
                        // String.Replace changes every occurrence in the XAML, not just the
                        // caption.
                        string newgrid = null;
                        string xamlname = System.Security.SecurityElement.Escape(newname);
                        if (xamlname.StartsWith("{"))
                            xamlname = "{}" + xamlname;
                        //first is fix for blockware fragment (input updated use of name)
                        // this is a hack, content 'DisplayName' should correlate with Tag.Name
                        if (grid.Contains("Text=\"Tag\""))
                            newgrid = grid.Replace("Text=\"Tag\"", "Text=\"" + xamlname + "\"");
                        else if (grid.Contains("Text=\"" + oldname + "\""))
                            newgrid = grid.Replace("Text=\"" + oldname + "\"", "Text=\"" + xamlname + "\"");
                        else if (grid.Contains("Text=\" " + oldname + " \""))
                            newgrid = grid.Replace("Text=\" " + oldname + " \"", "Text=\"" + xamlname + "\"");
                        else if(grid.Contains("Text=\""))
                        {
                            // This branch edits the live elements. Content must be a Grid with at
                            // least three children, otherwise the cast or index throws.
                            Grid x = (Grid)TagBlock.Content;

                            object border1 = x.Children[0];
                            object border2 = x.Children[1];
                            object border3 = x.Children[2];

                            // Each later match overwrites b, so the last Border among the first
                            // three children is the one renamed.
                            Border b = null;
                            if (border1.GetType() == typeof(Border)) { b = border1 as Border; }

                            if (border2.GetType() == typeof(Border)) { b = border2 as Border; }

                            if (border3.GetType() == typeof(Border)) { b = border3 as Border; }

                            if(b != null)
                            {
                                // The Border's child must be a TextBlock or the cast throws
                                // InvalidCastException.
                                TextBlock t = (TextBlock)b.Child;
                                t.Text = newname;
                                b.Child = t;
                                TagBlock.Content = x;
                                newgrid = System.Windows.Markup.XamlWriter.Save(TagBlock.Content);
                            }
                        }
                        else
                        {
                            // 18 is the length of "/></Border></Grid>" (2 + 9 + 7). This assumes
                            // the XAML ends with a self-closed element inside one Border inside
                            // the Grid, and adds the Text attribute to that last element.
                            newgrid = grid.Substring(0, grid.Length - 18);
                            newgrid = newgrid + "Text=\"" + xamlname + "\"/></Border></Grid>";
                        }

                        // update the 'visual' object
                        if (newgrid != null)
                        {
                            var reader = XmlReader.Create(new StringReader(newgrid));

                            var Content = System.Windows.Markup.XamlReader.Load(reader);
                            TagBlock.Content = Content;
                        }
                    }

                    // Stored even when no TagBlock is attached, so the name can be set before the
                    // block is assigned.
                    name = newname;

                }

            }
        }


        /// <summary>
        /// Unique ID used to know which Tag goes to which Connection
        /// </summary>
        public Guid UniqueID
        {
            // Reading generates a new Guid while the field is empty, so assigning Guid.Empty
            // causes a fresh ID on the next read.
            get
            {
                //Check if variable is in default empty Guid Value
                if (uniqueid == Guid.Empty)
                {
                    //Create New UniqueID
                    uniqueid = Guid.NewGuid();
                }

                return uniqueid;

            }
            set
            {
                if (uniqueid != value)
                {
                    //Assign Value to variable
                    uniqueid = value;

                }

            }
        }

        /// <summary>
        /// Used for Collection of Tags (Each ItemID linked to Related Tag (Tag Contains Tag Values and Positions)
        /// </summary>
        public Dictionary<int, Tag> ItemToTagList
        {
            get
            {
                return itemtoTag;
            }
            set
            {
                itemtoTag = value;
            }
        }

        public List<VelvaVio.View.DesignerCanvas.Connection> DependantConnections
            = new List<VelvaVio.View.DesignerCanvas.Connection>();

        /// <summary>
        /// Only this constructor creates the dictionary; ItemToTagList stays null when the other
        /// constructor is used.
        /// </summary>
        public MultiTag()
        {
            //Create Dynamic List 
            itemtoTag = new Dictionary<int, Tag>();
        }


        /// <summary>
        /// Creates one connection per sink input in the same letter group as the selected input.
        /// Only blckFX with X or Y (names up to 3 characters) and blckFT with T (up to 11) or Y (up
        /// to 5) are handled; anything else returns with nothing created. Example: on blckFX,
        /// selecting X1 includes X12 but not X123.
        /// </summary>
        public MultiTag(BlockVM sinkBlock, BlockItem sinkBlockItem,
        VelvaVio.View.DesignerCanvas.Connector SourceCT, VelvaVio.View.DesignerCanvas.Connector SinkCT)
        {
            //Letter group of the selected input and the longest display name that belongs to the group
            string prefix = null;
            int maxLength = 0;
            switch (sinkBlock.Name)
            {
                case "blckFX":
                    // The item must be a DingoItem with a non-empty display name, otherwise the
                    // cast or Substring throws.
                    prefix = ((DingoItem)sinkBlockItem).DisplayName.Substring(0, 1);
                    if (prefix == "X" || prefix == "Y")
                        maxLength = 3;
                    break;
                case "blckFT":
                    prefix = ((DingoItem)sinkBlockItem).DisplayName.Substring(0, 1);
                    if (prefix == "T")
                        maxLength = 11;
                    else if (prefix == "Y")
                        maxLength = 5;
                    break;
            }

            if (maxLength == 0)
                return;

            //Collect all inputs of the same group first
            List<int> groupInputs = new List<int>();
            for (int i = 0; i < sinkBlock.Inputs.Count; i++)
            {
                string displayName = ((DingoItem)sinkBlock.Inputs[i]).DisplayName;
                if (displayName.Length <= maxLength && displayName.Substring(0, 1) == prefix)
                    groupInputs.Add(i);
            }

            foreach (int index in groupInputs)
            {
                var input = sinkBlock.Inputs[index];
                // Every connection shares the same source and sink connectors; only the input and
                // a fresh ID differ.
                Connection Conn = new Connection(SourceCT, SinkCT);
                Conn.connVMod.ID = Guid.NewGuid();
                Conn.connVMod.sinkaddNum = sinkBlock.addNum;
                Conn.connVMod.InputBi = input;
                Conn.connVMod.InputShortNameTxT = input.shortName;
                Conn.connVMod.InputNameTxT = ((DingoItem)input).Name;
                Conn.connVMod.sourceaddNum = 0; //No Source on Constants
                Conn.connVMod.OutputBi = null; //No Source on Constants
                Conn.connVMod.OutputShortNameTxT = ""; //No Source on Constants
                Conn.connVMod.OutputNameTxT = ""; //No Source on Constants
                Panel.SetZIndex(Conn, 0);
                DependantConnections.Add(Conn);
            }

        }

    }
}
