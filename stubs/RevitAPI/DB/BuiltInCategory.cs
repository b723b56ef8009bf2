// Stand-in for the Revit API: the built-in element categories. Their values are this stand-in's
// own, negative so that a category id is never an element's id.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_CLines = -2000000,
        OST_Coupler,
        OST_DetailComponents,
        OST_Dimensions,
        OST_FilledRegion,
        OST_Floors,
        OST_GenericAnnotation,
        OST_GenericModel,
        OST_HiddenLines,
        OST_InvisibleLines,
        OST_Levels,
        OST_Lines,
        OST_LinesHiddenLines,
        OST_Mass,
        OST_Materials,
        OST_Rebar,
        OST_Site,
        OST_SpotCoordinates,
        OST_SpotElevations,
        OST_SpotSlopes,
        OST_StairsRailing,
        OST_StructuralColumns,
        OST_StructuralFoundation,
        OST_StructuralFraming,
        OST_StructuralStiffener,
        OST_StructuralTruss,
        OST_TextNotes,
        OST_Viewers
    }
}
