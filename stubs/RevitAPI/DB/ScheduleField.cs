// Stand-in for the Revit API: a field listed in a schedule.
namespace Autodesk.Revit.DB
{
    public class ScheduleField
    {
        internal ScheduleField(SchedulableField schedulableField)
        {
            FieldType = schedulableField.FieldType;
            ParameterId = schedulableField.ParameterId;
        }

        public ScheduleFieldType FieldType { get; }

        public ElementId ParameterId { get; }

        public string ColumnHeading { get; set; } = "";
    }
}
