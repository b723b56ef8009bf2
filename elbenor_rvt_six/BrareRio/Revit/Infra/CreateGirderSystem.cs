/*
 * Prepares the data for building a new girder system along a chosen axis element. preprocess first
 * resolves the axis, following a dependent axis back to its base axis. It then checks that girder
 * reference families exist, requests family data and builds the generation options and parameter
 * fields. Finally it creates a GirderSystem object, and the result of its PreprocessData decides
 * success. Each data failure adds a localized message and returns Failed, while a null family
 * choice returns Cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using static BrareRio.Analysis.Import.CabdModel;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
	[TransactionAttribute(TransactionMode.Manual)]
	public class CreateGirderSystem : GirderSystemCreator
	{
		protected override Autodesk.Revit.UI.Result preprocess(ref string message)
		{
			if (m_element == null)
				return Autodesk.Revit.UI.Result.Failed;

			m_isDependentAxis = AxisModeler.isDependentAxis(m_element);
			if (m_isDependentAxis)
			{
				m_dependentAxis = AxisModeler.readDependentAxisData(m_element, null);
				if (m_dependentAxis == null)
				{
					message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA_DEPENDENT_AXIS");
					return Autodesk.Revit.UI.Result.Failed;
				}

				// For a dependent axis, m_element is replaced by its base axis. The axis data read
				// next and the location set below therefore come from the base axis, and the
				// dependent data is linked to that base axis through its Axis property.
				m_element = getRelatedAxis(m_dependentAxis);
				if (m_element == null)
				{
					message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_BASE_AXIS");
					return Autodesk.Revit.UI.Result.Failed;
				}

				m_axisData = AxisModeler.readAxisData(m_element);
				if (m_axisData == null)
				{
					message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
					return Autodesk.Revit.UI.Result.Failed;
				}

				m_dependentAxis.Axis = m_axisData;
			}
			else
			{
				m_axisData = AxisModeler.readAxisData(m_element);
				if (m_axisData == null)
				{
					message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
					return Autodesk.Revit.UI.Result.Failed;
				}
			}

			AxisModeler.setLocation(m_axisData, m_element, null);

			List<Family> familyCandidates = GirderSystemCreator.getGirderReferenceFamilies(m_revitDocument, true);
			if (!familyCandidates.Any())
			{
				// This message replaces any earlier text in message instead of being appended to
				// it.
				message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
				return Autodesk.Revit.UI.Result.Failed;
			}

			m_relatedAxisIds = searchRelatedAxis();

			GirderSystemCreatorData data = getAdaptiveFamilyData(familyCandidates, null);
			if (data == null || data.SelectedFamily == null)
				return Autodesk.Revit.UI.Result.Cancelled;
			m_componentData = data.RawData();
			// Every span of SystemDefinition is stamped with the new component id. GetRelatedSpans
			// in EditGirderSystem later collects spans by this id.
			SystemDefinition.Spans.ForEach(sp => sp.GirderSystemId = m_componentData.Id);
			
			if (m_isDependentAxis)
			{
				m_componentData.DependentAxis = m_dependentAxis;
			}

			m_op = new ParametricModelGenerationOptions()
			{
				CombineElements = true,
				CrossSectionMode = ParametricCrossSectionMode.ReferencePoints,
				Material = DBUtils.DocumentHelper.getElement<Material>(m_revitDocument, new ElementId(m_componentData.MaterialId)),
				UpdateElements = false,
				ProfilePath = m_loadableProfile,
				ProfileTypeName = data.SelectedFamily.Name,
				ProfileFamilySource = data.SelectedFamily,
				ComponentDocument = m_revitDocument,
				ComponentSource = m_component,
				Converter = SystemConverter,
				Name = m_componentData.Id
			};

			var fieldResult = defineAxisParameterFields();
			m_parameterFields = fieldResult.Item1;
			m_extension = fieldResult.Item2;

			// The girder reference is linked to SystemDefinition only when the family data holds a
			// reference under this system's id.
			if (data.GirderReferences.ContainsKey(m_componentData.Id))
				data.GirderReferences[m_componentData.Id].System = SystemDefinition;

			m_girderSystem = new GirderSystem(SystemDefinition, data.GirderReferences, m_relatedAxisIds, m_revitDocument)
			{
				Fields = m_parameterFields
			};
			if (m_girderSystem.PreprocessData() == false)
				return Autodesk.Revit.UI.Result.Failed;

			return Autodesk.Revit.UI.Result.Succeeded;
		}
	}
}
