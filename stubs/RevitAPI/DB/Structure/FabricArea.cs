// Stand-in for the Revit API: a fabric area in a host, with its sheets.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class FabricArea : Element
    {
        public ElementId HostId { get; internal set; } = ElementId.InvalidElementId;

        public IList<ElementId> GetFabricSheetElementIds() =>
            Document.elements.OfType<FabricSheet>().Where(sheet => sheet.FabricAreaOwnerId.Equals(Id)).Select(sheet => sheet.Id).ToList();
    }
}
