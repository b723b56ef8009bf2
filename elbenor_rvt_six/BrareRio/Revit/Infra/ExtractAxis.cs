/*
 * Creates new elements from an existing component. ExtractAxis reads the component's stored axis
 * and gives it a new Guid uid. In run it creates a DirectShape axis that carries that data in its
 * dictionary or, for a component built on a dependent axis, a dependent-axis DirectShape with
 * serialized dependent data. DuplicateComponent and DuplicateRepeater reuse the edit and repeater
 * preprocessing, then assign a fresh component name to both the definition and the generation
 * options. DuplicateComponentManger chooses between the two depending on whether the target is a
 * repeater item.
 */
namespace BrareRio.Revit.Infra
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.UI;
    using BrareRio.DBUtils;
    using BrareRio.Analysis;
    using BrareRio.Revit.Geometry;
    using BrareRio.Revit.ExtensionMethods;
    using System;
    using brarerio.model.bridge;
    using brarerio.model.geometry;

    [Transaction(TransactionMode.Manual)]
    public class ExtractAxis : EditComponent
    {
        protected override ChangeType getChangeType() => ChangeType.Component;
        /// <summary>
        /// Supplementary axis data read from the component and re-pointed to the new axis uid. It
        /// is null when the component has none, and in that case no supplementary entry is written.
        /// </summary>
        private SupplementaryAxisDefinition m_supData;

        protected override Result preprocess(ref string message)
        {
            if (m_element == null) { return Result.Failed; }

            // Read GeoCurve Axis from element
            ComponentDefinition cData = deserialize(m_element);
            if (cData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_DATA");
                return Result.Failed;
            }

            m_axisData = cData.Segment.Axis;
            // Only a linked axis is refreshed from the model; an axis with InvalidId is extracted
            // exactly as it was stored.
            if (m_axisData.uid != AxisModeler.InvalidId)
            {
                m_axisData = checkCurrentAxisData(m_axisData);
                cData.Segment.UpdateFromAxis(m_axisData);
            }

            // Create new axis copy
            m_axisData.uid = Guid.NewGuid().ToString();
            m_supData = AxisModeler.readSupplementaryAxisData(m_element);
            if(m_supData != null)
            {
                m_supData.AxisUid = m_axisData.uid;
            }
            
            // Read dependent axis in case the element was defined using a dependent geometric curve and not the main geo curve
            m_isDependentAxis = cData.DependentAxis != null;
            if (m_isDependentAxis)
            {
                // Binds the dependent definition to the axis that now has the new uid before the
                // dependent definition is refreshed.
                cData.DependentAxis.Axis = m_axisData;
                cData.DependentAxis = checkCurrentAxisData(cData.DependentAxis);
                m_dependentAxis = cData.DependentAxis;
            }

            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            if (m_axisData == null)
            {
                return Result.Failed;
            }

            // Without a dependent axis the main axis curve is rebuilt and its data stored.
            // Otherwise only the dependent curve is created, and no element receives the base axis
            // JSON.
            if (!m_isDependentAxis)
            {
                // Generate new Element name.
                string elementName = GenerateAxisElementName(m_axisData);

                IGeoCurve geoCurve = InfraCurveFactory.computeCurve(m_axisData.geometry);
                if (geoCurve == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_CANNOT_CREATE_CURVE");
                    return Result.Failed;
                }

                // Main and dependent axes get different graphics styles, which keeps the two kinds
                // of extracted curve visually distinct.
                InfraExtension.setGraphicsStyle(geoCurve, GraphicsStyleMainAxis);
                
                var dsAxis = GeomFunc.createModelAsDirectShape(
                    geoCurve,
                    m_revitDocument, 
                    AxisFactory.AxisCategory, 
                    StructuralHelper.s_AppID, 
                    AxisFactory.GeoID,
                    elementName);

                // Axis JSON and any supplementary data are written only when serialization gives a
                // non-empty string. Otherwise the DirectShape remains without stored data.
                string dataAxisJson = AxisModeler.serializeToJson(m_axisData);
                if (!string.IsNullOrEmpty(dataAxisJson))
                {
                    InfraElementDictionaryAccess dict = new InfraElementDictionaryAccess(dsAxis);
                    dict.serializeToDictionary<string>("BRARERIO_SIX_AXIS_GEOMETRY_DATA", dataAxisJson);
                    if(m_supData != null)
                    {
                        dict.serializeToDictionary<SupplementaryAxisDefinition>(SupplementaryAxisDefinition.Sof_Key, m_supData);
                    }
                }

                dsAxis.Name = elementName;
            }
            else
            {
                // The dependent curve is computed from the base axis data plus the stored offsets
                // in the U and V directions.
                IGeoCurve geoCurve = InfraCurveFactory.computeDependentCurve(
                    m_axisData, 
                    m_dependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.U], 
                    m_dependentAxis.Offsets[DependentAxisDefinition.OffsetDirection.V]);

                if (geoCurve == null)
                {
                    // This failure is logged through the application rather than written to
                    // message.
                    BrareRio.Application.Instance.logError("Cannot compute Dependent Curve " + m_dependentAxis.Id);
                    return Result.Failed;
                }

                InfraExtension.setGraphicsStyle(geoCurve, GraphicsStyleDependetAxis);

                // For example, a base uid "a1" and a dependent Id "d2" give the name "a1-d2". The
                // uid here is the new Guid set in preprocess.
                var axisName = m_axisData.uid + "-" + m_dependentAxis.Id;
                var dsDepCurve = GeomFunc.createModelAsDirectShape(
                    geoCurve,
                    m_revitDocument,
                    AxisFactory.AxisCategory,
                    StructuralHelper.s_AppID,
                    AxisFactory.DependentAxisGeoID,
                    axisName);

                DependentAxisSerializableDefinition serializableData = AxisModeler.serializeDependentAxis(m_dependentAxis);
                // By this point the DirectShape has already been created; Failed is returned
                // without setting message.
                if( serializableData == null)
                {
                    return Result.Failed;
                }

                InfraElementDictionaryAccess dsDict = new InfraElementDictionaryAccess(dsDepCurve);
                dsDict.serializeToDictionary<DependentAxisSerializableDefinition>
                    ("BRARERIO_SIX_DEPENDENT_AXIS_GEOMETRY_DATA", serializableData);
            }

            return Result.Succeeded;
        }

        protected override void finalize()
        {
            // A no-op that does not call the base finalize.
            return;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class DuplicateComponent : EditComponent
    {

        private const string s_ComponentDuplicateData = "BRARERIO_SIX_COMPONENT_DUPLICATE_DATA";


        protected override string getReplayStorageKey() => s_ComponentDuplicateData;

        protected override ChangeType getChangeType() => ChangeType.Component | ChangeType.Create;
        /// <summary>
        /// Runs the full edit preparation, then renames the copy. DefineComponentName is given null
        /// rather than a configuration. m_op.Name must also be set, because the options were built
        /// with the previous Id.
        /// </summary>
        protected override Result preprocess(ref string message)
        {
            var status = base.preprocess(ref message);
            if(status != Result.Succeeded) { return status; }

            m_componentData.Id = DefineComponentName(null);
            m_op.Name = m_componentData.Id;
            return status;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class DuplicateRepeater : EditRepeater
    {

        private const string s_ComponentDuplicateData = "BRARERIO_SIX_COMPONENT_DUPLICATE_REPEATER_DATA";


        protected override string getReplayStorageKey() => s_ComponentDuplicateData;

        protected override ChangeType getChangeType() => ChangeType.Component | ChangeType.Create;
        /// <summary>
        /// Applies the same renaming as DuplicateComponent after EditRepeater's preparation.
        /// </summary>
        protected override Result preprocess(ref string message)
        {
            var status = base.preprocess(ref message);
            if (status != Result.Succeeded) { return status; }

            m_componentData.Id = DefineComponentName(null);
            m_op.Name = m_componentData.Id;
            return status;
        }
        
        /// <summary>
        /// Replaces preprocessComponents with a no-op for the repeater duplicate.
        /// </summary>
        protected override void preprocessComponents() { return; }
    }

    [Transaction(TransactionMode.Manual)]
    public class DuplicateComponentManger : EditComponentManger
    {
        /// <summary>
        /// Chooses the duplicator by whether the target is a repeater item and hands it the target
        /// through SetPreselectedElement.
        /// </summary>
        protected override IExternalCommand GenerateCommand(Element target)
        {
            AxisComponentCreator duplicator;
            if (!StructuralComponentRepeater.IsRepeaterItem(target))
            {
                duplicator = new DuplicateComponent();
            }
            else
            {
                duplicator = new DuplicateRepeater();
            }

            duplicator.SetPreselectedElement(target);
            return duplicator;
        }
    }
}
