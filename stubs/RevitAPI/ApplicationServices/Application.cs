// Stand-in for the Revit API: the host application's database side.
namespace Autodesk.Revit.ApplicationServices
{
    public class Application : ControlledApplication
    {
    }
}
