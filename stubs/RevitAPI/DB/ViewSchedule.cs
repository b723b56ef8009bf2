// Stand-in for the Revit API: a schedule view with its definition and table.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ViewSchedule : View
    {
        private ViewSchedule() : base(ViewType.Schedule) { }

        public ScheduleDefinition Definition { get; private set; }

        /// <summary>The name of a key schedule's key parameter.</summary>
        public string KeyScheduleParameterName { get; set; } = "Key Name";

        public TableData GetTableData() => new TableData(this);

        /// <summary>Writes the schedule's rows as tab-separated text: a line of column headings, then a
        /// line for each key element with its name and its values of the fields' parameters.</summary>
        public void Export(string folder, string name, ViewScheduleExportOptions options)
        {
            var fields = Enumerable.Range(0, Definition.GetFieldCount()).Select(Definition.GetField).ToList();
            var lines = new List<string> { string.Join("\t", fields.Select(f => f.ColumnHeading)) };
            foreach (var row in Document.elements.Where(e => e.OwnerViewId == Id))
                lines.Add(string.Join("\t", fields.Select(f => f.ParameterId == ElementId.InvalidElementId ? row.Name
                    : Document.GetElement(f.ParameterId) is ParameterElement p ? row.get_Parameter(p.GetDefinition()).AsValueString() : "")));
            File.WriteAllLines(Path.Combine(folder, name), lines);
        }

        /// <summary>A key schedule of the category, with its key name as first field (of no parameter).</summary>
        public static ViewSchedule CreateKeySchedule(Document document, ElementId categoryId)
        {
            var schedule = document.add(new ViewSchedule());
            schedule.Definition = new ScheduleDefinition(schedule, categoryId, true);
            schedule.Definition.AddField(new SchedulableField(ElementId.InvalidElementId));
            return schedule;
        }
    }
}
