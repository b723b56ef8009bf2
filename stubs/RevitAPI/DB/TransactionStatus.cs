// Stand-in for the Revit API: the state of a transaction.
namespace Autodesk.Revit.DB
{
    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed,
        Error
    }
}
