// Stand-in for the Revit API: the project base point of a document, made at the origin when first
// asked for.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class BasePoint : Element
    {
        private BasePoint(XYZ position)
        {
            Position = position;
        }

        public XYZ Position { get; }

        public static BasePoint GetProjectBasePoint(Document document) =>
            document.elements.OfType<BasePoint>().FirstOrDefault() ?? document.add(new BasePoint(XYZ.Zero));
    }
}
