// Stand-in for the Revit API: a field listed in a schedule.
namespace Autodesk.Revit.DB
{
    public class ScheduleField
    {
        internal ScheduleField(SchedulableField schedulableField) { ParameterId = schedulableField.ParameterId; }

        internal ElementId ParameterId { get; }

        public string ColumnHeading { get; set; } = "";
    }
}
