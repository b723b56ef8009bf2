/*
 * Builds a ComponentArrayDefinition from the ComponentCreatorData base settings plus the station
 * data entered for the array. The locations are derived from StationingtData and placed on the
 * same axis as the segment.
 */
using brarerio.model.bridge;
using System.Collections.Generic;

namespace BrareRio.Revit.Infra.Dialogs
{
   #region DATA
   /// <summary>
   /// DERIVED COMPONENT CREATION DATA FOR COMPONENT ARRAY WITH EDIT  NAV STRUCTURE ELEMENTS
   /// </summary>
   public class ComponentArrayCreatorData : ComponentCreatorData
   {
      public static readonly string Sof_Key = "BRARERIO_COMPONENT_ARRAY_CREATOR_DATA";
      /// <summary>
      /// Holds the stations at which array items are placed. RawData converts them into the
      /// definition's Locations.
      /// </summary>
      public IxViewCreatorData StationingtData { get; set; } = new IxViewCreatorData();

      internal ComponentArrayCreatorData( Autodesk.Revit.DB.Document doc = null) : base( doc)
      {
      }

      public ComponentArrayDefinition RawData()
      {
         var parameter = new List<SectionParameter>();
         foreach ( var item in ComponentData.Content)
            parameter.Add(item.RawData());

         // MaterialId falls back to the invalid element id when no material is selected. Locations
         // receive the same Axis as the segment, so the stations are measured along that axis.
         var def = new ComponentArrayDefinition()
         {
            Segment = new BridgeSegment
            {
               Axis = Axis,
               Parameters = parameter,
               start_placement = StartPlacement,
               end_placement = EndPlacement
            },
            MaxDistance = MaxInterpolationValue,
            UseMaxDistance = HasMaxInterpolationDist,
            Id = Id,
            ProfileName = SelectedFamily.FamilyName,
            SymbolName = SelectedFamily.Name,
            SymbolId = SelectedFamily.Id.IntegerValue,
            VerticalSections = VerticalSections,
            SelfIntersections = CheckSelfIntersections,
            LinearInterpolation = LinearInterpolation,
            SectionOnDiscontinuities = SectionOnDiscontinuities,
            IgnorePlacementLocations = IgnorePlacementLocations,
            CrossSectionMode = Deformation,
            MaterialId = SelectedMaterial?.Id.IntegerValue ?? Autodesk.Revit.DB.ElementId.InvalidElementId.IntegerValue,
            Locations = new ComponentLocationData( StationingtData.RawData()){ Axis = Axis }
         };
         return def;
      }
   };
   #endregion DATA
}
