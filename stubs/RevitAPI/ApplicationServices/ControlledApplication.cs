// Stand-in for the Revit API: the host application as an add-in sees it while starting.
namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public string VersionNumber { get; set; } = "2020";
    }
}
