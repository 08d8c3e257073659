// Stand-in for the outside gong-wpf-dragdrop library (not served by NuGet): the drop-handler contract that
// MainViewModel implements and reads (IDropTarget, IDropInfo, IDragInfo) and the values it compares and
// sets, as TestWindow.ReorderPages and MainViewModel use them.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Where a drop lands against the item under the cursor.
    /// </summary>
    [Flags]
    public enum RelativeInsertPosition
    {
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }

    /// <summary>
    /// How the drop target is marked while dragging: the item lit up, or a line where the items go.
    /// </summary>
    public enum DropTargetAdorners
    {
        Highlight,
        Insert
    }

    public interface IDropTarget
    {
        /// <summary>
        /// Says, by setting Effects, whether and how the data may be dropped here.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        object SourceItem { get; }
        IEnumerable SourceCollection { get; }
        UIElement VisualSourceItem { get; }
        DragDropKeyStates DragDropCopyKeyState { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        bool IsSameDragDropContextAsSource { get; }
        UIElement VisualTarget { get; }
        UIElement VisualTargetItem { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        RelativeInsertPosition InsertPosition { get; }

        /// <summary>
        /// The index the data goes to in the view the user sees.
        /// </summary>
        int InsertIndex { get; }

        /// <summary>
        /// The same index in the collection under a filtered or sorted view.
        /// </summary>
        int UnfilteredInsertIndex { get; }

        DragDropKeyStates KeyStates { get; }
        DragDropEffects Effects { get; set; }
        DropTargetAdorners DropTargetAdorner { get; set; }
    }
}
