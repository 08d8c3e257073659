/*
 * Records one canvas edit as an undoable step, and replays or reverts it. An Action holds an
 * ActionTypes value, a target canvas and a list of PropertyToChange entries boxed as object.
 * applyAction switches on the type. It either writes each entry's NewValue through its
 * PropertyInvoker or hands the stored item or connection to the canvas view model. undoAction runs
 * the opposite canvas call or writes OldValue. applyAction also advances the caller's undo/redo
 * counter and runs the node managers' quick checks, and both methods catch and drop any exception.
 */
using System;
using System.Collections.Generic;
using VelvaVio.Command;
using System.Windows;
using VelvaVio.View.DesignerCanvas;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Windows.Controls;
using VelvaVio.ViewModel.Base;
using DraveZa_Library;

namespace VelvaVio.Command
{
    /// <summary>
    /// The implicit members take 0 to 5 (ePan to eEditMultConfirm) and the rest have fixed values,
    /// so 6 to 8 and 10 to 15 name no action.
    /// </summary>
    public enum ActionTypes : uint
    {
        ePan, eZoom, eEdit, eEditConfirm, eEditMult, eEditMultConfirm, eMakeConnectionA = 9, eCreateNewItem = 16, eInsertNewItem = 17, eMakeConnection = 18, eDeleteItem = 19, eDeleteConn = 20, eCreateMultipleItem = 21, eDeleteMultipleItem = 22, eCreateMultipleConn = 23, eDeleteMultipleConn = 24
    }

    /// <summary>
    /// Each entry in AffectedProperties must be a PropertyToChange whose T matches the case chosen
    /// by thisaction, because each foreach declares that type and casts every element to it.
    /// </summary>
    public class Action
    {
        /// <summary>
        /// Receives created items and every connection operation. Item deletion in applyAction and
        /// item removal in undoAction use the item's own Parent canvas instead.
        /// </summary>
        public DesignerCanvas targetCanvas;
        /// <summary>
        /// Selects the switch case in both methods. A new Action starts as ePan, the zero value,
        /// until this is set.
        /// </summary>
        public ActionTypes thisaction;
        /// <summary>
        /// Typed as object so one list can hold PropertyToChange of any T. eInsertNewItem is the
        /// only case that reads entries of different types, by position.
        /// </summary>
        public List<object> AffectedProperties;

        public Action()
        {
            // Only the list is created here; targetCanvas stays null until the caller sets it.
            AffectedProperties = new List<object>();
        }

