/*
 * Moves an existing component onto another axis. select first asks for the component and
 * deserializes its definition. It then asks for a main, dependent, rail or constrained axis; a
 * dependent axis is resolved to its base axis, whose data and location are read. preprocess passes
 * the stored definition, the new axis, the instance and the dependent axes found among related
 * axes to EditAxis.preprocessComponent, then builds update options from its result. preprocess
 * fails unless select has already set both the component data and the axis.
 */
namespace BrareRio.Revit.Infra
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using brarerio.model.bridge;
    using System;
    using System.Linq;

    [Transaction(TransactionMode.Manual)]
    public class RehostComponent : EditComponent
    {
        protected override ChangeType getChangeType() => ChangeType.Component | ChangeType.Rehost;

        
        /// <summary>
        /// Replaces the selection step with two picks, first the component and then the axis.
        /// m_component holds the component and m_element holds the axis.
        /// </summary>
        protected override Result select(ref string message)
        {
            // Acces to the Member instance and Geometric Curve Axis.
            m_component = getTargetElement();
            if (m_component == null) { return Result.Failed; }

            // Read GeoCurve Axis from element
            ComponentDefinition cData = deserialize(m_component);
            if (cData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_DATA");
                return Result.Failed;
            }

            // Get Axis
            m_element = AxisModeler.selectModelAxis(m_UIDocument, 
                Infra.AxisCategory.Main | Infra.AxisCategory.Dependent | Infra.AxisCategory.Rail | Infra.AxisCategory.Constrained);
            if (m_element == null) { return Result.Failed; }
            
            // Read GeoCurve Axis from element
            m_isDependentAxis = AxisModeler.isDependentAxis(m_element);
            if (m_isDependentAxis)
            {
                m_dependentAxis = AxisModeler.readDependentAxisData(m_element);
                if (m_dependentAxis == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA_DEPENDENT_AXIS");
                    return Result.Failed;
                }

                // From here m_element is the base axis, not the dependent axis that was picked.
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

                // Read the element location. Parent elements are considered if the element is hosted.
                AxisModeler.setLocation(m_axisData, m_element);
                m_dependentAxis.Axis = m_axisData;
            }
            else
            {
                Axis axisData = AxisModeler.readAxisData(m_element);
                if (axisData == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                    return Result.Failed;
                }

                AxisModeler.setLocation(axisData, m_element);
                m_axisData = axisData;
                // Clearing this means a component that was on a dependent axis loses that link
                // when it is rehosted onto a non-dependent axis.
                m_dependentAxis = null;
            }

            // Update old Data.
            m_componentData = cData;
            // DependentAxis is overwritten in both branches, with either the new dependent
            // definition or null.
            m_componentData.DependentAxis = m_dependentAxis;

            if (m_componentData == null)
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        protected override Result preprocess(ref string message)
        {
            if ((m_componentData == null) || (m_axisData == null)) { return Result.Failed; }

            // Show built-in axes.
            m_relatedAxisIds = searchRelatedAxis();
            // Only entries flagged as dependent are passed on, and they are passed as their
            // DependentAxis definitions.
            var depAxis = m_relatedAxisIds.Where(ra => ra.IsDependentAxis).Select(ra => ra.DependentAxis).ToList();

            RelatedComponent cfg = EditAxis.preprocessComponent(
                m_componentData, 
                m_axisData, 
                m_component as FamilyInstance, 
                m_app, 
                true, 
                null,
                depAxis,
                null);

            // A null result gives the preprocess error message and stops the rehost.
            if (cfg == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_PREPROCESS");
                return Result.Failed;
            }

            m_componentData = cfg.Definition;
            m_parameterFields = cfg.ParameterFields;
            m_extension = cfg.Extension;
            // Profile values come from the preprocessing result. ProfileTypeName uses ?. so a null
            // Profile gives a null name instead of an exception. The name comes from
            // cfg.Definition.Id.
            m_op = new ParametricModelGenerationOptions
            {
                CombineElements = true,
                CrossSectionMode = BrareRio.Analysis.Import.CabdModel.ParametricCrossSectionMode.ReferencePoints,
                Material = BrareRio.DBUtils.DocumentHelper.getElement<Material>(m_revitDocument, new ElementId(m_componentData.MaterialId)),
                UpdateElements = true,
                ProfilePath = cfg.LoadableFamily,    
                ProfileTypeName = cfg.Profile?.Name,      
                ProfileFamilySource = cfg.Profile,     
                ComponentDocument = m_revitDocument,    
                ComponentSource = m_component,
                Converter = SystemConverter, 
                Name = cfg.Definition.Id
            };

            return Result.Succeeded;
        }

        protected override void finalize()
        {
            // A no-op that does not call the base finalize.
            return;
        }
    }
}
