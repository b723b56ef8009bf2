/*
 * Lets the user pick a rail axis, checks that it has at least two placements and that the document
 * holds structural truss families, then asks a dialog for the truss settings and creates the
 * trusses through TrussSystemEngine. Each step leaves state in fields for the next: select stores
 * the picked element, preprocess reads it into m_axisData and fills m_relatedAxes and m_engine,
 * and run only uses those fields, so it fails if preprocess did not set them. Most failure texts
 * are appended to message.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using brarerio.model.bridge;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Creates structural trusses along a rail axis between two of its placements, one on each of
    /// its dependent axes (on the axis itself when it has none).
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class TrussCreator : InfraExtraCommand
    {
        private const BuiltInCategory c_familyCategory = BuiltInCategory.OST_StructuralTruss;

        protected Axis m_axisData;
        protected List<ReferencedAxis> m_relatedAxes;
        protected TrussSystemEngine m_engine;

        protected override Result select(ref string message)
        {
            m_element = AxisModeler.selectModelAxis(m_UIDocument, AxisCategory.Rail);
            if (m_element == null)
                return Result.Failed;

            return Result.Succeeded;
        }

        protected override Result preprocess(ref string message)
        {
            m_axisData = AxisModeler.readAxisData(m_element);
            if (m_axisData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }

            AxisModeler.setLocation(m_axisData, m_element);

            // A truss runs from one placement to another.
            if (m_axisData.placements.Count < 2)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_TRUSS_ERROR_NO_PLACEMENTS");
                return Result.Failed;
            }

            var families = m_revitDocument.getFamilies(c_familyCategory);
            if (!families.Any())
            {
                // Unlike the other failure texts, this one replaces whatever message already held.
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
                return Result.Failed;
            }

            // Only dependent axes are kept; if there are none, the rail axis itself becomes the
            // single related axis, so the engine always receives at least one.
            m_relatedAxes = AxisComponentCreator.CollectRelatedAxis(m_axisData, m_revitDocument).Where(ax => ax.IsDependentAxis).ToList();
            if (!m_relatedAxes.Any())
                m_relatedAxes.Add(ReferencedAxis.Create(m_axisData));

            var (data, isOk) = getTrussCreatorData(families);
            // A null or false dialog result fails the command, as does missing data.
            if (data == null || !isOk.HasValue || !isOk.Value)
                return Result.Failed;

            m_engine = new TrussSystemEngine(m_axisData, data, m_relatedAxes);
            // If the engine cannot process the axis, preprocess fails and the trusses are never
            // created.
            if (!m_engine.processAxisData())
                return Result.Failed;

            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            if (m_axisData == null || m_engine == null)
                return Result.Failed;

            var trusses = m_engine.CreateItemsAsStructuralTruss();
            // A null or empty result counts as failure.
            if (trusses == null || !trusses.Any())
                return Result.Failed;

            return Result.Succeeded;
        }

        /// <summary>
        /// The dialog opens on a truss from the first to the last placement, of the first truss
        /// type.
        /// </summary>
        protected (TrussData, bool?) getTrussCreatorData(List<Family> families)
        {
            var targetSymbols = families.getFamilySymbols(activate: false);
            // Sorting by station makes First and Last the lowest and highest stations. The
            // two-placement check in preprocess ensures they are separate entries.
            var placements = m_axisData.placements.OrderBy(pl => pl.station).ToList();

            var definition = new TrussElementDefinition
            {
                AxisId = m_axisData.uid,
                StartPlacement = new PlacementId(placements.First()),
                EndPlacement = new PlacementId(placements.Last()),
                FamilyName = targetSymbols.First().FamilyName,
                SymbolName = targetSymbols.First().Name,
                SymbolId = targetSymbols.First().Id.IntegerValue
            };

            var dlg = new TrussWindow(definition, placements, targetSymbols);
            WindowHandle.setRevitAsOwner(dlg);

            var isOk = dlg.ShowDialog();

            // dlg.Data is returned whatever the result, so the caller must check isOk before using
            // it.
            return (dlg.Data, isOk);
        }
    }
}
