// Stand-in for the Revit API: the key of a posted failure.
namespace Autodesk.Revit.DB
{
    public class FailureMessageKey
    {
        internal FailureMessageKey() { }
    }
}
