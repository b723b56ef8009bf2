// Stand-in for the Revit API: the data of a free-form bar a rebar update server reads to generate
// its curves: the document, host, current bars, layout, constraints and what changed.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarUpdateCurvesData
    {
        private readonly Rebar m_rebar;

        internal RebarUpdateCurvesData(Rebar rebar) { m_rebar = rebar; }

        public Document GetDocument() => m_rebar.Document;

        public ElementId GetHostId() => m_rebar.m_hostId;

        /// <summary>The bars the rebar has now.</summary>
        public int GetNumberOfBars() => m_rebar.m_freeFormCurves.Count;

        /// <summary>The curves of a bar the rebar has now; none for a bar it does not have.</summary>
        public IList<Curve> GetBarGeometry(int barIndex) =>
            barIndex < m_rebar.m_freeFormCurves.Count ? m_rebar.m_freeFormCurves[barIndex].ToList() : new List<Curve>();

        /// <summary>The number of bars the layout asks for.</summary>
        public int GetBarsNumber() => m_rebar.m_set.m_number;

        public IList<RebarConstraint> GetCustomConstraints() => m_rebar.m_constraints.constraints.ToList();

        public IList<int> GetChangedCustomHandles() => new List<int>();

        public bool IsLayoutChanged { get; internal set; }

        public bool IsBarsNumberChanged { get; internal set; }

        public bool IsSpacingChanged { get; internal set; }

        public bool IsStyleChanged { get; internal set; }

        public bool IsAttachmentTypeChanged { get; internal set; }

        public bool IsBendingRadiusChanged { get; internal set; }

        public bool IsStartConstraintChanged { get; internal set; }

        public bool IsEndConstraintChanged { get; internal set; }
    }
}
