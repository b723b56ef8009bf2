// Stand-in for the Revit API: what a schedule lists: its category and its fields.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class ScheduleDefinition
    {
        private readonly List<ScheduleField> m_fields = new List<ScheduleField>();

        internal ScheduleDefinition(ElementId categoryId, bool isKeySchedule)
        {
            CategoryId = categoryId;
            IsKeySchedule = isKeySchedule;
        }

        public ElementId CategoryId { get; }

        public bool IsKeySchedule { get; }

        public int GetFieldCount() => m_fields.Count;

        public ScheduleField GetField(int index) => m_fields[index];

        public ScheduleField AddField(SchedulableField schedulableField)
        {
            var field = new ScheduleField(schedulableField);
            m_fields.Add(field);
            return field;
        }
    }
}
