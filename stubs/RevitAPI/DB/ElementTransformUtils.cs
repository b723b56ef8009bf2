// Stand-in for the Revit API: moving, turning and copying elements. A copied type or parameter
// whose name the target holds already is the target's, when the handler says so.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// None of these methods checks for an open transaction, unlike Revit, which throws when a
    /// document is changed outside one.
    /// </summary>
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) =>
            document.GetElement(elementToMove).transformBy(Transform.CreateTranslation(translation));

        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle) =>
            document.GetElement(elementToRotate).transformBy(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));

        public static ICollection<ElementId> CopyElements(Document document, ICollection<ElementId> elementsToCopy, XYZ translation) =>
            CopyElements(document, elementsToCopy, document, Transform.CreateTranslation(translation), new CopyPasteOptions());

        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument,
            Transform transform, CopyPasteOptions options)
        {
            var ids = new List<ElementId>();
            foreach (var source in elementsToCopy.Select(sourceDocument.GetElement).Where(e => e != null))
            {
                if (source is ElementType || source is ParameterElement)
                {
                    var existing = destinationDocument.elements.FirstOrDefault(e => e.GetType() == source.GetType() && e.Name == source.Name);
                    if (existing != null && existing != source)
                    {
                        if (options?.m_handler == null || options.m_handler.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs()) != DuplicateTypeAction.UseDestinationTypes)
                            throw new InvalidOperationException("The target holds a type of this name.");
                        ids.Add(existing.Id);
                        continue;
                    }
                }
                var copy = destinationDocument.add(source.copy());
                if (!transform.IsIdentity)
                    copy.transformBy(transform);
                ids.Add(copy.Id);
            }
            return ids;
        }
    }
}
