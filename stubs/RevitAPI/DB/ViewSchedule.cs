// Stand-in for the Revit API: a schedule view with its definition.
namespace Autodesk.Revit.DB
{
    public class ViewSchedule : View
    {
        private ViewSchedule() : base(ViewType.Schedule) { }

        public ScheduleDefinition Definition { get; private set; }

        public static ViewSchedule CreateKeySchedule(Document document, ElementId categoryId) =>
            document.add(new ViewSchedule { Definition = new ScheduleDefinition(categoryId, true) });
    }
}
