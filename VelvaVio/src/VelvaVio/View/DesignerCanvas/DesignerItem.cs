/*
 * A content control for one item on a DesignerCanvas. It holds an item type string that drives its
 * behaviour, references to tags and an off-page connector, and free-text comments. Most members
 * cast Parent to DesignerCanvas, so the item must sit directly in one; this gives access to the
 * canvas view model and the usedCoils and usedRegs maps of its MDBUSLINK. Double-clicking picks a
 * dialog by itemType, the delete methods release a tag's address from those maps before dropping
 * the tag, and selection goes through the canvas's SelectionService on preview mouse down. Size
 * changes refresh the item's connectors, and Loaded applies a drag-thumb template taken from the
 * content.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DraveZa_Library;
using VelvaVio.View.Resources;
using VelvaVio.ViewModel;
using VelvaVio.ViewModel.Base;
using VelvaVio.ViewModel.DesignerCanvasVM;

namespace VelvaVio.View.DesignerCanvas

{
    /// <summary>
    /// The TemplatePart attributes name the parts the template is expected to contain;
    /// DesignerItem_Loaded looks up PART_DragThumb and PART_ContentPresenter by these names.
    /// </summary>
    [TemplatePart(Name = "PART_DragThumb", Type = typeof(DragThumb))]
    [TemplatePart(Name = "PART_ResizeDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ConnectorDecorator", Type = typeof(Control))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class DesignerItem : ContentControl, ISelectable, IGroupable
    {
        #region Local Vars
        public DesignerItem FSCtoCanvasLink = null;
        /// <summary>
        /// Public field backing ExpectedPosition; writing to it directly bypasses the property's
        /// change check.
        /// </summary>
        public Point _expectedPosition = new Point(0, 0);
        public Point ExpectedPosition
        {
            get
            {
                return this._expectedPosition;
            }
            set
            {
                if (this._expectedPosition != value)
                {
                    this._expectedPosition = value;
                }
            }
        }

        /// <summary>
        /// The stored off-page block linked to this item
        /// </summary>
        private OffPageConnector offscreenblocklocal = null;
        public String OffPageName = null;
        public DingoItem offscreeninout = null;
        private bool ossource = false;

        /// <summary>
        /// Access the offscreen store - mainly for linking removal
        /// </summary>
        public OffPageConnector offscreenBlock
        {
            get
            {
                return this.offscreenblocklocal;
            }
            set
            {
                this.offscreenblocklocal = value;
            }
        }

        public bool isOffscreenSource
        {
            get
            {
                return this.ossource;
            }
            set
            {
                this.ossource = value;
            }
        }

        /// <summary>
        /// Backing fields for dt, at and MultiTag; the delete methods set them to null after
        /// releasing their addresses.
        /// </summary>
        private Tag thisdatatag;
        private Tag thisalarmtag;
        private MultiTag thisMultiTag;

        public Tag dt
        {
            get
            {
                return this.thisdatatag;
            }
            set
            {
                this.thisdatatag = value;
            }
        }

        public Tag at
        {
            get
            {
                return this.thisalarmtag;
            }
            set
            {
                this.thisalarmtag = value;
            }
        }

        public MultiTag MultiTag
        {
            get
            {
                return this.thisMultiTag;
            }
            set
            {
                this.thisMultiTag = value;
            }
        }


        /// <summary>
        /// The comments of the designer item
        /// </summary>
        private string comments = "";

        /// <summary>
        /// The comments associated to a designer item
        /// </summary>
        public string Comments
        {
            get
            {
                return this.comments;
            }
            set
            {
                if (this.comments != value)
                {
                    this.comments = value;
                }
            }
        }

        /// <summary>
        /// The short comments associated to a designer item
        /// </summary>
        private string shortComments = "";

        /// <summary>
        /// Get-set accessor for the short comments of the designer item
        /// </summary>
        public string ShortComments
        {
            get
            {
                return this.shortComments;
            }
            set
            {
                if (this.shortComments != value)
                {
                    this.shortComments = value;
                }
            }
        }

        private string _tooltipText = "";

        /// <summary>
        /// Get-set accessor for the stored tooltip text
        /// </summary>
        public string ToolTipText
        {
            get
            {
                return this._tooltipText;
            }
            set
            {
                if (this._tooltipText != value)
                {
                    this._tooltipText = value;
                }
            }
        }

        /// <summary>
        /// data type used for flags
        /// </summary>
        public String valType
        {
            get; set;
        }

        public string itemType
        {
            get; set;
        }

        /// <summary>
        /// Assigned only in the constructor, so ID stays fixed for the item's lifetime.
        /// </summary>
        Guid id;
        public Guid ID
        {
            get { return this.id; }
        }
        #endregion

        /// <summary>
        /// Requires at to be set and Parent to be a DesignerCanvas. The address is looked up in
        /// usedCoils only and converted straight to Int16, without the five-character trimming the
        /// other delete methods apply; the key is removed only if present.
        /// </summary>
        public void deleteAlarmTag()
        {
            DesignerCanvas parent = (DesignerCanvas)this.Parent;

            if (parent.canVMod.MDBUSLINK.usedCoils.ContainsKey(Convert.ToInt16(this.at.sourceAddress)))
            {
                parent.canVMod.MDBUSLINK.usedCoils.Remove(Convert.ToInt16(this.at.sourceAddress));
            }

            this.at = null;
        }

        /// <summary>
        /// Addresses are released only when the canvas targets ControllerType.PCCIV; for any other
        /// target, the multi-tag reference is just dropped.
        /// </summary>
        public void deleteMultiTag()
        {
            DesignerCanvas parent = (DesignerCanvas)this.Parent;
            if (parent.canVMod.TargetController == ControllerType.PCCIV)  //remove from Map and release addresses
            {
                foreach (Tag mulTag in this.MultiTag.ItemToTagList.Values)
                {
                    // The comparison is exact, so only "BIT" and "Bit" count as coil addresses;
                    // every other value type, including other spellings, goes to usedRegs.
                    if (mulTag.valueType == "BIT" || mulTag.valueType == "Bit")
                    {
                        // Keeps the last five characters and writes the result back into the tag:
                        // "400123" (six characters) loses its leading character and becomes
                        // "00123", which Convert.ToInt16 reads as 123.
                        if (mulTag.sourceAddress.Length > 5) //longer than bituse only
                        {
                            mulTag.sourceAddress = mulTag.sourceAddress.Remove(0, mulTag.sourceAddress.Length - 5);
                        }

                        // Remove runs only when the key is present, so an address that was never
                        // registered is skipped.
                        if (parent.canVMod.MDBUSLINK.usedCoils.ContainsKey(Convert.ToInt16(mulTag.sourceAddress)))
                        {
                            parent.canVMod.MDBUSLINK.usedCoils.Remove(Convert.ToInt16(mulTag.sourceAddress));
                        }
                    }
                    else
                    {
                        if (mulTag.sourceAddress.Length > 5) //longer than bituse only
                        {
                            mulTag.sourceAddress = mulTag.sourceAddress.Remove(0, mulTag.sourceAddress.Length - 5);
                        }

                        if (parent.canVMod.MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(mulTag.sourceAddress)))
                        {
                            parent.canVMod.MDBUSLINK.usedRegs.Remove(Convert.ToInt16(mulTag.sourceAddress));
                        }
                    }
                }
            }

            this.MultiTag = null;
        }


        /// <summary>
        /// Only DataTagFlag and AlarmTagFlag items get a tooltip, taken from the matching tag's
        /// dataLabel and wrapped in a new TextBlock; other item types, or a missing tag, leave
        /// ToolTip and ToolTipText unchanged.
        /// </summary>
        public void updateToolTip()
        {
            if (this.dt != null)
            {
                if (this.itemType == "DataTagFlag")
                {
                    if (this.dt != null)
                    {
                        this.ToolTipText = this.dt.dataLabel;
                        TextBlock tblock = new TextBlock();
                        tblock.Text = this.ToolTipText;
                        this.ToolTip = tblock;

                    }
                }
            }

            if (this.at != null)
            {
                if (this.itemType == "AlarmTagFlag")
                {
                    if (this.at != null)
                    {
                        this.ToolTipText = this.at.dataLabel;
                        TextBlock tblock = new TextBlock();
                        tblock.Text = this.ToolTipText;
                        this.ToolTip = tblock;

                    }
                }
            }
        }

        /// <summary>
        /// Same release rules as the multi-tag loop, but for dt alone and whatever the target
        /// controller; requires dt to be set and Parent to be a DesignerCanvas.
        /// </summary>
        public void deleteDataTag()
        {
            DesignerCanvas parent = (DesignerCanvas)this.Parent;

            if (this.dt.valueType == "BIT" || this.dt.valueType == "Bit")
            {
                if (this.dt.sourceAddress.Length > 5) //longer than bituse only
                {
                    this.dt.sourceAddress = this.dt.sourceAddress.Remove(0, this.dt.sourceAddress.Length - 5);
                }
                if (parent.canVMod.MDBUSLINK.usedCoils.ContainsKey(Convert.ToInt16(this.dt.sourceAddress)))
                {
                    parent.canVMod.MDBUSLINK.usedCoils.Remove(Convert.ToInt16(this.dt.sourceAddress));
                }
            }
            else
            {
                if (this.dt.sourceAddress.Length > 5) //longer than bituse only
                {
                    this.dt.sourceAddress = this.dt.sourceAddress.Remove(0, this.dt.sourceAddress.Length - 5);
                }

                if (parent.canVMod.MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(this.dt.sourceAddress)))
                {
                    parent.canVMod.MDBUSLINK.usedRegs.Remove(Convert.ToInt16(this.dt.sourceAddress));
                }
            }

            // ToolTipText is cleared, but the TextBlock already assigned to ToolTip stays in
            // place.
            this.dt = null;
            this.ToolTipText = null;
        }

        public static readonly DependencyProperty ParentIDProperty = DependencyProperty.Register("ParentID", typeof(Guid), typeof(DesignerItem));

        public Guid ParentID
        {
            get { return (Guid)GetValue(ParentIDProperty); }
            set { SetValue(ParentIDProperty, value); }
        }

        public static readonly DependencyProperty IsGroupProperty = DependencyProperty.Register("IsGroup", typeof(bool), typeof(DesignerItem));

        public bool IsGroup
        {
            get { return (bool)GetValue(IsGroupProperty); }
            set { SetValue(IsGroupProperty, value); }
        }

        bool isnonblock = false;

        public bool IsNonBlock
        {
            get
            {
                return this.isnonblock;
            }
            set
            {
                this.isnonblock = value;
            }
        }

        public static readonly DependencyProperty IsSelectedProperty =
          DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Attached property set on the item's content element, not on the item;
        /// DesignerItem_Loaded reads it from the content and, when it is present, makes it the
        /// template of PART_DragThumb.
        /// </summary>
        public static ControlTemplate GetDragThumbTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(DesignerItem.DragThumbTemplateProperty);
        }

        public static void SetDragThumbTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(DesignerItem.DragThumbTemplateProperty, value);
        }

        // Using a DependencyProperty as the backing store for DragThumbTemplate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DragThumbTemplateProperty =
            DependencyProperty.RegisterAttached("DragThumbTemplate", typeof(ControlTemplate), typeof(DesignerItem));

        /// <summary>
        /// Attached property of the same kind, holding a template for the connector decorator.
        /// </summary>
        public static ControlTemplate GetConnectorDecoratorTemplate(UIElement element)
        {
            return (ControlTemplate)element.GetValue(DesignerItem.ConnectorDecoratorTemplateProperty);
        }

        public static void SetConnectorDecoratorTemplate(UIElement element, ControlTemplate value)
        {
            element.SetValue(DesignerItem.ConnectorDecoratorTemplateProperty, value);
        }

        public static readonly DependencyProperty ConnectorDecoratorTemplateProperty =
            DependencyProperty.RegisterAttached("ConnectorDecoratorTemplate", typeof(ControlTemplate), typeof(DesignerItem));



        public static readonly DependencyProperty IsDragConnectionOverProperty =
            DependencyProperty.Register("IsDragConnectionOver", typeof(bool), typeof(DesignerItem), new FrameworkPropertyMetadata(false));

        public bool IsDragConnectionOver
        {
            get { return (bool)GetValue(IsDragConnectionOverProperty); }
            set { SetValue(IsDragConnectionOverProperty, value); }
        }

        /// <summary>
        /// Points the default style key at DesignerItem so that its theme style, and with it the
        /// template parts listed above, is picked up.
        /// </summary>
        static DesignerItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DesignerItem), new FrameworkPropertyMetadata(typeof(DesignerItem)));
        }

        /// <summary>
        /// The handlers are attached here so that Loaded and SizeChanged are handled for every
        /// instance; vType is stored in valType.
        /// </summary>
        public DesignerItem(Guid id, string vType)
        {
            this.id = id;
            this.Loaded += new RoutedEventHandler(DesignerItem_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(DesignerItem_SizeChanged);
            this.valType = vType;
        }

        /// <summary>
        /// Asks the parent canvas for this item's connectors and calls Connector_LayoutUpdated on
        /// each one; requires Parent to be a DesignerCanvas.
        /// </summary>
        void DesignerItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            List<Connector> con = new List<Connector>();
            DesignerCanvas parent = (DesignerCanvas)this.Parent;
            parent.GetConnectors(this, con);

            foreach (Connector connector in con)
            {
                connector.Connector_LayoutUpdated();
            }
        }

        /// <summary>
        /// Convenience constructor that gives the item a fresh Guid.
        /// </summary>
        public DesignerItem(string vType)
            : this(Guid.NewGuid(), vType)
        {

        }

        /// <summary>
        /// Ends the in-place editing that a double-click on an ImComment item starts: capture is
        /// released, hit testing is switched off again, and the handler unsubscribes itself so it
        /// runs once per editing session.
        /// </summary>
        private void Con_MouseLeave(object sender, MouseEventArgs e)
        {
            CustomRichTextBox c = (CustomRichTextBox)this.Content;
            c.ReleaseMouseCapture();
            c.IsHitTestVisible = false;
            c.MouseLeave -= Con_MouseLeave;
        }


        protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
        {
            App app = App.Instance;
            // The drawing is flagged as changed and the status text is cleared on every
            // double-click, before itemType is examined and even when no branch below matches.
            DrawFileInfo.ChangesMade = true;

            if (app != null)
            {
                app.StartWindow.ChangeStatus("");

            }

            DependencyObject parent = VisualTreeHelper.GetParent(this);

            #region Designer Item Control

            // Each region is a separate test on the itemType string, so at most one branch matches
            // a given item, and a flag whose tag is null opens nothing.
            if (this.itemType == "Block")
            {
                ParamsScreen ps = new ParamsScreen(this);
                ps.ShowDialog();
            }
            #endregion

            #region Flag Depiction - Data Tags a
            if (this.itemType == "DataTagFlag" && this.dt != null)
            {
                DesignerCanvas canvas = (DesignerCanvas)this.Parent;

                List<Connector> connectors = new List<Connector>();
                canvas.GetConnectors(this, connectors);

                // blockInput becomes true when any connection on this item's connectors has a
                // source connector that belongs to this item, i.e. this item is its source end. It
                // is never reset to false here, so once set it stays set for later dialogs.
                foreach (Connector connector in connectors)
                {
                    foreach (Connection con in connector.conVMod.ConnectionsLt)
                    {
                        if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI == this)
                        {
                            this.dt.blockInput = true;
                        }
                    }
                }

                DataTagPage dataTagPage = new DataTagPage(this.dt, this.dt.blockInput);
                dataTagPage.ShowDialog();
            }
            #endregion

            #region Flag Depiction - Data Tags m
            // MultiTagPage opens only when both the multi-tag and its ItemToTagList exist.
            if (this.itemType == "MultiTagFlag" && this.MultiTag != null && this.MultiTag.ItemToTagList != null)
            {
                MultiTagPage multiTagPage = new MultiTagPage(this.MultiTag);
                multiTagPage.ShowDialog();
            }
            #endregion

            #region Flag Depiction - Display Tag
            if (this.itemType == "OffPageConnector")
            {
                OffPageScreen osc = new OffPageScreen(this);
                osc.ShowDialog();
            }
            #endregion

            #region Alarm Tags
            if (this.itemType == "AlarmTagFlag" && this.at != null)
            {
                AlarmTagPage alarmTagPage = new AlarmTagPage(this.at, this.at.blockInput);
                alarmTagPage.ShowDialog();
            }
            #endregion

            #region Explicit Comment
            if (this.itemType == "Comment")
            {
                CommentScreen cs = new CommentScreen(this);
                cs.ShowDialog();
            }
            #endregion

            #region Implicit Comment
            // The rich text box is made hit-testable and focused so it can be edited in place;
            // Con_MouseLeave switches that off again when the pointer leaves.
            if (this.itemType == "ImComment")
            {
                CustomRichTextBox c1 = (CustomRichTextBox)this.Content;
                c1.IsHitTestVisible = true;
                c1.Focus();
                c1.MouseLeave += new MouseEventHandler(Con_MouseLeave);
            }
            #endregion

            #region Title Block
            if (this.itemType == "TitleBlock")
            {
                DesignerCanvas canvas = (DesignerCanvas)this.Parent;
                // The content type is compared exactly, so a subclass of TitleBlock is not handled
                // here.
                if (this.Content.GetType() == typeof(TitleBlock))
                {
                    // TargetController decides which dialog opens; for other controller types no
                    // dialog is shown, but restoreNodePage still runs.
                    if (canvas.canVMod.TargetController == ControllerType.PCCIV)
                    {
                        AboutPage aboutPage = new AboutPage(canvas.canVMod.pcc4NMtoUse);
                        aboutPage.ShowDialog();
                    }

                    if (canvas.canVMod.TargetController == ControllerType.FSC)
                    {
                        var info = new FSCBufferObjects.FSCDrawingInformationPage()
                        {
                            Owner = NewFileStructure.Common.UIHelperMethods.FindVisualParent<Window>(canvas)
                        };
                        info.ShowDialog();
                    }

                    TitleBlock o = (TitleBlock)this.Content;
                    o.restoreNodePage();

                    this.Content = o;
                }
            }

            #endregion

        }

        /// <summary>
        /// Removes every connection that ends at one of this item's connectors but does not start
        /// at Source, leaving only links from Source. With one input fed from connectors A and B
        /// and Source set to A, only the B connection is unloaded and removed from the canvas
        /// children and from the canvas view model's ConnectionsLt.
        /// </summary>
        public void cleanIncomingConnections(Connector Source)
        {
            List<Connector> connectors = new List<Connector>();
            DesignerCanvas canvas = (DesignerCanvas)this.Parent;
            canvas.GetConnectors(this, connectors);


            // Connections are gathered first and removed afterwards, so no list is changed while
            // it is being enumerated.
            List<Connection> removeMe = new List<Connection>();
            foreach (Connector connector in connectors)
            {
                // Each connector's layout is refreshed before its connection list is read.
                connector.Connector_LayoutUpdated();
                foreach (Connection con in connector.conVMod.ConnectionsLt)
                {
                    if (con.connVMod.SinkCt == connector && con.connVMod.SourceCt != Source)
                    {
                        removeMe.Add(con);
                    }
                }
            }
            foreach (Connection connection in removeMe)
            {
                connection.unloadConnection();
                canvas.Children.Remove(connection);

                if (canvas.canVMod.ConnectionsLt.Contains(connection))
                {
                    canvas.canVMod.ConnectionsLt.Remove(connection);
                }
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {

            base.OnPreviewMouseDown(e);

            DesignerCanvas designer = VisualTreeHelper.GetParent(this) as DesignerCanvas;

            if (designer != null)
            {
                // Shift or Control toggles this item in the current selection. A plain click on an
                // unselected item calls SelectItem, while a plain click on an item that is already
                // selected leaves the selection as it is.
                if ((Keyboard.Modifiers & (ModifierKeys.Shift | ModifierKeys.Control)) != ModifierKeys.None)
                {
                    if (this.IsSelected)
                    {
                        designer.SelectionService.RemoveFromSelection(this);
                    }
                    else
                    {
                        designer.SelectionService.AddToSelection(this);
                    }
                }
                else if (!IsSelected)
                {
                    designer.SelectionService.SelectItem(this);
                }
                // Focus is taken only when the visual parent is a DesignerCanvas.
                Focus();
            }
            // The event is left unhandled so that elements inside the item still receive the
            // mouse-down.
            e.Handled = false;
        }

        /// <summary>
        /// The content presenter's Content is cast to UIElement, so content that is not a UIElement
        /// would throw here. The drag-thumb template comes from the content's attached
        /// DragThumbTemplate, and the tooltip is refreshed only on the path where PART_DragThumb
        /// was found.
        /// </summary>
        void DesignerItem_Loaded(object sender, RoutedEventArgs e)
        {
            if (Template != null)
            {
                ContentPresenter contentPresenter = this.Template.FindName("PART_ContentPresenter", this) as ContentPresenter;
                if (contentPresenter != null)
                {
                    UIElement contentVisual = (UIElement)contentPresenter.Content;

                    if (contentVisual != null)
                    {
                        DragThumb thumb = this.Template.FindName("PART_DragThumb", this) as DragThumb;
                        if (thumb != null)
                        {
                            ControlTemplate dragThumbTemplate = DesignerItem.GetDragThumbTemplate(contentVisual);
                            if (dragThumbTemplate != null)
                            {
                                thumb.Template = dragThumbTemplate;
                            }
                            this.updateToolTip();
                        }
                    }
                }
            }
        }
    }
}
