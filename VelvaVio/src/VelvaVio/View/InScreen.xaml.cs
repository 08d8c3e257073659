/*
 * Lets the user choose which visible input of a block receives a Connection whose output side is
 * already set, storing that input and the block's addNum on confirm. Blacklist holds inputs that
 * other connections use, plus, for MultiTagFlag sources, inputs that do not fit the block's
 * pattern. TagBlacklist holds untaggable inputs on a PCC target. The constructor then preselects
 * an input based on the itemType of the feeding item, and inrowLoaded reddens or greys excluded
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VelvaVio.ViewModel;
using VelvaVio.View.DesignerCanvas;
using DraveZa_Library;
namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for InScreen.xaml
    /// </summary>
    public partial class InScreen : Window
    {
        /// <summary>
        /// Inputs fed by other connections, extended in the constructor for MultiTagFlag sources;
        /// shown grey and disabled.
        /// </summary>
        List<string> Blacklist = new List<string>();
        /// <summary>
        /// Inputs with Tagable false on a PCC target; shown red and disabled, and checked before
        /// Blacklist.
        /// </summary>
        List<string> TagBlacklist = new List<string>();
        Connection thisconnection;
        BlockItem SelectedInput;
        BlockVM Inblock;
        DesignerItem InputBlockItem;
        List<BlockItem> items = new List<BlockItem>();
        public InScreen(DesignerItem inputBlock, Connection newThis)
        {
           

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            thisconnection = newThis;
            Inblock = (BlockVM)inputBlock.Content;
            foreach (BlockItem i in Inblock.Inputs)
            {

                if (!(i.Hidden))
                {
                    items.Add(i);
                }
            }
            inputdgrid.ItemsSource = items;
            inputdgrid.PreviewKeyDown += dgrid_KeyDown;
            // Must be set before buildBlacklist and buildTagBlacklist, which both read its Parent
            // canvas.
            InputBlockItem = inputBlock;
            buildBlacklist();
            buildTagBlacklist();
            DesignerItem sourceItem;
            BlockItem importDataSource;
            // When the source connector has no parent item or starts at an AdjoinerDot, the source
            // item and output come from the connection returned by traceBackAdjoiner.
            if (newThis.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || newThis.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
            {
                Connection adjoinerConnection = newThis.connVMod.traceBackAdjoiner();
                sourceItem = adjoinerConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                importDataSource = adjoinerConnection.connVMod.OutputBi;
            }
            else
            {
                sourceItem = newThis.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                importDataSource = newThis.connVMod.OutputBi;
            }

            // Any itemType not listed leaves nothing preselected.
            switch (sourceItem.itemType)
            {
                case "Block":
                    // Selects the first free input with the same DefaultTagType as the feeding
                    // output.
                    for (int i = 0; i < inputdgrid.Items.Count; i++)
                    {
                        if (((BlockItem)inputdgrid.Items[i]).DefaultTagType == importDataSource.DefaultTagType)
                        {
                            if (!Blacklist.Contains(((BlockItem)inputdgrid.Items[i]).Name))
                            {
                                inputdgrid.SelectedItem = inputdgrid.Items[i];
                                break;
                            }
                        }
                    }
                    break;
                case "MultiTagFlag":
                    {
                        // xbool and ybool record whether the first fitting input of each kind is
                        // still unclaimed; later fitting ones are blacklisted. This case only
                        // narrows choices and selects nothing.
                        bool xbool = true;
                        bool ybool = true;
                        // For function 42, short names keep one "X" and one "Y" open. For example,
                        // "X", "X2", "Y" and "XYZW" leave "X" and "Y"; "X2" is a second X and
                        // "XYZW" is longer than three.
                        if (Inblock.FunctionNum == 42)
                        {
                            foreach (BlockItem al in inputdgrid.Items)
                            {
                                // Rows already on either list are skipped, so they do not use up
                                // the X or Y slot.
                                if (!(Blacklist.Contains(al.Name)) && !(TagBlacklist.Contains(al.Name)))
                                {
                                    if (al.DisplayName.Length <= 3)
                                    {
                                        if (al.DisplayName.Substring(0, 1) == "X")
                                        {
                                            if (xbool)
                                            {
                                                xbool = false;
                                            }
                                            else { Blacklist.Add(al.Name); }
                                        }
                                        else
                                        {
                                            if (al.DisplayName.Substring(0, 1) == "Y")
                                            {
                                                if (ybool)
                                                {
                                                    ybool = false;
                                                }
                                                else { Blacklist.Add(al.Name); }
                                            }
                                            else { Blacklist.Add(al.Name); }
                                        }
                                    }
                                    else { Blacklist.Add(al.Name); }
                                }
                            }
                        }
                        // For function 41, the first "Y" name of up to five characters stays open,
                        // using xbool, and so does the first "T" name of six to eleven characters,
                        // using ybool. For example, "Y", "TIME" and "TIMER" leave only "Y", since
                        // both T names are five characters or fewer.
                        if (Inblock.FunctionNum == 41)
                        {
                            foreach (BlockItem al in inputdgrid.Items)
                            {
                                if (!(Blacklist.Contains(al.Name)) && !(TagBlacklist.Contains(al.Name)))
                                {
                                    if (al.DisplayName.Length <= 5)
                                    {
                                        if (al.DisplayName.Substring(0, 1) == "Y")
                                        {
                                            if (xbool)
                                            {
                                                xbool = false;
                                            }
                                            else { Blacklist.Add(al.Name); }
                                        }
                                        else
                                        { Blacklist.Add(al.Name); }
                                    }
                                    else if(al.DisplayName.Length <= 11)
                                    {
                                        if (al.DisplayName.Substring(0, 1) == "T")
                                        {
                                            if (ybool)
                                            {
                                                ybool = false;
                                            }
                                            else { Blacklist.Add(al.Name); }
                                        }
                                        else
                                        { Blacklist.Add(al.Name); }
                                    }
                                    else { Blacklist.Add(al.Name); }
                                }
                            }
                        }
                        break;
                    }
                case "DataTagFlag":
                    // Selects the first free retentive input. If the source item's Tag has a
                    // valType, the input's DefaultTagType must equal it, otherwise that input is
                    // passed over; non-retentive inputs are never chosen.
                    foreach (BlockItem al in inputdgrid.Items)
                    {
                        if (!(Blacklist.Contains(al.Name)) && !(TagBlacklist.Contains(al.Name)))
                        {
                            if (al.Retentive)
                            {
                                if (sourceItem.dt != null)
                                {
                                    Tag t = sourceItem.dt;
                                    if (t.valType != null)
                                    {
                                        if (al.DefaultTagType == t.valType)
                                        {
                                            inputdgrid.SelectedItem = al;
                                            break;
                                        }
                                        else { continue; }
                                    }
                                    else { inputdgrid.SelectedItem = al; break; }
                                }
                                else { inputdgrid.SelectedItem = al; break; }
                            }
                        }
                    }
                    break;
                case "OffPageConnector":
                    foreach (BlockItem al in inputdgrid.Items)
                    {
                        // Each row repeats the lookup of the connector named by
                        // sourceItem.OffPageName, in the FSC or PCC collection chosen by the
                        // canvas's TargetController.
                        DesignerCanvas.DesignerCanvas dc = (DesignerCanvas.DesignerCanvas)sourceItem.Parent;
                        OffPageConnector gottenOffPage = null;
                        if (dc.canVMod.TargetController == ControllerType.FSC)
                        {
                            gottenOffPage = dc.canVMod.fscNMtoUse.OffpageConnectors.getOFFpageConnector(sourceItem.OffPageName);
                        }
                        if (dc.canVMod.TargetController == ControllerType.PCC)
                        {
                            gottenOffPage = dc.canVMod.pcc4NMtoUse.offpageconnectors.getOFFpageConnector(sourceItem.OffPageName);
                        }
                        if (gottenOffPage.Source != null)
                        {
                            List<Connector> buffer = new List<Connector>();
                            DesignerCanvas.DesignerCanvas parentdc = (DesignerCanvas.DesignerCanvas)gottenOffPage.Source.Parent;
                            parentdc.GetConnectors(gottenOffPage.Source, buffer);
                            // Stores in SourceOut the OutputBi of a connection that reaches the
                            // off-page source from another non-null item; if several qualify, the
                            // last one wins. This writes to the OffPageConnector object itself.
                            foreach (Connector c in buffer)
                            {
                                foreach (Connection conn in c.conVMod.ConnectionsLt)
                                {
                                    if (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != gottenOffPage.Source && conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null)
                                    {
                                        gottenOffPage.SourceOut = conn.connVMod.OutputBi;
                                    }
                                }
                            }
                            // With a known upstream output, the first free input of the same
                            // DefaultTagType is selected; if SourceOut stays null, nothing is
                            // selected.
                            if (gottenOffPage.SourceOut != null)
                            {
                                if (!Blacklist.Contains(al.Name))
                                {
                                    if (gottenOffPage.SourceOut.DefaultTagType == al.DefaultTagType)
                                    {
                                        inputdgrid.SelectedItem = al;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                        else if (!Blacklist.Contains(al.Name))
                        {
                            inputdgrid.SelectedItem = al;
                            break;
                        }
                    }
                    break;
                default:
                    break;
            }
            // Attached last, so rows are styled from the final Blacklist, including entries added
            // by the switch.
            inputdgrid.LoadingRow += inrowLoaded;
        }

        /// <summary>
        /// Adds inputs fed by other connections, except the input this connection already names, so
        /// editing keeps the current input available.
        /// </summary>
        private void buildBlacklist()
        {

            Blacklist = new List<string>();
            List<Connector> buffer = new List<Connector>();
            DesignerCanvas.DesignerCanvas parentdc = (DesignerCanvas.DesignerCanvas)InputBlockItem.Parent;
            parentdc.GetConnectors(InputBlockItem, buffer);
            foreach (Connector c in buffer)
            {
                foreach (Connection conn in c.conVMod.ConnectionsLt)
                {
                    if (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != InputBlockItem)
                    {
                        for (int i = 0; i < inputdgrid.Items.Count; i++)
                        {
                            if (conn.connVMod.InputNameTxT == ((BlockItem)inputdgrid.Items[i]).Name)
                            {
                                if (thisconnection.connVMod.InputNameTxT != ((BlockItem)inputdgrid.Items[i]).Name)
                                {
                                    Blacklist.Add(conn.connVMod.InputNameTxT);
                                }
                            }
                        }
                    }
                }

            }
        }

        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes with DialogResult unset; Ctrl+Return confirms.
            if (e.Key == Key.Escape)
            {
                Close();
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Return)
                {
                    confChangesAndClose();
                }
            }

        }

        private void buildTagBlacklist()
        {
            TagBlacklist = new List<string>();
            DesignerCanvas.DesignerCanvas dc = (DesignerCanvas.DesignerCanvas)InputBlockItem.Parent;
            // Only a PCC target restricts tagging; for any other controller the list stays empty.
            // Hidden inputs are included but never appear as rows.
            if (dc.canVMod.TargetController == ControllerType.PCC)
            {
                foreach (BlockItem i in Inblock.Inputs)
                {
                    if (!i.Tagable)
                    {
                        TagBlacklist.Add(i.Name);
                    }
                }
            }
        }

        private void inrowLoaded(object sender, DataGridRowEventArgs e)
        {
            BlockItem i = (BlockItem)e.Row.Item;
            // TagBlacklist takes precedence, so an input on both lists shows red rather than grey.
            if (TagBlacklist.Contains(i.Name))
            {
                e.Row.Foreground = Brushes.Red;
                e.Row.IsEnabled = false;
            }
            else
            {
                if (Blacklist.Contains(i.Name))
                {
                    e.Row.Foreground = Brushes.Gray;
                    e.Row.IsEnabled = false;
                }
                else
                {
                    e.Row.Foreground = Brushes.Black;
                    e.Row.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// With a selection, store it and the block's addNum and return true. Otherwise the first
        /// row is used only if no other connection already takes it. If it is taken, or there is
        /// no row, the window closes with DialogResult unset and the connection untouched.
        /// </summary>
        private void confChangesAndClose()
        {
            if (inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BlockItem)inputdgrid.SelectedItem;
                // Only the input side and sinkaddNum are written, and no discrete/analog check is
                // made; the output side stays as it was.
                thisconnection.connVMod.InputBi = SelectedInput;
                thisconnection.connVMod.sinkaddNum = Inblock.addNum;
                DialogResult = true;
            }
            else
            {
                if (inputdgrid.Items.Count > 0 && !Blacklist.Contains(((BlockItem)inputdgrid.Items[0]).Name))
                {
                    inputdgrid.SelectedIndex = 0;
                    SelectedInput = (BlockItem)inputdgrid.SelectedItem;
                    thisconnection.connVMod.InputBi = SelectedInput;
                    thisconnection.connVMod.sinkaddNum = Inblock.addNum;
                    DialogResult = true;
                }
            }
            // Close runs on every path; without DialogResult set, ShowDialog returns false.
            Close();
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }
    }
}
