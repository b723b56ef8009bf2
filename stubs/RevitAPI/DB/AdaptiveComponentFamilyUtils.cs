// Stand-in for the Revit API: the adaptive points of a family, read from the reference points of its
// family document.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public static class AdaptiveComponentFamilyUtils
    {
        private static IEnumerable<ReferencePoint> points(Document document) => document.elements.OfType<ReferencePoint>();

        /// <summary>The adaptive points of the family document behind the family; none when there is none.</summary>
        private static IEnumerable<ReferencePoint> adaptivePoints(Family family)
        {
            var familyDocument = family.m_familyDocument ?? (family.Document.IsFamilyDocument && family.Document.OwnerFamily == family ? family.Document : null);
            return familyDocument == null ? Enumerable.Empty<ReferencePoint>() : points(familyDocument).Where(p => p.m_adaptiveType != null);
        }

        public static void MakeAdaptivePoint(Document familyDocument, ElementId refPointId, AdaptivePointType type)
        {
            var point = (ReferencePoint)familyDocument.GetElement(refPointId);
            point.m_adaptiveType = type;
            point.m_placementNumber = type == AdaptivePointType.PlacementPoint
                ? points(familyDocument).Count(p => p.m_adaptiveType == AdaptivePointType.PlacementPoint) : 0;
        }

        /// <summary>The orientation is not kept here (nothing reads it); the element must be a reference point.</summary>
        public static void SetPointOrientationType(Document familyDocument, ElementId refPointId, AdaptivePointOrientationType orientationType) =>
            _ = (ReferencePoint)familyDocument.GetElement(refPointId);

        public static bool IsAdaptivePlacementPoint(Document familyDocument, ElementId refPointId) =>
            (familyDocument.GetElement(refPointId) as ReferencePoint)?.m_adaptiveType == AdaptivePointType.PlacementPoint;

        public static int GetPlacementNumber(Document familyDocument, ElementId refPointId) =>
            (familyDocument.GetElement(refPointId) as ReferencePoint)?.m_placementNumber ?? 0;

        public static bool IsAdaptiveComponentFamily(Family family) => GetNumberOfPlacementPoints(family) > 0;

        public static int GetNumberOfPlacementPoints(Family family) => adaptivePoints(family).Count(p => p.m_adaptiveType == AdaptivePointType.PlacementPoint);

        public static int GetNumberOfAdaptivePoints(Family family) => adaptivePoints(family).Count();
    }
}
