using System.Collections.Generic;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// The rows of a table, in table order.
    /// </summary>
    public class SimpleTableData<T>
    {
        public List<T> Content { get; } = new List<T>();
    }
}
