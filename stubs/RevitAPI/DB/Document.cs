// Stand-in for the Revit API: a project or family document, an in-memory store of elements by id.
// Regenerate has nothing to do: nothing here is computed from what is stored. A family document
// saved with SaveAs is kept under its path for this process: LoadFamily and OpenDocumentFile read
// it from there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private static readonly Dictionary<string, Document> s_saved = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);
        private static int s_lastDocumentId;

        private readonly Dictionary<int, Element> m_elements = new Dictionary<int, Element>();
        private readonly List<FailureMessage> m_postedFailures = new List<FailureMessage>();
        private int m_lastId = 1000;
        private ProjectInfo m_projectInformation;
        private ProjectLocation m_projectLocation;
        private Settings m_settings;
        private ApplicationServices.Application m_application;
        private FamilyManager m_familyManager;
        private Family m_ownerFamily;
        private string m_title;

        /// <summary>A new document holds a view family type of each view family and a grid type, as one
        /// made from a template does.</summary>
        public Document()
        {
            id = ++s_lastDocumentId;
            foreach (var family in new[] { ViewFamily.ThreeDimensional, ViewFamily.FloorPlan, ViewFamily.StructuralPlan, ViewFamily.Section, ViewFamily.Drafting, ViewFamily.Schedule })
                add(new ViewFamilyType(family) { Name = family.ToString() });
            add(new GridType { Name = "Grid" });
        }

        /// <summary>The number the close events name the document by.</summary>
        internal int id { get; }

        public bool IsFamilyDocument { get; set; }

        public string PathName { get; set; } = "";

        /// <summary>The file name without its extension; a new document has a name of its own.</summary>
        public string Title => PathName.Length > 0 ? Path.GetFileNameWithoutExtension(PathName) : m_title ?? (IsFamilyDocument ? "Family" : "Project") + id;

        public View ActiveView { get; set; }

        /// <summary>True while a transaction is started.</summary>
        public bool IsModifiable { get; internal set; }

        /// <summary>False once the document is closed.</summary>
        public bool IsValidObject { get; private set; } = true;

        /// <summary>The application that opened the document; one is made for a document made alone.</summary>
        public ApplicationServices.Application Application
        {
            get
            {
                if (m_application == null)
                    new ApplicationServices.Application().open(this);
                return m_application;
            }
            internal set => m_application = value;
        }

        public Creation.Document Create => new Creation.Document(this);

        public Creation.FamilyItemFactory FamilyCreate => new Creation.FamilyItemFactory(this);

        /// <summary>Null for a project document.</summary>
        public FamilyManager FamilyManager => IsFamilyDocument ? m_familyManager ?? (m_familyManager = new FamilyManager()) : null;

        /// <summary>The family a family document defines; null for a project document.</summary>
        public Family OwnerFamily =>
            IsFamilyDocument ? m_ownerFamily ?? (m_ownerFamily = add(new Family { Name = Title, m_categoryId = new ElementId(BuiltInCategory.OST_GenericModel) })) : null;

        /// <summary>The place of the project; it sits at the origin.</summary>
        public ProjectLocation ActiveProjectLocation => m_projectLocation ?? (m_projectLocation = add(new ProjectLocation()));

        /// <summary>The host's export, stood in for by a small file in the folder under the name (with
        /// .dxf unless it has an extension) that names the options and the views.</summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, DXFExportOptions options) => export(folder, name, ".dxf", views, options);

        /// <summary>As the DXF export, with .sat.</summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, SATExportOptions options) => export(folder, name, ".sat", views, options);

        private bool export(string folder, string name, string extension, ICollection<ElementId> views, object options)
        {
            var lines = new List<string> { "options: " + options.GetType().Name };
            lines.AddRange(views.Select(id => $"view: {GetElement(id)?.Name} ({id.IntegerValue})"));
            File.WriteAllLines(Path.Combine(folder, Path.HasExtension(name) ? name : name + extension), lines);
            return true;
        }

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

        /// <summary>The failure is handed to the failures handlers when the transaction commits.</summary>
        public FailureMessageKey PostFailure(FailureMessage failure)
        {
            m_postedFailures.Add(failure);
            return new FailureMessageKey();
        }

        /// <summary>The failures posted since the last commit; the list is emptied.</summary>
        internal List<FailureMessage> takeFailures()
        {
            var failures = new List<FailureMessage>(m_postedFailures);
            m_postedFailures.Clear();
            return failures;
        }

        /// <summary>Writes a file that marks the document and keeps a family document for LoadFamily.</summary>
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            var path = Path.GetFullPath(filepath);
            if (File.Exists(path) && !options.OverwriteExistingFile)
                throw new InvalidOperationException("The file exists already.");
            File.WriteAllText(path, "Revit stand-in document " + Title + Environment.NewLine);
            PathName = path;
            s_saved[path] = this;
        }

        /// <summary>The document leaves its application, which raises the close events.</summary>
        public bool Close(bool saveModified)
        {
            Application.closeDocument(this, RevitAPIEventStatus.Succeeded);
            Application.m_documents.Remove(this);
            IsValidObject = false;
            return true;
        }

        public bool Close() => Close(true);

        /// <summary>Loads the family document saved under the path in this process; false for any other file.</summary>
        public bool LoadFamily(string filename, out Family family)
        {
            var familyDocument = saved(Path.GetFullPath(filename));
            family = familyDocument != null && familyDocument.IsFamilyDocument ? familyDocument.LoadFamily(this) : null;
            return family != null;
        }

        /// <summary>This family document's family, with a symbol for each family type (their type
        /// values as parameters), into the target; it replaces a family of its name. Null when the
        /// load is cancelled.</summary>
        public Family LoadFamily(Document targetDocument)
        {
            var args = new FamilyLoadingIntoDocumentEventArgs(targetDocument, Title);
            targetDocument.Application.raiseFamilyLoading(args);
            if (args.isCancelled)
                return null;
            var family = targetDocument.elements.OfType<Family>().FirstOrDefault(f => f.Name == Title) ?? targetDocument.add(new Family { Name = Title });
            family.m_categoryId = OwnerFamily.m_categoryId;
            family.m_familyDocument = this;
            var types = FamilyManager.Types.ToList();
            foreach (var type in types.Count > 0 ? types : new List<FamilyType> { new FamilyType(Title) })
            {
                var symbol = family.GetFamilySymbolIds().Select(targetDocument.GetElement).OfType<FamilySymbol>().FirstOrDefault(s => s.Name == type.Name)
                    ?? family.addSymbol(type.Name);
                foreach (var value in type.m_values.Where(v => !v.Key.IsInstance))
                    symbol.setValue(value.Key.Definition, value.Key.StorageType, value.Value);
            }
            return family;
        }

        /// <summary>The family document the family was loaded from (open again when it was closed), else a
        /// new one with its types.</summary>
        public Document EditFamily(Family loadedFamily)
        {
            if (loadedFamily.m_familyDocument != null)
            {
                loadedFamily.m_familyDocument.IsValidObject = true;
                return Application.open(loadedFamily.m_familyDocument);
            }
            var familyDocument = new Document { IsFamilyDocument = true, m_title = loadedFamily.Name };
            Application.open(familyDocument);
            familyDocument.OwnerFamily.m_categoryId = loadedFamily.m_categoryId;
            foreach (var symbol in loadedFamily.GetFamilySymbolIds().Select(GetElement).OfType<FamilySymbol>())
                familyDocument.FamilyManager.NewType(symbol.Name);
            return loadedFamily.m_familyDocument = familyDocument;
        }

        /// <summary>The document saved under the path, open again; null for none.</summary>
        internal static Document saved(string path)
        {
            if (!s_saved.TryGetValue(path, out var document))
                return null;
            document.IsValidObject = true;
            return document;
        }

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
            element.UniqueId = Guid.NewGuid().ToString();
            m_elements[element.Id.IntegerValue] = element;
            return element;
        }
    }
}
