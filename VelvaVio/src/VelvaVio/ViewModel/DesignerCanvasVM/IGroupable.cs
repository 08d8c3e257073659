/*
 * Item identity and grouping: a read-only ID, a settable ParentID and a group flag.
 */
using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Windows;
using System.Windows.Controls;
using System;

namespace VelvaVio.ViewModel.DesignerCanvasVM
{
    public interface IGroupable
    {
        Guid ID { get; }
        Guid ParentID { get; set; }
        bool IsGroup { get; set; }
    }
}
