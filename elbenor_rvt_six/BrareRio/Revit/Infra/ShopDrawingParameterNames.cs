/*
 * Internal identifiers for shop drawing parameters, grouped in blocks by hundreds: axis annotation
 * from 0, elevation points at 100, detail item section at 200, vertical alignment annotation at
 * 300 and grid at 400.
 */
namespace BrareRio.Revit.Infra
{
    internal enum ShopDrawingParameterNames
    {
        //AXIS ANNOTATION
        AxisAnnotation_Station = 0,
        /// <summary>
        /// The values are explicit, so adding a member to a block does not shift existing numbers;
        /// this block runs from 0 to 12.
        /// </summary>
        AxisAnnotation_ShowStation = 1,

        AxisAnnotation_ShowA_L = 2,
        AxisAnnotation_ShowA_R = 3,

        AxisAnnotation_ShowRad0_L = 4,
        AxisAnnotation_ShowRad0_R = 5,

        AxisAnnotation_ShowRadLabel_L = 6,
        AxisAnnotation_ShowRadLabel_R = 7,

        AxisAnnotation_Station_Prefix = 8,

        AxisAnnotation_A_L = 9,
        AxisAnnotation_A_R = 10,

        AxisAnnotation_Rad_L = 11,
        AxisAnnotation_Rad_R = 12,

        //ELEVATION POINTS PARAMETERS
        ElevationPoints_Name = 100,

        // DETAIL ITEM PARAMETER
        DetailItemSection_Name = 200,
        DetailItemSection_Id = 201,
        DetailItemSection_Material = 202,


        //VERTICAL ALIGNMENT ANNOTATION PARAMETERS
        VerticalAilgnment_ExternalDistance = 300,
        /// <summary>
        /// Vertical alignment entries are consecutive, from 300 to 311.
        /// </summary>
        VerticalAilgnment_ArrowLength_L = 301,
        VerticalAilgnment_ArrowLength_R = 302,
        VerticalAilgnment_Inclination_L = 303,
        VerticalAilgnment_Inclination_R = 304,
        VerticalAilgnment_RadiusVertical = 305,
        VerticalAilgnment_StationDistance_L = 306,
        VerticalAilgnment_StationDistance_R = 307,
        VerticalAilgnment_VerticalLength = 308,
        VerticalAilgnment_VerticalIntersectionHeight= 309,
        VerticalAilgnment_VerticalStationKm = 310,
        VerticalAilgnment_VerticalStationM = 311,
        
        //GRID
        Grid_Name = 400,
        /// <summary>
        /// Grid entries run from 400 to 405, so the next free value in this block is 406.
        /// </summary>
        Grid_StationKm = 401,
        Grid_StationM = 402,
        Grid_Depth = 403,
        Grid_Height = 404,
        Grid_LabelHeight = 405,
    }
}
