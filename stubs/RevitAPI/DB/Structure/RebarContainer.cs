// Stand-in for the Revit API: an element holding rebar container items, in a host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarContainer : Element, IEnumerable<RebarContainerItem>
    {
        internal List<RebarContainerItem> m_items = new List<RebarContainerItem>();
        internal ElementId m_hostId = ElementId.InvalidElementId;
        private readonly RebarContainerParameterManager m_parameters = new RebarContainerParameterManager();
        private readonly HashSet<int> m_solidInViews = new HashSet<int>();
        private readonly HashSet<int> m_unobscuredInViews = new HashSet<int>();

        /// <summary>A new container of the type in the host; it takes the type's name.</summary>
        public static RebarContainer Create(Document doc, Element hostElement, ElementId rebarContainerTypeId)
        {
            // The host is not checked here, whereas Revit throws for an element that cannot host
            // rebar.
            var container = doc.add(new RebarContainer { m_hostId = hostElement.Id });
            container.Name = (doc.GetElement(rebarContainerTypeId) as ElementType)?.Name ?? "";
            return container;
        }

        public int ItemsCount => m_items.Count;

        public RebarContainerItem GetItem(int itemIndex) => m_items[itemIndex];

        public ElementId GetHostId() => m_hostId;

        /// <summary>A new item of bars along the curves; the item's shape is one of the document
        /// that matches them, or a new one.</summary>
        public RebarContainerItem AppendItemFromCurves(RebarStyle style, RebarBarType barType, RebarHookType startHook, RebarHookType endHook,
            XYZ normal, IList<Curve> curves, RebarHookOrientation startHookOrient, RebarHookOrientation endHookOrient,
            bool useExistingShapeIfPossible, bool createNewShape)
        {
            if (curves == null || !curves.Any() || !Rebar.isChain(curves))
            {
                throw new ArgumentException("The curves do not form a chain.");
            }
            // Gives null when no shape is found or made, rather than throwing.
            var shape = (useExistingShapeIfPossible ? RebarShape.findMatching(Document, style, curves) : null)
                ?? (createNewShape ? RebarShape.createMatching(Document, style, curves) : null);
            if (shape == null)
            {
                return null;
            }
            var item = new RebarContainerItem();
            item.m_set.m_document = Document;
            item.m_set.m_curves = curves.ToList();
            item.m_set.m_normal = normal.Normalize();
            item.m_set.m_typeId = barType.Id;
            item.m_set.m_shapeId = shape.Id;
            item.m_set.m_style = style;
            item.m_set.m_hookTypeIds = new[] { startHook?.Id ?? ElementId.InvalidElementId, endHook?.Id ?? ElementId.InvalidElementId };
            item.m_set.m_hookOrientations = new[] { startHookOrient, endHookOrient };
            m_items.Add(item);
            return item;
        }

        public void RemoveItem(RebarContainerItem item) => m_items.Remove(item);

        public RebarContainerParameterManager GetParametersManager() => m_parameters;

        public ReinforcementRoundingManager GetReinforcementRoundingManager() => new RebarRoundingManager();

        public bool IsSolidInView(View3D view) => m_solidInViews.Contains(view.GetHashCode());

        public void SetSolidInView(View3D view, bool solid)
        {
            if (solid) m_solidInViews.Add(view.GetHashCode()); else m_solidInViews.Remove(view.GetHashCode());
        }

        public bool IsUnobscuredInView(View view) => m_unobscuredInViews.Contains(view.GetHashCode());

        public void SetUnobscuredInView(View view, bool unobscured)
        {
            if (unobscured) m_unobscuredInViews.Add(view.GetHashCode()); else m_unobscuredInViews.Remove(view.GetHashCode());
        }

        public IEnumerator<RebarContainerItem> GetEnumerator() => m_items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
