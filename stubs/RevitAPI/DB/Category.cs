// Stand-in for the Revit API: a category or subcategory of elements, with the graphics styles
// made for it when first asked for.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Category
    {
        private readonly Document m_document;
        private readonly Dictionary<GraphicsStyleType, GraphicsStyle> m_styles = new Dictionary<GraphicsStyleType, GraphicsStyle>();

        internal Category(Document document, ElementId id, string name, Category parent)
        {
            m_document = document;
            Id = id;
            Name = name;
            Parent = parent;
        }

        public ElementId Id { get; }

        public string Name { get; }

        /// <summary>Null for a top-level category.</summary>
        public Category Parent { get; }

        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();

        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType graphicsStyleType)
        {
            if (!m_styles.TryGetValue(graphicsStyleType, out var style))
                m_styles[graphicsStyleType] = style = m_document.add(new GraphicsStyle(this, graphicsStyleType));
            return style;
        }
    }
}
