using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Revit;

namespace BrareRio.DBUtils
{
    /// <summary>
    /// Typed access to the elements of a document.
    /// </summary>
    public static class DocumentHelper
    {
        /// <summary>
        /// The document's elements of type T.
        /// </summary>
        public static List<T> collectElements<T>(this Document doc) where T : Element
        {
            return Common.collectElements<T>(doc);
        }

        /// <summary>
        /// The elements the view shows.
        /// </summary>
        public static List<Element> collectElements(this View view)
        {
            return new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType().ToList();
        }

        /// <summary>
        /// The model and detail curves of the document.
        /// </summary>
        public static List<CurveElement> collectCurveElements(this Document doc)
        {
            return Common.collectCurveElements(doc);
        }

        /// <summary>
        /// The document's elements in the category.
        /// </summary>
        public static List<Element> collectElementsOfCategory(this Document doc, BuiltInCategory category)
        {
            return new FilteredElementCollector(doc).OfCategory(category).ToList();
        }

        /// <summary>
        /// The project coordinate system: the project base point, with its origin in metres, and
        /// the model's axes.
        /// </summary>
        public static Transform getProjectCoordinatesTransformation(this Document doc)
        {
            return Transform.CreateTranslation(Utils.Units.fromInternal(BasePoint.GetProjectBasePoint(doc).Position));
        }

        /// <summary>
        /// The shared coordinate system of the active project location, with its origin in metres.
        /// </summary>
        public static Transform getSharedCoordinatesTransformation(this Document doc)
        {
            var transform = doc.ActiveProjectLocation.GetTotalTransform();
            transform.Origin = Utils.Units.fromInternal(transform.Origin);
            return transform;
        }

        /// <summary>
        /// The elements (those the view shows, when one is given) whose bounding boxes meet the box
        /// scaled about its centre, leaving out the excluded ones.
        /// </summary>
        public static List<ElementId> findIntersecElements(this Document doc, BoundingBoxXYZ box, double scale = 1.0, View view = null, ICollection<ElementId> exclusion = null)
        {
            var boxMin = box.Transform.OfPoint(box.Min);
            var boxMax = box.Transform.OfPoint(box.Max);
            var centre = (boxMin + boxMax) * 0.5;
            var half = new XYZ(System.Math.Abs(boxMax.X - boxMin.X), System.Math.Abs(boxMax.Y - boxMin.Y), System.Math.Abs(boxMax.Z - boxMin.Z)) * (0.5 * scale);
            var min = centre - half;
            var max = centre + half;
            var collector = view == null ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, view.Id);
            var res = new List<ElementId>();
            foreach (var element in collector.WhereElementIsNotElementType())
            {
                if (exclusion != null && exclusion.Contains(element.Id))
                    continue;
                var bb = element.get_BoundingBox(view);
                if (bb == null)
                    continue;
                var bbMin = bb.Transform.OfPoint(bb.Min);
                var bbMax = bb.Transform.OfPoint(bb.Max);
                if (System.Math.Min(bbMin.X, bbMax.X) <= max.X && System.Math.Max(bbMin.X, bbMax.X) >= min.X &&
                    System.Math.Min(bbMin.Y, bbMax.Y) <= max.Y && System.Math.Max(bbMin.Y, bbMax.Y) >= min.Y &&
                    System.Math.Min(bbMin.Z, bbMax.Z) <= max.Z && System.Math.Max(bbMin.Z, bbMax.Z) >= min.Z)
                    res.Add(element.Id);
            }
            return res;
        }

        /// <summary>
        /// The element of type T with the unique id; null when the document has none.
        /// </summary>
        public static T getElement<T>(this Document doc, string uniqueId) where T : Element
        {
            return getElement(doc, uniqueId) as T;
        }

        /// <summary>
        /// The element of type T the reference is to; null when the document has none.
        /// </summary>
        public static T getElement<T>(this Document doc, Reference reference) where T : Element
        {
            return getElement(doc, reference) as T;
        }

        /// <summary>
        /// Null when the document has no element of type T with that id.
        /// </summary>
        public static T getElement<T>(this Document doc, ElementId id) where T : Element
        {
            if (doc == null || id == null)
            {
                return null;
            }
            return doc.GetElement(id) as T;
        }

        /// <summary>
        /// The element with the unique id; null when the document has none.
        /// </summary>
        public static Element getElement(this Document doc, string uniqueId)
        {
            return new FilteredElementCollector(doc).FirstOrDefault(element => element.UniqueId == uniqueId);
        }
        /// <summary>
        /// Null when the document has no element with that id.
        /// </summary>
        public static Element getElement(this Document doc, ElementId id)
        {
            return getElement<Element>(doc, id);
        }

        /// <summary>
        /// The element the reference is to; null when the document has none.
        /// </summary>
        public static Element getElement(this Document doc, Reference reference)
        {
            return reference == null ? null : getElement(doc, reference.ElementId);
        }
    }
}
