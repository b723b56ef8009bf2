using Autodesk.Revit.Attributes;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The same import as CadbImportCmd, without the task reporter window: the tasks report to the
    /// log alone.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CabdImportNoTaskReportCmd : CadbImportCmd
    {
        protected override bool ShowTaskReport => false;
    }
}
