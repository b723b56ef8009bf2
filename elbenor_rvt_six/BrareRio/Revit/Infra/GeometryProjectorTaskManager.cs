/*
 * Runs a geometry projection as a queue of three stages over one GeometryProjector. The
 * constructor only stores the host, alignment, ruled solid, faces and section settings. initialize
 * must be called before run, because it builds the task queue and the projector that run and
 * getTaskReporter depend on. run collects target elements inside the bounding box and sets
 * curve-based solid intersection, then computes projected geometry. It then creates a uniquely
 * named view and draws the geometry and annotations into it. Any failing stage logs, calls abort
 * on the projector and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SOF = BrareRio;
using DBU = BrareRio.DBUtils;
using SRG = BrareRio.Revit.Geometry;
using SMB = brarerio.model.bridge;
using Rvt = Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Revit.Geometry;
using BrareRio.Geometry;

namespace BrareRio.Revit.Infra
{
    public class GeometryProjectorTaskManager : ProcessManager
    {
        #region *** private members ***
        private UIDocument                 m_UIDocument;
        private Element                    m_element;
        private GeometryProjector          m_geoPrj;
        private BoundingBoxXYZ             m_bbox;
        private Curve3d                    m_algnmt;
        private Solid                      m_ruledSurface;
        private IGeoCurve                  m_curve;
        private Tuple<Face, Solid>         m_approxSolid;
        private List< Face >               m_faces;
        private UnfoldedSectionData        m_data;
        private SMB.Axis                   m_axis;
        private SupplementaryAxisDefinition m_suppData;
        private bool                       m_reverseStations;
        private bool                       m_excludeHost;
        #endregion
        public GeometryProjectorTaskManager(Autodesk.Revit.ApplicationServices.Application app, UIDocument uiDoc, Element host, BoundingBoxXYZ bbox, UnfoldedSectionData cfg, bool reverse, bool excludeHost, SMB.Axis source, SupplementaryAxisDefinition supp, Curve3d alignment, IGeoCurve curve, Solid faceSolid, List< Face > faces, Tuple<Face, Solid> otherGeometry = null) : base(app, uiDoc.Document)
        {
            m_UIDocument       = uiDoc;
            m_element          = host;
            m_algnmt           = alignment;
            m_curve            = curve;
            m_ruledSurface     = faceSolid;
            m_faces            = faces;
            m_bbox             = bbox;
            m_approxSolid      = otherGeometry;
            m_data             = cfg;
            m_axis             = source;
            m_suppData         = supp;
            m_reverseStations  = reverse;
            m_excludeHost      = excludeHost;
        }

        public ElementId CreatedView { get; private set; }

        // abstract implementation:
        public override bool initialize()
        {
            m_tasks = definePendingTasks();
            // Copies the selection so sub-components can be appended. count is read once, so only
            // the original family instances are expanded; appended sub-components are not searched
            // for further nesting.
            List<Element> sectionElements = new List<Element>(m_data.SelectedElements);
            for (int count = sectionElements.Count, i = 0; i < count; i++)
            {
                FamilyInstance instance = sectionElements[i] as FamilyInstance;
                if (instance == null)
                {
                    continue;
                }
                ICollection<ElementId> subIds = instance.GetSubComponentIds();
                if (subIds != null && subIds.Any())
                {
                    // Sub-component ids that do not resolve to an element are dropped.
                    sectionElements.AddRange(subIds.Select(id => DBU.DocumentHelper.getElement(m_revitDocument, id)).Where(it => it != null));
                }
            }
            // The projector receives the selection as a set of integer ids, so duplicates
            // collapse. FarClip, ClipSelectedElements and Optimize map onto its offset, selection
            // and parallel options.
            m_geoPrj                = new GeometryProjector(m_UIDocument, m_curve, m_faces, null) { Log = m_Logger ,
                                                                                                ConsiderSectionOffset = m_data.FarClip,
                                                                                                HasSelection          = m_data.ClipSelectedElements,
                                                                                                SectionOffsetElements = new HashSet<int>( sectionElements.Select(e => e.Id.IntegerValue) ),
                                                                                                ReverseStations = m_reverseStations,
                                                                                                Parallel= m_data.Optimize};
            IsInitialized = true;
            return IsInitialized;
        }

        protected override bool run()
        {
            if (m_geoPrj == null)
            {
                return false;
            }
            if (m_tasks.Contains(TaskType.ProcessData))
            {
                // The host is excluded only on request, but a MultiSegmentGrid host's member grids
                // are excluded even when the host itself is kept.
                List<ElementId> excldued = new List<ElementId>(){};
                if (m_excludeHost)
                {
                    excldued.Add(m_element.Id);
                }
                if (m_element is MultiSegmentGrid)
                {
                    excldued.AddRange((m_element as MultiSegmentGrid).GetGridIds());
                }
                m_geoPrj.collectTargetElements(m_bbox, excldued, m_UIDocument.ActiveGraphicalView);
                m_geoPrj.setProjectionMode(GeometryProjector.ProjectionMethod.CurveBasedSolidIntersection, m_ruledSurface, m_algnmt);
                if(m_approxSolid != null)
                {
                    // The approximation face and solid are applied only when the optional
                    // constructor argument was given.
                    m_geoPrj.setApproximationSolidFace(m_approxSolid);
                }
            }
            // With only data processing queued, the run ends successfully here; the stage checks
            // test queue membership and do not dequeue.
            if (!m_tasks.Contains(TaskType.GenerateGeometry))
            {
                return true;
            }
            var elementProjectionData = m_geoPrj.computeProjectedGeometry();
            // An empty projection result counts as a failure.
            if (!elementProjectionData.Any())
            {
                this.m_Logger.log("GeometryProjector: No geometry could be projected.", ProcessLogger.Level.Info);
                m_geoPrj.abort();
                return false;
            }
            if (!m_tasks.Contains(TaskType.CreateElements))
            {
                return true;
            }

            var targetView = m_geoPrj.createHostView(getViewName());
            if (targetView == null)
            {
                this.m_Logger.log("GeometryProjector: Cannot create Projection view.", ProcessLogger.Level.Info);
                m_geoPrj.abort();
                return false;
            }
            // CreatedView is set before geometry is drawn, so it still names the view when a later
            // stage fails.
            this.CreatedView = targetView.Id;
            if(!m_geoPrj.createProjectedGeometryInView(elementProjectionData, targetView))
            {
                this.m_Logger.log("GeometryProjector: Projected geometry could no be created in view.", ProcessLogger.Level.Info);
                m_geoPrj.abort();
                return false;
            }
            if(!m_geoPrj.creatAnnotationsInView(m_axis, targetView, m_data, m_suppData))
            {
                this.m_Logger.log("GeometryProjector: Projected geometry could no be created in view.", ProcessLogger.Level.Info);
                m_geoPrj.abort();
                return false;
            }
            // The final result comes from the projector's own completion state.
            return m_geoPrj.isDone();
        }
        protected override System.Collections.Generic.Queue<TaskType> definePendingTasks()
        {
            // Capacity is the number of TaskType values; stages are enqueued in the order run
            // checks them.
            var tasks = new Queue<TaskType>(Enum.GetValues(typeof(TaskType)).Length);
            tasks.Enqueue(TaskType.ProcessData);
            tasks.Enqueue(TaskType.GenerateGeometry);
            tasks.Enqueue(TaskType.CreateElements);
            return tasks;
        }
        /// <summary>
        /// Progress is reported through the projector, which is null until initialize has run.
        /// </summary>
        protected override TaskReporter getTaskReporter()
        {
            return m_geoPrj;
        }
        private string getViewName()
        {
            // Named after the axis when one is given, otherwise after the host element's integer
            // id. The name is prefixed by a localized resource string and made unique among View
            // names by makeUniqueName.
            string name = (m_axis != null) ? m_axis.getAxisName() : m_element.Id.IntegerValue.ToString();
            string str = InfraResources.Instance.Provider.GetString("SIX_GEOMETRYPROJECTOR_VIEW_PREFIX") + " " +name;
            str = m_revitDocument.makeUniqueName<View>(str);
            return str;
        }
    }
}
