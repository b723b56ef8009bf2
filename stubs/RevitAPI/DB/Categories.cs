// Stand-in for the Revit API: the categories of a document. A built-in category is made when it is
// first asked for; subcategories are made by NewSubcategory and get ids from the document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Categories : IEnumerable<Category>
    {
        private readonly Document m_document;
        private readonly Dictionary<int, Category> m_categories = new Dictionary<int, Category>();

        internal Categories(Document document) { m_document = document; }

        public Category get_Item(BuiltInCategory category) => find(new ElementId(category));

        /// <summary>The top-level category of this name, null when there is none.</summary>
        public Category get_Item(string name) => this.FirstOrDefault(c => c.Parent == null && c.Name == name);

        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory.SubCategories.Contains(name))
                throw new ArgumentException("The category has a subcategory of this name already.", nameof(name));
            var category = new Category(m_document, m_document.newId(), name, parentCategory);
            m_categories.Add(category.Id.IntegerValue, category);
            parentCategory.SubCategories.Insert(name, category);
            return category;
        }

        /// <summary>The category of the id; a built-in category is made here. Null for another id.</summary>
        internal Category find(ElementId id)
        {
            if (id == null)
                return null;
            if (m_categories.TryGetValue(id.IntegerValue, out var category))
                return category;
            if (!Enum.IsDefined(typeof(BuiltInCategory), id.IntegerValue) || id.IntegerValue == (int)BuiltInCategory.INVALID)
                return null;
            var name = ((BuiltInCategory)id.IntegerValue).ToString().Substring(4);
            return m_categories[id.IntegerValue] = new Category(m_document, id, name, null);
        }

        public IEnumerator<Category> GetEnumerator() => m_categories.Values.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
