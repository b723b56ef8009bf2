// Stand-in for Dynamo's Revit node library: a Revit element as Dynamo hands it to a node.
namespace Revit.Elements
{
    public class Element
    {
        public Element(Autodesk.Revit.DB.Element internalElement) { InternalElement = internalElement; }

        public Autodesk.Revit.DB.Element InternalElement { get; }
    }
}
