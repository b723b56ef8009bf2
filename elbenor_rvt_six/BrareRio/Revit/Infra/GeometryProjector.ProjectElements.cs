/*
 * Turns projected geometry, keyed by integer element id, into view-specific detail curves and
 * filled regions in a Revit view, styled after each source element. createGeometryInProject walks
 * each entry and maps its curves onto the XY plane. It creates hidden and visible detail curves
 * and gives them line-style subcategories through transferCategoryProperties. It then hands the
 * visible loops to transferSourceProperties, which fills them with regions patterned after the
 * element's cut material. Line and fill patterns are read from m_revitDocument and copied into the
 * target document when that is a different document. These methods add and change elements, so
 * they run inside an open transaction, and getFilledRegionBoundaryElements opens a sub-transaction
 * within it.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using BrareRio.Analysis.Import;
using BrareRio.DBUtils;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;

namespace BrareRio.Revit.Infra
{
    public partial class GeometryProjector : TaskReporter
    {
        /// <summary>
        /// Item1 of each value holds loops of visible curves and Item2 holds loose hidden curves.
        /// The method returns the ids of every filled region and detail curve it created. When
        /// Abort is set, the loop stops and the ids created so far are returned. report receives
        /// the share of entries done, so with 4 entries it gets 0.25, 0.5, 0.75 and 1.0. An entry
        /// whose element is missing is skipped before reporting, so the last value can then stay
        /// below 1.
        /// </summary>
        private List<ElementId> createGeometryInProject(View view, Dictionary<int, Tuple<List<List<Curve>>, List<Curve>>> geo, Action<double> report = null)
        {
            // Linear transformation to Revit Plane XY
            Transform xForm = Transform.Identity;

            // X stays world X and Z becomes world Y, so Y = Z × X = (0,1,0) × (1,0,0) = (0,0,-1).
            xForm.BasisX = XYZ.BasisX;
            xForm.BasisZ = XYZ.BasisY;
            xForm.BasisY = xForm.BasisZ.CrossProduct(xForm.BasisX);

            // The inverse is what gets applied: it sends world (X, Y, Z) to (X, -Z, Y), so a point
            // (2, 0, 3) on the vertical XZ plane lands at (2, -3, 0) on XY.
            xForm = xForm.Inverse;

            // Collected once so that every transferSourceProperties call in the loop reuses the
            // same list instead of collecting its own.
            var gStyles = Common.collectElements<GraphicsStyle>(m_revitDocument);
            var curves = new List<ElementId>();

            int ic = 0;
            foreach (var cKvp in geo)
            {
                if (Abort)
                    break;

                log_mod(string.Format("Creating Detail Items for element {0}", cKvp.Key));

                // Keys are integer ids looked up in m_revitDocument, the document whose element
                // styles and materials are read.
                var revitEId = new ElementId(cKvp.Key);
                var element = DocumentHelper.getElement(m_revitDocument, revitEId);

                // A missing element is logged and skipped, so none of its curves are created.
                if(element == null)
                {
                    Application.Instance.logError(string.Format("GeometryProjector: Cannot find Element {0} in Document.", cKvp.Key));
                    continue;
                }

                // Hidden Model Lines
                List<CurveElement> hiddenLines = new List<CurveElement>();
                // Fully visible model Curves
                List<CurveElement> visibleLines = new List<CurveElement>();                   

                // Project and create hidden model curves
                if (cKvp.Value.Item2.Any())
                {
                    // All hidden curves go into one CurveArray, so NewDetailCurveArray creates
                    // them in the given view in a single call.
                    var cArr = new CurveArray();

                    cKvp.Value.Item2.ForEach(cv => { cArr.Append(cv.CreateTransformed(xForm)); });

                    var dCurves = m_revitDocument.Create.NewDetailCurveArray(view, cArr);

                    foreach (DetailCurve ddc in dCurves)
                        hiddenLines.Add(ddc);
                }

                // Project and create visible model curves
                var visibleCurves = new List<CurveElement>();

                // Loops stay nested after the transform because transferSourceProperties needs
                // each group intact to build regions. They are flattened only for the detail
                // curves.
                var curveLoops = cKvp.Value.Item1.Select(it => it.Select(cv => cv.CreateTransformed(xForm)).ToList()).ToList();

                // Proceeds when at least one loop holds curves; loops that are all empty create
                // nothing.
                if(curveLoops.Any(it => it.Any()))
                {
                    CurveArray cArr = new CurveArray();

                    curveLoops.SelectMany(cv => cv).ForEach(cv => { cArr.Append(cv); });

                    var dCurves = m_revitDocument.Create.NewDetailCurveArray(view, cArr);

                    foreach (DetailCurve ddc in dCurves)
                        visibleCurves.Add(ddc);
                }
               
                // Transfer model properties
                transferCategoryProperties(m_revitDocument, visibleCurves, element, getDetailElementName(element), GraphicsStyleType.Cut);
                // Hidden lines get their own subcategory, for example "Walls - Hidden Lines" for a
                // wall. Passing Projection makes transferCategoryProperties look for the source's
                // hidden-lines subcategory.
                transferCategoryProperties(m_revitDocument, hiddenLines, element, getDetailElementName(element) + " - Hidden Lines", GraphicsStyleType.Projection);

                // Transfer physical properties
                var filRgns = transferSourceProperties(m_revitDocument, view, curveLoops, element, gStyles);

                // Null comes back when the element has no usable material or the document has no
                // filled region type to copy.
                if (filRgns != null)
                    curves.AddRange(filRgns);

                // Add all created curves
                curves.AddRange(hiddenLines.Select(e => e.Id));
                curves.AddRange(visibleCurves.Select(e => e.Id));

                // The pre-increment counts this element before dividing by the total number of
                // entries.
                if(report != null)
                    report(++ic / (double)geo.Count);

                log_mod(string.Format("Projected Geometry created as Detail Items for element {0}.", cKvp.Key));
            }

            return curves;
        }

        /// <summary>
        /// Gives the name used for subcategories and filled region types; an element without a
        /// category yields an empty string.
        /// </summary>
        private string getDetailElementName(Element source)
        {
            var sCat = source.Category;

            return sCat != null ? sCat.Name : string.Empty;
        }
        // Creates the sub-categories and assigns curves to the correct model
        // and sets the correct graphical patterns.
        private void transferCategoryProperties(Document fDoc, IEnumerable<CurveElement> model, Element source, string subCategoryName, GraphicsStyleType style)
        {
            // With no curves nothing is styled, so no empty subcategory is created.
            if (!model.Any())
                return;

            Categories Cats = fDoc.Settings.Categories;

            // Detail Items
            BuiltInCategory docCategory = fDoc.IsFamilyDocument ? BuiltInCategory.OST_DetailComponents : BuiltInCategory.OST_Lines;

            // The new subcategory sits under Detail Components in family documents and under Lines
            // in project documents.
            Category parentCat = Category.GetCategory(fDoc, new ElementId((int)docCategory));
            Category subCategory = source.Category;
            
            // Without both a parent and a source category there is nothing to name or copy, so the
            // curves keep their default style.
            if (parentCat == null || subCategory == null)
                return;

            if(style == GraphicsStyleType.Projection)
            {
                foreach (Category sCat in subCategory.SubCategories)
                {
                    // Built-in categories have ids of zero or below. Only those are cast to
                    // BuiltInCategory, and the first whose enum name contains
                    // c_builtInCategoryKey_HiddenLines becomes the style source.
                    if(sCat.Id.IntegerValue <= 0)
                        if (((BuiltInCategory)sCat.Id.IntegerValue).ToString().Contains(c_builtInCategoryKey_HiddenLines))
                        {
                            // Change to Line Detail for more specific patterns
                            subCategory = sCat;
                            break;
                        }
                }
            }

            // Do we have the category?
            Category curCategory = null;
            // An exact name match reuses an existing subcategory. Its graphics are then left as
            // they are, because they are copied only on creation.
            if(parentCat.SubCategories != null)
                foreach (Category SubCat in parentCat.SubCategories)
                {
                    if (SubCat.Name == subCategoryName)
                    {
                        curCategory = SubCat;
                        break;
                    }
                }

            // We have'nt
            if(curCategory == null)
            {
                // A null result leaves the curves unstyled.
                curCategory = Cats.NewSubcategory(parentCat, subCategoryName);

                if (curCategory == null)
                    return;

                // Copies line color, weight and pattern from the source category; no material is
                // passed here.
                transfereGraphicsStyleProperties(fDoc, curCategory, subCategory, style, null);
            }

            // Set the Graphics Style
            GraphicsStyle gStyle = curCategory.GetGraphicsStyle(GraphicsStyleType.Projection);

            // The line style sits in FAMILY_ELEM_SUBCATEGORY for family elements and in
            // BUILDING_CURVE_GSTYLE for project curves.
            BuiltInParameter bip = fDoc.IsFamilyDocument ? BuiltInParameter.FAMILY_ELEM_SUBCATEGORY : BuiltInParameter.BUILDING_CURVE_GSTYLE;

            foreach (var modelCrv in model)
            {
                // Every curve gets the Projection style of the same subcategory, whether it is
                // hidden or visible.
                BrareRio.DBUtils.Parameters.setParameter(modelCrv, bip, gStyle.Id);
            }
        }

        /// <summary>
        /// Builds filled regions from the loop groups and patterns them after the source's cut
        /// material. Returns the ids of the regions kept, or null when there is no material or no
        /// region type.
        /// </summary>
        private List<ElementId> transferSourceProperties(Document fDoc, View view, List<List<Curve>> curves, Element source, List<GraphicsStyle> graphicsStyles = null)
        {
            // Physical Material
            Material mat = getMaterial(source);
            
            // getMaterial also returns null for a material named "Default", so such elements get
            // curves but no fill.
            if (mat == null) // default material, ignore
                return null;

            // Type of Material = FillLayer
            List<FilledRegionType> regionTypes = Common.collectElementTypes<FilledRegionType>(fDoc);

            string regionName = getDetailElementName(source);

            // A region type is reused by the category name, so its patterns are set only when it
            // is first made.
            FilledRegionType curRegionType = regionTypes.FirstOrDefault(r => r.Name == regionName);

            // Create Region Type if needed
            if(curRegionType == null)
            {
                // The first existing type serves as the template for Duplicate; with no types at
                // all, no regions are made.
                curRegionType = regionTypes.FirstOrDefault();

                if (curRegionType == null)
                    return null;

                curRegionType = curRegionType.Duplicate(regionName) as FilledRegionType;

                curRegionType.BackgroundPatternColor = mat.CutBackgroundPatternColor;
                var bgPat = transferFillPattern(mat.CutBackgroundPatternId, fDoc);
                // A pattern that cannot be found or copied becomes InvalidElementId, which leaves
                // that layer without a pattern.
                curRegionType.BackgroundPatternId = bgPat?.Id ?? ElementId.InvalidElementId; // ensure valid Id

                curRegionType.ForegroundPatternColor = mat.CutForegroundPatternColor;
                var fgPat = transferFillPattern(mat.CutForegroundPatternId, fDoc);
                curRegionType.ForegroundPatternId = fgPat?.Id ?? ElementId.InvalidElementId;
            }

            // Graphics Style
            var gStyles = graphicsStyles ?? BrareRio.Revit.Common.collectElements<GraphicsStyle>(fDoc);
            // The first graphics style whose category is Filled Region; it is applied to the
            // region boundary lines.
            var gStyle = gStyles.FirstOrDefault(g => g.GraphicsStyleCategory != null && g.GraphicsStyleCategory.Id.IntegerValue == (int)BuiltInCategory.OST_FilledRegion);

            // A loop counts as closed when the start of its first curve and the end of its last
            // curve lie within 1e-8.
            System.Func<IList<Curve>, bool> isClosed = lp =>
            {
                var beg = lp.First().GetEndPoint(0);
                var end = lp.Last().GetEndPoint(1);

                return beg.IsAlmostEqualTo(end, 1e-8);
            };

            BuiltInParameter prmSubCat = fDoc.IsFamilyDocument ? BuiltInParameter.FAMILY_ELEM_SUBCATEGORY : BuiltInParameter.BUILDING_CURVE_GSTYLE;

            var newIds = new List<ElementId>();

            foreach (var lps in curves)
            {
                // Groups the curves of one set into loops, with a tolerance of 1e-8.
                var curveLoops = BrareRio.Revit.Geometry.GeomFunc.defineCurveLoops(lps, 1e-8, 10);

                // Every input curve must land in some loop. For example, 6 curves grouped into
                // loops of 4 and 1 (sum 5) make the whole set skipped with a warning.
                if(curveLoops == null || curveLoops.Sum(lp => lp.Count) != lps.Count)
                {
                    BrareRio.Application.Instance.logWarning("GeometryProjector: Cannot define section loops");
                    continue;
                }

                foreach (var lp in curveLoops)
                {
                    // A single curve cannot bound an area worth filling, so such loops are
                    // skipped.
                    if (lp.Count < 2)
                        continue;

                    // Orders and joins the curves end to end at 1e-9; null or still-open results
                    // are skipped.
                    var closedCv = CurveGeometryHelper.makeContiguous(lp, 1e-9);

                    if (closedCv == null || !isClosed(closedCv))
                        continue;

                    CurveLoop loop = new CurveLoop();

                    closedCv.ForEach(c => loop.Append(c));

                    FilledRegion fllr = null;

                    // A failed Create is logged and the next loop is tried.
                    try
                    {
                        fllr = FilledRegion.Create(fDoc, curRegionType.Id, view.Id, new List<CurveLoop>() { loop });
                    }
                    catch(Exception ee)
                    {
                        Application.Instance.logError(string.Format("GeometryProjector: Cannot create FilledRegion for element {0}\n{1}", source.Id.IntegerValue, ee.Message));
                    }

                    if (fllr != null)
                    {
                        // Update id
                        if(gStyle != null)
                        {
                            newIds.Add(fllr.Id);

                            var detailCurves = getFilledRegionBoundaryElements(fllr);

                            if (detailCurves != null)
                                foreach (DetailCurve c in detailCurves)
                                    BrareRio.DBUtils.Parameters.setParameter(c, prmSubCat, gStyle.Id);
                        }
                    }
                }
            }

            return newIds;
        }

        /// <summary>
        /// Finds the boundary lines by deleting the region inside a sub-transaction and rolling
        /// back. Delete reports the region and everything removed with it, and the rollback
        /// restores them with the same ids. This needs an already open transaction, and it returns
        /// null when none of the reported ids are DetailCurves.
        /// </summary>
        private List<DetailCurve> getFilledRegionBoundaryElements(FilledRegion fllr)
        {
            ICollection<ElementId> deletedElements;

            using (SubTransaction st = new SubTransaction(fllr.Document))
            {
                // Start the subtransaction.
                st.Start();
                deletedElements = fllr.Document.Delete(fllr.Id);
                st.RollBack();
            }

            var detailCurves = new List<DetailCurve>();

            foreach (var eId in deletedElements)
            {
                var detailCurve = DocumentHelper.getElement<DetailCurve>(fllr.Document, eId);
                if(detailCurve != null)
                    detailCurves.Add(detailCurve);
            }

            if (!detailCurves.Any())
                return null;

            return detailCurves;
        }

        // Transfers the properties from the source category to the given one
        // -set the Curve, Projection isd Cut line style
        // -if needed copy the Line Style pattern from the external document.
        private void transfereGraphicsStyleProperties(Document fDoc, Category target, Category source, GraphicsStyleType style, Material mat = null)
        {
            // A Cut style asked of a category that cannot be cut falls back to its Projection
            // settings.
            if (style == GraphicsStyleType.Cut && !source.IsCuttable)
                style = GraphicsStyleType.Projection;

            // List of concerned parameters
            target.LineColor = source.LineColor;
            // The weight is read from the chosen style, defaulting to 1 when unset, but it is
            // always written to the target's Projection style.
            target.SetLineWeight(source.GetLineWeight(style) ?? 1, GraphicsStyleType.Projection);

            if (mat != null)
                target.Material = mat;

            // Find corresponding pattern id
            var patId = source.GetLinePatternId(style);

            // With no line pattern on the source, the target keeps its own pattern.
            if (patId.IntegerValue == ElementId.InvalidElementId.IntegerValue)
                return;

            LinePatternElement newLpt = transferLinePattern(patId, fDoc);

            if (newLpt != null)
                target.SetLinePatternId(newLpt.Id, GraphicsStyleType.Projection);
        }
        /// <summary>
        /// Reads the pattern from m_revitDocument. When the target is the same document, judged by
        /// hash code, the existing element is looked up by name; otherwise a copy is created in the
        /// target. A failure is logged and yields null.
        /// </summary>
        private LinePatternElement transferLinePattern(ElementId patId, Document targetDoc)
        {
            LinePattern pattern = LinePatternElement.GetLinePattern(m_revitDocument, patId);

            if (pattern == null)
                return null;

            // Doc already has it
            if (m_revitDocument.GetHashCode() == targetDoc.GetHashCode())
            {
                return LinePatternElement.GetLinePatternElementByName(m_revitDocument, pattern.Name);
            }

            // Try to create
            LinePatternElement newLpt = null;

            try
            {
                newLpt = LinePatternElement.Create(targetDoc, pattern);
            }
            catch
            {
                Application.Instance.logError("Cannot create LinePatternElement");
            }

            return newLpt;
        }
        /// <summary>
        /// Same approach as transferLinePattern, except that an exception from
        /// FillPatternElement.Create is not caught here and reaches the caller.
        /// </summary>
        private FillPatternElement transferFillPattern(ElementId id, Document targetDoc)
        {
            FillPatternElement source = DocumentHelper.getElement<FillPatternElement>(m_revitDocument, id);

            if (source == null)
                return null;

            // Doc already has it
            if (m_revitDocument.GetHashCode() == targetDoc.GetHashCode())
            {
                return source;
            }

            // Try to create
            var newFpt = FillPatternElement.Create(targetDoc, source.GetFillPattern());

            return newFpt;
        }

        private Material getMaterial(Element element)
        {
            // An element with no material id, a material that is not found, or one named "Default"
            // all give null.
            var mId = MaterialHelper.getElementMaterial(element);

            if (mId == ElementId.InvalidElementId)
                return null;

            var mat = DocumentHelper.getElement<Material>(m_revitDocument, mId);

            if (mat == null || mat.Name == "Default")
                return null;

            return mat;
        }

        /// <summary>
        /// Uses the active view when it is a plan. Otherwise it takes the first non-template plan
        /// view, and null when the document has none.
        /// </summary>
        private View getTargetView(Document fDoc)
        {
            var tView = fDoc.ActiveView;

            // No active plan view, take the first one
            if (tView == null || !(tView is ViewPlan))
            {
                tView = BrareRio.Utils.ViewHelper.getFirstView<ViewPlan>(fDoc);
            }

            return tView;
        }

        //######################################################################################################//
        #region VERTICAL ALIGNMENT, AXIS LINE
        public bool creatAnnotationsInView(brarerio.model.bridge.Axis axis, View view, Dialogs.UnfoldedSectionData cfg, SupplementaryAxisDefinition data = null)
        {
            // Every path returns true. Abort, a missing m_alignment or a missing axis end the call
            // before any annotation or progress update.
            if (Abort)
                return true;

            if(m_alignment == null || axis == null)
                return true;

            log_mod("Create Annotations in view.");

            if(cfg.VerticalAlignment)
            {
                log_mod("Creating Vertical Alignment...");
                createVerticalAlignmentAnnotations(axis, view, cfg.StartStationIncrement, data);
            }

             // Progress reaches 95 whether or not vertical alignment was requested, and 100 after
             // the grids.
             updateProgress(ProcessManager.TaskType.CreateElements, 95);

            if (cfg.Grids)
            {
                log_mod("Creating Grids in view...");
                createPlacementGrids(axis, view, cfg.StartStationIncrement, data);
            }

            log_mod("All required annotations created.");

            updateProgress(ProcessManager.TaskType.CreateElements, 100);

            return true;
        }
        #endregion // VERTICAL ALIGNMENT, AXIS LINE
    }
}
