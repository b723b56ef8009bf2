// Stand-in for the Revit API: a constraint of a bar handle to host faces or their cover, at a
// distance.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public class RebarConstraint
    {
        private readonly RebarConstrainedHandle m_handle;
        private readonly List<Reference> m_targets;
        private readonly bool m_toCover;
        private double m_distance;

        private RebarConstraint(RebarConstrainedHandle handle, IList<Reference> targets, bool toCover, double distance)
        {
            m_handle = handle;
            m_targets = targets.ToList();
            m_toCover = toCover;
            m_distance = distance;
        }

        public static RebarConstraint Create(RebarConstrainedHandle handle, IList<Reference> targetReferences, bool isConstraintToCover, double targetOffsetValue) =>
            new RebarConstraint(handle, targetReferences, isConstraintToCover, targetOffsetValue);

        public int NumberOfTargets => m_targets.Count;

        public bool IsValid() => m_targets.Any();

        public bool IsToCover() => m_toCover;

        /// <summary>
        /// Always true in this stub, unlike Revit, where a constraint to another bar gives false.
        /// </summary>
        public bool IsToHostFaceOrCover() => true;

        public RebarConstraintType GetConstraintType() => m_toCover ? RebarConstraintType.ToCover : RebarConstraintType.FixedDistanceToHostFace;

        public int GetCustomHandleTag() => m_handle.GetCustomHandleTag();

        public double GetDistanceToTargetCover() => m_distance;

        public void SetDistanceToTargetCover(double distance) => m_distance = distance;

        public double GetDistanceToTargetHostFace() => m_distance;

        public Reference GetTargetHostFaceReference() => m_targets.FirstOrDefault();

        public Reference GetTargetHostFaceReference(int targetIndex) => m_targets[targetIndex];

        /// <summary>The target face, read from its element through the reference.</summary>
        public Face GetTargetHostFaceAndTransform(int targetIndex, Transform transform)
        {
            // The transform argument is left unchanged here, while Revit fills it with the face's
            // transform.
            var target = m_targets[targetIndex];
            return target.geometryObject as Face;
        }
    }
}
