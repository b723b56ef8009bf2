// Stand-in for the Revit API: how a view draws its elements.
namespace Autodesk.Revit.DB
{
    public enum DisplayStyle
    {
        Undefined,
        Wireframe,
        HLR,
        Shading,
        ShadingWithEdges,
        FlatColors
    }
}
