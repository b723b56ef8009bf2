// Stand-in for the Revit API: a project or family document, an in-memory store of elements by id.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly Dictionary<int, Element> m_elements = new Dictionary<int, Element>();
        private int m_lastId = 1000;
        private ProjectInfo m_projectInformation;

        public bool IsFamilyDocument { get; set; }

        public string PathName { get; set; } = "";

        public View ActiveView { get; set; }

        /// <summary>True while a transaction is started.</summary>
        public bool IsModifiable { get; internal set; }

        public ProjectInfo ProjectInformation => m_projectInformation ?? (m_projectInformation = add(new ProjectInfo()));

        public Units GetUnits() => new Units();

        public Element GetElement(ElementId id) => id != null && m_elements.TryGetValue(id.IntegerValue, out var e) ? e : null;

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        internal IEnumerable<Element> elements => m_elements.Values;

        internal T add<T>(T element) where T : Element
        {
            element.Id = new ElementId(++m_lastId);
            element.Document = this;
            element.UniqueId = System.Guid.NewGuid().ToString();
            m_elements[element.Id.IntegerValue] = element;
            return element;
        }
    }
}
