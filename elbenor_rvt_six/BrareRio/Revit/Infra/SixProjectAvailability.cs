/*
 * Reports a command as available only when the active UI document is a project rather than a
 * family document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Enables a button in project documents only.
    /// </summary>
    public class SixProjectAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            var document = applicationData.ActiveUIDocument?.Document;
            // With no active UI document, the null-conditional gives null, so the command stays
            // disabled.
            return document != null && !document.IsFamilyDocument;
        }
    }
}
