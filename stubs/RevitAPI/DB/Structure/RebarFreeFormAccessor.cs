// Stand-in for the Revit API: the free-form part of a rebar: its curves, its server and the layout
// the server lays the bars out by.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExternalService;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarFreeFormAccessor
    {
        private readonly Rebar m_rebar;

        internal RebarFreeFormAccessor(Rebar rebar) { m_rebar = rebar; }

        public Guid GetServerGUID() => m_rebar.m_serverId;

        public bool HasValidServer() =>
            m_rebar.m_serverId != Guid.Empty &&
            ExternalServiceRegistry.GetService(ExternalServices.BuiltInExternalServices.RebarUpdateService).IsRegisteredServerId(m_rebar.m_serverId);

        /// <summary>The curves of each bar; a bar with a server then gets the curves its server generates.</summary>
        public RebarFreeFormValidationResult SetCurves(IList<IList<Curve>> curves)
        {
            m_rebar.m_freeFormCurves = curves.Select(set => (IList<Curve>)set.ToList()).ToList();
            m_rebar.askServer(new RebarUpdateCurvesData(m_rebar));
            return RebarFreeFormValidationResult.Success;
        }

        /// <summary>The bar keeps its curves and no server updates them any more.</summary>
        public void DisconnectFromServer() => m_rebar.m_serverId = Guid.Empty;

        /// <summary>The line through the start points of the bars, one line from each bar to the next.</summary>
        public IList<Curve> GetCustomDistributionPath()
        {
            var starts = m_rebar.m_freeFormCurves.Where(set => set.Any()).Select(set => set.First().GetEndPoint(0)).ToList();
            var path = new List<Curve>();
            for (var i = 1; i < starts.Count; ++i)
            {
                if (!starts[i].IsAlmostEqualTo(starts[i - 1]))
                {
                    path.Add(Line.CreateBound(starts[i - 1], starts[i]));
                }
            }
            return path;
        }

        public void SetLayoutAsSingle() => setLayout(RebarLayoutRule.Single, 1, 0);

        public void SetLayoutAsFixedNumber(int numberOfBarPositions) => setLayout(RebarLayoutRule.FixedNumber, numberOfBarPositions, 0);

        public void SetLayoutAsMaximumSpacing(double spacing) => setLayout(RebarLayoutRule.MaximumSpacing, 0, spacing);

        public void SetLayoutAsMinimumClearSpacing(double spacing) => setLayout(RebarLayoutRule.MinimumClearSpacing, 0, spacing);

        public void SetLayoutAsNumberWithSpacing(int numberOfBarPositions, double spacing) => setLayout(RebarLayoutRule.NumberWithSpacing, numberOfBarPositions, spacing);

        /// <summary>The layout is the server's to apply: the bar keeps it and asks its server again.</summary>
        private void setLayout(RebarLayoutRule rule, int number, double spacing)
        {
            var set = m_rebar.m_set;
            var update = new RebarUpdateCurvesData(m_rebar)
            {
                IsLayoutChanged = set.m_rule != rule,
                IsBarsNumberChanged = set.m_number != number,
                IsSpacingChanged = set.m_spacing != spacing,
            };
            set.m_rule = rule;
            set.m_number = number;
            set.m_spacing = spacing;
            m_rebar.askServer(update);
        }
    }
}
