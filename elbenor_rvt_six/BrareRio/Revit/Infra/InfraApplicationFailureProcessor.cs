/*
 * Hooks the Revit application's FailuresProcessing event on construction and unhooks it in
 * Dispose. While the object is alive, any failure message whose definition is in a fixed set is
 * logged and deleted. All other messages are left to Revit's normal handling.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

using Application = BrareRio.Application;

namespace BrareRio.Revit.Infra
{
    internal class InfraApplicationFailureProcessor : System.IDisposable
    {
        Autodesk.Revit.ApplicationServices.Application m_app = null;

        public InfraApplicationFailureProcessor(Autodesk.Revit.ApplicationServices.Application app)
        {
            m_app = app;
            m_app.FailuresProcessing += FailuresProcessing;
        }

        /// <summary>
        /// The listed inaccuracy, constraint, overlap and short-line warnings are the ones removed;
        /// being a set, lookup per message is a hash check.
        /// </summary>
        static HashSet<FailureDefinitionId> s_invalidFailures = new HashSet<FailureDefinitionId>() 
		{
            BuiltInFailures.InaccurateFailures.InaccurateLine ,
            BuiltInFailures.InaccurateFailures.InaccurateSketchLine,
            BuiltInFailures.InaccurateFailures.InaccurateGrid,
            BuiltInFailures.InaccurateFailures.InaccurateBeamOrBrace,
            BuiltInFailures.DimensionFailures.RegenConstraintUnsatisfied,
            BuiltInFailures.DimensionFailures.RegenConstraintUnsatisfiedWarn,
            BuiltInFailures.DimensionFailures.UnstableConstraintInFamily,
            BuiltInFailures.OverlapFailures.DuplicatePoints,
            BuiltInFailures.ComponentRepeaterFailures.ComponentRepeater_ThereIsOnlyOneInstanceInThisRepeater,
            BuiltInFailures.OverlapFailures.DuplicateInstances,
            BuiltInFailures.OverlapFailures.DuplicatePoints,
            BuiltInFailures.CurveFailures.LineTooShortWarning,
			BuiltInFailures.JoinElementsFailures.ElementWillBeDetachedFromPlane,
		};

        void FailuresProcessing(object s, FailuresProcessingEventArgs e)
        {
            FailuresAccessor accessor = e.GetFailuresAccessor();
            foreach (var warning in accessor.GetFailureMessages())
            {
                FailureDefinitionId failureId = warning.GetFailureDefinitionId();

                // The test matches on the failure definition id only, so every message of a listed
                // kind is removed regardless of which elements it concerns.
                if (s_invalidFailures.Contains(failureId))
                {
                    Application.Instance.logWarning("Revit Application Failure Detected: " + warning.GetDescriptionText());
                    // Deleting the warning through the accessor keeps it from being reported for
                    // the current transaction; the log line is the only remaining record of it.
                    accessor.DeleteWarning(warning);
                }
            }
        }

        public void Dispose()
        {
            // Without this unsubscription the handler stays attached to the application and keeps
            // suppressing warnings.
            m_app.FailuresProcessing -= FailuresProcessing;
        }
    }
}
