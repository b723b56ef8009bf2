// Stand-in for the Revit API: what a schedule lists: its category and its fields. A schedule can
// list the parameters defined in the document (parameter elements).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ScheduleDefinition
    {
        private readonly ViewSchedule m_schedule;
        private readonly List<ScheduleField> m_fields = new List<ScheduleField>();

        internal ScheduleDefinition(ViewSchedule schedule, ElementId categoryId, bool isKeySchedule)
        {
            m_schedule = schedule;
            CategoryId = categoryId;
            IsKeySchedule = isKeySchedule;
        }

        internal ElementId CategoryId { get; }

        internal bool IsKeySchedule { get; }

        public int GetFieldCount() => m_fields.Count;

        public ScheduleField GetField(int index) => m_fields[index];

        public IList<SchedulableField> GetSchedulableFields() =>
            m_schedule.Document.elements.OfType<ParameterElement>().Select(p => new SchedulableField(p.Id)).ToList();

        public ScheduleField AddField(SchedulableField schedulableField)
        {
            var field = new ScheduleField(schedulableField);
            m_fields.Add(field);
            return field;
        }
    }
}
