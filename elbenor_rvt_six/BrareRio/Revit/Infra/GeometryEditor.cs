/*
 * Builds a temporary family document where geometry collected from a model document is edited, and
 * pushes edits back to that model. mapToFamilyEditor collects geometry, then createGeometryContext
 * either reuses the editor stored in s_editorInstances under the model document's hash or saves a
 * new hidden .rfa through createFreeFormFamily. activateEditor opens that file in a 3D view and
 * calls registerTendonUpdate, which attaches static event handlers while s_isEditorRegistered is
 * false. Those handlers recognise editor documents by the suffixes registered in s_geoEditors and
 * read the GeometryEditorData stored in the editor. When the user switches back to a model or
 * closes an editor, they invoke the editor class's update method by reflection. After an editor
 * closes, its registry entry and file are removed.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BrareRio.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Path = System.IO.Path;


namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The event handlers create an instance of EditorType.DataType and fill it from the editor
    /// document's dictionary under EditorType.DataKey to find the linked model.
    /// </summary>
    [Serializable]
    abstract class GeometryEditorData
    {
        /// <summary>
        /// Compared with Document.GetHashCode of the open documents in getRelatedDocument to find
        /// the model this editor belongs to.
        /// </summary>
        public int ModelDocumentHash;
        public int EditorDocumentHash;
    }

    abstract partial class GeometryEditor
    {
        /**
        * Save file Dialog Id for checking when to close a Geometry Editor.
        */
        protected const string c_saveDialogId = "TaskDialog_Save_File";
        /**
        * Could not find family.
        */
        protected const string c_CouldNotloadFamilyDialogId = "TaskDialog_Could_Not_Load_Family";
        /**
         *  Dialog Id for checking when to close a Geometry Editor.
         *  loadFamilyIntoProjectDialog
         */
        protected const string c_loadFamilyIntoProjectDialogId = "Dialog_Revit_LoadIntoProjects";
        
        protected Autodesk.Revit.ApplicationServices.Application m_app;
        protected Document m_revitDocument;
        /// <summary>
        /// Path of the saved editor .rfa; it stays null until createFamilyDocument or
        /// createGeometryContext sets it, and mapToFamilyEditor reports success from it.
        /// </summary>
        protected String m_familyLocation;
        protected Document m_editorDocument;      
      

        /// <summary>
        /// Result codes handed to OverrideResult in the dialog handler, for the Cancel and No
        /// answers respectively.
        /// </summary>
        protected static readonly int s_Id_cancel = 2;
        protected static readonly int s_Id_no = 7;

        /// <summary>
        /// Keyed by the model document's GetHashCode; the value holds the editor document's hash
        /// and the document itself, so createGeometryContext can reuse one editor per model and
        /// OnEditorClosed can find the entry by editor hash.
        /// </summary>
        protected static Dictionary<int, Tuple<int, Document>> s_editorInstances = new Dictionary<int, Tuple<int, Document>>();
        /// <summary>
        /// Shared by all editors, so a second editor does not attach the static handlers a second
        /// time.
        /// </summary>
        protected static bool s_isEditorRegistered = false;
        /// <summary>
        /// Filled in OnEditorClosing, keyed by DocumentId, while the document can still be read;
        /// OnEditorClosed needs the hash and path after the document is gone.
        /// </summary>
        protected static Dictionary<int, Tuple<int, string>> s_recentlyClosedDocuments = new Dictionary<int, Tuple<int, string>>();

        /// <summary>
        /// Name of the method looked up by reflection on EditorType.EditorClass.
        /// </summary>
        protected const string c_updateMethodName = "update";

        #region geometryEditor identification
        /// <summary>
        /// Describes one kind of editor: EditorSufix marks its file paths, DataKey and DataType say
        /// how its GeometryEditorData is stored, and EditorClass receives the update call.
        /// </summary>
        protected class EditorType
        {
            public string Id;
            public string EditorSufix;
            public string DataKey;
            public Type DataType;
            public Type EditorClass;
        }
   
        /// <summary>
        /// Equals compares editor types by Id only.
        /// </summary>
        private class EditorIdComparer : IEqualityComparer<EditorType>
        {
            public bool Equals(EditorType a, EditorType b)
            {
                return a.Id == b.Id;
            }

            public int GetHashCode(EditorType it)
            {
                return it.GetHashCode();
            }
        }

        /// <summary>
        /// Registry scanned by isGeometryEditor and getIdentifier; a document counts as an editor
        /// when its path contains any registered EditorSufix.
        /// </summary>
        protected static HashSet<EditorType> s_geoEditors = new HashSet<EditorType>(new EditorIdComparer());


        /// <summary>
        /// Requires a live family document before the path test, so an unsaved family with an empty
        /// PathName is never an editor.
        /// </summary>
        public static bool isGeometryEditor(Document editor)
        {
            return editor!=null && editor.IsValidObject && editor.IsFamilyDocument &&
                isGeometryEditor(editor.PathName);
        }
        /// <summary>
        /// Substring test, not a file-name match: with a suffix _edit, both Bridge_edit.rfa and any
        /// path with a folder named X_edit match. The handlers also pass family names and dialog
        /// messages here.
        /// </summary>
        public static bool isGeometryEditor(string path)
        {
            return !string.IsNullOrEmpty(path) && s_geoEditors.Any(ed => path.Contains(ed.EditorSufix));
        }

        /// <summary>
        /// Returns the first registered type whose suffix occurs in the path, or null; the handlers
        /// check isGeometryEditor first, so they get a match.
        /// </summary>
        private static EditorType getIdentifier(string path)
        {
            return s_geoEditors.FirstOrDefault(ed => path.Contains(ed.EditorSufix));
        }
        private static EditorType getIdentifier(Document editor)
        {
            return getIdentifier(editor.PathName);
        }

        #endregion

        #region geometryEditor interface

        protected abstract IMapGeometry collectGeometry();

        protected abstract string getEditorSufix();

        protected abstract bool getVisibilityOptions();

        protected abstract GeometryEditorData createModelInFamilyDocument(Document editorDocument, IMapGeometry map);

        public abstract void update(Document tendonDoc, Document fDoc, GeometryEditorData data);

        protected GeometryEditor(Autodesk.Revit.ApplicationServices.Application app, Document rvtDoc)
        {
            m_app = app;
            m_revitDocument = rvtDoc;
            m_familyLocation = null;
            m_editorDocument = null;
        }

        
        /// <summary>
        /// Returns true only when an editor file path was set; a null map from collectGeometry
        /// stops before any document is created.
        /// </summary>
        public bool mapToFamilyEditor()
        {
            var map = collectGeometry();
            if (map == null)
                return false;
            createGeometryContext(map);

            // mapping was successful.
            return !String.IsNullOrEmpty(m_familyLocation);
        }

        /// <summary>
        /// Looks up an existing editor by the model document's hash. When none exists, or the
        /// stored document is null or no longer valid, a new family is made. Otherwise the geometry
        /// is built into the existing editor and its path is reused.
        /// </summary>
        protected GeometryEditorData createGeometryContext(IMapGeometry map)
        {
            // we believe we cannot have two editors for the same document
            if (!s_editorInstances.TryGetValue(m_revitDocument.GetHashCode(), out var instance))
            {
                return createFamilyDocument(map);
            }

            m_editorDocument = instance.Item2;

            if (m_editorDocument == null || !m_editorDocument.IsValidObject)
            {
                return createFamilyDocument(map);
            }
            var geoData = createModelInFamilyDocument(m_editorDocument, map);
            m_familyLocation = m_editorDocument.PathName;

            

            return geoData;
        }

        /// <summary>
        /// Returns null without touching m_familyLocation when the family cannot be created, so
        /// mapToFamilyEditor then reports failure.
        /// </summary>
        protected GeometryEditorData createFamilyDocument(IMapGeometry map)
        {
            var doc = createFreeFormFamily(m_app, getEditorSufix(), 
                getVisibilityOptions(), 
                createEditorName(m_revitDocument),
                InfraExtension.getFamilyTemplateName());
            if (doc == null)
                return null;

            var data = createModelInFamilyDocument(doc, map);
            var location = doc.PathName;
            m_familyLocation = location;
            m_editorDocument = doc;

            // Registers the new editor under the model's hash, replacing a stale entry, so the
            // next mapping for the same model reuses this document.
            s_editorInstances[m_revitDocument.GetHashCode()] = Tuple.Create<int, Document>(m_editorDocument.GetHashCode(), m_editorDocument);


            return data;
        }

        /// <summary>
        /// Does nothing unless the editor file exists on disk; otherwise it opens the file and
        /// shows a 3D view inside the Revit context, then attaches the event handlers.
        /// </summary>
        public void activateEditor()
        {
            if (string.IsNullOrEmpty(m_familyLocation) || !File.Exists(m_familyLocation))
                return;

            
            

            Application.Instance.executeInRevitContext(
                (app, data) =>
                    {
                        // show position may be changed so we need to switch to the correct view first  
                        var uidoc = app.OpenAndActivateDocument(m_familyLocation);
                        // Keeps the current view when it is already 3D, otherwise falls back to
                        // the first 3D view of the family.
                        View3D activeView = uidoc.ActiveView as View3D ??
                            ViewHelper.getFirstView<View3D>(uidoc.Document);
                        // When the family opened in another view, that view's window is found
                        // among the active UI document's open views and closed after switching.
                        if (activeView.Id != uidoc.ActiveView.Id)
                        {
                            // view should be closed in normal case
                            var oldView = app.ActiveUIDocument.GetOpenUIViews()
                                .FirstOrDefault(uiv => uiv.ViewId.IntegerValue == uidoc.ActiveView.Id.IntegerValue);
                            uidoc.ActiveView = activeView;
                            if(oldView!=null)
                                oldView.Close();
                        }
                        uidoc.RefreshActiveView();
                    }, null);

            

            registerTendonUpdate();
        }

        #endregion

        /// <summary>
        /// Uses the model's file name without extension, for example Bridge for Bridge.rvt. An
        /// unsaved model yields an empty string, so createFreeFormFamily falls back to a GUID name.
        /// </summary>
        protected string createEditorName(Document rvtDoc)
        {
            if (rvtDoc == null || string.IsNullOrEmpty(rvtDoc.PathName))
                return string.Empty;
            return System.IO.Path.GetFileNameWithoutExtension(rvtDoc.PathName);
        }

  

        /// <summary>
        /// Creates a family from a template, may switch its 3D view to wireframe, and saves it into
        /// the working directory as instanceName + editorSufix + .rfa, overwriting any file of that
        /// name. With instanceName Bridge and suffix _edit the file is Bridge_edit.rfa. A null or
        /// empty instanceName uses a new GUID. Returns null after logging when the template file is
        /// missing or the family cannot be created.
        /// </summary>
        protected Document createFreeFormFamily(Autodesk.Revit.ApplicationServices.Application app,          
            string editorSufix,
            bool setVisibility=true,
            String instanceName=null, 
            String familyTemplatePath=null)
        {
            // A blank path falls back to the generic model template; the existence check below
            // covers both a bad argument and a failed lookup.
            if (string.IsNullOrWhiteSpace(familyTemplatePath))
            {
                familyTemplatePath = Common.findGenericModelTemplate(app);
            }
           

            if (!File.Exists(familyTemplatePath))
            {
                Application.Instance.logError($"No valid family template found. templates: {app.FamilyTemplatePath}\nfile:{familyTemplatePath}");
                return null;
            }
            Document familyDoc = app.NewFamilyDocument(familyTemplatePath);
            if (familyDoc == null)
            {
                Application.Instance.logError("Cannot create family document.");
                return null;
            }

            // set visible 3D
            if (setVisibility)
            {
                View3D view = familyDoc.ActiveView as View3D ?? ViewHelper.getFirstView<View3D>(familyDoc);
                // The style is written only when it differs, so no transaction is opened when the
                // view is already wireframe.
                if (view != null && view.DisplayStyle != DisplayStyle.Wireframe)
                {
                    using (Transaction t = new Transaction(familyDoc, "setViewVisibility"))
                    {
                        t.Start();
                        view.DisplayStyle = DisplayStyle.Wireframe;
                        t.Commit();
                    }
                }

            }


            // Save file
            string fileName = editorSufix + ".rfa";
            string fullName = System.IO.Path.Combine(InfraExtension.getWorkingDirectory(app),
                (string.IsNullOrEmpty(instanceName)?
                    System.Guid.NewGuid().ToString():
                    instanceName)+fileName);
            SaveAsOptions so = new SaveAsOptions();
            so.OverwriteExistingFile = true;
            familyDoc.SaveAs(fullName, so);          
            
            // Marks the saved file Temporary and Hidden; OnEditorClosed deletes it once the editor
            // closes.
            System.IO.File.SetAttributes(fullName, FileAttributes.Temporary|FileAttributes.Hidden);
            return familyDoc;
        }




        #region geometry_tools

        /// <summary>
        /// Looks up the element in the model document, not the editor, and returns null when it is
        /// not found.
        /// </summary>
        protected virtual List<Solid> getSolidGeometry(ElementId id)
        {
            var elem = BrareRio.DBUtils.DocumentHelper.getElement(m_revitDocument, id);
            if (elem != null)
            {
                return getSolidGeometry(elem);
            }
            return null;
        }

        /// <summary>
        /// With a view, the result is the geometry that view shows; without one, it uses fine
        /// detail and includes non-visible objects. Symbol geometry is converted to instance
        /// coordinates, and null is returned when the element has no geometry.
        /// </summary>
        protected static List<Solid> getSolidGeometry(Element elem, View view = null)
        {
            Options elementGeometryOptions;
            if (view != null)
                elementGeometryOptions = new Options {ComputeReferences = false, View = view};
            else
                elementGeometryOptions = new Options
                {
                    ComputeReferences = false,
                    IncludeNonVisibleObjects = true,
                    DetailLevel = ViewDetailLevel.Fine
                };

            var solidCollector = new BrareRio.DBUtils.SolidCollector();
            solidCollector.setConvertFromSymbolToInstanceCoordinates(true);
            var geometryElement = elem.get_Geometry(elementGeometryOptions);
            if (geometryElement == null)
                return null;

            var geometryObj = solidCollector.collectGeometryObjects(geometryElement);

       

            // Each collected object is cast with as, so any object that is not a Solid gives a
            // null entry in the list.
            return geometryObj.Select(sd => sd as Solid).ToList();
        }

        #endregion

        /// <summary>
        /// Linear search over the open documents for one whose GetHashCode equals hash; returns
        /// null when no such document is open.
        /// </summary>
        protected static Autodesk.Revit.DB.Document getRelatedDocument(Autodesk.Revit.ApplicationServices.Application app, int hash)
        {
            Document document = null;
            foreach (Autodesk.Revit.DB.Document docum in app.Documents)
            {            
                // we have one document
                if (docum.GetHashCode() == hash)
                {
                    document = docum;
                    break;
                }
            }
            return document;
        }



        #region event_handlings

        /// <summary>
        /// Argument order must match the editor class's update signature: model document, editor
        /// document, data.
        /// </summary>
        private static void callUpdateMethod(Type tp, Document modelDoc, Document fDoc, GeometryEditorData data)
        {
            object[] args = { modelDoc, fDoc, data };
            callMethod(tp, c_updateMethodName, args);
        }
        /// <summary>
        /// Looks for a static non-public method of that name on tp; when none exists the call does
        /// nothing, and exceptions thrown by the target come back wrapped by Invoke.
        /// </summary>
        private static void callMethod(Type tp, string method, object[] args)
        {
            MethodInfo updateMethod = tp.GetMethod(method,
                BindingFlags.Static | BindingFlags.NonPublic);
            if (updateMethod != null)
            {        
                updateMethod.Invoke(null, args);
            }
        }

        /// <summary>
        /// Attaches the shared handlers only while s_isEditorRegistered is false, so later editors
        /// rely on the first set, bound to the first caller's m_app. Besides tracking switches and
        /// closes, the handlers cancel saving editor documents, answer Revit's save and
        /// family-loading dialogs for them, and cancel loading an editor family.
        /// </summary>
        public void registerTendonUpdate()
        {
            if (s_isEditorRegistered)
                return;

            
            Application.Instance.DocumentSwitched += OnDocumentSwitched;
            m_app.DocumentClosing += OnEditorClosing;
            m_app.DocumentClosed += OnEditorClosed;
            // Cancels any cancellable save or save-as whose document is an editor.
            Action<RevitAPIPreDocEventArgs> cancel = args =>
            {
                if (args != null &&
                    args.Cancellable &&
                    GeometryEditor.isGeometryEditor(args.Document))
                {
                    args.Cancel();
                }
            };
            m_app.DocumentSaving += (a, e) => cancel(e);
            m_app.DocumentSavingAs += (a, e) => cancel(e);
            new UIApplication(m_app).DialogBoxShowing += (a, e) =>
            {
                var app = a as UIApplication;
                var dialogArgs = e;
                if (dialogArgs == null)
                    return;
                void showMsg()
                {
                    Common.showWarningMsg(InfraResources.Instance.Provider.GetString("SIX_GEOMETRY_EDITOR_LOAD_CANCELED"),
                        InfraResources.Instance.Provider.GetString("SIX_GEOMETRY_EDITOR_NAME"),
                        InfraResources.Instance.Provider.GetString("SIX_GEOMETRY_EDITOR_LOAD_CANCELED_DESCRIPTION"),
                        InfraResources.Instance.Provider.GetString("SIX_GEOMETRY_EDITOR_LOAD_CANCELED_INFO"));
                }

                // Each case first checks that the dialog concerns an editor: by the message text
                // when it has one, otherwise by the active document.
                switch (dialogArgs.DialogId)
                {
                    case c_saveDialogId:
                    {
                        if (e is TaskDialogShowingEventArgs tde && 
                            (String.IsNullOrEmpty(tde.Message)? 
                                GeometryEditor.isGeometryEditor(app.ActiveUIDocument.Document) : 
                                GeometryEditor.isGeometryEditor(tde.Message)))
                        {
                            // activate no -> include in project
                            dialogArgs.OverrideResult(s_Id_no);
                        }
                    }
                    break;
                    // A failed load of an editor family is cancelled, and the user gets the
                    // localized warning from showMsg instead.
                    case c_CouldNotloadFamilyDialogId:
                    {
                        if (e is TaskDialogShowingEventArgs tde &&
                            (String.IsNullOrEmpty(tde.Message) ?
                                GeometryEditor.isGeometryEditor(app.ActiveUIDocument.Document) :
                                GeometryEditor.isGeometryEditor(tde.Message)))
                        {
                            dialogArgs.OverrideResult(s_Id_cancel);
                            showMsg();
                        }

                    }
                    break;
                    // This case has no message check, so only the active document decides.
                    case c_loadFamilyIntoProjectDialogId:
                    {
                        if (GeometryEditor.isGeometryEditor(app.ActiveUIDocument.Document))
                        {
                            dialogArgs.OverrideResult(s_Id_cancel);
                            showMsg();
                        }
                    }
                    break;
                }
            };

            // Family names are matched against the registered suffixes the same way paths are, so
            // a family whose name contains one is never loaded.
            m_app.FamilyLoadingIntoDocument += (a, e) =>
            {
                var args = e;
                if(args!=null
                    && args.Cancellable 
                    && GeometryEditor.isGeometryEditor(args.FamilyName))
                {
                    args.Cancel();
                }

            };
            s_isEditorRegistered = true;
        }

        /// <summary>
        /// Only a switch into a non-family document whose previous view belonged to an editor leads
        /// to an update. The stored data names the model by hash; when the document switched to is
        /// another model, the open documents are searched for the right one, and nothing happens if
        /// it is closed.
        /// </summary>
        private static void OnDocumentSwitched(Document revitDocument)
        {
            if (revitDocument == null || revitDocument.IsFamilyDocument)
                return;

            // get previous view
            var preView = Application.Instance.getPreviousView();
            if (preView == null || !preView.IsValidObject)
                return;
            if(!isGeometryEditor(preView.Document))
                return;

            var editorDoc = preView.Document;
            var id = getIdentifier(editorDoc);

            var geoData = Activator.CreateInstance(id.DataType) as GeometryEditorData;
            var geoDoc = new BrareRio.DBUtils.ProjectDictionaryAccess(editorDoc);
            geoDoc.deserializeFromDictionary(id.DataKey, out geoData);
            // A null result from the dictionary read means the editor holds no stored data, and
            // the switch is ignored.
            if (geoData == null)
                return;

            // check editor document and model document are actually linked
            if (geoData.ModelDocumentHash != revitDocument.GetHashCode())
            {
                // we have another model document, so search for editor instances
                revitDocument = getRelatedDocument(revitDocument.Application, geoData.ModelDocumentHash);
                if (revitDocument == null)
                    return;
            }
            callUpdateMethod(id.EditorClass, revitDocument, editorDoc, geoData);                    
           
        }
        #endregion

        /// <summary>
        /// Runs before an editor closes, while its document can still be read. It records the hash
        /// and path for OnEditorClosed, then reads the stored data and updates the linked model one
        /// last time if that model is still open.
        /// </summary>
        private static void OnEditorClosing(object sender, DocumentClosingEventArgs e)
        {
            if (e == null ||!GeometryEditor.isGeometryEditor(e.Document))
                return;

            // Recorded before the data checks, so the file is still cleaned up when the update is
            // skipped.
            s_recentlyClosedDocuments[e.DocumentId] = new Tuple<int, string>(e.Document.GetHashCode(), e.Document.PathName);

            var id = getIdentifier(e.Document);
            var geoData = Activator.CreateInstance(id.DataType) as GeometryEditorData;
            var geoDoc = new BrareRio.DBUtils.ProjectDictionaryAccess(e.Document);
            geoDoc.deserializeFromDictionary(id.DataKey, out geoData);
            if (geoData == null)
                return;
            var modelDoc = getRelatedDocument(e.Document.Application, geoData.ModelDocumentHash);
            if (modelDoc == null)
                return;

            callUpdateMethod(id.EditorClass, modelDoc, e.Document, geoData);

           
        }


        /// <summary>
        /// Handles only documents recorded by OnEditorClosing: it removes the s_editorInstances
        /// entry with the matching editor hash, deletes the .rfa file and drops the record.
        /// </summary>
        private static void OnEditorClosed(object sender, DocumentClosedEventArgs e)
        {
            if (e == null ||
                !s_recentlyClosedDocuments.TryGetValue(e.DocumentId, out var editorTuple))
                return;

            var entryToRemove = s_editorInstances.FirstOrDefault(it => it.Value != null && it.Value.Item1 == editorTuple.Item1);
            // FirstOrDefault yields a default pair with Key 0 when nothing matches, so a zero key
            // means there is no entry to remove.
            if (entryToRemove.Key != 0)
                s_editorInstances.Remove(entryToRemove.Key);
            // delete file
            if (File.Exists(editorTuple.Item2))
                File.Delete(editorTuple.Item2);

            // remove from closed documents
            s_recentlyClosedDocuments.Remove(e.DocumentId);
        }
    }
}
