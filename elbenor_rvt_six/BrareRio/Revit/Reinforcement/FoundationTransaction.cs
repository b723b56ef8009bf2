/*
 * Creates a Revit transaction with its own failure preprocessor, so rebar failures raised at
 * commit are handled in code rather than in Revit's failure dialog. Rebar shape and too-short
 * failures delete the failing elements, are logged as warnings and end processing with
 * ProceedWithCommit. Out-of-host, duplicate-value, area-reinforcement and inaccurate-sketch-line
 * messages are logged and removed, and any other failure is left to Revit.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using static BrareRio.Application;

namespace BrareRio.Revit.Reinforcement {
  public class FoundationTransaction : Transaction {
    /// <summary>
    /// The preprocessor is attached only when the changed options are passed back through
    /// SetFailureHandlingOptions.
    /// </summary>
    public FoundationTransaction(Document rvtDoc, string name) : base(rvtDoc, name) {
      FailureHandlingOptions failureHandlingOptions = GetFailureHandlingOptions();
      failureHandlingOptions.SetFailuresPreprocessor(new FoundationFailurePreprocessor());
      SetFailureHandlingOptions(failureHandlingOptions);
    }
  }

  class FoundationFailurePreprocessor : IFailuresPreprocessor {

    public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
      IList<FailureMessageAccessor> failureMessagesAccessor = failuresAccessor.GetFailureMessages();
      foreach(FailureMessageAccessor failureMessageAccessor in failureMessagesAccessor) {
        FailureDefinitionId id = failureMessageAccessor.GetFailureDefinitionId();

        if (id == BuiltInFailures.RebarFailures.RebarShapeFailure || id == BuiltInFailures.RebarFailures.RebarTooShortMetric || id == BuiltInFailures.RebarFailures.RebarTooShortImperial) {
          failuresAccessor.DeleteElements(failureMessageAccessor.GetFailingElementIds().ToList());
          Instance.logWarning("Revit Failure Detected: " + failureMessageAccessor.GetDescriptionText());
          // ProceedWithCommit tells Revit the failures were changed and the commit should go on,
          // and the loop stops here without examining later messages in this call.
          return FailureProcessingResult.ProceedWithCommit;
        } else if(id == BuiltInFailures.RebarFailures.OutSideOfHost || id == BuiltInFailures.GeneralFailures.DuplicateValue || id == BuiltInFailures.RebarSystemFailures.AreaReinforcementOutSideOfHost || id == BuiltInFailures.InaccurateFailures.InaccurateSketchLine || id == BuiltInFailures.GeneralFailures.DuplicateValue) {
          Instance.logWarning("Revit Failure Detected: " + failureMessageAccessor.GetDescriptionText());
          failuresAccessor.DeleteWarning(failureMessageAccessor); // avoid Revit failure dialog
        }
      }

      return FailureProcessingResult.Continue;
    }
  }
}
