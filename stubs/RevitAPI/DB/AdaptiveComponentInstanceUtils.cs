// Stand-in for the Revit API: queries on adaptive component instances.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public static class AdaptiveComponentInstanceUtils
    {
        /// <summary>An instance is adaptive when it has placement points.</summary>
        public static bool IsAdaptiveComponentInstance(FamilyInstance instance) => instance.m_placementPointIds.Count > 0;

        public static IList<ElementId> GetInstancePlacementPointElementRefIds(FamilyInstance instance) =>
            new List<ElementId>(instance.m_placementPointIds);
    }
}
