/*
 * Lets the user pick a topography surface and then a floor with an enabled shape editor, and moves
 * each shape-editor vertex of that floor vertically onto the topography. select stores the picked
 * topography, floor and the floor's SlabShapeEditor in fields. preprocess reads m_topo to build a
 * SubdividedSurface from the topography's first mesh. run then uses m_surface and m_shapeEditor,
 * so it depends on both earlier steps having succeeded.
 */
using System;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using BrareRio.Revit.Geometry;
using BrareRio.DBUtils;


namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class MatchFloorShape2Topography : InfraExtraCommand
    {
        private TopographySurface m_topo;
        private SubdividedSurface m_surface;
        private Mesh m_mesh;
        private SlabShapeEditor m_shapeEditor;
        private const double c_rayLnegth = 1000.0;


        //---------------------------------------------------------------------
        protected override Result select(ref string message)
        {
            // The `as` cast yields null both when the pick is cancelled and when the element is
            // not a TopographySurface; either way the command stops with Failed.
            m_topo = selectTopography(m_UIDocument) as TopographySurface;
            if (m_topo == null)
                return Result.Failed;

            m_element = selectFloorShape(m_UIDocument);
            if (m_element == null)
                return Result.Failed;

            // The floor filter only lets through floors whose shape editor exists and is enabled,
            // so this check is a second guard and ends with Cancelled rather than Failed.
            m_shapeEditor = (m_element as Floor).SlabShapeEditor;
            if (m_shapeEditor == null)
                return Result.Cancelled;

            return Result.Succeeded;
        }


        //---------------------------------------------------------------------
        protected override Result preprocess(ref string message)
        {
            FaceCollector faces = new FaceCollector();
            faces.setConvertFromSymbolToInstanceCoordinates(true);

            Options opt = new Options();
            opt.ComputeReferences = false;
            // References are not computed because only the mesh shape is read, while non-visible
            // objects are included in the geometry.
            opt.IncludeNonVisibleObjects = true;

            GeometryElement geom = m_topo.get_Geometry(opt);
            if (geom == null || !geom.Any(it => it is Mesh))
            {
                message += "Cannot extract geometry from Topography";
                return Result.Cancelled;
            }

            // Only the first Mesh in the geometry is used; any further meshes are ignored.
            m_mesh = geom.First(it => it is Mesh) as Mesh;
            m_surface = new SubdividedSurface(m_mesh);
            if (m_surface == null)
                return Result.Cancelled;

            return Result.Succeeded;
        }

        //---------------------------------------------------------------------
        protected override Result run(ref string message)
        {
            if (m_shapeEditor == null)
                return Result.Cancelled;

            // Every vertex is probed with the same straight-up ray (+Z).
            XYZ vert     = XYZ.BasisZ;
            foreach(SlabShapeVertex vrt in m_shapeEditor.SlabShapeVertices)
            {
                match2Shurface(vrt, vert);
            }

            return Result.Succeeded;
        }

        //---------------------------------------------------------------------
        private void match2Shurface(SlabShapeVertex vrt, XYZ ray)
        {
            // A null result means the ray from this vertex did not hit the surface, so the vertex
            // is left unchanged.
            XYZ pntInt             = m_surface.intersection(vrt.Position, ray);
            if (pntInt == null)
                return;

            // The distance is unsigned; the lines below turn it into a signed offset. It is
            // negated when the direction to the hit is not codirectional with the ray according to
            // GeometryHelper.
            double deltaZ          = pntInt.DistanceTo(vrt.Position);
            XYZ direction          = (pntInt - vrt.Position).Normalize();
            // A zero-length direction means the hit lies on the vertex itself, so there is nothing
            // to move.
            if (direction.IsZeroLength())
                return;
            if(!GeometryHelper.isCodirectional(direction, ray))
                deltaZ            *= -1.0;

            // The offset is rebased onto a horizontal plane at the level elevation plus the
            // floor's height-above-level value. Without this, the value passed to ModifySubElement
            // would not account for the vertex's current height. If the level cannot be found,
            // only the raw signed distance is used.
            Level lvl              = m_revitDocument.getElement<Level>(m_element.LevelId);
            if (lvl != null)
            {
                double locOffs     = 0.0;
                var prm            = m_element.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM);
                // A missing or empty height parameter leaves the offset at 0.
                if (prm != null && prm.HasValue)
                    locOffs        = prm.AsDouble() ;
                Autodesk.Revit.DB.Plane plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0.0, 0.0, lvl.Elevation + locOffs));

                double dist        = GeometryHelper.distanceToPlane(plane, vrt.Position);
                deltaZ            += dist;
            }
            
            // move Shape Editor Vertex
            m_shapeEditor.ModifySubElement(vrt, deltaZ);
        }

     
        //---------------------------------------------------------------------
        protected override void finalize()
        {
            
        }


        //---------------------------------------------------------------------
        private static Element selectTopography(UIDocument uiDoc)
        {
            TopographySelectionFilter filter  = new TopographySelectionFilter();
            Reference refer  = null;
            try
            {
                // PickObject throws when the user cancels the pick. Any exception is caught here
                // and turned into a null result, which select reports as Failed.
                refer   = uiDoc.Selection.PickObject(ObjectType.Element, filter, "Select Topography");
            }
            catch (Exception)
            {
                refer   = null;
                return null; //operation cancelled
            }

            Element elem    = uiDoc.Document.getElement(refer);
            return elem;
        }

        //---------------------------------------------------------------------
        private static Element selectFloorShape(UIDocument uiDoc)
        {
            FloorSelectionFilter filter = new FloorSelectionFilter();
            Reference refer             = null;
            try
            {
                // Same cancel handling as the topography pick; the filter restricts which floors
                // can be clicked.
                refer = uiDoc.Selection  .PickObject(ObjectType.Element, filter, "Select Floor with active Shape Editor");
            }
            catch (Exception)
            {
                refer = null;
                return null; //operation cancelled
            }

            Element elem = uiDoc.Document.getElement(refer);
            return elem;
        }

        //---------------------------------------------------------------------
        private class TopographySelectionFilter : Autodesk.Revit.UI.Selection.ISelectionFilter
        {
            public TopographySelectionFilter ()
            {
            }

            public bool AllowElement(Element elem)
            {
                if (elem == null)
                    return false;

                // Only TopographySurface elements are selectable.
                return (elem as Autodesk.Revit.DB.Architecture.TopographySurface) != null;
            }

            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }
        }

        //---------------------------------------------------------------------
        private class FloorSelectionFilter : Autodesk.Revit.UI.Selection.ISelectionFilter
        {
            public FloorSelectionFilter()
            {
            }

            public bool AllowElement(Element elem)
            {
                if (elem == null || !(elem is Floor))
                    return false;

                Floor floor = elem as Floor;
                // Floors are selectable only when they have a shape editor and it is enabled,
                // since run edits that editor's vertices.
                return floor.SlabShapeEditor != null &&
                       floor.SlabShapeEditor.IsEnabled;
            }

            /// <summary>
            /// References are always accepted; filtering happens entirely in AllowElement.
            /// </summary>
            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }
        }
    }
}
