// Stand-in for the Revit API: the data to trim or extend a free-form bar.
namespace Autodesk.Revit.DB.Structure
{
    public class RebarTrimExtendData
    {
        internal RebarTrimExtendData() { }
    }
}
