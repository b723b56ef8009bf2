/*
 * Prepares a new structural component on the axis element already held in m_element. If that
 * element is a dependent axis, its dependent data is read first and m_element is then replaced by
 * the base axis it refers to; otherwise the axis data is read directly. After that the location is
 * set, the adaptive families are collected and a component configuration is requested. Generation
 * options are built and stored in inherited fields, not returned. Each failure sets or appends a
 * localized message and returns Failed. A missing configuration returns Succeeded with nothing
 * prepared.
 */
namespace BrareRio.Revit.Infra
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using BrareRio.Analysis;
    using static BrareRio.Analysis.Import.CabdModel;
    using BrareRio.DBUtils;
    using BrareRio.Revit.Geometry;
    using brarerio.model.bridge;
    using System;
    using System.Linq;
    using System.Text;
    using brarerio.model.geometry;
    
    [Transaction(TransactionMode.Manual)]
    public class CreateComponent : AxisComponentCreator
    {
        
        protected override Result preprocess(ref string message)
        {
            if (m_element == null) { return Result.Failed; }

            m_isDependentAxis = AxisModeler.isDependentAxis(m_element);
            if (m_isDependentAxis)
            {
                m_dependentAxis = AxisModeler.readDependentAxisData(m_element);
                if (m_dependentAxis == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA_DEPENDENT_AXIS");
                    return Result.Failed;
                }

                // From this point m_element is the base axis rather than the dependent axis that
                // was picked, so the location read below comes from the base axis.
                m_element = getRelatedAxis(m_dependentAxis);
                if (m_element == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_BASE_AXIS");
                    return Result.Failed;
                }

                m_axisData = AxisModeler.readAxisData(m_element);
                if (m_axisData == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                    return Result.Failed;
                }

                // Attaches the freshly read base axis to the dependent definition. The definition
                // is copied onto the component data once a configuration has been chosen.
                m_dependentAxis.Axis = m_axisData;
            }
            else
            {
                m_axisData = AxisModeler.readAxisData(m_element);
                if (m_axisData == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                    return Result.Failed;
                }
            }

            // Read the element location. Parent elements are considered if the element is hosted.
            AxisModeler.setLocation(m_axisData, m_element);

            // Read families
            var familyList = getAdaptiveFamilies(m_revitDocument, true);
            if (!familyList.Any())
            {
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
                return Result.Failed;
            }

            // Show built-in axes.
            m_relatedAxisIds = searchRelatedAxis();

            // Read Configuration
            var tplComponent = getAdaptiveFamilyData(familyList, null);
            // Passing null means the configuration starts without an existing component
            // definition; the edit command passes the stored one instead.
            var componentData = tplComponent.Item1;
            var adaptiveCompSymbol = tplComponent.Item2;
            // Succeeded is returned in two different states: fully prepared, or no configuration
            // chosen. In the second state m_componentData and m_op are not assigned by this
            // method.
            if ((componentData == null) || (adaptiveCompSymbol == null))
            {
                // Return succeeded. Probably by closing window form. 
                return Result.Succeeded;
            }

            m_componentData = componentData;
            // The Id set here is also used as the Name of the generation options built below.
            m_componentData.Id = DefineComponentName(componentData);

            if (m_isDependentAxis)
            {
                m_componentData.DependentAxis = m_dependentAxis;
            }

            // Generate the loadable profile 
            m_loadableProfile = InfraExtension.generateLoadableProfile(m_app, adaptiveCompSymbol.Family);
            // An empty or null profile path means no loadable profile could be produced from the
            // chosen family, so generation cannot continue.
            if (string.IsNullOrEmpty(m_loadableProfile))
            {
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_ACCESS_FAMILY");
                return Result.Failed;
            }

            // Uses the same option set as the edit and rehost commands, except that UpdateElements
            // is false here because no existing component element is being updated.
            m_op = new ParametricModelGenerationOptions
            {
                CombineElements = true, 
                CrossSectionMode = ParametricCrossSectionMode.ReferencePoints, 
                Material = DocumentHelper.getElement<Material>(m_revitDocument, new ElementId(m_componentData.MaterialId)), 
                UpdateElements = false, 
                ProfilePath = m_loadableProfile, 
                ProfileTypeName = adaptiveCompSymbol.Name, 
                ProfileFamilySource = adaptiveCompSymbol, 
                ComponentDocument = m_revitDocument, 
                ComponentSource = m_component,
                Converter = SystemConverter, 
                Name = m_componentData.Id
            };

            // The tuple pairs the axis parameter fields with an optional extension value.
            // EditComponent declares the same tuple as a nullable double.
            var tplField = defineAxisParameterFields();
            m_parameterFields = tplField.Item1;
            m_extension = tplField.Item2;

            return Result.Succeeded;
        }

    }
}
