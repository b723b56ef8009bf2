using System;

namespace BrareRio.Revit
{
    /// <summary>
    /// Marks a property of a table row as a column of the table: its place, the resource key of
    /// its title, and whether it can be edited and sorted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyContext : Attribute
    {
        /// <summary>
        /// Place of the column, counted from 0.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Resource key of the column title.
        /// </summary>
        public string Id { get; set; }

        public bool IsEnabled { get; set; } = true;

        public bool Sortable { get; set; }
    }
}
