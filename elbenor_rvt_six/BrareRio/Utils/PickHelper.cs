/*
 * Lets the user pick an edge in the active Revit document and resolves the pick to an Edge, with
 * its owning element, through one private routine that the public overloads wrap. If the picked
 * reference does not yield an Edge directly, the routine collects the element's edges from its
 * active-view geometry and matches them by stable reference string. pickDirectionByEdge builds on
 * this: it re-prompts until a straight edge is picked, normalizes its direction, and maps that
 * direction from symbol to instance coordinates when the element's collected geometry comes back
 * empty. Cancelling the pick returns null at every level.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Utils
{
    public static class PickHelper
    { 
        /// <summary>
        /// Also returns the element that owns the edge, which pickDirectionByEdge needs later to
        /// read geometry and transforms.
        /// </summary>
        private static Autodesk.Revit.DB.Edge pickEdge(UIDocument uiDoc, string prompt, out Autodesk.Revit.DB.Element parent)
        {
            parent = null;

            var sel = uiDoc.Selection;

            try
            {
                // Keeps prompting until a pick resolves to both an element and an edge; the only
                // other exit is cancellation, which PickObject signals by throwing.
                while (true)
                {
                    var reference = sel.PickObject(ObjectType.Edge, prompt);

                    var el = uiDoc.Document.GetElement(reference);
                    Debug.rvt_assert(el != null);
                    if (el != null)
                    {
                        var edge = el.GetGeometryObjectFromReference(reference) as Edge;
                        if (edge == null)
                        {
                            // Try to find instance border edge
                            var conv = reference.ConvertToStableRepresentation(uiDoc.Document);
                            var opt = new Options();
                            opt.View = uiDoc.Document.ActiveView;
                            // References must be computed, or the collected edges have no
                            // Reference to compare below.
                            opt.ComputeReferences = true;
                            var ec = new DBUtils.EdgeCollector();
                            ec.setConvertFromSymbolToInstanceCoordinates(false);
                            IList<GeometryObject> edges = ec.collectGeometryObjects(el.get_Geometry(opt));
                            foreach (Edge plEdge in edges)
                            {
                                if (plEdge == null || plEdge.Reference == null)
                                    continue;

                                var plConv = plEdge.Reference.ConvertToStableRepresentation(uiDoc.Document);

                                // Matches when either stable string contains the other, so a
                                // symbol-level and an instance-level representation of the same
                                // edge can still match; the first match wins.
                                if (conv.Contains(plConv) || plConv.Contains(conv))
                                {
                                    edge = plEdge;
                                    break;
                                }
                            }
                        }

                        Debug.rvt_assert(edge != default(GeometryObject));
                        if (edge != default(GeometryObject))
                        {
                            parent = el;
                            return edge;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancelling leaves parent null, which pickDirectionByEdge uses to detect the
                // cancel.
                return null;
            }
        }

        public static Edge pickEdge(UIDocument uiDoc, string prompt)
        {
            // Discards the owning element for callers that only need the edge.
            Autodesk.Revit.DB.Element oO;
            return PickHelper.pickEdge(uiDoc, prompt, out oO);
        }

        public static Edge pickEdge(UIDocument uiDoc)
        {
            return PickHelper.pickEdge(uiDoc, "Pick an edge");
        }

        /// <summary>
        /// Pick a line edge and returns it's direction as XYZ vector.
        /// </summary>
        public static Autodesk.Revit.DB.XYZ pickDirectionByEdge(UIDocument uiDoc, string prompt)
        {
            XYZ retV = new Autodesk.Revit.DB.XYZ();
            Autodesk.Revit.DB.Element parent;

            while (true)
            {
                var obj = PickHelper.pickEdge(uiDoc, prompt, out parent);

                // Null here means the user cancelled, so the method returns null rather than
                // looping again.
                if (parent == null || obj == default(Autodesk.Revit.DB.GeometryObject))
                    return null;

                // Check if we have a line...
                var line = obj.AsCurve() as Autodesk.Revit.DB.Line;
                // Only a straight Line with non-zero direction is accepted; arcs and other curves
                // are not Line, so they fall through to the dialog and the loop prompts again.
                if (line != null && line.Direction.IsZeroLength() == false)
                {
                    retV = line.Direction.Normalize();
                    break;
                }

                var rp = PureMgdUtilsResourceMgr.instance().getProvider();

                TaskDialog.Show(
                    rp.GetString("INVALID_LINE"),
                    rp.GetString("CURVE_MUST_BE_STRAIGHT"));
            }

            // The line we picked may be a symbol type edge. Since the transformation of the 
            // symbol coordinate system isn't implemented to ignore scaling it is mandatory
            // to transform it in instance coordinates.

            // Check if it is a symbol edge by using the geometry collector
            DBUtils.EdgeCollector ec = new DBUtils.EdgeCollector();
            ec.setCollectSymbolGeometryIfStandalone(false);
            Options geomOptions = new Options();
            geomOptions.ComputeReferences = false;
            geomOptions.DetailLevel = ViewDetailLevel.Fine;
            GeometryElement geomE = parent.get_Geometry(geomOptions);
            IList<GeometryObject> geomObj = ec.collectGeometryObjects(geomE);
            
            // An empty collection is taken as the standalone case, so the direction read from
            // symbol geometry is mapped into instance coordinates.
            bool isStandalone = (geomObj.Count == 0);
            // Fetch the transformation from symbol to instance coordinates
            if (isStandalone)
            {
                var t = DBUtils.ElementGeometry.getSymbolToInstanceTransformation(geomE);

                // OfVector applies only the rotation and scale of the transform, not its origin,
                // and renormalizing undoes any scaling, so the result stays a unit vector.
                retV = t.OfVector(retV).Normalize();
            }

            return retV;
        }

        public static Autodesk.Revit.DB.XYZ pickDirectionByEdge(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            return PickHelper.pickDirectionByEdge(uiDoc, "Pick a line edge");
        }
    }
}
