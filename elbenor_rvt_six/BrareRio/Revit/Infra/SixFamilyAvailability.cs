using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Enables a button in the family editor only.
    /// </summary>
    public class SixFamilyAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            var document = applicationData.ActiveUIDocument?.Document;
            return document != null && document.IsFamilyDocument;
        }
    }
}
