/*
 * Places an edge dimension in the active view. The user picks edges, optional grids and an offset
 * point, and EdgeDimension builds the dimension from them; its Generate result becomes the command
 * result. While the command runs, OnFailuresProcessing is attached to the application's
 * FailuresProcessing event to delete two inaccurate-geometry warnings, and the finally block
 * detaches it on every exit path.
 */
using BrareRio.Revit.Infra;
using BrareRio.Utils;
using static BrareRio.ExternalCommandBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Bond;

namespace BrareRio.Revit.Infra
{
    [HelpResource("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/shop_drawings/edge_annotation.html", "en", true, HelpResourceAttribute.HelpResourceType.remote)]
    [HelpResource("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/shop_drawings/edge_annotation.html", "de", false, HelpResourceAttribute.HelpResourceType.remote)]
    [Transaction(TransactionMode.Manual)]
    class EdgeDimensionCmd : SixCommandBase
    {
        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            Autodesk.Revit.UI.UIApplication uiApp = revit.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
            Autodesk.Revit.UI.UIDocument uiDoc = uiApp.ActiveUIDocument;
            try
            {
                app.FailuresProcessing += new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(OnFailuresProcessing);
                // A null or empty edge list leaves nothing to dimension, so the command ends as
                // Failed with no message.
                var plines = EdgeDimension.PickEdges(uiDoc);
                if (plines == null || plines.Count == 0)
                {
                    return Result.Failed;
                }
                // Grids are optional: a null pick becomes an empty list so generation still
                // proceeds.
                var grids = FreeformDimension.PickGrids(uiDoc);
                if (grids == null)
                {
                    grids = new List<Grid>();
                }
                XYZ offsetPoint;
                // PickPoint throws when the user cancels, so any exception ends the command as
                // Failed.
                try
                {
                    offsetPoint = uiDoc.Selection.PickPoint(InfraResources.Instance.Provider.GetString("SIX_AXIS_DIMENSION_PICK_POINT"));
                    if (offsetPoint == null) return Result.Failed;
                }
                catch (Exception)
                {
                    return Result.Failed;
                }

                var axDimension = new EdgeDimension(uiDoc.ActiveView);
                // If WithEdges or WithGrids returns null, the null-conditional operators skip the
                // rest of the chain and ?? turns the null into Failed.
                return axDimension
                    .WithEdges(plines.ToArray())
                    ?.WithGrids(grids)
                    ?.WithOffsetDistance(offsetPoint)
                    .Generate() ?? Result.Failed;
            }
            finally
            {
                // Covers early returns and exceptions alike. Removal by method group matches the
                // delegate added above because the handler is static.
                app.FailuresProcessing -= OnFailuresProcessing;
            }
        }

        /// <summary>
        /// Deletes only warnings with the InaccurateRefPlane or InaccurateCurveBasedFamily ids;
        /// every other failure in the batch is left as is.
        /// </summary>
        private static void OnFailuresProcessing(object sender, FailuresProcessingEventArgs e)
        {
            FailuresAccessor failuresAccessor = e.GetFailuresAccessor();

            // inside event handler, get all warnings
            IList<FailureMessageAccessor> failureMessages = failuresAccessor.GetFailureMessages();

            foreach (FailureMessageAccessor failureMessageAccessor in failureMessages)
            {
                if (failureMessageAccessor.GetFailureDefinitionId() == BuiltInFailures.InaccurateFailures.InaccurateRefPlane
                    || failureMessageAccessor.GetFailureDefinitionId() == BuiltInFailures.InaccurateFailures.InaccurateCurveBasedFamily)
                {
                    // delete error
                    failuresAccessor.DeleteWarning(failureMessageAccessor);
                }
            }

        }
    }
}
