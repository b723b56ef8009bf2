// Stand-in for the Revit API: a field a schedule can list: a parameter's id.
namespace Autodesk.Revit.DB
{
    public class SchedulableField
    {
        public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            FieldType = fieldType;
            ParameterId = parameterId;
        }

        public ScheduleFieldType FieldType { get; }

        public ElementId ParameterId { get; }
    }
}
