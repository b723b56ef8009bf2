/*
 * Detaches a selected component, or every item of the repeater it belongs to, from its axis. It
 * does this by overwriting the stored axis uid with AxisModeler.InvalidId and writing the data
 * back to the element. preprocess deserializes the definition from the picked element. run then
 * branches: a single component is re-serialized into its own dictionary entry. A repeater item
 * triggers a scan of all adaptive family instances in the document for items that share the
 * repeater's Id. Unlike the base edit command, repeater items may be selected here.
 */
namespace BrareRio.Revit.Infra
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using BrareRio.DBUtils;
    using brarerio.model.bridge;
    using System.Collections.Generic;
    using System.Text;

    [Transaction(TransactionMode.Manual)]
    public class DisconnectComponent : EditComponent
    {
        protected override ChangeType getChangeType() => ChangeType.Component | ChangeType.Disconnect;
        protected override bool AllowRepeaterSelection() => true;

        protected override Result preprocess(ref string message)
        {
            if (m_element == null) { return Result.Failed; }

            ComponentDefinition cData = deserialize(m_element);
            if (cData == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_DATA");
                return Result.Failed;
            }

            m_component = m_element;
            m_componentData = cData;
            // The axis is taken from the segment stored in the component data, not from any axis
            // element in the model.
            m_axisData = cData.Segment.Axis;

            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            if (m_component == null || m_componentData == null)
            {
                return Result.Failed;
            }

            // Repeater items are handled as a group, so the single-component path below never runs
            // for them.
            if (StructuralComponentRepeater.IsRepeaterItem(m_component))
            {
                return DisconnectRepeater();
            }

            // Setting the uid to InvalidId is what disconnects the component: EditComponent and
            // ExtractAxis re-read axis data from the model only when the uid differs from
            // InvalidId.
            m_componentData.Segment.Axis.uid = AxisModeler.InvalidId;
            ComponentSerializableDefinition serComponent = serialize(m_componentData);
            if (serComponent == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_SERIALIZATION");
                return Result.Failed;
            }

            InfraElementDictionaryAccess dictAccess = new InfraElementDictionaryAccess(m_component);
            dictAccess.serializeToDictionary(s_ComponentDataKey, serComponent);

            return Result.Succeeded;
        }

        private Result DisconnectRepeater()
        {
            // The repeater definition read from the picked item supplies only the Id used to find
            // its sibling items.
            ComponentRepeaterDefinition repeater = StructuralComponentRepeater.ReadRepeatData(m_component);
            if (repeater == null)
            {
                BrareRio.Application.Instance.logError(InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_SERIALIZATION"));
                return Result.Failed;
            }

            List<FamilyInstance> allInstances = InfraExtension.getAdaptiveFamilyInstances(m_revitDocument);
            foreach (FamilyInstance instance in allInstances)
            {
                (ComponentRepeaterDefinition, ComponentDefinition) data = StructuralComponentRepeater.ReadRepeatItemData(instance);
                var repeaterCopy = data.Item1;
                var comp = data.Item2;
                // Skips instances that lack repeater data or component data, or that belong to
                // another repeater. If no instance matches, the method still returns Succeeded
                // with nothing changed.
                if (repeaterCopy == null || comp == null || repeaterCopy.Id != repeater.Id)
                {
                    continue;
                }

                // All three axis references held by an item are invalidated, so neither the
                // segment, the repeat locations nor the component stays tied to the axis.
                repeaterCopy.Segment.Axis.uid = AxisModeler.InvalidId;
                repeaterCopy.Locations.Axis.uid = AxisModeler.InvalidId;
                comp.Segment.Axis.uid = AxisModeler.InvalidId;
                StructuralComponentRepeater.SetRepeatItemData(repeaterCopy, comp, instance);
            }

            return Result.Succeeded;
        }

        protected override void finalize()
        {
            // A no-op that does not call the base finalize, so no finalize step runs after
            // disconnecting.
            return;
        }
    }
}
