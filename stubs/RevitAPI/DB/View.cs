// Stand-in for the Revit API: a view, holding its settings and the categories hidden in it.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        private readonly HashSet<ElementId> m_hiddenCategoryIds = new HashSet<ElementId>();

        public View() { }

        internal View(ViewType viewType) { ViewType = viewType; }

        public ViewType ViewType { get; }

        public bool IsTemplate { get; internal set; }

        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;

        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Wireframe;

        public ViewDetailLevel DetailLevel { get; set; }

        public int Scale { get; set; } = 100;

        public BoundingBoxXYZ CropBox { get; set; }

        public bool CropBoxActive { get; set; }

        public bool CropBoxVisible { get; set; }

        public bool GetCategoryHidden(ElementId categoryId) => m_hiddenCategoryIds.Contains(categoryId);

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (hide)
                m_hiddenCategoryIds.Add(categoryId);
            else
                m_hiddenCategoryIds.Remove(categoryId);
        }
    }
}
