/*
 * Places an axis dimension in the active view. The user picks a model axis, optional grids and an
 * offset point, and AxisDimension builds the dimension from them; its Generate result becomes the
 * command result. A dependent axis is first resolved to its base axis, so the location refresh and
 * the axis passed on both belong to the base. While the command runs, OnFailuresProcessing is
 * attached to the application's FailuresProcessing event to drop two inaccurate-geometry warnings,
 * and the finally block detaches it on every exit path.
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
    [HelpResource("https://docs.example/documentation/2020/en/bridge_modeler/cmdref/shop_drawings/axis_annotation.html", "en", true, HelpResourceAttribute.HelpResourceType.remote)]
    [HelpResource("https://docs.example/documentation/2020/de/bridge_modeler/cmdref/shop_drawings/axis_annotation.html", "de", false, HelpResourceAttribute.HelpResourceType.remote)]
    [Transaction(TransactionMode.Manual)]
    class AxisDimensionCmd : SixCommandBase
    {
        protected override Result subExecute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            Autodesk.Revit.UI.UIApplication uiApp = revit.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
            Autodesk.Revit.UI.UIDocument uiDoc = uiApp.ActiveUIDocument;
            try
            {
                // Attached before any picking starts. Because the handler is static, the later
                // removal by method group builds an equal delegate, with the same method and no
                // target, so it detaches this one.
                app.FailuresProcessing += new EventHandler<Autodesk.Revit.DB.Events.FailuresProcessingEventArgs>(OnFailuresProcessing);
                // The flags allow main, constrained and dependent axes to be picked. A null result
                // ends the command as Failed without adding a message.
                var axElement = AxisModeler.selectModelAxis(uiDoc, AxisCategory.Main | AxisCategory.Constrained | AxisCategory.Dependent);
                if (axElement == null)
                {
                    return Result.Failed;
                }
                // read the model data from the selected DirectShape
                brarerio.model.bridge.Axis axis = null;
                // Stays null unless the picked element is a dependent axis, and is passed to
                // WithAxis in either case.
                DependentAxisDefinition depAxisDef = null;
                if (AxisModeler.isDependentAxis(axElement))
                {
                    depAxisDef = AxisModeler.readDependentAxisData(axElement);
                    if (depAxisDef == null)
                    {
                        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA_DEPENDENT_AXIS");
                        return Result.Failed;
                    }
                    // get the refered axis
                    var baxis = getRelatedAxis(depAxisDef, uiDoc.Document);
                    if (baxis == null)
                    {
                        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_BASE_AXIS");
                        return Result.Failed;
                    }
                    // now we have all dependend axis data
                    // axis is the base axis and the dependend axis can be updated by its own data
                    axis = baxis.Item2;
                    // From here axElement is the base axis DirectShape, so setLocation below works
                    // on the base element, not on the picked dependent one.
                    axElement = baxis.Item1;
                    depAxisDef.Axis = axis;
                }
                else
                {
                    // An axis that is not dependent must carry its own axis data. If that data is
                    // missing, the command fails with a message.
                    axis = AxisModeler.readAxisData(axElement);
                    if (axis == null)
                    {
                        message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                        return Result.Failed;
                    }
                }


                // update the location in case it was moved by a user
                AxisModeler.setLocation(axis, axElement);

                // Grids are optional: a null pick becomes an empty list, so dimensioning still
                // proceeds.
                var grids = FreeformDimension.PickGrids(uiDoc);
                if (grids == null)
                {
                    grids = new List<Grid>();
                }
                XYZ offsetPoint;
                // PickPoint throws when the user cancels the prompt, so any exception here ends
                // the command as Failed.
                try
                {
                    offsetPoint = uiDoc.Selection.PickPoint(InfraResources.Instance.Provider.GetString("SIX_AXIS_DIMENSION_PICK_POINT"));
                }
                catch (Exception)
                {
                    return Result.Failed;
                }

                if (offsetPoint == null) return Result.Failed;
                // now we have everything
                var axDimension = new AxisDimension(uiDoc.ActiveView);
                // If WithAxis or WithGrids returns null, the null-conditional operators skip the
                // rest of the chain and ?? turns that null into Failed. Otherwise Generate's
                // result is returned.
                return axDimension
                    .WithAxis(axis, depAxisDef)
                    ?.WithGrids(grids)
                    ?.WithOffsetDistance(offsetPoint)
                    .Generate() ?? Result.Failed;

            }
            finally
            {
                // Runs on normal returns, early returns and exceptions, so the handler does not
                // stay attached after the command ends.
                app.FailuresProcessing -= OnFailuresProcessing;

            }
        }

        /// <summary>
        /// Resolves the definition's AxisId to the base axis DirectShape and its model data. The
        /// caller treats a null tuple as a missing base axis.
        /// </summary>
        Tuple<DirectShape, brarerio.model.bridge.Axis> getRelatedAxis(DependentAxisDefinition def, Document rvtDoc)
        {
            var axGuid = def.AxisId;
            return AxisModeler.getRelatedAxis(axGuid, rvtDoc);
        }

        /// <summary>
        /// Walks every failure message in the batch and deletes only those with the
        /// InaccurateRefPlane or InaccurateCurveBasedFamily definition ids; all other failures are
        /// left as they are.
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
