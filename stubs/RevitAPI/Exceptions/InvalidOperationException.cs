// Stand-in for the Revit API: the exception thrown when an operation is not valid for an object's state.
namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
}
