// Stand-in for the Revit API: queries on adaptive component instances.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public static class AdaptiveComponentInstanceUtils
    {
        /// <summary>An instance of the symbol, with the instance parameters of its family, and a
        /// reference point for each placement point of its family, at the origin.</summary>
        public static FamilyInstance CreateAdaptiveComponentInstance(Document document, FamilySymbol familySymbol)
        {
            var instance = document.add(familySymbol.withInstanceParameters(new FamilyInstance { Symbol = familySymbol, m_typeId = familySymbol.Id, m_categoryId = familySymbol.m_categoryId }));
            for (var i = AdaptiveComponentFamilyUtils.GetNumberOfPlacementPoints(familySymbol.Family); i > 0; --i)
                instance.m_placementPointIds.Add(document.add(new ReferencePoint()).Id);
            return instance;
        }

        /// <summary>An instance is adaptive when it has placement points.</summary>
        public static bool IsAdaptiveComponentInstance(FamilyInstance instance) => instance.m_placementPointIds.Count > 0;

        public static IList<ElementId> GetInstancePlacementPointElementRefIds(FamilyInstance instance) =>
            new List<ElementId>(instance.m_placementPointIds);
    }
}
