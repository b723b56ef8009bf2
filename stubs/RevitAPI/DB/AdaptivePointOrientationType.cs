// Stand-in for the Revit API: how an adaptive placement point turns an instance.
namespace Autodesk.Revit.DB
{
    public enum AdaptivePointOrientationType
    {
        ToHost,
        ToHostAndLoopSystem,
        ToGlobalXYZ,
        UsingWorkPlane
    }
}
