/*
 * Turns projected section curves into Revit detail content in a view and measures distance along a
 * sampled alignment. Each dictionary entry maps a source element id to closed loops (Item1, drawn
 * as cut lines) and loose curves (Item2, drawn as hidden projection lines). The entry point either
 * builds and loads one detail family per element and places it at the origin of the view, or in
 * parallel mode hands the whole dictionary to createGeometryInProject for a view looking along -Y.
 * Family documents are always closed before their family is loaded back. Abort is checked between
 * elements so a run can stop partway.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.DBUtils;
using BrareRio.Revit.Reinforcement;

namespace BrareRio.Revit.Infra
{
    using Geometry = BrareRio.Geometry;
    public partial class GeometryProjector : TaskReporter
    {
        /// <summary>
        /// Offsets the start parameter by the polyline length that computeMetricInBaseCurve
        /// returns, so the result mixes a parameter value with a measured length.
        /// </summary>
        double computeDistanceInBaseCurve(double sParam, double eParam)
        {
            double metric = computeMetricInBaseCurve(sParam, eParam);
            return sParam + metric;
        }

        /// <summary>
        /// Sums chord lengths between consecutive m_metric samples (parameter, point), starting
        /// from the first sample, up to eParam. For example, with samples (0,(0,0,0)), (1,(3,4,0)),
        /// (2,(3,4,12)) and eParam 1.5, the second sample adds 5. The third lies past 1.5, so the
        /// alignment is evaluated at 1.5 and the gap from (3,4,0) to that point is added. If eParam
        /// lies beyond every sample, the full polyline length is returned with no evaluation.
        /// </summary>
        double computeMetricInBaseCurve(double sParam, double eParam)
        {
            // Returns before m_metric is touched, so an empty or reversed range gives 0 even when
            // m_metric is empty; otherwise First() throws on an empty sequence.
            if (eParam <= sParam)
                return 0.0;
            double length = 0.0;
            Tuple<double, Geometry.Point3d> last = m_metric.First();
            foreach (var item in m_metric.Skip(1))
            {
                // The first sample past eParam ends the walk: only the partial segment from the
                // last kept sample to the point at eParam is counted.
                if (item.Item1> eParam)
                {
                    Geometry.Point3d ep = new Geometry.Point3d();
                    Geometry.Vector3d bvec = new Geometry.Vector3d();
                    // The vector is filled by eval but not used; only the point at eParam matters
                    // here.
                    m_alignment.eval(eParam, ep, bvec);
                    length+= (ep - last.Item2).length();
                    break;
                }
                length += (item.Item2 - last.Item2).length();
                last = item;
            }
            return length;
        }

        #region Selection Operations

        /// <summary>
        /// Splits the per-element geometry into batches whose size is measured as loop count plus
        /// loose-curve count. An entry is added before the check, so the entry that pushes the
        /// running total over max stays in the current batch and the next entry opens a new one.
        /// With max 10 and sizes 4, 5, 3, 2 the totals are 4, 9, 12, so the first batch holds three
        /// entries and the second holds one.
        /// </summary>
        List<Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>>> optimizeProjectionSets(Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>> geo, int max)
        {
            List<Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>>> geolist = new List<Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>>>();
            geolist.Add(new Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>>());
            int n = 0;
            foreach (var g in geo)
            {
                geolist.Last()[g.Key] = g.Value;
                // Item1 is counted by loops, not by the curves inside them, so a loop of many
                // curves weighs 1.
                n += g.Value.Item1.Count + g.Value.Item2.Count;
                if (n > max)
                {
                    geolist.Add(new Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>>());
                    n = 0;
                }
            }
            // A new batch is opened right after an overflow, and the initial dictionary stays
            // empty when geo is empty; a trailing empty batch is dropped, so empty input yields an
            // empty list.
            if (geolist.Last().IsNullOrEmpty())
                geolist.RemoveAt(geolist.Count - 1);
            return geolist;
        }        

        #endregion

        #region Visio Model Creation

        /// <summary>
        /// Create a set of detail lines in the drafting input view.
        /// </summary>
        /// <param name="view">Target View</param>
        /// <param name="geo">List of open or closed curve sets</param>
        bool createInViewAsDetail(View view, Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>> geo)
        {
            // Checked once up front and again per element in the loop; after an abort mid-loop the
            // elements already created still get isolated below.
            if (Abort)
                return false;

            log_mod("Create Projected Geometry as Detail Items.");
            List<ElementId> elids = new List<ElementId>();
            updateProgress(ProcessManager.TaskType.CreateElements, 1);
            // In parallel mode (the "Optimize" option) no family is built: the curves of all
            // elements are drawn as detail lines and filled regions straight into this view, and
            // only for a view looking along -Y; otherwise one detail family is built per element.
            if (Parallel)
            {
                log_mod("Creating Detail Items for elements in " + view.Name);
                updateProgress(ProcessManager.TaskType.CreateElements, 100, 10);
                log_mod(string.Format("Creating Detail Items in {0} sets", geo.Count));
                Action<double> report = (p) => updateProgress(ProcessManager.TaskType.CreateElements, 100, 10 + 75 * p);
                // A null result, from a view direction mismatch, leaves elids empty, so the method
                // reports false for a non-drafting view.
                var l = createInViewAsProjectElements(view, geo, view.Id.ToString(), report);
                if (l != null)
                    elids.AddRange(l);
                updateProgress(ProcessManager.TaskType.CreateElements, 100, 85);
                log_mod("Projected Geometry created as Detail Items for elements in  " + view.Name + ".");
            }
            else
            {
                int k = 0;
                foreach (var item in geo)
                {
                    if (Abort)
                        break;
                    log_mod(string.Format("Creating Detail Items for element {0}", item.Key));
                    // Elements with no curves at all get no family but still advance the progress
                    // counter, so progress reaches 85 at the end.
                    if (item.Value.Item1.Any() || item.Value.Item2.Any())
                    {
                        FamilyInstance detailElement = createInViewAsDetail(view, item.Value, item.Key);
                        if (detailElement != null)
                            elids.Add(detailElement.Id);
                    }
                    updateProgress(ProcessManager.TaskType.CreateElements, 100, 85 * (++k / (double)geo.Count));
                    log_mod(string.Format("Projected Geometry created as Detail Items for element {0}.", item.Key));
                }
            }

            // Drafting views skip isolation and always report success, even when no detail item
            // was created.
            if (view is ViewDrafting)
                return true;

            //apply filters
            view.IsolateCategoriesTemporary(s_sectionModelCategorires);
            view.IsolateElementsTemporary(elids);
            view.ConvertTemporaryHideIsolateToPermanent();
            updateProgress(ProcessManager.TaskType.CreateElements, 90);
            log_mod(string.Format("Geometry created in view {0} for {1} Elements.", view.Name, geo.Count));
            return elids.Any();
        }

        /// <summary>
        /// Builds one detail family for a single source element, loads it and places one instance
        /// at the origin of the view. It returns null, after logging, at any failing step. The
        /// instance records the source element's name, id and material, if it has one, as
        /// shop-drawing parameters.
        /// </summary>
        FamilyInstance createInViewAsDetail(View view, Tuple<List<List<Curve>>, List<Curve>> geo, int id)
        {
            ElementId elid = new ElementId(id);
            Element source = m_revitDocument.getElement(elid);
            if (source == null)
            {
	            Application.Instance.logError(
		            string.Format("GeometryProjector: Cannot find Element {0} in Document.",
			            id));
                return null;
            }
            // fDoc is declared outside the try so the finally block can close the family document
            // on success, on exception and on the early return.
            Document fDoc = null;
            string templateName = string.Empty;
            try
            {
                // The family name is made unique among Family elements of the project, so repeated
                // runs for the same element id do not clash.
                var name = m_revitDocument.makeUniqueName<Family>(string.Format("{0}_{1}", InfraResources.Instance.Provider.GetString("SIX_GEOMETRYPROJECTOR_SECTIONDETAIL_PREFIX"), id));
                var doc = createDetailDocument(name);
                if (doc == null)
                    return null;
                fDoc = doc.Item2;
                templateName = doc.Item1;
                createGeometryInDetailFamily(fDoc, geo, source);
            }
            catch (Exception e)
            {
                Application.Instance.logError(String.Format("GeometryProjector: Cannot create detail family for element {0}.\n{1}\n{2}", id, e.Message, e.StackTrace));
                return null;
            }
            finally
            {
                fDoc?.Close();
            }

            FamilyDocumentManager fdManager = new FamilyDocumentManager();
            // The family is loaded by the name returned with the family document, which is closed
            // by this point.
            Family fam = fdManager.loadIntoDocument(m_revitDocument, templateName);
            if (fam == null)
            {
                Application.Instance.logError("Cannot load family in document.");
                return null;
            }

            FamilySymbol symbol = fam.getFamilySymbol(true);
            if (symbol == null)
                return null;

            // XYZ.Zero works because the family curves already carry the projected coordinates, so
            // no further offset is applied.
            FamilyInstance fi = m_revitDocument.Create.NewFamilyInstance(XYZ.Zero, symbol, view);
            if (fi == null)
            {
	            Application.Instance.logError(
		            "GeometryProjector: Cannot create detail item for family " + symbol.Name + ".");
                return null;
            }
            
            ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.DetailItemSection_Name, source.Name);
            ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.DetailItemSection_Id, id);
            var mat = getMaterial(source);
            if (mat != null)
                ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.DetailItemSection_Material, mat.Id);
            return fi;
        }

        Tuple<string, Document> createDetailDocument(string name)
        {
            return m_UIDocument.Application.Application.createFamily(name, InfraExtension.getDetailItemTemplateName());
        }

        void createGeometryInDetailFamily(Document fDoc, Tuple<List<List<Curve>>, List<Curve>> geo, Element source)
        {
            // If the family has no usable view, nothing is drawn and no transaction starts. The
            // empty family is still loaded and placed by the caller.
            View view = getTargetView(fDoc);
            if (view == null)
            {
                Application.Instance.logError("GeometryProjector: Cannot find working view in family " + fDoc.Title + ".");
                return;
            }
            using (InfraFamilyCreationTransaction tr = new InfraFamilyCreationTransaction(fDoc, "CreateDetailItem"))
            {
                tr.Start();

                // Loose curves become the hidden-line set, styled below with the Projection
                // graphics style under a " - Hidden Lines" subcategory name.
                List<CurveElement> hidden = new List<CurveElement>();
                if (geo.Item2.Any())
                {
                    CurveArray arr = new CurveArray();
                    geo.Item2.ForEach(cv => arr.Append(cv));
                    var de = fDoc.FamilyCreate.NewDetailCurveArray(view, arr);
                    foreach (DetailCurve ic in de)
                        hidden.Add(ic);
                }

                List<CurveElement> detail = new List<CurveElement>();
                if (geo.Item1.Any(it => it.Any()))
                {
                    CurveArray arr = new CurveArray();
                    // All loops are flattened into one curve array, so loop boundaries are not
                    // kept in the detail curves themselves; transferSourceProperties receives the
                    // original loops separately.
                    geo.Item1.SelectMany(cv => cv).ForEach(cv => arr.Append(cv));
                    var de = fDoc.FamilyCreate.NewDetailCurveArray(view, arr);
                    foreach (DetailCurve ic in de)
                        detail.Add(ic);
                }

                transferCategoryProperties(fDoc, detail, source, getDetailElementName(source), GraphicsStyleType.Cut);
                transferCategoryProperties(fDoc, hidden, source, getDetailElementName(source) + " - Hidden Lines", GraphicsStyleType.Projection);
                // A null style list is passed here, whereas the multi-element path collects the
                // family's graphics styles once and shares them.
                transferSourceProperties(fDoc, view, geo.Item1, source, null);

                tr.Commit();
            }
        }

        /// <summary>
        /// Multi-element variant: one family holds the curves of every element in geo, named from
        /// the id string. The Name parameter records that family name rather than a source element
        /// name, and no material is set.
        /// </summary>
        FamilyInstance createInViewAsDetail(View view, Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>> geo, string id, Action<double> report = null)
        {
            Document fDoc = null;
            string name = m_revitDocument.makeUniqueName<Family>(InfraResources.Instance.Provider.GetString("SIX_GEOMETRYPROJECTOR_SECTIONDETAIL_PREFIX") + "_" + id);
            string templateName = string.Empty;
            try
            {
                var doc = createDetailDocument(name);
                if (doc == null)
                    return null;
                fDoc = doc.Item2;
                templateName = doc.Item1;
                createGeometryInDetailFamily(fDoc, geo, report);
            }
            catch (Exception e)
            {
                Application.Instance.logError("GeometryProjector: Cannot create detail family for element " + id + ".\n" + e.Message + "\n" + e.StackTrace);
                return null;
            }
			finally
		    {
		        fDoc?.Close();
		    }

			FamilyDocumentManager fdManager = new FamilyDocumentManager();
            Family fam = fdManager.loadIntoDocument(m_revitDocument, templateName);
            if (fam == null)
            {
                Application.Instance.logError("Cannot load family in document.");
                return null;
            }

            FamilySymbol symbol = fam.getFamilySymbol(true);
            if (symbol == null)
                return null;

            FamilyInstance fi = m_revitDocument.Create.NewFamilyInstance(XYZ.Zero, symbol, view);
            if (fi == null)
            {
                Application.Instance.logError("GeometryProjector: Cannot create detail item for family " + symbol.Name + ".");
                return null;
            }            

            ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.DetailItemSection_Name, name);
            ShopDrawingParameters.SetParameter(fi, ShopDrawingParameterNames.DetailItemSection_Id, id);
            return fi;
        }

        /// <summary>
        /// Draws every element into one family view within a single transaction. Ids missing from
        /// the project are logged and skipped without advancing k, so report may end below 1. An
        /// abort breaks the loop but still commits what was drawn.
        /// </summary>
        void createGeometryInDetailFamily(Document fDoc, Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>> geo, Action<double> report = null)
        {
            View view = getTargetView(fDoc);
            if (view == null)
            {
                Application.Instance.logError("GeometryProjector: Cannot find working view in family " + fDoc.Title + ".");
                return;
            }
            using (InfraFamilyCreationTransaction tr = new InfraFamilyCreationTransaction(fDoc, "CreateDetailItem"))
            {
                tr.Start();
                int k = 0;
                // Graphics styles are collected once before the loop and reused by every
                // transferSourceProperties call, rather than queried per element.
                List<GraphicsStyle> styles = fDoc.collectElements<GraphicsStyle>();
                foreach (var item in geo)
                {
                    if (Abort)
                        break;
                    log_mod(string.Format("Creating Detail Items for element {0}", item.Key));
                    ElementId elid = new ElementId(item.Key);
                    Element source = m_revitDocument.getElement(elid);
                    if (source == null)
                    {
                        Application.Instance.logError(
		                    string.Format("GeometryProjector: Cannot find Element {0} in Document.", 
				                item.Key));
                        continue;
                    }
                    List<CurveElement> hidden = new List<CurveElement>();
                    if (item.Value.Item2.Any())
                    {
                        CurveArray arr = new CurveArray();
                        item.Value.Item2.ForEach(cv => arr.Append(cv));
                        var de = fDoc.FamilyCreate.NewDetailCurveArray(view, arr);
                        foreach (DetailCurve ic in de)
                            hidden.Add(ic);
                    }

                    List<CurveElement> detail = new List<CurveElement>();
                    if (item.Value.Item1.Any(it => it.Any()))
                    {
                        CurveArray arr = new CurveArray();
                        item.Value.Item1.SelectMany(cv => cv).ForEach(cv => arr.Append(cv));
                        var de = fDoc.FamilyCreate.NewDetailCurveArray(view, arr);
                        foreach (DetailCurve ic in de)
                            detail.Add(ic);
                    }

                    transferCategoryProperties(fDoc, detail, source, getDetailElementName(source), GraphicsStyleType.Cut);
                    transferCategoryProperties(fDoc, hidden, source, getDetailElementName(source) + " - Hidden Lines", GraphicsStyleType.Projection);
                    transferSourceProperties(fDoc, view, item.Value.Item1, source, styles);
                    if (report != null)
                        report(++k / (double)geo.Count);
                    log_mod(string.Format("Projected Geometry created as Detail Items for element {0}.", item.Key));
                }

                tr.Commit();
            }
        }

        /// <summary>
        /// Accepts only a view whose view direction GeometryHelper.isParallel judges parallel to -Y
        /// within c_tol; any other view is logged and yields null, which the caller treats as
        /// nothing created.
        /// </summary>
        List<ElementId> createInViewAsProjectElements(View view, Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>> geo, string id, Action<double> report = null)
        {
            XYZ l = -XYZ.BasisY;
            if (!GeometryHelper.isParallel(view.ViewDirection, l, c_tol))
            {
                log_mod("Error: view direction does not match with default settings.");
                return null;
            }
            return createGeometryInProject(view, geo, report);
        }

        #endregion

    }
}
