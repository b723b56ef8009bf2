// Stand-in for the Revit API: the handles of a bar and the constraint preferred on each.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarConstraintsManager
    {
        private readonly List<RebarConstrainedHandle> m_handles;
        private readonly Dictionary<RebarConstrainedHandle, RebarConstraint> m_preferred = new Dictionary<RebarConstrainedHandle, RebarConstraint>();

        internal RebarConstraintsManager(IEnumerable<RebarConstrainedHandle> handles) { m_handles = handles.ToList(); }

        public IList<RebarConstrainedHandle> GetAllHandles() => m_handles.ToList();

        public IList<RebarConstrainedHandle> GetAllConstrainedHandles() => m_handles.Where(m_preferred.ContainsKey).ToList();

        public RebarConstraint GetPreferredConstraintOnHandle(RebarConstrainedHandle handle) => m_preferred.TryGetValue(handle, out var c) ? c : null;

        /// <summary>
        /// Gives the preferred constraint, or null when none is set, unlike Revit, whose current
        /// constraint can differ from the preferred one.
        /// </summary>
        public RebarConstraint GetCurrentConstraintOnHandle(RebarConstrainedHandle handle) => GetPreferredConstraintOnHandle(handle);

        public void SetPreferredConstraintForHandle(RebarConstrainedHandle handle, RebarConstraint constraint) => m_preferred[handle] = constraint;

        public void RemovePreferredConstraintFromHandle(RebarConstrainedHandle handle) => m_preferred.Remove(handle);

        internal IEnumerable<RebarConstraint> constraints => m_handles.Where(m_preferred.ContainsKey).Select(h => m_preferred[h]);
    }
}
