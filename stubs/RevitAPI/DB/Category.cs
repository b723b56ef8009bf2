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

        /// <summary>A top-level category takes subcategories.</summary>
        public bool CanAddSubcategory => Parent == null;

        public bool IsCuttable { get; internal set; } = true;

        public Color LineColor { get; set; } = new Color(0, 0, 0);

        public Material Material { get; set; }

        private readonly Dictionary<GraphicsStyleType, int> m_lineWeights = new Dictionary<GraphicsStyleType, int>();
        private readonly Dictionary<GraphicsStyleType, ElementId> m_linePatternIds = new Dictionary<GraphicsStyleType, ElementId>();

        /// <summary>Null when no weight is set.</summary>
        public int? GetLineWeight(GraphicsStyleType graphicsStyleType) => m_lineWeights.TryGetValue(graphicsStyleType, out var w) ? w : (int?)null;

        public void SetLineWeight(int lineWeight, GraphicsStyleType graphicsStyleType) => m_lineWeights[graphicsStyleType] = lineWeight;

        public ElementId GetLinePatternId(GraphicsStyleType graphicsStyleType) =>
            m_linePatternIds.TryGetValue(graphicsStyleType, out var id) ? id : ElementId.InvalidElementId;

        public void SetLinePatternId(ElementId linePatternId, GraphicsStyleType graphicsStyleType) => m_linePatternIds[graphicsStyleType] = linePatternId;

        /// <summary>Null when the id names no category of the document.</summary>
        public static Category GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.find(categoryId);

        public static Category GetCategory(Document document, BuiltInCategory categoryId) => GetCategory(document, new ElementId(categoryId));

        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType graphicsStyleType)
        {
            if (!m_styles.TryGetValue(graphicsStyleType, out var style))
                m_styles[graphicsStyleType] = style = m_document.add(new GraphicsStyle(this));
            return style;
        }
    }
}
