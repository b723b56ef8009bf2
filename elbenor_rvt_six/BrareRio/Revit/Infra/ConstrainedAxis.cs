/*
 * Revit commands that turn an existing model axis into an axis associated with other axes, and one
 * command that undoes that link. ConstrainedAxis lets the user pick the axis to edit and then a
 * host axis, shows a dialog seeded from any stored definition, and rebuilds the axis geometry from
 * the result. AxisBetweenPlacements picks a first host and an optional second host and shows a
 * dialog; it then either targets a new axis or lets the user pick an existing axis to overwrite.
 * Each preprocess leaves its results in inherited fields (m_axisData, m_supData, m_axisGeometry,
 * m_AssociatedAxisDefinition, m_dependentAxes). UnconstrainAxis drops the association before the
 * inherited run, and ReferencedAxis gives plain and dependent axes one id scheme.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Media3D;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI.Selection;

using BrareRio.Geometry;
using BrareRio.Utils;
using BrareRio.DBUtils;
using static BrareRio.Analysis.Import.CabdModel;

using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Geometry;
using BrareRio.Revit.Dialogs;

using GeometryApi      = brarerio.model.geometry;
using BridgeApi        = brarerio.model.bridge;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command, so any model
    /// change must run inside one the command's own code starts.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ConstrainedAxis : ConstrainedAxisEditor
    {
        /// <summary>
        /// Storage key returned by getReplayStorageKey; it differs from the key of
        /// AxisBetweenPlacements, so the two commands keep separate replay data.
        /// </summary>
        private const string c_ConstrainedAxisData = "BRARERIO_SIX_CONSTRAINED_AXIS_DATA";

        /// <summary>
        /// Categories a host axis may have. The axis being edited is picked with the narrower Main
        /// | Constrained set in getTargetElement.
        /// </summary>
        private AxisCategory Categories
        {
            get { return Infra.AxisCategory.Main | Infra.AxisCategory.Constrained | Infra.AxisCategory.BetweenPlacements; }
        }

        protected override string getReplayStorageKey()
        { return c_ConstrainedAxisData; }

        protected override Element getTargetElement()
        {
            // A null exclusion set lets any Main or Constrained axis be picked; cancelling gives
            // null, which preprocess turns into Failed.
            Element axis = AxisModeler.selectModelAxis(m_UIDocument, Infra.AxisCategory.Main | Infra.AxisCategory.Constrained, null);
            if (axis == null)
                return null;

            return axis;
        }

        /// <summary>
        /// Order matters here: the target's stored data is read and located first, then the host is
        /// picked, checked for loops and located, and only then is the dialog shown. Any missing
        /// data or cancelled pick returns Failed before the dialog opens.
        /// </summary>
        protected override Result preprocess(
              ref string message)
        {
            if (m_element == null)
                return Result.Failed;

            // May be null for an axis that is not yet associated. getConstrainedAxisCreatrorData
            // uses it only to preselect placements and rotations.
            m_AssociatedAxisDefinition = AxisModeler.readAssociatedAxisData(m_element);

            m_axisData = AxisModeler.readAxisData(m_element);
            if (m_axisData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }

            // activate local axis:
            AxisModeler.setLocation(m_axisData, m_element, null);

            m_supData = AxisModeler.readSupplementaryAxisData(m_element);

            //--------------------------------------------------------------------------------

            Element hostAxisElement = AxisModeler.selectModelAxis(m_UIDocument, Categories, new HashSet<int>() { m_element.Id.IntegerValue });
            if (hostAxisElement == null)
                return Result.Failed;

            BridgeApi.Axis readhostAxis = AxisModeler.readAxisData(hostAxisElement);
            if (readhostAxis == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }

            AssociatedAxisDefinition hostAxisDef = AxisModeler.readAssociatedAxisData(hostAxisElement);

            // The check runs only when the host is itself associated. If the host's own hosts lead
            // back to the target's uid, accepting it would form a dependency loop.
            if (hostAxisDef != null && HasAssociatedAxisCircularReferences(m_axisData.uid, hostAxisDef.HostAxis, hostAxisDef.SecondaryHostAxis))
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_CIRCULAR_REFERENCES"); return Result.Failed;
            }

            AxisModeler.setLocation(readhostAxis, hostAxisElement, null);

            SupplementaryAxisDefinition hostSupData = AxisModeler.readSupplementaryAxisData(hostAxisElement);

            // Cleared here and refilled in setAssociatedAxisData only when an existing axis is
            // edited.
            m_dependentAxes = null;

            //--------------------------------------------------------------------------------

            var (constrainedData, isOk) = getConstrainedAxisCreatrorData(readhostAxis, ref message);

            // isOk is null when the dialog threw and false when it was cancelled; both end the
            // command as Failed.
            if (constrainedData == null || isOk == null || isOk == false)
                return Result.Failed;

            return setAssociatedAxisData(constrainedData, readhostAxis, hostSupData);
        }

        /// <summary>
        /// Turns the dialog data into a definition and passes it to CreateAssociatedAxisData with
        /// the current axis as focus and no secondary host. The new axis, supplementary data and
        /// curve then replace the fields that preprocess filled.
        /// </summary>
        protected Result setAssociatedAxisData(
            Dialogs.ConstrainedAxisData ix,
            BridgeApi.Axis hostAxis,
            SupplementaryAxisDefinition hostSupData)
        {
            // Must be read before m_axisData is overwritten below. Called from this class's
            // preprocess, m_axisData is always set here, so focusData is never null.
            bool isEditAxis = m_axisData != null;

            var hostData = new ExtendenAxis { Axis = hostAxis, Supplementary = hostSupData };
            var focusData = isEditAxis ? new ExtendenAxis { Axis = m_axisData, Supplementary = m_supData } : null;

            var definition = ix.ToDefinition();

            (var axis, var sup, var curve) = CreateAssociatedAxisData(definition, focusData, hostData, null, false);

            m_axisGeometry = curve;
            m_supData = sup;
            m_AssociatedAxisDefinition = definition;

            m_axisData = axis;
            // Dependent axes are collected from the newly built axis data, and
            // preprocessComponents runs after that data has replaced the old values.
            if (isEditAxis)
            {
                m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);
                preprocessComponents();
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Both placement lists are sorted by station, and the first placement of each is the
        /// default choice. Each axis needs at least one placement, because First throws on an empty
        /// list and this code runs outside the try block.
        /// </summary>
        protected (Dialogs.ConstrainedAxisData ix, bool?) getConstrainedAxisCreatrorData(BridgeApi.Axis ax, ref string message)
        {
            var placements = new ObservableCollection<BridgeApi.Placement>(m_axisData.placements.OrderBy(p => p.station));
            var hostPlacements = new ObservableCollection<BridgeApi.Placement>(ax.placements.OrderBy(p => p.station));

            var ix = new Dialogs.ConstrainedAxisData
            {
                Axis = m_axisData,
                HostAxis = ax,
                Placements = placements,
                HostPlacements = hostPlacements,
                ConstrainedPlacement = placements.First(),
                HostPlacement = hostPlacements.First(),
                AlignPlacements = false,
                RotationXValue = 0.0,
                RotationYValue = 0.0,
                RotationZValue = 0.0
            };

            if (m_AssociatedAxisDefinition != null)
            {
                // PlacementAtStart is matched against the constrained axis's own placements and
                // PlacementAtEnd against the host's. An id that is not found keeps the default
                // first placement.
                if (placements.Any(pl => pl.HasEqualId(m_AssociatedAxisDefinition.PlacementAtStart)))
                    ix.ConstrainedPlacement = placements.First(pl => pl.HasEqualId(m_AssociatedAxisDefinition.PlacementAtStart));
                if (hostPlacements.Any(pl => pl.HasEqualId(m_AssociatedAxisDefinition.PlacementAtEnd)))
                    ix.HostPlacement = hostPlacements.First(pl => pl.HasEqualId(m_AssociatedAxisDefinition.PlacementAtEnd));
                
                // Align and rotations are restored only from a ConstrainedAxisDefinition; any
                // other stored definition leaves them at false and 0.0.
                if (m_AssociatedAxisDefinition is ConstrainedAxisDefinition def)
                {
                    ix.AlignPlacements = def.Align;
                    ix.RotationXValue = def.RotationX;
                    ix.RotationYValue = def.RotationY;
                    ix.RotationZValue = def.RotationZ;
                }
            }

            var dlg = new Dialogs.ConstrainedAxisWindow(ix);
            WindowHandle.setRevitAsOwner(dlg);

            bool? ok = null;
            try
            {
                // Shows the dialog again for as long as ShowDialog returns null or the window's
                // IsClosed flag is still false.
                while (ok == null || !dlg.IsClosed)
                    ok = dlg.ShowDialog();
            }
            catch (Exception e)
            {
                // On any exception the window is closed, a localized message with the exception
                // text is appended, the stack trace is logged, and (null, null) is returned, which
                // preprocess treats as failure.
                dlg.Close();
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_IN_DEFINITION") + " " + e.Message;
                Application.Instance.logError("Error defining Axis: " + e.Message + "\n" + e.StackTrace);
                return (null, null);
            }

            // Returns the dialog's Data rather than ix, so whatever object the window holds when
            // it closes is what gets turned into a definition.
            return (dlg.Data, ok);
        }
    }


    [Transaction(TransactionMode.Manual)]
    public class AxisBetweenPlacements : AxisBetweenPlacementsEditor
    {
        private const string c_AxisBetweenPlacementsData = "BRARERIO_SIX_AXIS_BETWEEN_PLACEMENTS_DATA";

        private AxisCategory Categories
        {
            get { return Infra.AxisCategory.Main | Infra.AxisCategory.Constrained | Infra.AxisCategory.BetweenPlacements; }
        }

        protected override string getReplayStorageKey()
        { return c_AxisBetweenPlacementsData; }

        /// <summary>
        /// Any of the three categories may be picked; this element becomes the first host, not the
        /// axis being written.
        /// </summary>
        protected override Element getTargetElement()
        {
            Element axis = AxisModeler.selectModelAxis(m_UIDocument, Categories, null);
            if (axis == null)
                return null;

            return axis;
        }

        /// <summary>
        /// Picks a first and a second host, shows the dialog, rejects a zero-length result, and in
        /// update mode picks and checks the axis to overwrite. In create mode m_element is cleared
        /// before the geometry is built.
        /// </summary>
        protected override Result preprocess(
            ref string message)
        {
            if (m_element == null)
                return Result.Failed;

            //--------------------------------------------------------------------------------

            var hostAxis = AxisModeler.readAxisData(m_element);
            if (hostAxis == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA"); return Result.Failed;
            }

            AxisModeler.setLocation(hostAxis, m_element, null);

            var hostSupData = AxisModeler.readSupplementaryAxisData(m_element);

            //--------------------------------------------------------------------------------

            Element secondaryHostAxisElement = AxisModeler.selectModelAxis(m_UIDocument, Categories, new HashSet<int>() { m_element.Id.IntegerValue });
            // Cancelling the second pick reuses the first host, so both ends then lie on the same
            // axis.
            if (secondaryHostAxisElement == null)
                secondaryHostAxisElement = m_element;

            var secondaryHostAxis = AxisModeler.readAxisData(secondaryHostAxisElement);
            if (secondaryHostAxis == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA"); return Result.Failed;
            }

            var secoundaryHostDef = AxisModeler.readAssociatedAxisData(secondaryHostAxisElement);
            // Both host definitions are kept for the loop check against an update target.
            var hostDef = AxisModeler.readAssociatedAxisData(m_element);

            AxisModeler.setLocation(secondaryHostAxis, secondaryHostAxisElement, null);

            var secoundaryHostSupData = AxisModeler.readSupplementaryAxisData(secondaryHostAxisElement);
            m_dependentAxes = null;

            //--------------------------------------------------------------------------------

            var (betweenData, isOk) = getAssociatedAxisCreatrorData(hostAxis, secondaryHostAxis, ref message);

            if (betweenData == null || isOk == null || isOk == false)
                return Result.Failed;

            // A single host with equal start and end stations would give a degenerate axis. For
            // example, when the second pick is cancelled, both defaults are the first placement
            // (say station 100.0), and this check fails unless the user changes one of them. On
            // two different hosts, equal stations are allowed.
            if (betweenData.HostAxis.uid == betweenData.SecondaryHostAxis.uid && Utils.Math.isEqual(betweenData.StartPlacement.station, betweenData.EndPlacement.station, GeomFunc.ShortCurveTolerance))
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_INVALID_PLACEMENTS");
                return Result.Failed;
            }

            if (betweenData.UpdateExisting)
            {
                // The axis to update may be neither host. Cancelling this pick returns Cancelled
                // rather than Failed.
                m_element = AxisModeler.selectModelAxis(m_UIDocument, Categories, new HashSet<int>() { m_element.Id.IntegerValue, secondaryHostAxisElement.Id.IntegerValue }); // select to update
                if (m_element == null)
                    return Result.Cancelled;

                m_axisData = AxisModeler.readAxisData(m_element);

                if (m_axisData == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                    return Result.Failed;
                }

                // Same loop check as for the constrained axis: neither host may already depend
                // on the axis being updated.
                if ((hostDef != null && HasAssociatedAxisCircularReferences(m_axisData.uid, hostDef.HostAxis, hostDef.SecondaryHostAxis))
                    || (secoundaryHostDef != null && HasAssociatedAxisCircularReferences(m_axisData.uid, secoundaryHostDef.HostAxis, secoundaryHostDef.SecondaryHostAxis)))
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_CIRCULAR_REFERENCES"); return Result.Failed;
                }

                AxisModeler.setLocation(m_axisData, m_element, null);

                m_supData = AxisModeler.readSupplementaryAxisData(m_element);
                m_AssociatedAxisDefinition = AxisModeler.readAssociatedAxisData(m_element);

                // The dialog's uid and id are replaced with those of the chosen axis, so the built
                // definition targets that axis instead of the new one proposed by the dialog.
                betweenData.Uid = m_axisData.uid;
                betweenData.Id = m_axisData.id.decodeAxisId();            
            }
            else
            {
                // In create mode the first host no longer stands as the command's target element.
                m_element = null;
            }

            return setAssociatedAxisData(betweenData, hostAxis, hostSupData, secondaryHostAxis, secoundaryHostSupData);
        }

        /// <summary>
        /// Same flow as the single-host overload, with the second host also passed to
        /// CreateAssociatedAxisData. In this class's preprocess only the update path assigns
        /// m_axisData before this call.
        /// </summary>
        protected Result setAssociatedAxisData(
            Dialogs.RailAxisData ix,
            BridgeApi.Axis hostAxis,
            SupplementaryAxisDefinition hostSupData,
            BridgeApi.Axis secondaryHost,
            SupplementaryAxisDefinition secondaryHostSupData)
        {
            bool isEditAxis = m_axisData != null;

            var hostData = new ExtendenAxis { Axis = hostAxis, Supplementary = hostSupData };
            var secondaryHostData = new ExtendenAxis { Axis = secondaryHost, Supplementary = secondaryHostSupData };
            var focusData = isEditAxis ? new ExtendenAxis { Axis = m_axisData, Supplementary = m_supData } : null;

            var definition = ix.ToDefinition();

            (var axis, var sup, var curve) = CreateAssociatedAxisData(definition, focusData, hostData, secondaryHostData, false);

            m_axisGeometry = curve;
            m_supData = sup;
            m_AssociatedAxisDefinition = definition;

            m_axisData = axis;
            if (isEditAxis)
            {
                m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);
                preprocessComponents();
            }

            return Result.Succeeded;
        }

        protected (Dialogs.RailAxisData ix, bool?) getAssociatedAxisCreatrorData(BridgeApi.Axis host, BridgeApi.Axis secondaryHost, ref string message)
        {
            var hostPlacements = new ObservableCollection<BridgeApi.Placement>(host.placements.OrderBy(p => p.station));
            var secondaryHostPlacements = new ObservableCollection<BridgeApi.Placement>(secondaryHost.placements.OrderBy(p => p.station));

            // Every axis in the document except the two hosts is a candidate for update; CanUpdate
            // is true only if at least one exists.
            var axisToUpdate = AxisFactory.CollectAxes(m_revitDocument).
                Where(ax => (ax.Item1.uid != host.uid && ax.Item1.uid != secondaryHost.uid));

            // Uid and Id come from a stored definition when one is present; otherwise a fresh GUID
            // and a new axis name from the document are used. The dependent-axis and best-fit-line
            // options are hidden and switched off.
            var ix = new Dialogs.RailAxisData
            {
                Uid = m_AssociatedAxisDefinition?.AxisId ?? Guid.NewGuid().ToString(),
                Id = m_AssociatedAxisDefinition?.Id ?? m_revitDocument.getNewAxisName(),
                HostAxis = host,
                SecondaryHostAxis = secondaryHost,
                HostPlacements = hostPlacements,
                SecondaryPlacements = secondaryHostPlacements,
                StartPlacement = hostPlacements.First(),
                EndPlacement = secondaryHostPlacements.First(),
                CanCreateDependentAxes = Visibility.Collapsed,
                CanFitLine = Visibility.Collapsed,
                BestFitLine = false,
                CreateDependentAxes = false,
                CanUpdate = axisToUpdate.Any(),
                UpdateExisting = false
            };

            if (m_AssociatedAxisDefinition != null)
            {
                // PlacementAtStart is searched on the first host and PlacementAtEnd on the second;
                // an id that is not found keeps the default first placement.
                if (hostPlacements.Any(pl => pl.HasEqualId(m_AssociatedAxisDefinition.PlacementAtStart)))
                    ix.StartPlacement = hostPlacements.First(pl => pl.HasEqualId(m_AssociatedAxisDefinition.PlacementAtStart));
                if (secondaryHostPlacements.Any(pl => pl.HasEqualId(m_AssociatedAxisDefinition.PlacementAtEnd)))
                    ix.EndPlacement = secondaryHostPlacements.First(pl => pl.HasEqualId(m_AssociatedAxisDefinition.PlacementAtEnd));
            }

            var dlg = new Dialogs.AxisBetweenPlacementsWindow(ix);
            WindowHandle.setRevitAsOwner(dlg);
            bool? ok = null;
            try
            {
                // Same re-show loop as for the constrained dialog: it repeats while the result is
                // null or IsClosed is false.
                while (ok == null || !dlg.IsClosed)
                    ok = dlg.ShowDialog();
            }
            catch (Exception e)
            {
                dlg.Close();
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_IN_DEFINITION") + " " + e.Message;
                Application.Instance.logError("Error defining Axis: " + e.Message + "\n" + e.StackTrace);
                return (null, null);
            }

            return (dlg.Data, ok);
        }
    }

    /// <summary>
    /// Reverts a Rail, Constrained or BetweenPlacements axis to a Main axis. The inherited run
    /// handles the rest of the change.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class UnconstrainAxis : EditAxis
    {
        /// <summary>
        /// Category reported to the inherited code as the one the axis ends up with after
        /// unconstraining.
        /// </summary>
        protected override AxisCategory GetAssociatedAxisCategory() { return Infra.AxisCategory.Main; }

        protected override ChangeType getChangeType()
        {
            // Flags this as an axis change that disconnects an association, as opposed to a plain
            // geometry edit.
            return ChangeType.Axis | ChangeType.Disconnect | ChangeType.Associated;
        }

        protected override Element getTargetElement()
        {
            // Main axes are excluded because they carry no association to remove.
            Element axis = AxisModeler.selectModelAxis(m_UIDocument, Infra.AxisCategory.Rail | Infra.AxisCategory.Constrained | Infra.AxisCategory.BetweenPlacements, null);
            if (axis == null)
                return null;
            
            return axis;
        }
        
        /// <summary>
        /// Reads the axis, places it with setActualLocation instead of setLocation, and collects
        /// its dependent axes before anything is changed. It also loads the supplementary data and
        /// association that run then edits.
        /// </summary>
        protected override Result preprocess(
            ref string message)
        {
            if (m_element == null)
                return Result.Failed;

            m_axisData = AxisModeler.readAxisData(m_element);
            if (m_axisData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }

            // activate local axis:
            AxisModeler.setActualLocation(m_axisData, m_element);

            m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);

            m_supData = AxisModeler.readSupplementaryAxisData(m_element);
            m_AssociatedAxisDefinition = AxisModeler.readAssociatedAxisData(m_element);

            return Result.Succeeded;
        }

        protected override Result run(
            ref string message)
        {
            // Both edits are made before base.run, so the inherited run sees the axis as Main and
            // without a stored association.
            if (m_supData != null)
                m_supData.Category = Infra.AxisCategory.Main;

            if (m_AssociatedAxisDefinition != null)
            {
                var iae = new InfraElementDictionaryAccess(m_element);
                // Deletes the stored association under AssociatedAxisDefinition.Sof_Key on the
                // element itself; clearing the field alone would leave it in the element's
                // dictionary.
                iae.removeFromDictionary(AssociatedAxisDefinition.Sof_Key);
                m_AssociatedAxisDefinition = null;
            }

            return base.run(ref message);
        }
    }

    public class ParametricModelGenerationOptions : BrareRio.Analysis.Import.CabdModel.ParametricModelImportOptions
    {
        public String Name { get; set; }
        public String ProfilePath { get; set; }
        public String ProfileTypeName { get; set; }
        public BrareRio.DB.SystemConverter Converter { get; set; }
        public Document ComponentDocument { get; set; }
        public Element ComponentSource { get; set; }
        public FamilySymbol ProfileFamilySource { get; set; }

        /// <summary>
        /// Strings start empty rather than null; the Revit references and the converter start unset
        /// until a caller assigns them.
        /// </summary>
        public ParametricModelGenerationOptions()
        {
            Name = string.Empty;
            ProfilePath = string.Empty;
            ProfileTypeName = string.Empty;
            Converter = null;
            ProfileFamilySource = null;
            ComponentDocument = null;
            ComponentSource = null;
        }
    }

    /// <summary>
    /// Wraps either a full axis or a dependent-axis definition so both can be listed and keyed
    /// alike. The private constructor means instances come only from the two Create overloads, and
    /// each fills exactly one of the two.
    /// </summary>
    public class ReferencedAxis
    {
        public DependentAxisDefinition DependentAxis { get; set; }
        public BridgeApi.Axis Axis { get; set; }
        public bool IsDependentAxis => DependentAxis != null;
        public bool IsAxis => Axis != null;

        public string Id
        {
            // A set Axis takes precedence and gives its uid; otherwise the key is built from the
            // dependent definition. This throws if both are null, because the definition's fields
            // are read directly.
            get
            {
                return Axis == null
                    ? MakeDependentAxisKey(DependentAxis)
                    : Axis.uid;
            }
        }

        public string DisplayName
        {
            // Unlike Id, this yields null instead of throwing when neither value is set.
            get
            {
                return Axis == null
                    ? DependentAxis?.Id
                    : Axis.id.decodeAxisId();
            }
        }

        private ReferencedAxis()
        {
        }

        public static ReferencedAxis Create(DependentAxisDefinition dependent)
        {
            return new ReferencedAxis
            {
                DependentAxis = dependent
            };
        }

        public static ReferencedAxis Create(BridgeApi.Axis ax)
        {
            return new ReferencedAxis
            {
                Axis = ax
            };
        }

        public static string MakeDependentAxisKey(DependentAxisDefinition definition)
        {
            // The definition's AxisId is the base axis and its Id is the dependent axis; for
            // example, AxisId "A1" and Id "D2" give "SOF_AXIS::A1::D2".
            return MakeDependentAxisKey(definition.AxisId, definition.Id);
        }

        /// <summary>
        /// Creates a key for the dependent axis based on the id of the base axis and dependent axis.
        /// This way, there cannot occur ambiguities on the uid level.
        /// </summary>
        public static string MakeDependentAxisKey(string axisId, string dependentId)
        {
            return $"SOF_AXIS::{axisId}::{dependentId}";
        }

        public static bool IsObsoleteDependentAxisId(string id)
        {
            // Null or empty counts as not obsolete. Prefixed keys and anything that parses as a
            // GUID are current forms, so only other strings, such as a bare "D2", return true.
            if (string.IsNullOrEmpty(id))
                return false;

            if (id.StartsWith("SOF_AXIS::") || Guid.TryParse(id, out var _))
                return false;
            
            return true;
        }
    }
}
