/*
 * Concrete substructure command: after the inherited preprocess has read the axis and built the
 * generator, its finalizing hook has the generator process the substructure data and reports
 * Failed if that step returns false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Command = BrareRio.ExternalCommandBase.HelpResourceAttribute;


namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Create substructure.
    /// </summary>
    [Command("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/create/substructure.html", "en", true)]
    [Command("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/create/substructure.html", "de", false)]
    [TransactionAttribute(TransactionMode.Manual)]
    public class CreateSubstructureCmd : SubstructureManager
    {
        protected override Result finalizePreprocess(ref string message)
        {
            // Runs only after processAxisData has succeeded in the base preprocess, so the
            // generator already holds the axis, family, placement ids and parameters.
            if (!m_structure.processSubstructureData()) return Result.Failed;
            return Result.Succeeded;
        }
    }
}
