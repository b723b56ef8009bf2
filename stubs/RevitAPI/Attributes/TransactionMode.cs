// Stand-in for the Revit API: how a command's transactions are handled.
namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
        ReadOnly
    }
}
