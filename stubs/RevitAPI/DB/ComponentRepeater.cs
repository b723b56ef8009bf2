// Stand-in for the Revit API: a repetition of adaptive components along a divided path.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ComponentRepeater : Element
    {
        private ComponentRepeater() { }

        /// <summary>Adaptive component instances can be repeated.</summary>
        public static bool CanElementBeRepeated(Document document, ElementId elementId) =>
            document.GetElement(elementId) is FamilyInstance instance && AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(instance);

        public static IList<ComponentRepeater> RepeatElements(Document document, ICollection<ElementId> elementIds) =>
            new List<ComponentRepeater> { document.add(new ComponentRepeater()) };
    }
}
