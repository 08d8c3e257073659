using System.Collections.Generic;
using VelvaVio.ViewModel.DesignerCanvasVM;

namespace VelvaVio.View.DesignerCanvas
{
    /// <summary>
    /// The items and connections selected on one page. Each keeps its own IsSelected in step with
    /// this list. The title block stays fixed on the page, so it is never selected.
    /// </summary>
    public class SelectionService
    {
        private List<ISelectable> currentSelection = new List<ISelectable>();

        public List<ISelectable> CurrentSelection
        {
            get { return currentSelection; }
        }

        public void SelectItem(ISelectable item)
        {
            ClearSelection();
            AddToSelection(item);
        }

        public void AddToSelection(ISelectable item)
        {
            DesignerItem designerItem = item as DesignerItem;
            if (item == null || currentSelection.Contains(item) || (designerItem != null && designerItem.itemType == "TitleBlock"))
            {
                return;
            }
            item.IsSelected = true;
            currentSelection.Add(item);
        }

        public void RemoveFromSelection(ISelectable item)
        {
            if (item != null && currentSelection.Remove(item))
            {
                item.IsSelected = false;
            }
        }

        public void ClearSelection()
        {
            foreach (ISelectable item in currentSelection)
            {
                item.IsSelected = false;
            }
            currentSelection.Clear();
        }
    }
}
