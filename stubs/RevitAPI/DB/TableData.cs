// Stand-in for the Revit API: the table of a schedule view.
namespace Autodesk.Revit.DB
{
    public class TableData
    {
        private readonly ViewSchedule m_schedule;

        internal TableData(ViewSchedule schedule) { m_schedule = schedule; }

        /// <summary>The body holds the schedule's rows; the other sections are empty.</summary>
        public TableSectionData GetSectionData(SectionType sectionType) => new TableSectionData(sectionType == SectionType.Body ? m_schedule : null);
    }
}
