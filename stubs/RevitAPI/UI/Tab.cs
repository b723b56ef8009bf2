// Stand-in for the Revit API: the host's own ribbon tabs.
namespace Autodesk.Revit.UI
{
    public enum Tab
    {
        AddIns
    }
}
