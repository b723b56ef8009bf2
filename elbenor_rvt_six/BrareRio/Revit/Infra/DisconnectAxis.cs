/*
 * Gives an existing axis element a new uid and carries its related records over to that uid.
 * preprocess reads the axis data stored on the element, keeps the old uid and assigns a fresh
 * GUID. It also points the supplementary and associated-axis records at the new uid and clears any
 * host link. run writes the updated data back into the element's dictionary and renames
 * dependent-axis shapes from the old uid prefix to the new one. preprocess must run first, because
 * run relies on m_initialAxisId and m_dependentAxes being set there.
 */
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    [Transaction(TransactionMode.Manual)]
    public class DisconnectAxis : EditAxis
    {
        /// <summary>
        /// The uid the axis had before preprocess replaced it; run uses it to rebuild the old names
        /// of dependent shapes.
        /// </summary>
        private string m_initialAxisId;

        protected override Result preprocess(ref string message)
        {
            // With no target element there is nothing to disconnect, so this fails without a
            // message.
            if (m_element == null)
            {
                return Result.Failed;
            }
            m_axisData = AxisModeler.readAxisData(m_element);
            if (m_axisData == null)
            {
                message = message + InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }
            AxisModeler.setLocation(m_axisData, m_element, AllAxes);
            // Dependents are collected before the uid is replaced, while m_axisData still carries
            // the old uid.
            m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);
            m_initialAxisId = m_axisData.uid;
            // The fresh GUID becomes the axis uid; every record written in run refers to this
            // value rather than the old one.
            m_axisData.uid  = Guid.NewGuid().ToString();

            m_supData = AxisModeler.readSupplementaryAxisData(m_element);
            // Without supplementary data there is nothing more to relink, but the disconnect still
            // goes ahead.
            if (m_supData == null)
                return Result.Succeeded;
            m_supData.AxisUid = m_axisData.uid;

            if (m_supData.Category.HasFlag(Infra.AxisCategory.Associated))
            {
                m_AssociatedAxisDefinition = AxisModeler.readAssociatedAxisData(m_element);
                if (m_AssociatedAxisDefinition != null)
                {
                    // An associated axis follows the new uid and loses its host, which is set to
                    // the invalid id.
                    m_AssociatedAxisDefinition.AxisId = m_axisData.uid;
                    m_AssociatedAxisDefinition.HostAxis = AxisModeler.InvalidId;
                }
            }
            return Result.Succeeded;
        }

        protected override Result run(ref string message)
        {
            string serializedAxis = AxisModeler.serializeToJson(m_axisData);
            // If serialization yields nothing, no dictionary data or dependent shapes are touched,
            // but the element is still renamed below.
            if (!string.IsNullOrEmpty(serializedAxis))
            {
                var element_access = new InfraElementDictionaryAccess(m_element);
                element_access.serializeToDictionary(s_AxisModelData, serializedAxis);

                if (m_supData != null)
                {
                    element_access.serializeToDictionary(SupplementaryAxisDefinition.Sof_Key, m_supData);
                }

                foreach (var dep in m_dependentAxes)
                {
                    // A dependent whose axis id appears in the name of another axis geometry shape
                    // (this element excluded) is left as it is.
                    var dependedDs = AllDirectShapes.Where(ds => ds.ApplicationId == BrareRio.Analysis.StructuralHelper.s_AppID &&
                    ds.ApplicationDataId == AxisFactory.GeoID &&
                    ds.Name.Contains(dep.AxisId) && m_element.Id.IntegerValue != ds.Id.IntegerValue);
                    if (dependedDs.Any())
                        continue;


                    // Dependent shapes are named "<axis uid>-<dependent id>". For example, old uid
                    // A and dependent 7 give "A-7", which is renamed below to "<new uid>-7".
                    string dependentName = m_initialAxisId + "-" + dep.Id;
                    var dependentDS = AllDirectShapes.FirstOrDefault(ds => ds.ApplicationId == BrareRio.Analysis.StructuralHelper.s_AppID &&
                        ds.ApplicationDataId == AxisFactory.DependentAxisGeoID && ds.Name == dependentName);
                    // If no shape has the old name, there is nothing to rename for this dependent.
                    if (dependentDS == null)
                        continue;

                    dep.AxisId = m_axisData.uid;
                    dependentDS.Name = m_axisData.uid + "-" + dep.Id;
                    DependentAxisSerializableDefinition depSerializable = AxisModeler.serializeDependentAxis(dep);
                    if (depSerializable != null)
                        new InfraElementDictionaryAccess(dependentDS).serializeToDictionary(s_DependentAxisModelData, depSerializable);
                }
            }

            // The element name is regenerated after the uid change, whether or not any data was
            // written above.
            m_element.Name = GenerateAxisElementName();
            return Result.Succeeded;
        }

        protected override ChangeType getChangeType()
        {
            // Both flags are combined, so the change is marked as an axis change and as a
            // disconnect.
            return ChangeType.Axis | ChangeType.Disconnect;
        }
    }
}
