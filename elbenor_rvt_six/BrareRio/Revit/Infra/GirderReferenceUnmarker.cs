/*
 * Finds each curve in the inherited element set whose line style name matches the girder-reference
 * category and passes it to setVisibilityOptions with the Generic Model projection graphics style
 * and the flag true. It uses state from the base class (m_catMngr, m_revitDocument, m_elementSet),
 * so that state must be set before run is called. If either category cannot be obtained, it adds a
 * localized message and fails.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class GirderReferenceUnmarker : GirderReferenceMarker
    {
        protected override Result run(ref string message)
        {
            if (m_catMngr == null)
            {
                return Result.Failed;
            }

            // GetOrCreateCategory may create the category; a null result means neither lookup nor
            // creation worked.
            var category = m_catMngr.GetOrCreateCategory(FamilyComponentPart.GirderReference);
            if (category == null)
            {
                message +=
                    InfraResources.Instance.Provider.GetString(
                        "SIX_GIRDER_REFERENCE_ERROR_CANNOT_CREATE_CATEGORY");
                return Result.Failed;
            }

            var lineCategory = Category.GetCategory(m_revitDocument, BuiltInCategory.OST_GenericModel);
            if (lineCategory == null)
            {
                message +=
                    InfraResources.Instance.Provider.GetString(
                        "SIX_GIRDER_REFERENCE_ERROR_CANNOT_CREATE_CATEGORY");
                return Result.Failed;
            }
            var generalLineStyle = lineCategory.GetGraphicsStyle(GraphicsStyleType.Projection);

            foreach (Element o in m_elementSet)
            {
                var modelCurve = o as CurveElement;
                // Curves whose line style name differs from the category name are left untouched.
                if (modelCurve.LineStyle.Name != category.Name)
                {
                    continue;
                }

                setVisibilityOptions(o, generalLineStyle, true);
            }

            return Result.Succeeded;
        }
    }
}
