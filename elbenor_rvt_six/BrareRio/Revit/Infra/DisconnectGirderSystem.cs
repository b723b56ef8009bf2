/*
 * Detaches the span elements of a girder system from it, reusing the span selection of
 * EditGirderSystem. preprocess only loads the stored system definition from the chosen element.
 * run then clears the stored data from each related span, and finalize is overridden with an empty
 * body.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using DataAccess = BrareRio.DBUtils.DictionaryAccessBase;


namespace BrareRio.Revit.Infra
{
	[TransactionAttribute(TransactionMode.Manual)]
	public class DisconnectGirderSystem : EditGirderSystem
	{
		protected override ChangeType getChangeType() => ChangeType.Disconnect | ChangeType.GirderSystem | ChangeType.Component;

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
			m_componentData = data;

			return Autodesk.Revit.UI.Result.Succeeded;
		}

		protected override Autodesk.Revit.UI.Result run(ref string message)
		{
			// If select did not fill m_relatedElements, or preprocess did not load the definition,
			// the command fails without a message.
			if (m_componentData == null || m_relatedElements == null)
				return Autodesk.Revit.UI.Result.Failed;

			// For each related span, the girder-system, span and beams-system entries are removed
			// from its stored dictionary. Its ApplicationDataId is then reset to
			// AxisModeler.InvalidId.
			foreach (RelatedSpanItem element in m_relatedElements)
			{
				var infraAccess = new Revit.Infra.InfraElementDictionaryAccess(element.Element);
				((DataAccess)infraAccess).removeFromDictionary(GirderSystemSerializableDefinition.Sof_Key);
				((DataAccess)infraAccess).removeFromDictionary(SpanDefinition.Sof_Key);
				((DataAccess)infraAccess).removeFromDictionary(BeamsSystemSerializableDefinition.Sof_Key);
				element.Element.ApplicationDataId = AxisModeler.InvalidId;
			}			
			return Autodesk.Revit.UI.Result.Succeeded;
		}

		protected override void finalize() { }
	}
}
