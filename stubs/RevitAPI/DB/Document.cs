// Stand-in for the Revit API: a project or family document, an in-memory store of elements by id.
// Regenerate has nothing to do: nothing here is computed from what is stored.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly Dictionary<int, Element> m_elements = new Dictionary<int, Element>();
        private int m_lastId = 1000;
        private ProjectInfo m_projectInformation;
        private Settings m_settings;

        public bool IsFamilyDocument { get; set; }

        public string PathName { get; set; } = "";

        public View ActiveView { get; set; }

        /// <summary>True while a transaction is started.</summary>
        public bool IsModifiable { get; internal set; }

        public ProjectInfo ProjectInformation => m_projectInformation ?? (m_projectInformation = add(new ProjectInfo()));

        public Settings Settings => m_settings ?? (m_settings = new Settings(this));

        public Units GetUnits() => new Units();

        public Element GetElement(ElementId id) => id != null && m_elements.TryGetValue(id.IntegerValue, out var e) ? e : null;

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        public void Regenerate() { }

        /// <summary>The ids of the elements deleted: those of the ids that the document held.</summary>
        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds) =>
            elementIds.Where(id => m_elements.Remove(id.IntegerValue)).ToList();

        internal IEnumerable<Element> elements => m_elements.Values;

        internal Dictionary<int, Element> snapshot() => new Dictionary<int, Element>(m_elements);

        internal void restore(Dictionary<int, Element> elements)
        {
            m_elements.Clear();
            foreach (var pair in elements)
                m_elements.Add(pair.Key, pair.Value);
        }

        internal ElementId newId() => new ElementId(++m_lastId);

        internal T add<T>(T element) where T : Element
        {
            element.Id = newId();
            element.Document = this;
            element.UniqueId = System.Guid.NewGuid().ToString();
            m_elements[element.Id.IntegerValue] = element;
            return element;
        }
    }
}
