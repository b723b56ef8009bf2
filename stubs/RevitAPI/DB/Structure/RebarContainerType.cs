// Stand-in for the Revit API: the type of a rebar container.
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarContainerType : ElementType
    {
        /// <summary>The id of the document's container type of the name, made when there is none.</summary>
        public static ElementId GetOrCreateRebarContainerType(Document doc, string name)
        {
            var type = doc.elements.OfType<RebarContainerType>().FirstOrDefault(t => t.Name == name)
                ?? doc.add(new RebarContainerType { Name = name });
            return type.Id;
        }
    }
}
