// Stand-in for the Revit API: a field a schedule can list: a parameter's id.
namespace Autodesk.Revit.DB
{
    public class SchedulableField
    {
        internal SchedulableField(ElementId parameterId) { ParameterId = parameterId; }

        public ElementId ParameterId { get; }
    }
}
