/*
 * Holds the settings for creating a beams system and turns them into a BeamsSystemDefinition. It
 * combines the ComponentCreatorData base settings with span, girder-reference and offset data. The
 * constructor gives the span preview the same GirderReferences and Offsets instances, so later
 * changes reach the preview without reassigning them. RawData then drops every span that has no
 * beam marked for creation.
 */
using brarerio.model.bridge;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Infra.Dialogs
{
   #region DATA

   /**
   * Derived ComponentCreationData for beams system creator (no own controls)
   */
   public class BeamsSystemCreatorData : ComponentCreatorData
   {
      public static readonly string Sof_Key = "BRARERIO_BEAMS_SYSTEM_CREATOR_DATA";
      public IxBeamsSpansData SpansData { get; set; } = new IxBeamsSpansData();
      public Dictionary<string, GirderSystemReferences> GirderReferences { get; set; } = new Dictionary<string, GirderSystemReferences>();
      public LinearOffsetsData Offsets { get; set; } = new LinearOffsetsData();
      internal BeamsSystemCreatorData( Autodesk.Revit.DB.Document doc = null) : base( doc)
      {
         // The preview shares this dictionary instance, which is why load refills it rather than
         // replacing it.
         SpansData.ModelPreview.GirderReferences = GirderReferences;
         SpansData.ModelPreview.Offsets = Offsets;
         // The lambda reads Deformation each time it is called, so the preview sees later changes
         // to the mode.
         SpansData.ModelPreview.GetDeformationMode = () => { return Deformation; };
      }

      public BeamsSystemDefinition RawData()
      {
         var parameter = new List<SectionParameter>();
         // Builds one SectionParameter per content item, in content order.
         foreach ( var item in ComponentData.Content)
            parameter.Add( item.RawData());

         // SelectedFamily must be set before this call, because its name, family name and id are
         // read directly.
         var def = new BeamsSystemDefinition()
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
            Offsets = Offsets,
            Spans = SpansData.RawSpans(),
            Beams = SpansData.RawBeams()
         };

         //- fix setup
         var keys = def.Beams.Keys.ToList();
         // The keys are copied to a list first because entries are removed from def.Beams inside
         // the loop.
         foreach (var key in keys)
         {
            if (def.Beams.TryGetValue(key, out List<BeamInSpanDefinition> value))
            {
               // A span is pruned only when none of its beams has Create set. For example, with
               // spans A and B where all of B's beams have Create false, only A and A's beams
               // remain.
               if(! value.Any( bm => bm.Create))
               {
                  //- remove span and beams
                  var spanIndex = def.Spans.FindIndex(sp => sp.Id == key);
                  // If no span carries this Id, the beams entry is kept as it is.
                  if ( 0 <= spanIndex)
                  {
                     def.Spans.RemoveAt(spanIndex);
                     def.Beams.Remove(key);
                  }
               }
            }
         }

         return def;
      }

      public void load(Dictionary<string, GirderSystemReferences> girders)
      {
         // Clear and copy keep the shared instance. Any references not present in girders are
         // dropped.
         GirderReferences.Clear();
         foreach (var item in girders)
            GirderReferences[item.Key] = item.Value;
      }
   };
   #endregion
}
