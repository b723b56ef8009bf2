/*
 * Creates a Revit transaction whose failure preprocessor handles rebar failures raised at commit
 * without Revit's dialog. Rebar shape, too-short and array-too-short failures delete the failing
 * elements, are logged as errors and end processing with ProceedWithCommit. Out-of-host,
 * duplicate-value, area-reinforcement and inaccurate-sketch-line messages are logged as warnings
 * and removed, and other failures fall through to Continue.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using static BrareRio.Application;

namespace BrareRio.Revit.Reinforcement {
  public class GeneratorTransaction : Transaction {
    public GeneratorTransaction(Document rvtDoc, string name) : base(rvtDoc, name) {
      FailureHandlingOptions failureHandlingOptions = GetFailureHandlingOptions();
      failureHandlingOptions.SetFailuresPreprocessor(new GeneratorFailurePreprocessor());
      SetFailureHandlingOptions(failureHandlingOptions);
    }
  }

  class GeneratorFailurePreprocessor :IFailuresPreprocessor {

    public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor) {
      IList<FailureMessageAccessor> failureMessagesAccessor = failuresAccessor.GetFailureMessages();
      foreach(FailureMessageAccessor failureMessageAccessor in failureMessagesAccessor) {
        FailureDefinitionId id = failureMessageAccessor.GetFailureDefinitionId();

        if (id == BuiltInFailures.RebarFailures.RebarShapeFailure || id == BuiltInFailures.RebarFailures.RebarTooShortMetric || id == BuiltInFailures.RebarFailures.RebarTooShortImperial || id == BuiltInFailures.RebarFailures.RebarArrayTooShort) {
          // Deleting the failing rebar removes the cause of the failure, so the other changes in
          // the transaction can still be committed.
          failuresAccessor.DeleteElements(failureMessageAccessor.GetFailingElementIds().ToList());
          Instance.logError("Revit Failure Detected: " + failureMessageAccessor.GetDescriptionText());
          return FailureProcessingResult.ProceedWithCommit;
        } else if(id == BuiltInFailures.RebarFailures.OutSideOfHost || id == BuiltInFailures.GeneralFailures.DuplicateValue || id == BuiltInFailures.RebarSystemFailures.AreaReinforcementOutSideOfHost || id == BuiltInFailures.InaccurateFailures.InaccurateSketchLine) {
          Instance.logWarning("Revit Failure Detected: " + failureMessageAccessor.GetDescriptionText());
          // DeleteWarning drops the message from this failure pass.
          failuresAccessor.DeleteWarning(failureMessageAccessor); // avoid Revit failure dialog
        }
      }

      // Continue leaves every message not removed above to Revit's default handling.
      return FailureProcessingResult.Continue;
    }
  }
}
