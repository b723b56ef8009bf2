/*
 * Holds the editable state of a component-creation dialog and converts it to and from a
 * ComponentDefinition. That state covers offsets, the interpolation distance, option flags, the
 * placement range, the material choice, the cross-section transformation mode and a table of
 * section parameters. Length strings are formatted and parsed with the document's units, which
 * getUnits and getLengthUnit fetch once and then cache. load(ComponentDefinition) rebuilds the
 * table, placements and flags after checkConsistency fills in missing parts, and RawData assembles
 * a definition from the current state. load(List<ReferencedAxis>) only checks rows already in the
 * table, so rows loaded after it are not reconciled with the referenced axes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Autodesk.Revit.DB;
using brarerio.model.bridge;

using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Infra.Dialogs {
    public class ComponentCreatorData : FamilyInteractionData {
        public static readonly string Sof_Key = "BRARERIO_COMPONENT_CREATOR_DATA";
        /// <summary>
        /// Cached document units; getUnits fills this from the active document when it is still
        /// null.
        /// </summary>
        private Units m_units;
        /// <summary>
        /// Display unit for lengths, read once by getLengthUnit and not refreshed afterwards, even
        /// if the document's units change.
        /// </summary>
        private DisplayUnitType? m_lengthUnit;

        public bool m_ignorePlacementLocations;
        public bool m_sectionOnDiscontinuities;
        public bool m_linearInterpolation;
        public bool m_checkSelfIntersections;
        public bool m_hasMaxInterpolationDist;
        private double m_maxInterpolationDist;
        private bool m_hasVariables;
        private double m_StationStep;
        /// <summary>
        /// Scale used only by StationRange: the station span in display units is multiplied by this
        /// and rounded to one decimal.
        /// </summary>
        private const double c_TickFactor = 0.1;
        /// <summary>
        /// Index fields are read through StartPlacementIndex, EndPlacementIndex and MaterialIndex,
        /// which replace out-of-range values with 0.
        /// </summary>
        public int m_startPlacementIndex;
        public int m_endPlacementIndex;
        public int m_materialIndex;
        private bool m_orthogonalSections;
        private CrossSectionTransformationMode m_deformation;

        /// <summary>
        /// Contains the axis geometry
        /// </summary>
        public Axis Axis { get; set; }

        /// <summary>
        /// True if this component is a dependent component that is varying present dependent args
        /// </summary>
        public bool IsDependentComponent { get; set; }

        /// <summary>
        /// Axes that dependent parameters of this component may refer to
        /// </summary>
        public List<ReferencedAxis> DependentAxes { get; set; } = new List<ReferencedAxis>();

        /// <summary>
        /// Rows of the cross section parameter table
        /// </summary>
        public SimpleTableData<CrossSectionTableContent> ComponentData { get; set; }

        public string Id { get; set; }
        private ObservableCollection<Placement> m_placements = new ObservableCollection<Placement>();
        private ObservableCollection<Tuple<int, Material>> m_materials = new ObservableCollection<Tuple<int, Material>>();

        /// <summary>
        /// Without a document the units come from Application.Instance.RevitDocument. The default
        /// maximum interpolation distance is 2.5 passed through BrareRio.Utils.Units.m2ft, sections
        /// start orthogonal and the mode starts as Udeformed.
        /// </summary>
        internal ComponentCreatorData(Document doc = null) {
            m_units = (doc ?? Application.Instance.RevitDocument).GetUnits();
            m_maxInterpolationDist = BrareRio.Utils.Units.m2ft(2.5);
            // Assigning the field bypasses the Placements setter, so no change is raised and the
            // stored indices stay at 0.
            m_placements = new ObservableCollection<Placement>();
            m_orthogonalSections = true;
            m_deformation = CrossSectionTransformationMode.Udeformed;

            // The axis starts with AxisModeler.InvalidId until a definition is loaded.
            Axis = new Axis() { uid = AxisModeler.InvalidId };
            ComponentData = new SimpleTableData<CrossSectionTableContent>();
            Id = string.Empty;
            m_checkSelfIntersections = false;
            m_linearInterpolation = false;
            m_sectionOnDiscontinuities = true;
            m_ignorePlacementLocations = false;
        }

        #region Properties - presented

        /// <summary>
        /// Numeric value behind OffsetAtStart; RawData writes it only when its magnitude is greater
        /// than zero.
        /// </summary>
        public double OffsetAtStartValue { get; protected set; }

        public string OffsetAtStart {
            get => UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, OffsetAtStartValue, true, true);
            set {
                // Text that does not parse leaves the value unchanged and raises no change.
                if (UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out double result)) {
                    OffsetAtStartValue = result;
                    OnPropertyChanged(nameof(OffsetAtStart));
                }
            }
        }

        public double OffsetAtEndValue { get; protected set; }

        public string OffsetAtEnd {
            get => UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, OffsetAtEndValue, true, true);
            set {
                if (UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out double result)) {
                    OffsetAtEndValue = result;
                    OnPropertyChanged(nameof(OffsetAtEnd));
                }
            }
        }

        public bool IgnorePlacementLocations {
            get => m_ignorePlacementLocations;
            set {
                m_ignorePlacementLocations = value;
                OnPropertyChanged(nameof(IgnorePlacementLocations));
            }
        }

        public bool SectionOnDiscontinuities {
            get => m_sectionOnDiscontinuities;
            set {
                m_sectionOnDiscontinuities = value;
                OnPropertyChanged(nameof(SectionOnDiscontinuities));
            }
        }

        public bool LinearInterpolation {
            get => m_linearInterpolation;
            set {
                m_linearInterpolation = value;
                OnPropertyChanged(nameof(LinearInterpolation));
            }
        }

        public bool CheckSelfIntersections {
            get => m_checkSelfIntersections;
            set {
                m_checkSelfIntersections = value;
                OnPropertyChanged(nameof(CheckSelfIntersections));
            }
        }

        public bool HasMaxInterpolationDist {
            get => m_hasMaxInterpolationDist;
            set {
                m_hasMaxInterpolationDist = value;
                OnPropertyChanged(nameof(HasMaxInterpolationDist));
            }
        }

        /// <summary>
        /// Raw distance that RawData writes as MaxDistance, without formatting.
        /// </summary>
        public double MaxInterpolationValue => m_maxInterpolationDist;
        public string MaxInterpolationDist {
            get => UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, m_maxInterpolationDist, true, true);
            set {
                // When parsing fails the distance keeps its value. The change is raised in either
                // case.
                if (UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out double result))
                    m_maxInterpolationDist = result;
                OnPropertyChanged(nameof(MaxInterpolationDist));
            }
        }

        public bool HasVariables {
            get => m_hasVariables;
            set {
                m_hasVariables = value;
                OnPropertyChanged(nameof(HasVariables));
            }
        }

        /// <summary>
        /// Stored in the document's display length unit; StationStepInternal converts it to Revit's
        /// internal feet, so a step of 5 with metres shown gives about 16.4.
        /// </summary>
        public double StationStep {
            get => m_StationStep;
            set {
                m_StationStep = value;
                OnPropertyChanged(nameof(StationStep));
            }
        }
        public double StationStepInternal { get => UnitUtils.ConvertToInternalUnits(m_StationStep, getLengthUnit()); }
        public double StationRange {
            get {
                // StartPlacement and EndPlacement are null when there are no placements, so
                // the range is then 0.
                if (StartPlacement == null || EndPlacement == null) {
                    return 0.0;
                }
                // Math.Abs makes the span positive even when the end placement lies before the
                // start. Example: a span of 123.4 display units times 0.1 gives 12.34, which
                // rounds to 12.3.
                double range = Math.Abs(EndPlacement.station - StartPlacement.station);
                range = Math.Round(UnitUtils.ConvertFromInternalUnits(range, getLengthUnit()) * c_TickFactor, 1);
                return range;
            }
        }

        #region Placements

        /// <summary>
        /// The getter returns 0 for any stored index outside the placements, and the setter only
        /// clamps negatives. A value beyond the last placement is therefore stored but reads back
        /// as 0.
        /// </summary>
        public int StartPlacementIndex {
            get {
                if (m_startPlacementIndex >= 0 && Placements != null && m_startPlacementIndex < Placements.Count) {
                    return m_startPlacementIndex;
                }
                return 0;
            }
            set {
                m_startPlacementIndex = Math.Max(value, 0);
                OnPropertyChanged(nameof(StartPlacementIndex));
                // StartPlacement and StationRange derive from this index, so bound views are told
                // to reread them.
                OnPropertyChanged(nameof(StartPlacement));
                OnPropertyChanged(nameof(StationRange));
            }
        }

        /// <summary>
        /// Null when there are no placements; otherwise the bounds-checked index always selects an
        /// existing entry.
        /// </summary>
        public Placement StartPlacement {
            get {
                if (Placements == null || !Placements.Any()) {
                    return null;
                }
                return Placements[StartPlacementIndex];
            }
        }


        /// <summary>
        /// Same bounds rules as StartPlacementIndex: stored negatives become 0, and reads outside
        /// the collection give 0.
        /// </summary>
        public int EndPlacementIndex {
            get {
                if (m_endPlacementIndex >= 0 && Placements != null && m_endPlacementIndex < Placements.Count) {
                    return m_endPlacementIndex;
                }
                return 0;
            }
            set {
                m_endPlacementIndex = Math.Max(value, 0);
                OnPropertyChanged(nameof(EndPlacementIndex));
                OnPropertyChanged(nameof(EndPlacement));
                OnPropertyChanged(nameof(StationRange));
            }
        }

        public Placement EndPlacement {
            get {
                if (Placements == null || !Placements.Any()) {
                    return null;
                }
                return Placements[EndPlacementIndex];
            }
        }

        /// <summary>
        /// Replacing the collection selects its first and last placements. For an empty collection
        /// the end index -1 is clamped to 0. The value must not be null, because its Count is read.
        /// </summary>
        public ObservableCollection<Placement> Placements {
            get => m_placements;
            set {
                m_placements = value;
                StartPlacementIndex = 0;
                EndPlacementIndex = m_placements.Count - 1;

                OnPropertyChanged(nameof(Placements));
            }
        }
        #endregion

        /// <summary>
        /// Each entry pairs an integer key with a Revit material; load matches the key against the
        /// definition's MaterialId. Replacing the list selects its first entry.
        /// </summary>
        public ObservableCollection<Tuple<int, Material>> Materials {
            get => m_materials;
            set {
                m_materials = value;
                MaterialIndex = 0;
                OnPropertyChanged(nameof(Materials));
            }
        }

        public int MaterialIndex {
            get {
                if (m_materialIndex >= 0 && Materials != null && m_materialIndex < Materials.Count) {
                    return m_materialIndex;
                }
                return 0;
            }
            set {
                m_materialIndex = Math.Max(value, 0);
                OnPropertyChanged(nameof(MaterialIndex));
            }
        }

        /// <summary>
        /// Null when no materials are listed; RawData then writes the integer of
        /// ElementId.InvalidElementId as the material id.
        /// </summary>
        public Material SelectedMaterial {
            get {
                if (Materials == null || !Materials.Any()) {
                    return null;
                }
                return Materials[MaterialIndex].Item2;
            }
        }

        /// <summary>
        /// Both views share m_orthogonalSections, so setting one flips the other;
        /// OrthogonalSections raises the change for both.
        /// </summary>
        public bool VerticalSections {
            get => !OrthogonalSections;
            set => OrthogonalSections = !value;
        }

        public bool OrthogonalSections {
            get => m_orthogonalSections;
            set {
                m_orthogonalSections = value;
                OnPropertyChanged(nameof(OrthogonalSections));
                OnPropertyChanged(nameof(VerticalSections));
            }
        }

        /// <summary>
        /// The assigned value is not read: any assignment selects Udeformed, as the Rotation and
        /// Shear setters select their own modes. All three change notifications are raised so each
        /// of the three bound flags updates together.
        /// </summary>
        public bool Discard {
            get => m_deformation == CrossSectionTransformationMode.Udeformed;
            set {
                m_deformation = CrossSectionTransformationMode.Udeformed;
                OnPropertyChanged(nameof(Shear));
                OnPropertyChanged(nameof(Rotation));
                OnPropertyChanged(nameof(Discard));
            }
        }

        /// <summary>
        /// Read with HasFlag, so a combined mode set through Deformation can make both Rotation and
        /// Shear true, while Discard uses an exact comparison.
        /// </summary>
        public bool Rotation {
            get => m_deformation.HasFlag(CrossSectionTransformationMode.Rotation);
            set {
                m_deformation = CrossSectionTransformationMode.Rotation;
                OnPropertyChanged(nameof(Shear));
                OnPropertyChanged(nameof(Rotation));
                OnPropertyChanged(nameof(Discard));
            }
        }

        /// <summary>
        /// Raises the three derived flags but no change for Deformation itself.
        /// </summary>
        public CrossSectionTransformationMode Deformation {
            get => m_deformation;
            set {
                m_deformation = value;
                OnPropertyChanged(nameof(Shear));
                OnPropertyChanged(nameof(Rotation));
                OnPropertyChanged(nameof(Discard));
            }
        }
        public bool Shear {
            get => m_deformation.HasFlag(CrossSectionTransformationMode.Shear);
            set {
                m_deformation = CrossSectionTransformationMode.Shear;
                OnPropertyChanged(nameof(Shear));
                OnPropertyChanged(nameof(Rotation));
                OnPropertyChanged(nameof(Discard));
            }
        }

        #endregion Properties - presented

        /// <summary>
        /// Each table row converts itself through row.RawData into a SectionParameter, in table
        /// order. The start and end placements are null when there are no placements.
        /// </summary>
        public virtual ComponentDefinition RawData() {
            var parameters = new List<SectionParameter>();

            foreach (CrossSectionTableContent row in ComponentData.Content) {
                parameters.Add(row.RawData());
            }

            ComponentDefinition rc = new ComponentDefinition() {
                Segment = new BridgeSegment() {
                    Axis = Axis,
                    Parameters = parameters,
                    start_placement = StartPlacement,
                    end_placement = EndPlacement
                },
                MaxDistance = MaxInterpolationValue,
                UseMaxDistance = HasMaxInterpolationDist,
                Id = Id,
                ProfileName = SelectedFamily.FamilyName,
                SymbolId = SelectedFamily.Id.IntegerValue,
                SymbolName = SelectedFamily.Name,
                VerticalSections = VerticalSections,
                SelfIntersections = CheckSelfIntersections,
                LinearInterpolation = LinearInterpolation,
                SectionOnDiscontinuities = SectionOnDiscontinuities,
                IgnorePlacementLocations = IgnorePlacementLocations,
                CrossSectionMode = Deformation,
                MaterialId = SelectedMaterial?.Id.IntegerValue ?? ElementId.InvalidElementId.IntegerValue,
            };
            // Offsets with a magnitude not greater than zero are left unset. Because load only
            // copies offsets that have a value, reloading such a definition keeps whatever offset
            // the dialog already held.
            if (BrareRio.Utils.Math.isGreater(Math.Abs(OffsetAtStartValue), 0.0)) {
                rc.Segment.start_offset = OffsetAtStartValue;
            }
            if (BrareRio.Utils.Math.isGreater(Math.Abs(OffsetAtEndValue), 0.0)) {
                rc.Segment.end_offset = OffsetAtEndValue;
            }
            return rc;
        }

        /// <summary>
        /// Fills the dialog from a definition; the parameter table is rebuilt, not merged.
        /// </summary>
        public void load(ComponentDefinition source) {
            source = checkConsistency(source);
            Id = source.Id;
            ComponentData.Content.Clear();

            foreach (SectionParameter param in source.Segment.Parameters) {
                var row = new CrossSectionTableContent();

                // For a dependent component, dependent-variation parameters become Fixed. The type
                // is changed on the source's parameter object itself, not only on the new row.
                if (IsDependentComponent && param.type == ParameterVariation.DependentVariation) {
                    param.type = ParameterVariation.Fixed;
                }

                row.SetRaw(param);
                ComponentData.Content.Add(row);
            }

            // The existing collection is refilled in station order instead of being replaced, so
            // the stored indices are not reset.
            Placements.Clear();
            foreach (Placement placement in source.Segment.Axis.placements.OrderBy(pl => pl.station)) {
                Placements.Add(placement);
            }

            // The indices change only when a placement with the same id is found. Otherwise the
            // previous indices remain, and reads fall back to 0 if those are out of range.
            var find_start = Placements.Where(pl => pl.HasEqualId(source.Segment.start_placement));
            if(find_start.Any()) {
                StartPlacementIndex = Placements.IndexOf(find_start.First());
            }
            
            var find_end = Placements.Where(pl => pl.HasEqualId(source.Segment.end_placement));
            if (find_end.Any()) {
                EndPlacementIndex = Placements.IndexOf(find_end.First());
            }

            
            // Written to the field directly, so no change is raised for MaxInterpolationDist.
            m_maxInterpolationDist = source.MaxDistance;
            HasMaxInterpolationDist = source.UseMaxDistance;
            // When the source's first placement, in the source's own order rather than by station,
            // has a default orientation, sections are orthogonal exactly when it is TangentBased.
            // Otherwise the stored VerticalSections flag is inverted.
            OrthogonalSections = source.Segment.Axis.placements.Any() && source.Segment.Axis.placements.First().default_orientation.HasValue ? source.Segment.Axis.placements.First().default_orientation == PlacementOrientation.TangentBased : !source.VerticalSections;
            Deformation = source.CrossSectionMode;
            CheckSelfIntersections = source.SelfIntersections;
            LinearInterpolation = source.LinearInterpolation;
            SectionOnDiscontinuities = source.SectionOnDiscontinuities;
            IgnorePlacementLocations = source.IgnorePlacementLocations;
            // Offsets without a value leave the current values in place.
            if (source.Segment.start_offset.HasValue) {
                OffsetAtStartValue = source.Segment.start_offset.Value;
            }
            if (source.Segment.end_offset.HasValue) {
                OffsetAtEndValue = source.Segment.end_offset.Value;
            }
            // Selects the first material whose key equals MaterialId, or index 0 when none
            // matches. With no materials listed, the index is left unchanged.
            if(Materials.Any()) {
                var search_material = Materials.Where((it) => it.Item1 == source.MaterialId);
                var material = search_material.Any() ? Materials.IndexOf(search_material.First()) : 0;
                MaterialIndex = material;
            }
        }

        /// <summary>
        /// This variant tries to load a component definition with information on initial table of referenced axes
        /// </summary>
        /// <param name="relatedAxisIds">Supplies an inital table of referenced axes, if null or empty the table will be cleared.</param>
        public void load(List<ReferencedAxis> relatedAxisIds = null) {
            // The referenced-axis list is always replaced, so a null or empty argument leaves it
            // empty.
            DependentAxes.Clear();
            //initial list
            if (relatedAxisIds != null && relatedAxisIds.Any()) {
                DependentAxes.AddRange(relatedAxisIds);
            }
            //update the existing table with the new list and check if there were changes
            foreach (var crossSectionTableContent in ComponentData.Content) {
                // Only rows with dependent variation and an axis reference are checked; other rows
                // are skipped.
                if (crossSectionTableContent.VariationType != ParameterVariation.DependentVariation ||
                    crossSectionTableContent.AxisId == null)
                    continue;
                // When the axis is still listed, the row takes the list's current display name.
                // Otherwise the row is turned into Fixed and is not restored if that axis appears
                // in a later call.
                if (DependentAxes.Any((ReferencedAxis ra) => ra.Id == crossSectionTableContent.AxisId.Id)) {
                    crossSectionTableContent.AxisId.DisplayName = DependentAxes.First(ra => ra.Id == crossSectionTableContent.AxisId.Id).DisplayName;
                } else {
                    crossSectionTableContent.VariationType = ParameterVariation.Fixed;
                }
            }


        }

        /// <summary>
        /// Missing parts are filled in on the passed definition itself rather than on a copy. A
        /// null source yields a new definition that has only a fresh Segment.
        /// </summary>
        private ComponentDefinition checkConsistency(ComponentDefinition source) {
            if (source == null) {
                return new ComponentDefinition()
                {
                    Segment = new BridgeSegment()
                };
            }
            if (source.Segment == null) {
                source.Segment = new BridgeSegment();
            }
            if (source.Segment.Axis == null) {
                source.Segment.Axis = new Axis();
            }
            if (source.Segment.Parameters == null) {
                source.Segment.Parameters = new List<SectionParameter>();
            }
            return source;
        }

        /// <summary>
        /// Falls back to the active document when the constructor obtained no units; the result is
        /// cached for later formatting and parsing.
        /// </summary>
        protected Units getUnits() {
            if (m_units == null) {
                m_units = Application.Instance.RevitDocument.GetUnits();
            }
            return m_units;
        }

        /// <summary>
        /// Reads the display unit of the length format options on first use; StationStepInternal
        /// and StationRange convert with it.
        /// </summary>
        internal DisplayUnitType getLengthUnit() {
            if (!m_lengthUnit.HasValue) {
                m_lengthUnit = getUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
            }
            return m_lengthUnit.Value;
        }
    }
}
