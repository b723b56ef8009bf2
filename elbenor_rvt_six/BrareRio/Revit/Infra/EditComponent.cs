/*
 * Edits an existing component instance. Picks are restricted to adaptive component instances that
 * carry component data, or to generic forms while editing a family. preprocess rebuilds the
 * definition from the element's stored data and, if the definition is still linked, refreshes it
 * from the current axis. It then asks for a configuration and builds generation options with
 * UpdateElements set and the picked element as the source. Derived commands reuse this flow,
 * override AllowRepeaterSelection to admit repeater items, or replace preprocess.
 */
namespace BrareRio.Revit.Infra
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using static BrareRio.Analysis.Import.CabdModel;
    using BrareRio.DBUtils;
    using BrareRio.Revit.ExtensionMethods;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Transaction(TransactionMode.Manual)]
    public class EditComponent : AxisComponentCreator
    {

        /// <summary>
        /// Storage key returned by getReplayStorageKey. The duplicate commands return their own
        /// keys, so their stored data stays separate from this command's.
        /// </summary>
        private const string s_ComponentEditorData = "BRARERIO_SIX_COMPONENT_EDITOR_DATA";

        protected override string getReplayStorageKey() => s_ComponentEditorData;

        protected override ChangeType getChangeType() => ChangeType.Component | ChangeType.Modify;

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
            // A uid equal to InvalidId marks a disconnected component, whose stored axis is used
            // as is. Otherwise the axis is re-read from the model and the segment is updated to
            // match.
            if (m_axisData.uid != AxisModeler.InvalidId)
            {
                m_axisData = checkCurrentAxisData(m_axisData);
                cData.Segment.UpdateFromAxis(m_axisData);
            }

            // Read dependent axis in case the element was defined using a dependent geometric curve and not the main geo curve
            m_isDependentAxis = cData.DependentAxis != null;
            if (m_isDependentAxis)
            {
                // The dependent definition is bound to the refreshed base axis before its own
                // refresh, so that refresh works from the current base axis.
                cData.DependentAxis.Axis = m_axisData;
                cData.DependentAxis = checkCurrentAxisData(cData.DependentAxis);
                m_dependentAxis = cData.DependentAxis;
            }

            // Read families
            var familyList = getAdaptiveFamilies(m_revitDocument, true);
            if (!familyList.Any())
            {
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_FAMILIES");
                return Result.Failed;
            }

            // Show built-in axes as currently built.
            m_relatedAxisIds = searchRelatedAxis();

            // Read Configuration
            var tplComponent = getAdaptiveFamilyData(familyList, cData);
            var componentData = tplComponent.Item1;
            var adaptiveCompSymbol = tplComponent.Item2;
            // If either value is null, the command ends with Succeeded while m_componentData and
            // m_op are left unassigned by this method.
            if ((componentData == null) || (adaptiveCompSymbol == null))
            {
                // Return with success if no option needs to be processed.
                return Result.Succeeded;
            }

            // The definition returned by the configuration step replaces cData, and its Id becomes
            // the generation name. DuplicateComponent overwrites both the Id and the name
            // afterward.
            m_componentData = componentData;
            if (m_isDependentAxis)
            {
                m_componentData.DependentAxis = m_dependentAxis;
            }

            // Generate the loadable profile 
            m_loadableProfile = InfraExtension.generateLoadableProfile(m_app, adaptiveCompSymbol.Family);
            if (string.IsNullOrEmpty(m_loadableProfile))
            {
                message = InfraResources.Instance.Provider.GetString("SIX_COMPONENT_ERROR_NO_ACCESS_FAMILY");
                return Result.Failed;
            }

            m_op = new ParametricModelGenerationOptions
            {
                CombineElements = true,
                CrossSectionMode = ParametricCrossSectionMode.ReferencePoints,
                Material = DocumentHelper.getElement<Material>(m_revitDocument, new ElementId(m_componentData.MaterialId)),
                UpdateElements = true,
                ProfilePath = m_loadableProfile,
                ProfileTypeName = adaptiveCompSymbol.Name,
                ProfileFamilySource = adaptiveCompSymbol,
                ComponentDocument = m_revitDocument,
                ComponentSource = m_element,
                Converter = SystemConverter,
                Name = m_componentData.Id
            };
            (Dictionary<string, FieldFunction>, double?) tplField = defineAxisParameterFields();
            m_parameterFields = tplField.Item1;
            m_extension = tplField.Item2;

            return Result.Succeeded;
        }

        protected virtual bool AllowRepeaterSelection() => false;
        
        protected override Element getTargetElement()
        {
            // The base edit command passes false, which excludes repeater items.
            // DisconnectComponent overrides this to allow them.
            var element = selectModelComponent(m_UIDocument, AllowRepeaterSelection());
            if (element == null) { return null; }
            return element;
        }

        /// <summary>
        /// Lets the user pick one element through ComponentSelectionFilter. Any exception from
        /// PickObject, including the one Revit throws when the pick is cancelled, yields null
        /// instead of propagating.
        /// </summary>
        public static Element selectModelComponent(UIDocument uiDoc, bool allowRepeater = false)
        {
            Reference refModel = null;
            try
            {
                ComponentSelectionFilter selectionFilter = new ComponentSelectionFilter(allowRepeater);

                refModel = uiDoc.Selection.PickObject(ObjectType.Element, selectionFilter, InfraResources.Instance.Provider.GetString("SIX_COMPONENT_SELECT"));
            }
            catch (Exception)
            {
                refModel = null;
                return null;
            }

            Element element = DocumentHelper.getElement(uiDoc.Document, refModel);

            return element;
        }

        internal class ComponentSelectionFilter : ISelectionFilter
        {
            bool m_allowRepeater;

            public ComponentSelectionFilter(bool repeater = false)
            {
                m_allowRepeater = repeater;
            }

            public bool AllowElement(Element elem)
            {
                if (elem == null) { return false; }

                // In a family document, GenericForm elements are accepted without the
                // component-data and repeater checks.
                if (elem.Document.IsFamilyDocument && (elem is GenericForm))
                {
                    // editting mode
                    return true;
                }

                // Every condition must hold: the element is an adaptive component FamilyInstance,
                // it has stored component data, and either repeater items are allowed or the
                // element is not one. The cast cannot produce null because the is-check runs first
                // and && short-circuits.
                return elem is FamilyInstance
                    && AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(elem as FamilyInstance)
                    && HasComponentData(elem) 
                    && (m_allowRepeater || !StructuralComponentRepeater.IsRepeaterItem(elem));
            }

            /// <summary>
            /// References are not filtered; all filtering is done per element.
            /// </summary>
            public bool AllowReference(Reference r, XYZ p)
            {
                return true;
            }
        }
    }
}
