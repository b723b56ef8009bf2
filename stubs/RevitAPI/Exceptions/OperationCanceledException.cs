// Stand-in for the Revit API: thrown when the user cancels an operation.
namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : System.Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}
