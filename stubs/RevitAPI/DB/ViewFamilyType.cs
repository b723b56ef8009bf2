// Stand-in for the Revit API: a type of views of one view family.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Its family name is the enum name, such as FloorPlan, where Revit shows a display name like
    /// Floor Plan.
    /// </summary>
    public class ViewFamilyType : ElementType
    {
        private ViewFamilyType() { }

        internal ViewFamilyType(ViewFamily viewFamily) { ViewFamily = viewFamily; }

        public ViewFamily ViewFamily { get; private set; }

        public PlanViewDirection PlanViewDirection { get; set; } = PlanViewDirection.Down;

        public ElementId DefaultTemplateId { get; set; } = ElementId.InvalidElementId;

        public override string FamilyName => ViewFamily.ToString();

        /// <summary>The other types of the same view family.</summary>
        public ICollection<ElementId> GetSimilarTypes() =>
            Document.elements.OfType<ViewFamilyType>().Where(t => t != this && t.ViewFamily == ViewFamily).Select(t => t.Id).ToList();

        internal override void copyTypeData(ElementType copy)
        {
            var type = (ViewFamilyType)copy;
            type.ViewFamily = ViewFamily;
            type.PlanViewDirection = PlanViewDirection;
            type.DefaultTemplateId = DefaultTemplateId;
        }
    }
}
