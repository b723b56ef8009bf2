/*
 * Lets the user pick a span of an existing girder system and regenerates the system with new
 * settings. select finds the target element, reads its span data and gathers every span that
 * shares its girder system id into m_relatedElements. preprocess reloads the stored system
 * definition from the target and refreshes it from the current axis. It passes that definition to
 * getAdaptiveFamilyData and rebuilds the GirderSystem, keeping the original id and the existing
 * span instances. Derived commands change the behaviour through getTargetElement, getSelectionId
 * and getChangeType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using BrareRio.Analysis;
using static BrareRio.Analysis.Import.CabdModel;
using BrareRio.DBUtils;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra.Dialogs;

namespace BrareRio.Revit.Infra
{
	[TransactionAttribute(TransactionMode.Manual)]
	public class EditGirderSystem : GirderSystemCreator
	{
		private const string s_GriderSystemEditorData = "BRARERIO_GIRDERSYSTEM_EDITOR_DATA";
		protected override string getReplayStorageKey() => s_GriderSystemEditorData;

		protected override ChangeType getChangeType() => ChangeType.Modify | ChangeType.GirderSystem | ChangeType.Component;
		protected virtual string getSelectionId() => "GirderSystem_SiX";

		/// <summary>
		/// Accepts only DirectShape elements whose ApplicationId equals StructuralHelper.s_AppID
		/// and whose ApplicationDataId is one of the given ids. An empty id list falls back to
		/// "GirderSystem_SiX". AllowReference accepts every reference.
		/// </summary>
		internal class SpanSelectionFilter : Autodesk.Revit.UI.Selection.ISelectionFilter
		{
			private HashSet<string> m_ids;

			public SpanSelectionFilter(params string[] ids)
			{
				m_ids = new HashSet<string>();
				if (!ids.Any())
					m_ids.Add("GirderSystem_SiX");

				ids.ForEach(id => m_ids.Add(id));
			}

			public bool AllowElement(Element elem)
			{
				if (elem == null)
					return false;
				if (elem is DirectShape ds)
				{
					return ds.ApplicationId == StructuralHelper.s_AppID && m_ids.Contains(ds.ApplicationDataId);
				}
				return false;
			}

			public bool AllowReference(Reference r, XYZ p) => true;
		}

		protected override Autodesk.Revit.UI.Result select(ref string message)
		{
			m_element = getTargetElement();
			if (m_element == null)
			{
				return Autodesk.Revit.UI.Result.Failed;
			}

			// The picked element must carry span data, because its GirderSystemId is the key used
			// to collect the sibling spans.
			SpanDefinition span = GirderSystem.ReadSpanData(m_element);
			if (span == null)
			{
				message += InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_ERROR_NO_DATA_SPAN");
				return Autodesk.Revit.UI.Result.Failed;
			}

			m_relatedElements = GirderSystem.GetRelatedSpans(span.GirderSystemId, m_revitDocument);
			// If no related spans are found, the command fails without a message.
			if (!m_relatedElements.Any())
			{
				return Autodesk.Revit.UI.Result.Failed;
			}
			return Autodesk.Revit.UI.Result.Succeeded;
		}

		protected override Autodesk.Revit.UI.Result preprocess(ref string message)
		{
			if (m_element == null)
				return Autodesk.Revit.UI.Result.Failed;

			GirderSystemDefinition data = GirderSystem.ReadGirderSytemData(m_element);
			if (data == null)
			{
				message += InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_ERROR_NO_DATA");
				return Autodesk.Revit.UI.Result.Failed;
			}

			m_axisData = data.Segment.Axis;
			// The axis refresh is skipped when the stored axis uid is AxisModeler.InvalidId.
			// Otherwise the locations, the spans and the segment are all updated from the checked
			// axis data.
			if (m_axisData.uid != AxisModeler.InvalidId)
			{
				m_axisData = checkCurrentAxisData(m_axisData);
				data.Locations.UpdateFromAxis(m_axisData);
				data.Spans?.ForEach(sp => sp.UpdateFromAxis(m_axisData));
				
				data.Segment.UpdateFromAxis(m_axisData);
			}

			m_isDependentAxis = data.DependentAxis != null;
			if (m_isDependentAxis)
			{
				// The dependent axis is first relinked to the refreshed base axis and only then
				// checked itself, so that its data refers to the current base.
				data.DependentAxis.Axis = m_axisData;

				data.DependentAxis = checkCurrentAxisData(data.DependentAxis);
				m_dependentAxis = data.DependentAxis;
			}

			List<Family> familyCandidates = getGirderReferenceFamilies(m_revitDocument, true);
			if (!familyCandidates.Any())
			{
				message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
				return Autodesk.Revit.UI.Result.Failed;
			}
			m_relatedAxisIds = searchRelatedAxis();

			GirderSystemCreatorData creatorData = getAdaptiveFamilyData(familyCandidates, data);
			if (creatorData == null || creatorData.SelectedFamily == null)
				return Autodesk.Revit.UI.Result.Cancelled;
			m_componentData = creatorData.RawData();
			// The stored id overrides the id that comes from the family data. The rebuilt system
			// and its spans therefore keep the id that GetRelatedSpans used to find them.
			m_componentData.Id = data.Id;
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
				ProfileFamilySource = creatorData.SelectedFamily,
				ProfileTypeName = creatorData.SelectedFamily.Name,
				ComponentDocument = m_revitDocument,
				ComponentSource = m_component,
				Converter = SystemConverter,
				Name = m_componentData.Id
			};

			var fieldResult = defineAxisParameterFields();
			m_parameterFields = fieldResult.Item1;
			m_extension = fieldResult.Item2;

			List<SpanDefinition> spans;
			if (creatorData.GirderReferences.ContainsKey(m_componentData.Id))
				creatorData.GirderReferences[m_componentData.Id].System = SystemDefinition;

			// spans starts with the spans of SystemDefinition. An existing span is appended only
			// if its type is a defined SpanType and its start and end placements match a new span,
			// and it then takes that span's layout, placements and stations. Existing spans
			// without a match are left out. For example, with new spans A–B and B–C and existing
			// spans A–B and C–D, only the existing A–B is appended, giving three entries.
			spans = new List<SpanDefinition>(SystemDefinition.Spans);
			foreach (RelatedSpanItem newItem in m_relatedElements)
			{
				if (Enum.IsDefined(typeof(SpanType), newItem.Definition.Type))
				{
					var ads = SystemDefinition.Spans.FirstOrDefault(sp =>
						sp.PlacementIdAtStart.HasEqualId(newItem.Definition.PlacementIdAtStart) &&
						sp.PlacementIdAtEnd.HasEqualId(newItem.Definition.PlacementIdAtEnd));
					if (ads != null)
					{
						newItem.Definition.Layout = ads.Layout;
						newItem.Definition.PlacementIdAtStart = ads.PlacementIdAtStart;
						newItem.Definition.PlacementIdAtEnd = ads.PlacementIdAtEnd;
						newItem.Definition.StationAtStart = ads.StationAtStart;
						newItem.Definition.StationAtEnd = ads.StationAtEnd;
						spans.Add(newItem.Definition);
					}
				}
			}

			
			m_girderSystem = new GirderSystem(SystemDefinition, creatorData.GirderReferences, m_relatedAxisIds, m_revitDocument)
			{				
				Fields = m_parameterFields,
				Spans = spans
			};
			if (m_relatedElements.Any())
			{
				m_girderSystem.SetExistingInstances(m_relatedElements);
			}
			if (m_girderSystem.PreprocessData() == false)
				return Autodesk.Revit.UI.Result.Failed;

			return Autodesk.Revit.UI.Result.Succeeded;
		}


		protected override Autodesk.Revit.DB.Element getTargetElement()
		{
			Element elem = SelectSpanItem(m_UIDocument, getSelectionId());
			if (elem == null)
				return null;
			return elem;
		}

		/// <summary>
		/// Prompts for one element limited by SpanSelectionFilter. Any exception from PickObject,
		/// including the one thrown when the user cancels, yields null.
		/// </summary>
		public static Element SelectSpanItem(Autodesk.Revit.UI.UIDocument uiDoc, string spanType = "GirderSystem_SiX")
		{
			SpanSelectionFilter spanFilter = new SpanSelectionFilter(spanType);
			Reference spanRef;
			try
			{
				spanRef = uiDoc.Selection.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, spanFilter,
					InfraResources.Instance.Provider.GetString("SIX_GIRDER_SYSTEM_SPAN_SELECT"));
			}
			catch (Exception)
			{
				spanRef = null;
				return null;
			}
			Element selected = DBUtils.DocumentHelper.getElement(uiDoc.Document, spanRef);

			return selected;
		}

	}
}
