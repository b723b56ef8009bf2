// Stand-in for the Revit API: the host application's database side, with its open documents. A new
// family document needs its template file to exist; nothing is read from the file, but a template
// saved in this process gives it its elements; it has a 3D view, the active one, as the template gives.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application : ControlledApplication
    {
        internal readonly List<Document> m_documents = new List<Document>();

        internal UI.UIDocument m_activeUIDocument;

        public DocumentSet Documents => new DocumentSet(m_documents);

        public string FamilyTemplatePath { get; set; } = "";

        public Creation.Application Create => new Creation.Application();

        public event System.EventHandler<FamilyLoadingIntoDocumentEventArgs> FamilyLoadingIntoDocument;

        internal void raiseFamilyLoading(FamilyLoadingIntoDocumentEventArgs args) => FamilyLoadingIntoDocument?.Invoke(this, args);

        /// <summary>The host's part: the document is open in this application.</summary>
        public Document open(Document document)
        {
            document.Application = this;
            if (!m_documents.Contains(document))
                m_documents.Add(document);
            return document;
        }

        /// <summary>The document saved under the path in this process; for another file that exists, an
        /// empty document of that path, since no file is read here.</summary>
        public Document OpenDocumentFile(string fileName)
        {
            var path = Path.GetFullPath(fileName);
            var document = Document.saved(path);
            if (document == null && !File.Exists(path))
                throw new FileNotFoundException("The file does not exist.", fileName);
            return open(document ?? new Document { PathName = path, IsFamilyDocument = Path.GetExtension(path).ToLowerInvariant() == ".rfa" });
        }

        public Document NewFamilyDocument(string templateFileName)
        {
            if (!File.Exists(templateFileName))
                throw new FileNotFoundException("The family template does not exist.", templateFileName);
            var document = open(new Document { IsFamilyDocument = true });
            // The template's 3D view, the active one.
            document.ActiveView = View3D.CreateIsometric(document, document.elements.OfType<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.ThreeDimensional).Id);
            // A template saved in this process gives the new document its elements (its types are the new document's).
            foreach (var element in Document.saved(Path.GetFullPath(templateFileName))?.elements.Where(e => !(e is ElementType)) ?? Enumerable.Empty<Element>())
                document.add(element.copy());
            return document;
        }
    }
}
