/*
 * Holds the editable settings for a repeated component dialog, adding a gap length and a
 * stationing sub-model to the base creator data. load copies a stored ComponentRepeaterDefinition
 * into these fields, and RawData builds a fresh definition from the current state. RawData writes
 * the offsets and the gap only when they are nonzero. When locations are selected, it narrows the
 * segment's start and end placements to the selected locations with the lowest and highest
 * station. Gap is the text form of GapValue, formatted and parsed in the document's length units.
 */
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

using brarerio.model.bridge;

using static BrareRio.Analysis.Import.Dialogs.AlignmentOptions;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Utils;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class ComponentRepeaterData : ComponentCreatorData
    {
        #region Fields:

        /// <summary>
        /// Sub-model for the chosen locations. load fills it from the source's Locations, and
        /// RawData reads it back to build the definition's Locations.
        /// </summary>
        public IxViewCreatorData StationingtData { get; set; } = new IxViewCreatorData() { ConsiderPlacements = true };

        #endregion

        #region ClassPublics:

        public double GapValue { get; protected set; }

        public string Gap
        {
            get
            {
                return UnitFormatHelper.Format(getUnits(), UnitType.UT_Length, GapValue, true, true);
            }
            set
            {
                // If the text does not parse as a length, the setter returns early with no change
                // and no notification, so GapValue keeps its last valid value.
                if (!UnitFormatHelper.TryParse(getUnits(), UnitType.UT_Length, value, out double aVal))
                {
                    return;
                }

                GapValue = aVal;
                // Only Gap is announced, so bindings see the reformatted text of the parsed value.
                OnPropertyChanged(nameof(Gap));
            }
        }

        #endregion

        #region Constructors:

        public ComponentRepeaterData(Document doc = null) : base(doc)
        {
        }

        #endregion

        #region PublicMethods:

        /// <summary>
        /// Load data in RepeaterData
        /// </summary>
        public void load(ComponentRepeaterDefinition source)
        {
            base.load(source);

            // A definition without a gap leaves GapValue as it was rather than resetting it to
            // zero.
            if (source.Gap.HasValue)
            {
                GapValue = source.Gap.Value;
            }

            StationingtData.load(source.Locations, false);
        }

        /// <summary>
        /// Get a ComponentRepeaterDefinition
        /// </summary>
        public override ComponentDefinition RawData()
        {
            List<SectionParameter> parameters = new List<SectionParameter>();
            // Each content item gives one SectionParameter, in the same order as
            // ComponentData.Content.
            foreach (var content in ComponentData.Content)
            {
                parameters.Add(content.RawData());
            }

            // SelectedFamily is dereferenced here without a check, so it must be set before
            // RawData is called.
            ComponentRepeaterDefinition repeaterData = new ComponentRepeaterDefinition
            {
                Segment = new BridgeSegment
                {
                    Axis = this.Axis,
                    Parameters = parameters,
                    start_placement = this.StartPlacement,
                    end_placement = this.EndPlacement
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
                Locations = new ComponentLocationData(StationingtData.RawData())
                {
                    Axis = Axis
                }
            };

            // Each offset is written only when Math.isGreater reports its absolute value above
            // zero; otherwise the segment field is left at its default.
            if (Math.isGreater(System.Math.Abs(OffsetAtStartValue), 0))
            {
                repeaterData.Segment.start_offset = OffsetAtStartValue;
            }
            if (Math.isGreater(System.Math.Abs(OffsetAtEndValue), 0))
            {
                repeaterData.Segment.end_offset = OffsetAtEndValue;
            }

            if (Math.isGreater(System.Math.Abs(GapValue), 0))
            {
                repeaterData.Gap = GapValue;
            }

            // The selected locations override the start and end placements set above. For example,
            // selected stations 120, 40 and 80 are ordered 40, 80, 120, so the segment starts at
            // the axis placement matching 40 and ends at the one matching 120. If no axis
            // placement matches, StartPlacement or EndPlacement is kept.
            if (repeaterData.Locations.PlacementIds.Any())
            {
                var pls = repeaterData.Locations.PlacementIds.OrderBy((pl) => { return pl.Value.Station; }).ToList();
                repeaterData.Segment.start_placement = Axis.placements.FirstOrDefault((pl) => pl.HasEqualId(pls.First().Value)) ?? StartPlacement;
                repeaterData.Segment.end_placement = Axis.placements.FirstOrDefault((pl) => pl.HasEqualId(pls.Last().Value)) ?? EndPlacement;
            }

            return repeaterData;
        }

        #endregion
    }
}
