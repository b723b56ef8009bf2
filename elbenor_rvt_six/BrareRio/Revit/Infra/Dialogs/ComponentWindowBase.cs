/*
 * Abstract family window that exposes its creator data and closed state.
 */
namespace BrareRio.Revit.Infra.Dialogs
{
    public abstract class ComponentWindowBase : FamilyWindowBase
    {
        public abstract ComponentCreatorData GetData();
        public bool IsClosed { get; protected set; }
    }
}
