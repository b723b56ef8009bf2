/*
 * Revit command that builds a rail axis between a picked host axis and an optional second picked
 * axis. preprocess drives the flow: it reads the data and location of both picks, rejects circular
 * associations, shows the rail axis dialog through getRailAxisCreatorData, and passes the result
 * to setRailAxisData. setRailAxisData fills the inherited fields with the definition, curve,
 * supplementary data, axis and optional dependent axes. m_element is cleared just before that
 * call, so the picked hosts are not the element being written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BridgeApi = brarerio.model.bridge;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Creates a rail axis: a straight axis from a placement of a host axis to a placement of a
    /// secondary host axis, or the best fit line along the host between them, with a dependent
    /// axis for each rail at the offset on both sides.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RailAxis : RailAxisEditor
    {
        /// <summary>
        /// Returned by getReplayStorageKey as this command's storage key.
        /// </summary>
        private const string c_RailAxisData = "BRARERIO_SIX_RAIL_AXIS_DATA";

        protected AxisCategory Categories
        {
            // Both picks in preprocess use this same category set; the second pick also excludes
            // the first element's id, so one element cannot be picked twice.
            get { return Infra.AxisCategory.Main | Infra.AxisCategory.Constrained | Infra.AxisCategory.BetweenPlacements; }
        }

        protected override string getReplayStorageKey()
        { return c_RailAxisData; }

        protected override Element getTargetElement()
        {
            return AxisModeler.selectModelAxis(m_UIDocument, Categories, null);
        }

        protected override Result preprocess(ref string message)
        {
            // With no target element the command fails without adding a message.
            if (m_element == null)
                return Result.Failed;

            var hostAxis = AxisModeler.readAxisData(m_element);
            if (hostAxis == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA"); return Result.Failed;
            }

            // The host location is set from its element before its supplementary data is read; the
            // secondary host follows the same order below.
            AxisModeler.setLocation(hostAxis, m_element, null);
            var hostSupData = AxisModeler.readSupplementaryAxisData(m_element);

            // Without a second pick the rail ends on the host axis itself.
            Element secondaryHostAxisElement = AxisModeler.selectModelAxis(m_UIDocument, Categories, new HashSet<int>() { m_element.Id.IntegerValue }) ?? m_element;

            var secondaryHostAxis = AxisModeler.readAxisData(secondaryHostAxisElement);
            if (secondaryHostAxis == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA"); return Result.Failed;
            }

            var secondaryHostDef = AxisModeler.readAssociatedAxisData(secondaryHostAxisElement);
            // The check runs only when the secondary pick is itself an associated axis: its own
            // host and secondary host are compared against the new host's uid, so the new axis
            // cannot end up depending on itself.
            if (secondaryHostDef != null && HasAssociatedAxisCircularReferences(hostAxis.uid, secondaryHostDef.HostAxis, secondaryHostDef.SecondaryHostAxis))
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_CIRCULAR_REFERENCES"); return Result.Failed;
            }

            AxisModeler.setLocation(secondaryHostAxis, secondaryHostAxisElement, null);
            var secondaryHostSupData = AxisModeler.readSupplementaryAxisData(secondaryHostAxisElement);

            // railData is null when the dialog threw, and isOk is null or false when the dialog
            // ended without confirmation; each of these cases fails.
            var (railData, isOk) = getRailAxisCreatorData(hostAxis, secondaryHostAxis, ref message);
            if (railData == null || isOk == null || isOk == false)
                return Result.Failed;

            // An axis between two placements of one axis at one station would have no length.
            if (railData.HostAxis.uid == railData.SecondaryHostAxis.uid && Utils.Math.isEqual(railData.StartPlacement.station, railData.EndPlacement.station, Geometry.GeomFunc.ShortCurveTolerance))
            {
                // The message is appended to, so earlier text in message is kept.
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_INVALID_PLACEMENTS");
                return Result.Failed;
            }

            // A new axis is made; the picked hosts stay as they are.
            m_element = null;
            return setRailAxisData(railData, hostAxis, hostSupData, secondaryHostAxis, secondaryHostSupData);
        }

        /// <summary>
        /// The rail axis between the hosts, stationed on from the host as the associated rail axes
        /// are updated; when asked for, a dependent axis for each rail at the offset on both sides
        /// (U) of it.
        /// </summary>
        protected Result setRailAxisData(
            Dialogs.RailAxisData ix,
            BridgeApi.Axis hostAxis,
            SupplementaryAxisDefinition hostSupData,
            BridgeApi.Axis secondaryHost,
            SupplementaryAxisDefinition secondaryHostSupData)
        {
            var hostData = new ExtendenAxis { Axis = hostAxis, Supplementary = hostSupData };
            var secondaryHostData = new ExtendenAxis { Axis = secondaryHost, Supplementary = secondaryHostSupData };

            // The definition is built once and used both to create the geometry and as the stored
            // definition, so the two stay consistent.
            var definition = ix.ToDefinition();

            (var axis, var sup, var curve) = CreateAssociatedAxisData(definition, null, hostData, secondaryHostData, true);

            m_axisGeometry = curve;
            m_supData = sup;
            m_AssociatedAxisDefinition = definition;
            m_axisData = axis;

            // Example: OffsetValue 1.5 gives axis "L" at U = -1.5 and axis "R" at U = 1.5, each
            // with V = 0 along the whole curve; when not requested the list is null.
            m_dependentAxes = ix.CreateDependentAxes
                ? new[] { -ix.OffsetValue, ix.OffsetValue }.Select((u, i) => new DependentAxisDefinition
                {
                    Id = i == 0 ? "L" : "R",
                    AxisId = axis.uid,
                    Axis = axis,
                    Offsets = new Dictionary<DependentAxisDefinition.OffsetDirection, BridgeApi.Variable>
                    {
                        { DependentAxisDefinition.OffsetDirection.U, constant(curve, u) },
                        { DependentAxisDefinition.OffsetDirection.V, constant(curve, 0.0) }
                    }
                }).ToList()
                : null;

            return Result.Succeeded;
        }

        /// <summary>
        /// The value all along the axis curve, from its first to its last station.
        /// </summary>
        private static BridgeApi.Variable constant(BrareRio.Geometry.Curve3d curve, double value)
        {
            // Two linear points with the same value at the domain start and end make the variable
            // flat. Example: domain 0 to 120 and value 2 gives (0, 2) and (120, 2), so every
            // station between reads 2.
            var variable = new BridgeApi.Variable();
            foreach (var station in new[] { curve.domain().start(), curve.domain().end() })
                variable.points.Add(new BridgeApi.VariableProgression { progression = BridgeApi.Progression.LINEAR, station = station, value = value });
            return variable;
        }

        protected (Dialogs.RailAxisData ix, bool?) getRailAxisCreatorData(BridgeApi.Axis host, BridgeApi.Axis secondaryHost, ref string message)
        {
            // Placements are sorted by station, so the default start is the host's lowest station
            // and the default end is the secondary host's highest; each axis needs at least one
            // placement, as First and Last throw on an empty collection.
            var hostPlacements = new ObservableCollection<BridgeApi.Placement>(host.placements.OrderBy(p => p.station));
            var secondaryHostPlacements = new ObservableCollection<BridgeApi.Placement>(secondaryHost.placements.OrderBy(p => p.station));

            // A fresh uid and axis name are assigned. Dependent axes and best fit line are
            // offered, dependent axes are on by default, and updating an existing axis is off.
            var ix = new Dialogs.RailAxisData
            {
                Uid = Guid.NewGuid().ToString(),
                Id = m_revitDocument.getNewAxisName(),
                HostAxis = host,
                SecondaryHostAxis = secondaryHost,
                HostPlacements = hostPlacements,
                SecondaryPlacements = secondaryHostPlacements,
                StartPlacement = hostPlacements.First(),
                EndPlacement = secondaryHostPlacements.Last(),
                CanCreateDependentAxes = Visibility.Visible,
                CanFitLine = Visibility.Visible,
                BestFitLine = false,
                CreateDependentAxes = true,
                CanUpdate = false,
                UpdateExisting = false
            };

            var dlg = new Dialogs.RailAxisWindow(ix);
            WindowHandle.setRevitAsOwner(dlg);
            bool? ok = null;
            try
            {
                // ShowDialog is called again until it has returned a non-null result and the
                // window reports itself closed.
                while (ok == null || !dlg.IsClosed)
                    ok = dlg.ShowDialog();
            }
            catch (Exception e)
            {
                // On any exception the window is closed, the error is added to message and logged,
                // and (null, null) is returned, which preprocess treats as failure.
                dlg.Close();
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_IN_DEFINITION") + " " + e.Message;
                Application.Instance.logError("Error defining Axis: " + e.Message + "\n" + e.StackTrace);
                return (null, null);
            }

            // The dialog's Data is returned together with the last ShowDialog result.
            return (dlg.Data, ok);
        }
    }
}
