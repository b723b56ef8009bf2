/*
 * Abstract command that builds an unfolded section view along a datum curve. Subclasses supply the
 * curve and its datum faces through getBaseGeometry, and the extent through
 * getDatumPlaneBoundingBox. select stores that geometry, and run passes both into a
 * GeometryProjector. The projector first collects target elements inside the box, leaving out the
 * host element and, for a multi-segment grid, its member grids. It then receives its projection
 * settings, creates a uniquely named view and projects the geometry into it. Every failing step
 * appends a localized message and returns Failed, and finalize cleans the document's working
 * directory.
 */
using System.Collections.Generic;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using static BrareRio.ExternalCommandBase;
using BrareRio.Revit.Geometry;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    [HelpResource("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/shop_drawings/unfolded_section.html", "en", true, HelpResourceAttribute.HelpResourceType.URL)]
    [HelpResource("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/shop_drawings/unfolded_section.html", "de", false, HelpResourceAttribute.HelpResourceType.URL)]
    public abstract class CreateUnfoldedView : InfraExtraCommand
    {
        /// <summary>
        /// When true, run leaves the host element out of the projection targets, and a subclass may
        /// clear it to include the host.
        /// </summary>
        protected bool m_excludeHost = true;

        protected IGeoCurve m_curve;
        protected List<Face> m_datumFaces;
        protected Solid m_substract;        
        protected System.Tuple<Face, Solid> m_approxSolid;

        /// <summary>
        /// Read by select after getBaseGeometry returns null: when true, a localized
        /// invalid-geometry message is appended, and otherwise the command is cancelled with no
        /// message.
        /// </summary>
        protected bool m_invalidGeometry;

        protected CreateUnfoldedView() : base() { }

        /// <summary>
        /// Initializes the datum curve for the unfolded section.
        /// Mandatory: must be implemented in child classes 
        /// </summary>
        /// <returns></returns>
        protected abstract System.Tuple<IGeoCurve, List<Face>> getBaseGeometry();

        /// <summary>
        /// Gets the setuff for dimensioning of the extents of the hview.
        /// Mandatory: must be implemented in child classes 
        /// </summary>
        /// <returns></returns>
        protected abstract BoundingBoxXYZ getDatumPlaneBoundingBox();

        protected override Result select(ref string message)
        {
            var data = this.getBaseGeometry();
            if (data == null)
            {
                if (m_invalidGeometry) message += InfraResources.Instance.Provider.GetString("SIX_ERROR_GEOMETRYPROJECTOR_INVALID_GEOMETRY");
                return Result.Cancelled;
            }

            m_curve = data.Item1;
            m_datumFaces = data.Item2;

            // A null tuple counts as a cancel, but a tuple whose curve is null counts as a
            // failure.
            if (m_curve == null)
            {
                return Result.Failed;
            }
            
            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            var bbox = this.getDatumPlaneBoundingBox();
            if (bbox == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_GEOMETRYPROJECTOR_GRID_BBOX");
                return Result.Failed;
            }

            var projector = new GeometryProjector(m_UIDocument, m_curve, m_datumFaces, null);
            var exclude = new List<ElementId>();
            if (m_excludeHost)
                exclude.Add(m_element.Id);

            // A multi-segment grid's member grids are excluded even when m_excludeHost is false.
            if (m_element is MultiSegmentGrid)
                exclude.AddRange((m_element as MultiSegmentGrid).GetGridIds());

            projector.collectTargetElements(bbox, exclude, m_hView);
            // Subclass overrides of setProjectionMethod run here, after target elements are
            // collected and before the view exists.
            this.setProjectionMethod(projector);

            var view = projector.createHostView(this.getViewName());
            if (view == null)
            { 
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_GEOMETRYPROJECTOR_CREATE_VIEW");
                return Result.Failed;
            }

            if (!projector.projectGeometry(view))
            {
                message += InfraResources.Instance.Provider.GetString("SIX_ERROR_GEOMETRYPROJECTOR_NO_GEOMETRY");
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Runs the document's working-directory cleanup after the command has finished.
        /// </summary>
        protected override void finalize() { m_revitDocument.cleanWorkingDirectory(); }

        protected virtual string getViewName()
        {
            // The localized prefix and the element name are joined by one space, and
            // makeUniqueName then receives that name with View as its type argument.
            var name = $"{InfraResources.Instance.Provider.GetString("SIX_GEOMETRYPROJECTOR_VIEW_PREFIX")} {m_element.Name}";
            return m_revitDocument.makeUniqueName<View>(name);
        }

        // these settings are target specific and should be set directly in child classes 

        protected virtual void setProjectionMethod(GeometryProjector geoPrj)
        {
            // m_substract may still be null if a subclass never assigned it. The datum curve in plan
            // is the alignment the projection unfolds along.
            geoPrj.setProjectionMode(GeometryProjector.ProjectionMethod.SolidSubstraction, m_substract, InfraCurveFactory.CreateHorizontalProjectionAsGeoCurve(m_curve));
        }
    }
}
