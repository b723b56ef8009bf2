// Stand-in for the Revit API: a view, holding its settings, its direction and what is hidden or
// isolated in it.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Keeps hidden and isolated ids in plain sets and changes them with no check, where Revit
    /// throws when a category cannot be hidden in the view.
    /// </summary>
    public class View : Element
    {
        private readonly HashSet<ElementId> m_hiddenCategoryIds = new HashSet<ElementId>();
        private readonly HashSet<ElementId> m_hiddenElementIds = new HashSet<ElementId>();
        private HashSet<ElementId> m_isolatedElementIds;
        private HashSet<ElementId> m_isolatedCategoryIds;

        public View() { }

        internal View(ViewType viewType) { ViewType = viewType; }

        public ViewType ViewType { get; }

        public bool IsTemplate { get; internal set; }

        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;

        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Wireframe;

        public ViewDetailLevel DetailLevel { get; set; }

        public ViewDiscipline Discipline { get; set; } = ViewDiscipline.Coordination;

        public int Scale { get; set; } = 100;

        public BoundingBoxXYZ CropBox { get; set; }

        public bool CropBoxActive { get; set; }

        public bool CropBoxVisible { get; set; }

        /// <summary>Towards the viewer.</summary>
        public XYZ ViewDirection { get; internal set; } = XYZ.BasisZ;

        internal XYZ UpDirection { get; set; } = XYZ.BasisY;

        internal XYZ RightDirection { get; set; } = XYZ.BasisX;

        public XYZ Origin { get; internal set; } = XYZ.Zero;

        public bool GetCategoryHidden(ElementId categoryId) => m_hiddenCategoryIds.Contains(categoryId);

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            if (hide)
                m_hiddenCategoryIds.Add(categoryId);
            else
                m_hiddenCategoryIds.Remove(categoryId);
        }

        public void HideElements(ICollection<ElementId> elementIdSet) => m_hiddenElementIds.UnionWith(elementIdSet);

        internal bool IsElementHidden(ElementId elementId) => m_hiddenElementIds.Contains(elementId);

        public ViewDisplayBackground GetBackground() => new ViewDisplayBackground();

        public void IsolateElementsTemporary(ICollection<ElementId> elementIds) => m_isolatedElementIds = new HashSet<ElementId>(elementIds);

        public void IsolateCategoriesTemporary(ICollection<ElementId> categoryIds) => m_isolatedCategoryIds = new HashSet<ElementId>(categoryIds);

        /// <summary>
        /// The mode is ignored and both isolations are cleared, where Revit turns off only the mode
        /// it is given.
        /// </summary>
        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            m_isolatedElementIds = null;
            m_isolatedCategoryIds = null;
        }

        /// <summary>Hides for good every element that the temporary isolation leaves out.</summary>
        public void ConvertTemporaryHideIsolateToPermanent()
        {
            if (Document != null)
                foreach (var element in Document.elements.Where(e => e != this))
                    if ((m_isolatedElementIds != null && !m_isolatedElementIds.Contains(element.Id)) ||
                        (m_isolatedCategoryIds != null && !m_isolatedCategoryIds.Contains(element.m_categoryId)))
                        m_hiddenElementIds.Add(element.Id);
            DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
        }
    }
}
