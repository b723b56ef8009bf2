// Stand-in for the Revit API: what kind of geometry a BRep builder makes.
namespace Autodesk.Revit.DB
{
    public enum BRepType
    {
        OpenShell
    }
}
