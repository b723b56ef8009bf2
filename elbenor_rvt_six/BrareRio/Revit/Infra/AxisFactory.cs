using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using brarerio.model.bridge;
using BrareRio.Analysis;
using static BrareRio.ExternalCommandBase;
using static BrareRio.Revit.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra {
    [HelpResource ("https://www.vendor-docs.example/documentation/2020/en/bridge_modeler/cmdref/create/axis.html", "en", true, HelpResourceAttribute.HelpResourceType.User)]
    [HelpResource ("https://www.vendor-docs.example/documentation/2020/de/bridge_modeler/cmdref/create/axis.html", "de", false, HelpResourceAttribute.HelpResourceType.User)]
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public abstract class AxisFactory : InfraExtraCommand {

        /// <summary>
        /// Family documents also use GenericModel in the style getters, so as long as this stays
        /// GenericModel both document kinds put axis line styles under the same parent category.
        /// </summary>
        public const BuiltInCategory AxisCategory = BuiltInCategory.OST_GenericModel;

        protected List<DirectShape> m_allDirectShapes;
        protected List<GraphicsStyle> m_allGraphicsStyles;
        protected List<Tuple<Axis, Element>> m_allAxes;

        internal const string GeoID = "Axis_InfraX";
        internal static readonly string DependentAxisGeoID = "Dependent_Axis_InfraX";

        internal const string s_GraphicsStyle_MainAxis = "BrareRio-Axis-Main";
        internal const string s_GraphicsStyle_DependentAxis = "BrareRio-Axis-Secondary";
        internal const string s_GraphicsStyle_RailAxis = "BrareRio-Axis-Associated";

        #region Helper

        /// <summary>
        /// collects all elements of type DirectShape in the document
        /// </summary>
        protected List<DirectShape> AllDirectShapes {
            get {
                // The list is collected once and then only pruned. Elements deleted since
                // collection (by this command or an undo) are dropped because they report
                // IsValidObject false. Shapes created after the first call are not added here.
                if (m_allDirectShapes == null)
                    m_allDirectShapes = collectElements<DirectShape>(m_revitDocument);
                else if (m_allDirectShapes.Any(ds => !ds.IsValidObject))
                    m_allDirectShapes = m_allDirectShapes.Where(ds => ds.IsValidObject).ToList();
                return m_allDirectShapes;
            }
        }
        /// <summary>
        /// collects and stores all axes in the Revit document
        /// </summary>
        protected List<Tuple<Axis, Element>> AllAxes {
            get {
                // Same caching rule as AllDirectShapes: entries whose element has become invalid
                // are removed, and the list is never re-collected.
                if (m_allAxes == null)
                    m_allAxes = CollectAxes(m_revitDocument);
                else if (m_allAxes.Any(ds => !ds.Item2.IsValidObject))
                    m_allAxes = m_allAxes.Where(ds => ds.Item2.IsValidObject).ToList();
                return m_allAxes;
            }
        }
        ElementId m_graphicsStyleMainAxis;
        /// <summary>
        /// the GraphicsStyle id for the main axes, will be created if it doesn't exist yet
        /// </summary>
        protected ElementId GraphicsStyleMainAxis {
            get {
                // The id is cached for the lifetime of this command instance, so the lookup or
                // creation runs at most once per successful call.
                if (m_graphicsStyleMainAxis != null) return m_graphicsStyleMainAxis;
                if (m_allGraphicsStyles == null)
                    m_allGraphicsStyles = collectElements<GraphicsStyle>(m_revitDocument);
                GraphicsStyle gs = m_allGraphicsStyles.FirstOrDefault(it => it.Name == s_GraphicsStyle_MainAxis);
                // A missing style is created by adding a subcategory, which changes the document.
                // The caller therefore needs an open transaction, since the command uses manual
                // transaction mode.
                if (gs == null) {
                    // create GraphicsStyle
                    Category categoryAxis = Category.GetCategory(m_revitDocument, m_revitDocument.IsFamilyDocument ? BuiltInCategory.OST_GenericModel : AxisCategory);
                    // A null return means no style could be provided, and callers must handle it.
                    // Nothing is cached in that case, so the next access tries again.
                    if (categoryAxis == null || !categoryAxis.CanAddSubcategory)
                        return null;
                    // add new sub-category for axes
                    Category newCategory = m_revitDocument.Settings.Categories.NewSubcategory(categoryAxis, s_GraphicsStyle_MainAxis);
                    if (newCategory == null)
                        return null;
                    // Main axes are drawn blue (RGB 0,0,255).
                    newCategory.LineColor = new Color(0, 0, 255);
                    gs = newCategory.GetGraphicsStyle(GraphicsStyleType.Projection); // GetGraphicsStyle
                }
                // The newly created style is not added to m_allGraphicsStyles. Later accesses rely
                // on the cached id instead.
                m_graphicsStyleMainAxis = gs.Id;
                return m_graphicsStyleMainAxis;
            }
        }

        ElementId m_graphicsStyleDependetAxis;
        /// <summary>
        /// the GraphicsStyle id for the dependent axes, will be created if it doesn't exist yet
        /// </summary>
        protected ElementId GraphicsStyleDependetAxis {
            get {
                // Same lookup, create and cache sequence as the main axis style. The same
                // open-transaction requirement applies when creation is needed.
                if (m_graphicsStyleDependetAxis != null) return m_graphicsStyleDependetAxis;
                if (m_allGraphicsStyles == null)
                    m_allGraphicsStyles = collectElements<GraphicsStyle>(m_revitDocument);
                GraphicsStyle gs = m_allGraphicsStyles.FirstOrDefault(it => it.Name == s_GraphicsStyle_DependentAxis);
                if (gs == null) {
                    // create GraphicsStyle
                    Category categoryAxis = Category.GetCategory(m_revitDocument, m_revitDocument.IsFamilyDocument ? BuiltInCategory.OST_GenericModel : AxisCategory);
                    if (categoryAxis == null || !categoryAxis.CanAddSubcategory)
                        return null;
                    // add new sub-category for dependent axes
                    Category newCategory = m_revitDocument.Settings.Categories.NewSubcategory(categoryAxis, s_GraphicsStyle_DependentAxis);
                    if (newCategory == null)
                        return null;
                    // Dependent axes are drawn red (RGB 255,0,0).
                    newCategory.LineColor = new Color(255, 0, 0);
                    gs = newCategory.GetGraphicsStyle(GraphicsStyleType.Projection); // GetGraphicsStyle
                }
                m_graphicsStyleDependetAxis = gs.Id;
                return m_graphicsStyleDependetAxis;
            }
        }

        ElementId m_graphicsStyleAssociatedAxis;
        /// <summary>
        /// the GraphicsStyle id for the associated axes, will be created if it doesn't exist yet
        /// </summary>
        protected ElementId GraphicsStyleAssociatedAxis {
            get {
                // Same lookup, create and cache sequence as the main axis style, keyed by the
                // associated-axis name.
                if (m_graphicsStyleAssociatedAxis != null) return m_graphicsStyleAssociatedAxis;
                if (m_allGraphicsStyles == null)
                    m_allGraphicsStyles = collectElements<GraphicsStyle>(m_revitDocument);
                GraphicsStyle gs = m_allGraphicsStyles.FirstOrDefault(it => it.Name == s_GraphicsStyle_RailAxis);
                if (gs == null) {
                    // create GraphicsStyle
                    Category categoryAxis = Category.GetCategory(m_revitDocument, m_revitDocument.IsFamilyDocument ? BuiltInCategory.OST_GenericModel : AxisCategory);
                    if (categoryAxis == null || !categoryAxis.CanAddSubcategory)
                        return null;
                    // add new sub-category for axes
                    Category newCategory = m_revitDocument.Settings.Categories.NewSubcategory(categoryAxis, s_GraphicsStyle_RailAxis);
                    if (newCategory == null)
                        return null;
                    // Associated axes are drawn green (RGB 0,255,0).
                    newCategory.LineColor = new Color(0, 255, 0);
                    gs = newCategory.GetGraphicsStyle(GraphicsStyleType.Projection); // GetGraphicsStyle
                }
                m_graphicsStyleAssociatedAxis = gs.Id;
                return m_graphicsStyleAssociatedAxis;
            }
        }
        /// <summary>
        /// checks whether an axis with this name exists in conjuction with the internal Bond data
        /// </summary>
        /// <param name="appID">application ID</param>
        /// <param name="geoID">geo type ID</param>
        /// <param name="tName">element name</param>
        /// <returns></returns>
        protected bool isUnique(String appID, String geoID, String tName) {
            // A name counts as taken only if application id, geo type id and name all match on the
            // same shape. The same name under another geo type does not collide.
            return !AllDirectShapes.Any(ds => ds.ApplicationId == appID && ds.ApplicationDataId == geoID && ds.Name == tName);
        }

        /// <summary>
        /// collects all existing axes in a Revit document
        /// </summary>
        /// <param name="rvtDoc">the document this all will take place</param>
        /// <returns></returns>
        public static List<Tuple<Axis, Element>> CollectAxes(Document rvtDoc) {
            List<Tuple<Axis, Element>> axisElems = new List<Tuple<Axis, Element>>();
            List<DirectShape> allDirectShapes = collectElements<DirectShape>(rvtDoc);
            if (!allDirectShapes.Any()) return axisElems;

            // Only shapes tagged with the structural application id and GeoID count as axes.
            // Dependent axes carry DependentAxisGeoID and are therefore excluded here.
            axisElems = allDirectShapes.Select(ds => {
                // AxisFactory.GeoID
                if (ds.ApplicationId != StructuralHelper.s_AppID || ds.ApplicationDataId != GeoID) return null;
                Axis axis = AxisModeler.readAxisData(ds);
                // Shapes whose stored axis data cannot be read are skipped instead of failing the
                // whole collection.
                if (axis == null) return null;
                AxisModeler.setActualLocation(axis, ds);
                return Tuple.Create(axis, (Element)ds);
            }).Where(it => it != null).GroupBy(it => it.Item1.uid).Select(it => it.First()).ToList();

            return axisElems;
        }
        /// <summary>
        /// check whether an dependent axis already exists for the source axis and the definition id
        /// </summary>
        /// <param name="def">definition containing guids for axis and dependent axis</param>
        /// <returns></returns>
        protected virtual Element getRelatedDependentAxis(DependentAxisDefinition def) {
            // Dependent axis shapes are found by name, built from the source axis uid and the
            // definition id, e.g. "<uid>-<defId>". Returns null when no such shape exists.
            string name = def.Axis.uid + "-" + def.Id;
            DirectShape relatedDepAxis = AllDirectShapes.FirstOrDefault(ds => ds.ApplicationId == StructuralHelper.s_AppID && ds.ApplicationDataId == DependentAxisGeoID
                                && ds.Name == name);
            return relatedDepAxis;
        }
        /// <summary>
        /// generate a unique name for an element dependening on a name prefix, axis guid and a random guid
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        protected String GenerateAxisElementName(Axis axis) {
            // The preferred name is the localized prefix followed by the axis uid.
            string name = InfraResources.Instance.Provider.GetString("SIX_AXIS_PREFIX") + axis.uid;
            if (!isUnique(StructuralHelper.s_AppID, GeoID, name))
                name += "-" + Guid.NewGuid();
            return name;
        }

        Autodesk.Revit.DB.Units m_units;
        protected Autodesk.Revit.DB.Units Units {
            get {
                // The document units are read once and reused for later accesses.
                if (m_units == null)
                    m_units = this.m_revitDocument.GetUnits();
                return m_units;
            }
        }
        #endregion

    }
}
