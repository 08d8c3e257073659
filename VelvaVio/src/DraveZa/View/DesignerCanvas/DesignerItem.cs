/*
 * DesignerItem is a templated content control on a DesignerCanvas with a fixed Guid identity and
 * an itemType string that decides what a double-click opens. It may carry a data tag (dt), an
 * alarm tag (at) or a MultiTag, whose source addresses are tracked as keys in the node manager's
 * usedCoils and usedRegs maps; the delete methods free those keys before dropping the tag.
 * Mouse-down routes selection through the canvas SelectionService. On Loaded, the drag thumb takes
 * a template from an attached property on the content and the tooltip is refreshed. Most members
 * cast Parent to DesignerCanvas, so the item must be a direct child of one. ScratchCanvas is a
 * DesignerCanvas that sizes itself to its children's extent plus a fixed margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using DraveZa.View.Resources;
using System.Windows.Threading;
using DraveZa.ViewModel.Adorners;
using DraveZa_Library;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace DraveZa.View.DesignerCanvas
{
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(ViewModel.Base.DragThumb))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ConnectorDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class DesignerItem : ContentControl, ViewModel.DesignerCanvasVM.ISelectable, ViewModel.DesignerCanvasVM.IGroupable
    {
        private string _tooltipText = "";
        public string ToolTipText
        {
            get { return _tooltipText; }
            set { if (_tooltipText != value) { _tooltipText = value; } }
        }

        /// <summary>
        /// The off-page members hold no logic in this class; they are state read and set by other
        /// code.
        /// </summary>
        private OffPageConnector offscreenblocklocal;
        public OffPageConnector offscreenBlock
        {
            get { return offscreenblocklocal; }
            set { offscreenblocklocal = value; }
        }
        public string OffPageName;
        public DingoItem offscreeninout;
        private bool ossource;
        /// <summary>
        /// Reads and returns ossource; the local copy has no effect on the result.
        /// </summary>
        public bool isOffscreenSource { get { bool tmpb = ossource; return (ossource); } set { ossource = value; } }
        private Tag thisdatatag;
        private Tag thisalarmtag;
        private MultiTag thisMultiTag;
        public Tag dt { get { return (thisdatatag); } set { thisdatatag = value; } }
        public Tag at { get { return thisalarmtag; } set { thisalarmtag = value; } }

        public MultiTag MultiTag { get { return (thisMultiTag); } set { thisMultiTag = value; } }
        private string comments = "";
        public string Comments { get { return (comments); } set { if (comments != value) { comments = value; } } }
        private string shortComments = "";
        public string ShortComments { get { return (shortComments); } set { if (shortComments != value) { shortComments = value; } } }
        public string valType { get; set; }
        public string itemType { get; set; }

        private System.Guid id;
        /// <summary>
        /// Read-only: fixed by the constructor and never changed afterwards.
        /// </summary>
        public System.Guid ID { get { return id; } }

        /// <summary>
        /// Requires at to be set and Parent to be a DesignerCanvas. Unlike deleteDataTag, the
        /// address is not trimmed before Convert.ToInt16, so it must already parse as an Int16; a
        /// non-numeric value or one outside -32768..32767 makes the conversion throw. When the coil
        /// key is absent, only the tag reference is dropped.
        /// </summary>
        public void deleteAlarmTag()
        {
            DesignerCanvas root = (DesignerCanvas)this.Parent;
            if (root.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(at.sourceAddress)))
            {
                root.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(at.sourceAddress));
            }
            at = null;
        }

        /// <summary>
        /// Each tag is sent to one map by its value type: BIT frees a key in usedCoils, anything
        /// else frees one in usedRegs. MultiTag and its ItemToTagList must be set.
        /// </summary>
        public void deleteMultiTag()
        {
            DesignerCanvas root = (DesignerCanvas)this.Parent;
            foreach (Tag t in this.MultiTag.ItemToTagList.Values)
            {
                if (t.valueType == "BIT")
                {
                    // Keeps the last five characters and writes them back into the tag, so the tag
                    // itself is changed. For example, "1000017" (7 characters) loses 2 and becomes
                    // "00017", which converts to the key 17. A five-digit value above 32767 still
                    // makes Convert.ToInt16 throw.
                    if (t.sourceAddress.Length > 5)
                    {
                        t.sourceAddress = t.sourceAddress.Remove(0, t.sourceAddress.Length - 5);
                    }
                    if (root.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(t.sourceAddress)))
                    {
                        root.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(t.sourceAddress));
                    }
                }
                else
                {
                    if (t.sourceAddress.Length > 5)
                    {
                        t.sourceAddress = t.sourceAddress.Remove(0, t.sourceAddress.Length - 5);
                    }
                    if (root.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(t.sourceAddress)))
                    {
                        root.canVMod.NMtoUse.MDBList.usedRegs.Remove(Convert.ToInt16(t.sourceAddress));
                    }
                }
            }
            this.MultiTag = null;
        }

        /// <summary>
        /// Only data-tag and alarm-tag flags with a tag set get a tooltip, built as a new TextBlock
        /// holding the tag's dataLabel; any other item keeps whatever ToolTip it already has.
        /// </summary>
        public void updateToolTip()
        {
            if ((this.dt != null) && (this.itemType == ("DataTagFlag")))
            {
                this.ToolTipText = this.dt.dataLabel;
                TextBlock tooltip = new TextBlock();
                tooltip.Text = this.ToolTipText;
                this.ToolTip = tooltip;
            }
            else
                if ((this.at != null) && (this.itemType == ("AlarmTagFlag")))
                {
                    this.ToolTipText = this.at.dataLabel;
                    TextBlock tooltip = new TextBlock();
                    tooltip.Text = this.ToolTipText;
                    this.ToolTip = tooltip;

                }
        }

        /// <summary>
        /// Follows the same rules as the per-tag body of deleteMultiTag: trim to the last five
        /// characters, then free the key in usedCoils for BIT or usedRegs otherwise. dt must be
        /// non-null. ToolTipText is cleared but the ToolTip property is left as it was.
        /// </summary>
        public void deleteDataTag()
        {
            DesignerCanvas root = (DesignerCanvas)this.Parent;
            if (dt.valueType == "BIT")
            {
                if (dt.sourceAddress.Length > 5)
                {
                    dt.sourceAddress = dt.sourceAddress.Remove(0, dt.sourceAddress.Length - 5);
                }
                if (root.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(dt.sourceAddress)))
                {
                    root.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(dt.sourceAddress));
                }
            }
            else
            {
                if (dt.sourceAddress.Length > 5)
                {
                    dt.sourceAddress = dt.sourceAddress.Remove(0, dt.sourceAddress.Length - 5);
                }
                if (root.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(dt.sourceAddress)))
                {
                    root.canVMod.NMtoUse.MDBList.usedRegs.Remove(Convert.ToInt16(dt.sourceAddress));
                }
            }

            dt = null;
            ToolTipText = null;
        }

        #region Dependency Properties

        public static readonly DependencyProperty ParentIDProperty = DependencyProperty.Register("ParentID", typeof(Guid), typeof(DesignerItem));

        public Guid ParentID
        {
            get { return (Guid)GetValue(ParentIDProperty); }
            set { SetValue(ParentIDProperty, value); }
        }

        public static readonly DependencyProperty IsGroupProperty = DependencyProperty.Register("IsGroup", typeof(Boolean), typeof(DesignerItem));

        public bool IsGroup
        {
            get { return (bool)GetValue(IsGroupProperty); }
            set { SetValue(IsGroupProperty, value); }
        }

        /// <summary>
        /// A plain field rather than a dependency property, so it cannot be bound or set from a
        /// style.
        /// </summary>
        private bool isnonblock = false;
        public bool IsNonBlock
        {
            get { return isnonblock; }
            set { isnonblock = value; }
        }



        /// <summary>
        /// Defaults to false. In OnPreviewMouseDown it is only read; selection changes go through
        /// the canvas SelectionService.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }


        /// <summary>
        /// Attached to the content element, not the item; DesignerItem_Loaded reads it from the
        /// content to replace the drag thumb's template.
        /// </summary>
        public static readonly DependencyProperty DragThumbTemplateProperty = DependencyProperty.RegisterAttached("DragThumbTemplate", typeof(ControlTemplate), typeof(DesignerItem));
        public static ControlTemplate GetDragThumbTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(DragThumbTemplateProperty);
        }
        public static void SetDragThumbTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(DragThumbTemplateProperty, value);
        }

        public static readonly DependencyProperty ConnectorDecoratorTemplateProperty = DependencyProperty.RegisterAttached("ConnectorDecoratorTemplate", typeof(ControlTemplate), typeof(DesignerItem));
        public static ControlTemplate GetConnectorDecoratorTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(ConnectorDecoratorTemplateProperty);
        }
        public static void SetConnectorDecoratorTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(ConnectorDecoratorTemplateProperty, value);
        }

        public static readonly DependencyProperty IsDragConnectionOverProperty = DependencyProperty.Register("IsDragConnectionOver", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));
        public bool IsDragConnectionOver
        {
            get { return (bool)GetValue(IsDragConnectionOverProperty); }
            set { SetValue(IsDragConnectionOverProperty, value); }
        }
        #endregion


        static DesignerItem()
        {
            // Sets the default style key so WPF looks up the style keyed to DesignerItem, which
            // provides the PART_ elements this class searches for.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));
        }




        public DesignerItem(Guid id, string vType)
        {
            this.id = id;
            // The handler is attached here because the template parts it looks up exist only once
            // the item has loaded.
            this.Loaded += new RoutedEventHandler(DesignerItem_Loaded);
            this.valType = vType;
        }

        /// <summary>
        /// Gives each new item a fresh Guid.
        /// </summary>
        public DesignerItem(string vType)
            : this(Guid.NewGuid(), vType)
        {
        }

        /// <summary>
        /// Ends the edit mode that a double-click on an ImComment item turns on. The handler
        /// removes itself, so each double-click adds exactly one subscription. Content must be a
        /// CustomRichTextBox.
        /// </summary>
        private void Con_MouseLeave(object sender, MouseEventArgs e)
        {
          var crtb = (CustomRichTextBox)Content;
          crtb.ReleaseMouseCapture();
          crtb.IsHitTestVisible = false;
          crtb.MouseLeave -= new MouseEventHandler(Con_MouseLeave);
        }

        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            App me = App.Instance;
            // The document is marked as changed and the status text cleared before any dialog
            // opens, even when the item type matches no branch.
            DrawFileInfo.ChangesMade = true;
            if (me != null)
            {
                me.StartWindow.changeStatus("");
            }
            var root = VisualTreeHelper.GetParent(this);
            // The branches are separate ifs, but they test distinct itemType strings, so only one
            // of them can run for a given item.
            if (itemType == "Block")
            {
                
                ParamsScreen ps = new ParamsScreen(this);                
                ps.ShowDialog();

            }

            if ((itemType == "DataTagFlag")&&(dt != null))
            {


                DesignerCanvas dc = (DesignerCanvas)this.Parent;
                List<Connector> connectors = new List<Connector>();
                dc.GetConnectors(this,connectors);
                // blockInput becomes true when any connection on this item's connectors has this
                // item as its source, meaning the item feeds another one. It is only ever set to
                // true here, so an earlier true value carries into the dialog.
                foreach (Connector con in connectors)
                {
                    foreach (Connection cons in con.conVMod.ConnectionsLt)
                    {
                        if (cons.connVMod.SourceCt.conVMod.ParentDesignerItemDI == this)
                        {
                            this.dt.blockInput = true;
                        }
                    }
                }
                bool bin = this.dt.blockInput;
                DataTagPage dtp = new DataTagPage(dt, bin);
                dtp.ShowDialog();



            }
            if ((itemType == "MultiTagFlag") && (this.MultiTag != null) && (this.MultiTag.ItemToTagList != null ))
            {
                MultiTagPage mtp = new MultiTagPage(this.MultiTag);
                mtp.ShowDialog();

            }
            if (itemType == "OffPageConnector")
            {

                OffPageScreen offs = new OffPageScreen(this);
                offs.ShowDialog();

            }


            if ((itemType == "AlarmTagFlag")&&(at != null ))
            {                
                bool block = this.at.blockInput;                
                AlarmTagPage atp = new AlarmTagPage(at, block);
                atp.ShowDialog();
            }
            if (itemType == "Comment")
            {

                CommentScreen csn = new CommentScreen(this);
                csn.ShowDialog();

            }
            #region change for imcomment
            if (itemType == "ImComment")
            {

                // Makes the rich text box hit-testable and focused for editing; Con_MouseLeave
                // turns it back off when the mouse leaves.
                var imcomConn = (CustomRichTextBox)Content;
                imcomConn.IsHitTestVisible = true;
                imcomConn.Focus();
                imcomConn.MouseLeave += new MouseEventHandler(Con_MouseLeave);
            }
            #endregion


            if (this.itemType == "TitleBlock")
            {
                AboutPage abtp = new AboutPage(((DesignerCanvas)this.Parent).canVMod.NMtoUse);
                abtp.ShowDialog();
                // After the dialog closes, the content is cast to TitleBlock, its node page is
                // restored, and it is assigned back to Content.
                TitleBlock con = (TitleBlock)this.Content;
                con.restoreNodePage();
                this.Content = con;




            }
        }

        /// <summary>
        /// Removes every wire that ends on one of this item's connectors unless it comes from
        /// Source. For example, if an input has wires from connectors A and B and Source is A, only
        /// B's wire is removed; with a null Source, every incoming wire is removed.
        /// </summary>
        public void cleanIncomingConnections(Connector Source)
        {

            List<Connector> cons = new List<Connector>();
            DesignerCanvas root = (DesignerCanvas)this.Parent;
            root.GetConnectors(this, cons);
            List<Connection> killThese = new List<Connection>();
            foreach (Connector conn in cons)
            {
                foreach (Connection connn in conn.conVMod.ConnectionsLt)
                {

                    if ((connn.connVMod.SinkCt == conn) && (connn.connVMod.SourceCt != Source))
                    {
                        killThese.Add(connn);
                    }

                }


            }

            // The removals happen after the scan, so unloading does not take place while the loops
            // above are enumerating the connectors' ConnectionsLt. Each wire is unloaded, taken
            // off the canvas, and dropped from the canvas view model's list.
            foreach (Connection connq in killThese)
            {

                connq.unloadConnection();
                root.Children.Remove(connq);
                if (root.canVMod.ConnectionsLt.Contains(connq))
                {
                    root.canVMod.ConnectionsLt.Remove(connq);
                }
            }


        }
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            var canvas = VisualTreeHelper.GetParent(this) as DesignerCanvas;
            if (canvas != null)
            {
                // Holding Ctrl or Shift toggles this item in or out of the selection. A plain
                // click selects it only when it is not already selected; an already selected item
                // leaves the selection as it is.
                if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None)
                {
                    if (IsSelected)
                    {
                        canvas.SelectionService.RemoveFromSelection(this);
                    }
                    else
                    {
                        canvas.SelectionService.AddToSelection(this);
                    }
                }
                else if (!IsSelected)
                {
                    canvas.SelectionService.SelectItem(this);
                }

                Focus();
            }
            // Left unhandled so the drag thumb and the content still receive the press.
            e.Handled = false;
        }

        

        /// <summary>
        /// Every lookup is null-checked, so a missing template part or empty content just skips the
        /// setup. A template found on the content overrides the thumb's own one. The tooltip is
        /// refreshed only when a drag thumb exists.
        /// </summary>
        private void DesignerItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (Template != null)
            {
                var contentPresenter = Template.FindName("PART_ContentPresenter", this) as ContentPresenter;
                if (contentPresenter != null)
                {
                    var contentPresenterObject = (UIElement)contentPresenter.Content;

                    if (contentPresenterObject != null)
                    {
                        var dragThumb = Template.FindName("PART_DragThumb", this) as ViewModel.Base.DragThumb;
                        if (dragThumb != null)
                        {
                            ControlTemplate contentTemplate = GetDragThumbTemplate(contentPresenterObject);
                            if (contentTemplate != null)
                                dragThumb.Template = contentTemplate;
                            updateToolTip();

                        }

                        

                    }

                }
            }
        }

    }

    class ScratchCanvas : DesignerCanvas
    {
        public ScratchCanvas(NodeManager nmToUse)
            : base(nmToUse)
        {
            // Infinite maximums and NaN Width and Height let the canvas take the size
            // MeasureOverride reports instead of a fixed one.
            this.MaxHeight = double.PositiveInfinity;
            this.MaxWidth = double.PositiveInfinity;
            this.Height = double.NaN;
            this.Width = double.NaN;
        }
        /// <summary>
        /// Each child's extent is its Canvas offset plus its desired size, with an unset Left or
        /// Top counted as 0. Children at left 50 with width 100 and at left 300 with width 20 give
        /// a width of 320, then 10320 after the margin. A child whose desired size has a NaN
        /// dimension is measured but not counted.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = new Size();
            foreach (UIElement element in this.InternalChildren)
            {
                double left = Canvas.GetLeft(element);
                double top = Canvas.GetTop(element);
                left = double.IsNaN(left) ? 0 : left;
                top = double.IsNaN(top) ? 0 : top;

                //measure desired size for each child
                element.Measure(constraint);

                Size desiredSize = element.DesiredSize;
                if (!double.IsNaN(desiredSize.Width) && !double.IsNaN(desiredSize.Height))
                {
                    size.Width = Math.Max(size.Width, left + desiredSize.Width);
                    size.Height = Math.Max(size.Height, top + desiredSize.Height);
                }
            }
            // add margin
            size.Width += 10000;
            size.Height += 10000;
            return size;
        }
    }

}
