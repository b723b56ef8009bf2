// Stand-in for the Revit API: a text written in a view at a point.
namespace Autodesk.Revit.DB
{
    public class TextNote : Element
    {
        private TextNote() { }

        public string Text { get; set; }

        public XYZ Coord { get; private set; }

        public HorizontalTextAlignment HorizontalAlignment { get; set; }

        public VerticalTextAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// This stub checks neither the view nor options.TypeId, unlike Revit, which throws for an
        /// invalid one.
        /// </summary>
        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, TextNoteOptions options) =>
            document.add(new TextNote
            {
                Text = text,
                Coord = position,
                OwnerViewId = viewId,
                m_typeId = options.TypeId,
                HorizontalAlignment = options.HorizontalAlignment,
                VerticalAlignment = options.VerticalAlignment,
                m_categoryId = new ElementId(BuiltInCategory.OST_TextNotes)
            });

        internal override void transformBy(Transform transform)
        {
            base.transformBy(transform);
            Coord = transform.OfPoint(Coord);
        }
    }
}