        /// <summary>
        /// Execute Action
        /// </summary>
        public void applyAction(ref int UndoRedoIndex)
        {
            // UndoRedoIndex is passed by ref so the caller's counter moves on by one. An exception
            // thrown before that increment is caught below and leaves the counter unchanged.
            try
            {
                switch (thisaction)
                {
                    case ActionTypes.ePan:
                        // Each pan entry writes its NewValue through reflection. A non-double
                        // entry throws InvalidCastException at the foreach cast, and the entries
                        // before it stay applied.
                        foreach (PropertyToChange<double> item in AffectedProperties)
                        {
                            item.Property.SetProperty(item.NewValue);
                        }
                        break;
                    case ActionTypes.eZoom:
                        List<PropertyToChange<Point>> ts = new List<PropertyToChange<Point>>();
                        foreach (PropertyToChange<Point> item in AffectedProperties)
                        {
                            ts.Add(item);
                        }
                        PropertyToChange<Point> oldloc = ts[0];
                        PropertyToChange<Point> newloc = ts[1];
                        break;
                    case ActionTypes.eCreateNewItem:
                        List<PropertyToChange<DesignerItem>> allAffectedProperties = new List<PropertyToChange<DesignerItem>>();

                        foreach (PropertyToChange<DesignerItem> item in AffectedProperties)
                        {
                            allAffectedProperties.Add(item);
                            // Adds each stored DesignerItem to targetCanvas. eCreateMultipleItem
                            // below follows the same path.
                            targetCanvas.canVMod.addItemtoCanvas(item.NewValue, targetCanvas);
                        }
                        break;
                    case ActionTypes.eCreateMultipleItem:
                        List<PropertyToChange<DesignerItem>> createdItems = new List<PropertyToChange<DesignerItem>>();

                        foreach (PropertyToChange<DesignerItem> item in AffectedProperties)
                        {
                            createdItems.Add(item);
                            targetCanvas.canVMod.addItemtoCanvas(item.NewValue, targetCanvas);
                        }
                        break;
                    case ActionTypes.eCreateMultipleConn:
                        List<PropertyToChange<Connection>> createdConns = new List<PropertyToChange<Connection>>();

                        foreach (PropertyToChange<Connection> item in AffectedProperties)
                        {
                            createdConns.Add(item);
                            // Multiple-connection creation goes through AddConnToCanvas2, while
                            // eMakeConnection uses AddConnToCanvas.
                            targetCanvas.canVMod.AddConnToCanvas2(item.NewValue, targetCanvas);
                        }
                        break;
                    case ActionTypes.eInsertNewItem:
                        List<PropertyToChange<DesignerItem>> allAffectedProperties2 = new List<PropertyToChange<DesignerItem>>();
                        // The positions are fixed: 0 is the DesignerItem, 1 the Connection, and 2
                        // and 3 two ConnectorOrientation values, all passed to insertItem. With
                        // fewer than four entries the indexer throws ArgumentOutOfRangeException,
                        // which the catch absorbs.
                        PropertyToChange<DesignerItem> first = (PropertyToChange<DesignerItem>)AffectedProperties[0];
                        PropertyToChange<Connection> second = (PropertyToChange<Connection>)AffectedProperties[1];

                        PropertyToChange<VelvaVio.ViewModel.Base.ConnectorOrientation> third = (PropertyToChange<VelvaVio.ViewModel.Base.ConnectorOrientation>)AffectedProperties[2];
                        PropertyToChange<VelvaVio.ViewModel.Base.ConnectorOrientation> fourth = (PropertyToChange<VelvaVio.ViewModel.Base.ConnectorOrientation>)AffectedProperties[3];

                        targetCanvas.canVMod.insertItem(first.NewValue, targetCanvas, second.NewValue, third.NewValue, fourth.NewValue);
                        break;
                    case ActionTypes.eDeleteItem:
                        List<PropertyToChange<DesignerItem>> deletedItems = new List<PropertyToChange<DesignerItem>>();

                        foreach (PropertyToChange<DesignerItem> item in AffectedProperties)
                        {
                            deletedItems.Add(item);
                            // Deletes the item from whichever DesignerCanvas is its Parent, not
                            // from targetCanvas. A parent of any other type makes the cast throw
                            // and ends the loop.
                            DesignerCanvas canvas = (DesignerCanvas)item.NewValue.Parent;
                            canvas.canVMod.DeleteDesignerItem(item.NewValue, canvas);
                            // Once an item of type "AdjoinerDot" has been deleted, break leaves
                            // the foreach, so later entries in the list are not deleted in this
                            // call.
                            if (item.NewValue.itemType == "AdjoinerDot")
                            {
                                break;
                            }
                        }
                        break;
                    case ActionTypes.eDeleteConn:
                        List<PropertyToChange<Connection>> deletedConns = new List<PropertyToChange<Connection>>();

                        foreach (PropertyToChange<Connection> item in AffectedProperties)
                        {
                            deletedConns.Add(item);
                            DesignerCanvas canvas = targetCanvas;
                            // Connections are always removed through targetCanvas, never through a
                            // parent lookup.
                            canvas.canVMod.DeleteConnection(item.NewValue, canvas);
                        }
                        break;
                    case ActionTypes.eMakeConnection:
                        List<PropertyToChange<Connection>> connections = new List<PropertyToChange<Connection>>();

                        foreach (PropertyToChange<Connection> item in AffectedProperties)
                        {
                            connections.Add(item);
                            targetCanvas.canVMod.AddConnToCanvas(item.NewValue, targetCanvas);
                        }
                        break;
                    case ActionTypes.eEdit:
                        List<PropertyToChange<BlockItem>> blockItems = new List<PropertyToChange<BlockItem>>();

                        foreach (PropertyToChange<BlockItem> item in AffectedProperties)
                        {
                            blockItems.Add(item);
                        }
                        break;
                    case ActionTypes.eEditMult:
                        List<PropertyToChange<BlockItem>> multblockItems = new List<PropertyToChange<BlockItem>>();

                        foreach (PropertyToChange<BlockItem> item in AffectedProperties)
                        {
                            multblockItems.Add(item);
                        }
                        break;
                    case ActionTypes.eEditConfirm:
                        List<PropertyToChange<string>> cconfirmnames = new List<PropertyToChange<string>>();

                        foreach (PropertyToChange<string> item in AffectedProperties)
                        {
                            cconfirmnames.Add(item);
                            item.Property.SetProperty(item.NewValue);
                        }
                        break;
                    case ActionTypes.eEditMultConfirm:
                        List<PropertyToChange<BlockItem>> multblockItemsconfirm = new List<PropertyToChange<BlockItem>>();

                        foreach (PropertyToChange<BlockItem> item in AffectedProperties)
                        {
                            multblockItemsconfirm.Add(item);
                        }
                        break;
                }
                
                // Reached only when the chosen case finished without throwing, so a failed action
                // does not advance the caller's index.
                UndoRedoIndex++;

                // Each manager's quick check runs only when it holds at least one node. The PCC4
                // check runs before the FSC check.
                if (App.Instance.PCC4NodeManager.Nodes.Count > 0)
                {
                    App.Instance.PCC4NodeManager.quickCheck();
                }
                if (App.Instance.FSCNodeManager.Nodes.Count > 0)
                {
                    App.Instance.FSCNodeManager.QuickCheck();
                }

            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Revert Action
        /// </summary>
        public void undoAction()
        {
            // Takes no index and runs no node quick checks, unlike applyAction. Each case reverses
            // its apply counterpart, and exceptions are swallowed in the same way.
            try
            {
                switch (thisaction)
                {
                    case ActionTypes.ePan:
                        foreach (PropertyToChange<double> item in AffectedProperties)
                        {
                            // Pan is reverted by writing each entry's OldValue back through its
                            // invoker.
                            item.Property.SetProperty(item.OldValue);
                        }
                        break;
                    case ActionTypes.eZoom:
                        List<PropertyToChange<Point>> ts = new List<PropertyToChange<Point>>();
                        foreach (PropertyToChange<Point> item in AffectedProperties)
                        {
                            ts.Add(item);
                        }
                        PropertyToChange<Point> loc = ts[0];
                        PropertyToChange<Point> oldloc = ts[1];
                        break;
                    case ActionTypes.eCreateNewItem:
                        List<PropertyToChange<DesignerItem>> allAffectedProperties = new List<PropertyToChange<DesignerItem>>();

                        foreach (PropertyToChange<DesignerItem> item in AffectedProperties)
                        {
                            allAffectedProperties.Add(item);
                            // Removal uses the item's Parent canvas, as eDeleteItem does in
                            // applyAction.
                            DesignerCanvas canvas = (DesignerCanvas)item.NewValue.Parent;
                            canvas.canVMod.DeleteDesignerItem(item.NewValue, canvas);
                        }
                        break;
                    case ActionTypes.eCreateMultipleItem:
                        List<PropertyToChange<DesignerItem>> createdItems = new List<PropertyToChange<DesignerItem>>();

                        foreach (PropertyToChange<DesignerItem> item in AffectedProperties)
                        {
                            createdItems.Add(item);
                            DesignerCanvas canvas = (DesignerCanvas)item.NewValue.Parent;
                            canvas.canVMod.DeleteDesignerItem(item.NewValue, canvas);
                        }
                        break;
                    case ActionTypes.eInsertNewItem:
                        List<PropertyToChange<DesignerItem>> newest = new List<PropertyToChange<DesignerItem>>();

                        foreach (PropertyToChange<DesignerItem> item in AffectedProperties)
                        {
                            newest.Add(item);
                            // The inserted item is removed from the canvas that is its Parent.
                            DesignerCanvas canvas = (DesignerCanvas)item.NewValue.Parent;
                            canvas.canVMod.DeleteDesignerItem(item.NewValue, canvas);
                        }
                        break;
                    case ActionTypes.eDeleteItem:
                        List<PropertyToChange<DesignerItem>> deletedItems = new List<PropertyToChange<DesignerItem>>();
                        PropertyToChange<DesignerItem> first2 = (PropertyToChange<DesignerItem>)AffectedProperties[0];

                        foreach (PropertyToChange<DesignerItem> item in AffectedProperties)
                        {
                            deletedItems.Add(item);
                            DesignerCanvas canvas = targetCanvas;
                            // Deleted items are re-added to targetCanvas, not to a parent, so
                            // targetCanvas must be set on eDeleteItem actions for this undo to
                            // work.
                            canvas.canVMod.addItemtoCanvas(item.NewValue, canvas);
                        }
                        break;
                    
                    case ActionTypes.eDeleteConn:
                        List<PropertyToChange<Connection>> deletedConns = new List<PropertyToChange<Connection>>();

                        foreach (PropertyToChange<Connection> item in AffectedProperties)
                        {
                            deletedConns.Add(item);
                            DesignerCanvas canvas = targetCanvas;
                            // Deleted connections come back through AddConnToCanvas, the same call
                            // eMakeConnection uses on apply.
                            canvas.canVMod.AddConnToCanvas(item.NewValue, canvas);
                        }
                        break;

                    case ActionTypes.eCreateMultipleConn:
                        List<PropertyToChange<Connection>> createdConns = new List<PropertyToChange<Connection>>();

                        foreach (PropertyToChange<Connection> item in AffectedProperties)
                        {
                            createdConns.Add(item);
                            DesignerCanvas canvas = targetCanvas;
                            // Connections created by eCreateMultipleConn are removed through
                            // targetCanvas's DeleteConnection.
                            canvas.canVMod.DeleteConnection(item.NewValue, canvas);
                        }

                        break;

                    case ActionTypes.eMakeConnection:
                        List<PropertyToChange<Connection>> madeConns = new List<PropertyToChange<Connection>>();

                        foreach (PropertyToChange<Connection> item in AffectedProperties)
                        {
                            madeConns.Add(item);
                            DesignerCanvas canvas = targetCanvas;
                            canvas.canVMod.DeleteConnection(item.NewValue, canvas);
                        }
                        break;
                    case ActionTypes.eEdit:
                        List<PropertyToChange<BlockItem>> blockItems = new List<PropertyToChange<BlockItem>>();

                        foreach (PropertyToChange<BlockItem> item in AffectedProperties)
                        {
                            blockItems.Add(item);
                        }
                        break;
                    case ActionTypes.eEditMult:
                        List<PropertyToChange<BlockItem>> multblockItems = new List<PropertyToChange<BlockItem>>();

                        foreach (PropertyToChange<BlockItem> item in AffectedProperties)
                        {
                            multblockItems.Add(item);
                        }
                        break;
                    case ActionTypes.eEditConfirm:
                        List<PropertyToChange<string>> confirmnames = new List<PropertyToChange<string>>();
                        foreach (PropertyToChange<string> item in AffectedProperties)
                        {
                            confirmnames.Add(item);
                            // Name edits are reverted by writing each entry's OldValue string
                            // back.
                            item.Property.SetProperty(item.OldValue);
                        }
                        break;
                    case ActionTypes.eEditMultConfirm:
                        List<PropertyToChange<BlockItem>> multblockItemsconfirm = new List<PropertyToChange<BlockItem>>();

                        foreach (PropertyToChange<BlockItem> item in AffectedProperties)
                        {
                            multblockItemsconfirm.Add(item);
                        }
                        break;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
