// Stand-in for the Revit API: the kind of value a parameter definition stands for.
namespace Autodesk.Revit.DB
{
    public enum ParameterType
    {
        Invalid,
        Text,
        Integer,
        Number,
        Length,
        Angle,
        YesNo,
        Material
    }
}
