using Autodesk.Revit.UI;

namespace BrareRio
{
    /// <summary>
    /// Each library of the add-in holds one class derived from this; the start runs it once the
    /// library is loaded.
    /// </summary>
    public abstract class AssemblyInitializerBase
    {
        public void onAssemblyLoaded(UIControlledApplication application)
        {
            subOnAssemblyLoaded(application);
        }

        protected abstract void subOnAssemblyLoaded(UIControlledApplication application);
    }
}
