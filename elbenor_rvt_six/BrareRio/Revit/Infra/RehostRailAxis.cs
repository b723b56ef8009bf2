/*
 * Rehosts a picked rail axis onto another picked axis as a two-step command. select picks the rail
 * axis, reads its axis, supplementary and associated definitions, then picks the new host with the
 * rail axis excluded. preprocess runs after select and uses the fields that select filled. It
 * checks the host for circular references and resolves the end host. It finds the start and end
 * placements again by id, rewrites the definition, rebuilds the axis data and geometry, and then
 * gathers dependent axes and components.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Rehosts a rail axis on another axis, as RehostComponent does for components: the rail axis
    /// keeps its definition, its placements are found again by id on the new host, and the axis,
    /// its rails and what stands on them follow.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class RehostRailAxis : RailAxis
    {
        /// <summary>
        /// The new host picked in select; preprocess reads it, so it must already be set when
        /// preprocess runs.
        /// </summary>
        private Element m_hostElement;

        protected override ChangeType getChangeType() => ChangeType.Axis | ChangeType.Rehost | ChangeType.Rail;

        /// <summary>
        /// The rail axis is picked first and then its new host, so both are chosen before
        /// preprocessing.
        /// </summary>
        protected override Result select(ref string message)
        {
            // Only rail axes can be picked here, and no element is excluded from the pick.
            m_element = AxisModeler.selectModelAxis(m_UIDocument, Infra.AxisCategory.Rail, null);
            if (m_element == null)
                return Result.Failed;

            m_axisData = AxisModeler.readAxisData(m_element);
            m_supData = AxisModeler.readSupplementaryAxisData(m_element);
            m_AssociatedAxisDefinition = AxisModeler.readAssociatedAxisData(m_element);
            // All three parts are needed, so a missing one fails the command with the no-data
            // message.
            if (m_axisData == null || m_supData == null || m_AssociatedAxisDefinition == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }
            AxisModeler.setLocation(m_axisData, m_element, null);

            // The exclusion set holds the rail axis's own id, so it cannot be picked as its own
            // host.
            m_hostElement = AxisModeler.selectModelAxis(m_UIDocument, Categories, new HashSet<int>() { m_element.Id.IntegerValue });
            if (m_hostElement == null)
                return Result.Failed;

            return Result.Succeeded;
        }

        protected override Result preprocess(ref string message)
        {
            var hostAxis = AxisModeler.readAxisData(m_hostElement);
            if (hostAxis == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                return Result.Failed;
            }

            var hostDef = AxisModeler.readAssociatedAxisData(m_hostElement);
            // Only a host with its own associated definition is checked. Rehosting onto an axis
            // whose host chain contains this rail axis's uid is refused.
            if (hostDef != null && HasAssociatedAxisCircularReferences(m_axisData.uid, hostDef.HostAxis, hostDef.SecondaryHostAxis))
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_CIRCULAR_REFERENCES");
                return Result.Failed;
            }

            AxisModeler.setLocation(hostAxis, m_hostElement, null);
            var host = new ExtendenAxis { Axis = hostAxis, Supplementary = AxisModeler.readSupplementaryAxisData(m_hostElement) };

            // A rail axis ending on its own host moves over with both ends; one ending on a
            // secondary host keeps that end.
            var definition = m_AssociatedAxisDefinition;
            // The end host defaults to the new host. If the rail axis ran from host A to secondary
            // B and is rehosted onto C, the start moves to C and the end stays on B. If it ran
            // from A to A, both ends move to C.
            var secondary = host;
            if (definition.SecondaryHostAxis != definition.HostAxis)
            {
                // The old secondary host is looked up among AllDirectShapes; if it can no longer
                // be found, the command fails.
                var related = AxisModeler.getRelatedAxis(definition.SecondaryHostAxis, AllDirectShapes);
                if (related == null)
                {
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                    return Result.Failed;
                }
                secondary = new ExtendenAxis { Axis = related.Item2, Supplementary = AxisModeler.readSupplementaryAxisData(related.Item1) };
            }

            // The start placement must have an equal id on the new host, and the end placement on
            // the end host. If either is missing, the command fails with the invalid-placements
            // message.
            var start = host.Axis.placements.FirstOrDefault(pl => pl.HasEqualId(definition.PlacementAtStart));
            var end = secondary.Axis.placements.FirstOrDefault(pl => pl.HasEqualId(definition.PlacementAtEnd));
            if (start == null || end == null)
            {
                message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_INVALID_PLACEMENTS");
                return Result.Failed;
            }

            // This changes m_AssociatedAxisDefinition in place, and the stations are taken from
            // the placements just found.
            definition.HostAxis = host.Axis.uid;
            definition.SecondaryHostAxis = secondary.Axis.uid;
            definition.PlacementAtStart = new PlacementId(start);
            definition.StationAtStart = start.station;
            definition.PlacementAtEnd = new PlacementId(end);
            definition.StationAtEnd = end.station;

            (m_axisData, m_supData, m_axisGeometry) = CreateAssociatedAxisData(definition, new ExtendenAxis { Axis = m_axisData, Supplementary = m_supData }, host, secondary, true);
            // Dependent axes are collected from the rebuilt axis data.
            m_dependentAxes = AxisModeler.CollectDependentAxes(m_axisData, m_revitDocument);
            preprocessComponents();

            return Result.Succeeded;
        }
    }
}
