// Stand-in for the Revit API: the subcategories of a category by name.
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class CategoryNameMap : IEnumerable<Category>
    {
        private readonly Dictionary<string, Category> m_categories = new Dictionary<string, Category>();

        public int Size => m_categories.Count;

        public bool Contains(string name) => m_categories.ContainsKey(name);

        public Category get_Item(string name) => m_categories[name];

        public void Insert(string name, Category category) => m_categories[name] = category;

        public IEnumerator<Category> GetEnumerator() => m_categories.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
