// Stand-in for the Revit API: a section of a schedule's table; a row of a key schedule's body is a
// key element of the schedule.
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class TableSectionData
    {
        private readonly ViewSchedule m_schedule;

        internal TableSectionData(ViewSchedule schedule) { m_schedule = schedule; }

        private int numberOfRows => m_schedule == null ? 0 : m_schedule.Document.elements.Count(e => e.OwnerViewId == m_schedule.Id);

        public int LastRowNumber => numberOfRows - 1;

        /// <summary>Adds a key element, named by its row number, to a key schedule.</summary>
        public void InsertRow(int index)
        {
            if (m_schedule == null || !m_schedule.Definition.IsKeySchedule)
                throw new System.InvalidOperationException("Rows are inserted in the body of a key schedule only.");
            m_schedule.Document.add(new Element
            {
                Name = (numberOfRows + 1).ToString(),
                OwnerViewId = m_schedule.Id,
                m_categoryId = m_schedule.Definition.CategoryId
            });
        }
    }
}
