/*
 * Two Revit commands place structural framing cross beams along a rail model axis. The creator
 * picks the axis, reads its axis data, and checks that structural framing families exist and that
 * at least two dependent axes are linked. It then asks for settings in a modal window and lets
 * CrossBeamSystemEngine process the axis. run builds the beam geometry, creates the framing
 * instances and writes their ids back onto the axis element. The editor follows the same flow, but
 * first reads the stored definition and the existing beams, so the window opens with the saved
 * settings and the engine receives the current instances.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Microsoft.CodeAnalysis.CSharp.Scripting;

using brarerio.model.bridge;

using BrareRio.Analysis;
using BrareRio.DBUtils;
using static BrareRio.ExternalCommandBase;
using BrareRio.Revit.Infra.Dialogs;

using static Autodesk.Revit.DB.DirectShape;
using static BrareRio.Revit.Infra.AxisModeler;



namespace BrareRio.Revit.Infra
{
	[Transaction(TransactionMode.Manual)]
	[ExternalCommandBase.HelpResource("https://docs.vendor.example/documentation/2020/en/bridge_modeler/cmdref/create/component.html", "en", overridePath: true
		, type: HelpResourceAttribute.HelpResourceType.Verried)]
	[HelpResource("https://docs.vendor.example/documentation/2020/de/bridge_modeler/cmdref/create/component.html", "de", overridePath: false
		, type: HelpResourceAttribute.HelpResourceType.Verried)]
	public class CrossBeamCreator : InfraExtraCommand
	{
		// Save field to DirectShape Data Storage
		private const string c_CrossBeamData = "BRARERIO_SIX_CROSSBEAM_DATA";

		/// <summary>
		/// Only families of this category are looked up by geteFamilies and offered in the window.
		/// </summary>
		private const BuiltInCategory c_familyCategory = BuiltInCategory.OST_StructuralFraming;

		/// <summary>
		/// Axis data read from the selected element in preprocess; run fails while it is null.
		/// </summary>
		protected Axis m_axisData;
		/// <summary>
		/// Dependent axes linked to the selected axis; the first and last become the start and end
		/// axes of the definition, which is why preprocess requires at least two.
		/// </summary>
		protected List<ReferencedAxis> m_relatedAxes;
		/// <summary>
		/// Built in preprocess from the axis data and the window result, then used by run to create
		/// and store the beams.
		/// </summary>
		protected CrossBeamSystemEngine m_engine;

		protected override Result select(ref string message)
		{
			// Only a rail axis can be picked; when no element comes back the command fails before
			// preprocess.
			m_element = getTargetElement();
			if (m_element == null)
			{
				return Result.Failed;
			}

			return Result.Succeeded;
		}

		protected override Result preprocess(ref string message)
		{
			if (m_element == null)
			{
				return Result.Failed;
			}

			// The axis data must exist before setLocation and searchRelatedAxis, which both work
			// from m_axisData.
			m_axisData = AxisModeler.readAxisData(m_element);

			if (m_axisData == null)
			{
				message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
				return Result.Failed;
			}

			AxisModeler.setLocation(m_axisData, m_element);

			var families = geteFamilies(m_revitDocument);
			if (!families.Any())
			{
				message =
					InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
				return Result.Failed;
			}

			// Must be filled before getCrossBeamCreatrorData, which reads the first and last entry
			// of this list.
			m_relatedAxes = searchRelatedAxis();
			if (m_relatedAxes.Count < 2)
			{
				message =
					InfraResources.Instance.Provider.GetString("SIX_CROSSBEAM_ERROR_NO_DEPENDET_AXES");
				return Result.Failed;
			}

			var (data, isOk) = getCrossBeamCreatrorData(m_axisData, families, ref message);
			// ShowDialog yields a nullable bool, so a null or false result fails the step, as does
			// missing data.
			if (data == null || !isOk.HasValue || !isOk.Value )
			{
				return Result.Failed;
			}

			m_engine = new CrossBeamSystemEngine(m_axisData, data);
			if (!m_engine.processAxisData())
			{
				return Result.Failed;
			}

			// Called last, so an override sees an engine that has already processed the axis.
			return finalizePreprocess(ref message);
		}

		protected override Result run(ref string message)
		{
			if (m_axisData == null || m_engine == null)
			{
				return Result.Failed;
			}

			// Geometry must be defined before instances are created from it; an empty creation
			// result also counts as failure.
			if (!m_engine.DefineCrossBeamsGeometry())
			{
				message =
					InfraResources.Instance.Provider.GetString("SIX_CROSSBEAM_ERROR_NO_GEOMETRY");
				return Result.Failed;
			}

			var crossBeams = m_engine.CreateItemsAsStructuralFraming();
			if (crossBeams == null || !crossBeams.Any())
			{
				return Result.Failed;
			}
			// The new instance ids are kept in the definition as integers, and StoreData then
			// writes the definition onto the axis element, where the editor later reads them back.
			m_engine.Definition.CrossBeamsIds = crossBeams.Select(id => id.IntegerValue).ToList();

			m_engine.StoreData(m_element);

			return Result.Succeeded;
		}

		/// <summary>
		/// Hook at the end of preprocess, after m_engine has processed the axis; the base version
		/// does nothing.
		/// </summary>
		protected virtual Result finalizePreprocess(ref string message)
		{
			return Result.Succeeded;
		}

		#region Collect Input data

		public static List<Family> geteFamilies(Document rvtDoc, bool loadDefault = true)
		{
			var faimilies = rvtDoc.getFamilies(c_familyCategory);
			return faimilies;
		}
        #endregion

		protected List<ReferencedAxis> searchRelatedAxis()
		{
			// Only dependent axes are kept, and their order here decides which one becomes the
			// start axis and which the end axis.
			return AxisComponentCreator.CollectRelatedAxis(m_axisData, m_revitDocument)
				.Where(ax => ax.IsDependentAxis).ToList();
		}

		protected Element getTargetElement()
		{
			var element = AxisModeler.selectModelAxis(m_UIDocument, AxisCategory.Rail);

			if (element == null)
			{
				return null;
			}

			return element;
		}

		#region Data Input

		/// <summary>
		/// The default definition takes the first structural framing symbol; the window may change
		/// it, and its Data is returned together with the window's result.
		/// </summary>
		protected virtual (CrossBeamData, bool?) getCrossBeamCreatrorData(Axis ax, List<Family> families, ref string message)
		{
			var targetSymbols = families.getFamilySymbols(activate: false);


			CrossBeamSystemDefinition definition = new CrossBeamSystemDefinition
			{
				AxisId = m_axisData.uid,
				StartAxisId = m_relatedAxes.First().Id,
				EndAxisId = m_relatedAxes.Last().Id,
				FamilyName = targetSymbols.First().FamilyName,
				SymbolName = targetSymbols.First().Name,
				SymbolId = targetSymbols.First().Id.IntegerValue
			};

			// Detect Window
			var dlg = new CrossBeamWindow(definition, m_relatedAxes, targetSymbols);
			WindowHandle.setRevitAsOwner(dlg);

			var isOk = dlg.ShowDialog();

			var result = dlg.Data;

			return (result, isOk);
		}
        #endregion
    }

    [Transaction(TransactionMode.Manual)]
    public class CrossBeamEditor : CrossBeamCreator
    {
        /// <summary>
        /// Accepts only DirectShape elements from this application whose data id marks axis
        /// geometry and whose stored cross beam data still names at least one element that exists
        /// in the document.
        /// </summary>
        class CrossBeamAxisSelectionFilter : ISelectionFilter
        {
            private HashSet<string> m_ids;

            public CrossBeamAxisSelectionFilter()
            {
                m_ids = new HashSet<string>() { AxisFactory.GeoID };

            }

            public bool AllowElement(Element elem)
            {
                if (elem == null)
                    return false;

                if (elem is DirectShape)
                {
                    DirectShape dShape = (DirectShape)elem;
                    bool canCollect = dShape.ApplicationId == StructuralHelper.s_AppID && m_ids.Contains(dShape.ApplicationDataId);
                    if (canCollect)
                    {
                        var cbData = CrossBeamSystemEngine.ReadCrossBeamData(elem);
                        // A single existing id is enough; stale ids alongside it do not reject the
                        // axis.
                        canCollect = cbData != null && cbData.CrossBeamsIds.Any(id => elem.Document.GetElement(new ElementId(id)) != null);
                    }

                    return canCollect;
                }

                return false;
            }

            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }
        }

       

        #region Fields

        /// <summary>
        /// Existing beam elements keyed by id, each with its station data; filled in select only
        /// when stored data exists.
        /// </summary>
        protected Dictionary<ElementId, CrossBeamStation> m_items;
        protected CrossBeamSystemDefinition m_definition;
        #endregion

        protected override Result select(ref string message)
        {
            m_element = getTargetElement();
            if (m_element == null)
            {
                return Result.Failed;
            }

             
            // An axis without stored data is not an error: getCrossBeamCreatrorData then falls
            // back to a new default definition.
            m_definition = CrossBeamSystemEngine.ReadCrossBeamData(m_element);
            if (m_definition == null)
            {
                return Result.Succeeded;
            }
            // Ids of deleted elements and of elements without station data are dropped; a repeated
            // id in the stored list would make ToDictionary throw.
            m_items = m_definition.CrossBeamsIds.Select(it => m_revitDocument.getElement(new ElementId(it)))
                .Where(it => it != null)
                .Select(it => new { e = it, a = CrossBeamStation.ReadCrossBeamStation(it) })
                .Where(it => it.a != null)
                .ToDictionary(it => it.e.Id, it => it.a);

            return Result.Succeeded;
        }

        #region Data Input

        protected override (CrossBeamData, bool?) getCrossBeamCreatrorData(Axis ax, List<Family> families, ref string message)
        {
            var targetSymbols = families.getFamilySymbols(activate: false);


            // The stored definition is reused so the window opens with the saved settings; a
            // default is built only when none was read.
            if (m_definition == null)
            {
				m_definition = new CrossBeamSystemDefinition
				{
					AxisId = m_axisData.uid,
					StartAxisId = m_relatedAxes.First().Id,
					EndAxisId = m_relatedAxes.Last().Id,
					FamilyName = targetSymbols.First().FamilyName,
					SymbolName = targetSymbols.First().Name,
					SymbolId = targetSymbols.First().Id.IntegerValue
				};
			}

            // Detect Window
            var dlg = new CrossBeamWindow(m_definition, m_relatedAxes, targetSymbols);
            WindowHandle.setRevitAsOwner(dlg);

            var isOk = dlg.ShowDialog();

            var result = dlg.Data;

            return (result, isOk);
        }
        #endregion

        protected override Result finalizePreprocess(ref string message)
        {
            // Runs after processAxisData and hands the engine the beams found in select.
            m_engine.setExistingInstances(m_items);
            return Result.Succeeded;
        }
    }
}
