using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Enables a button in plan views of project documents only.
    /// </summary>
    public class SixPlanViewAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            var document = applicationData.ActiveUIDocument?.Document;
            return document != null && !document.IsFamilyDocument && document.ActiveView is ViewPlan;
        }
    }
}
