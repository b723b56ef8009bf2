/*
 * Provides Revit commands that edit, disconnect or rehost substructure adaptive component
 * instances that carry a serialized definition tied to a model axis. EditSubstructureCmd.select
 * lets the user pick elements and reads their definitions into m_items, keyed by element id. It
 * requires all of them to share one valid axis that can be found, binds that axis's data and
 * refreshes each definition's placement id. getAdaptiveFamilyData then gathers the family and
 * placement choices from a dialog or from stored replay data, and finalizePreprocess copies the
 * shared choices onto every item before handing them to m_structure. The subclasses reuse m_items:
 * one takes a single preselected element, one clears the axis link and writes the definitions
 * back, and one moves instances onto a newly picked axis.
 */
namespace BrareRio.Revit.Infra
{
    using System.Collections.Generic;
    using System.Linq;
    using BrareRio.DBUtils;
    using static BrareRio.ExternalCommandBase;
    using BrareRio.Revit.ExtensionMethods;

    /// <summary>
    /// With the Manual transaction mode Revit opens no transaction for the command, so any model
    /// change must run inside a transaction the command or its base class starts itself.
    /// </summary>
    [HelpResource(
        "https://docs.example/documentation/2020/en/bridge_modeler/cmdref/create/substructure.html",
        "en", true)]
    [HelpResource(
        "https://docs.example/documentation/2020/de/bridge_modeler/cmdref/create/substructure.html",
        "de", false)]
    [Autodesk.Revit.Attributes.Transaction( Autodesk.Revit.Attributes.TransactionMode.Manual )]
    public class EditSubstructureCmd
        : SubstructureManager
    {
        #region [Fields]
        /// <summary>
        /// Key returned by getReplayStorageKey. It is separate from s_SubstructureData, the key
        /// under which definitions are written onto elements.
        /// </summary>
        protected const string s_SubstructureEditorData = "BRARERIO_SIX_SUBSTRUCTURE_EDITOR_DATA";
        /// <summary>
        /// Elements the user picked, filled by selectSubstructureElements. It can include elements
        /// whose definition cannot be read; those never reach m_items.
        /// </summary>
        protected List<Autodesk.Revit.DB.Element> m_elements;
        /// <summary>
        /// Definitions keyed by the id of the element they were read from. Only elements for which
        /// deserialize returned non-null are added, and the indexer assignment lets a repeated id
        /// overwrite the earlier entry.
        /// </summary>
        protected Dictionary<Autodesk.Revit.DB.ElementId, SubstructureDefinition> m_items;
        #endregion

        #region ExternalCommandBase abstract and virtual methods overrides
        protected override Autodesk.Revit.UI.Result 
        select(ref string message)
        {
            // The returned element is discarded and the result is read through m_elements. If the
            // pick throws, m_elements is not reassigned, so on a first run it stays null and the
            // check below returns Failed.
            _ = this.selectSubstructureElements( m_UIDocument );
            if( m_elements == null || !m_elements.Any() )
                return Autodesk.Revit.UI.Result.Failed;

            m_items = new Dictionary<Autodesk.Revit.DB.ElementId, SubstructureDefinition>();
            foreach( var element in m_elements )
            {
                var item = deserialize( element );
                if( item != null )
                {
                    m_items[ element.Id ] = item;
                }
            }

            if( !m_items.Any() )
            {
                message += InfraResources.Instance.Provider.GetString( "SIX_SUBSTRUCTURE_NO_VALID_ITEMS" );
                return Autodesk.Revit.UI.Result.Failed;
            }

            // Every item must carry the first item's axis id. For example, items with axis ids A,
            // A and B fail here with the many-axes message, before the axis id is checked for
            // validity.
            var axisId = m_items.First().Value.AxisId;
            if( m_items.Skip( 1 ).Any( it => it.Value.AxisId != axisId ) )
            {
                message += InfraResources.Instance.Provider.GetString( "SIX_SUBSTRUCTURE_ERROR_MANY_AXES" );
                return Autodesk.Revit.UI.Result.Failed;
            }

            if( axisId == AxisModeler.InvalidId )
            {
                message += InfraResources.Instance.Provider.GetString( "SIX_SUBSTRUCTURE_INVALID_AXIS" );
                return Autodesk.Revit.UI.Result.Failed;
            }

            // The returned pair supplies the axis element (Item1) and its axis data (Item2), which
            // later steps read as m_element and m_axisData.
            var axis = AxisModeler.getRelatedAxis( axisId, AllDirectShapes );
            if( axis == null )
            {
                message += InfraResources.Instance.Provider.GetString( "SIX_SUBSTRUCTURE_AXIS_NOT_FOUND" );
                return Autodesk.Revit.UI.Result.Failed;
            }

            m_element = axis.Item1;
            m_axisData = axis.Item2;

            // Each definition is bound to the axis data, and its placement id is refreshed from
            // the axis placement with an equal id. A definition with no matching placement keeps
            // its id unchanged.
            m_items.ForEach( it => {
                it.Value.Axis = m_axisData;
                var placement = m_axisData.placements.FirstOrDefault( pl => pl.HasEqualId( it.Value.Id ) );
                if( placement != null )
                {
                    it.Value.Id.UpdateFrom( placement );
                }
            } );

            if( m_element == null )
                return Autodesk.Revit.UI.Result.Failed;

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        protected override string 
        getReplayStorageKey()
        {
            return s_SubstructureEditorData;
        }

        protected override IxSubstructureData              
        getAdaptiveFamilyData( List<Autodesk.Revit.DB.Family> families )
        {
            // When AQS.IsAQS is true, the stored replay data is returned and no dialog is shown.
            var familySymbols = families.getFamilySymbols( false );
            if( AQS.IsAQS )
            {
                return getReplayComponentCreatrorData( familySymbols );
            }

            // Grouping by guid and taking the first of each group yields the distinct placement
            // guids. For example, items on guids g1, g1 and g2 give {g1, g2}.
            var currentPlacements = new HashSet<string>( m_items.GroupBy( it => it.Value.Id.Guid )
                                                                .Select( it => it.First().Value.Id.Guid ) );
            // The dialog is seeded with the first item's definition and the first picked element.
            // The other items contribute only their placement guids.
            var window = new Dialogs.IxSubstructureWindow( m_UIDocument, m_axisData, familySymbols, new Dialogs.IxSubstructureWindow.IxSubstructureData() {
                Definition = m_items.First().Value,
                PlacementIds = currentPlacements,
                RefElement = m_elements.First()
            } );

            global::BrareRio.Revit.WindowHandle.setRevitAsOwner( window );
            var dialogResult = window.ShowDialog();
            // ShowDialog returns a nullable bool. Both null and false lead to a null result, and
            // nothing is stored for replay.
            if( !dialogResult.HasValue || !dialogResult.Value ) // Disable Excecution (pressed cancel or x)
                return null;

            var data = window.getData().IxSubstructure;

            // Only placements marked Export in the dialog contribute their Uid to PlacementIds.
            var componentData = new IxSubstructureData() {
                Definition = data.RawData(),
                Family = data.SelectedFamily,
                PlacementIds = new HashSet<string>( data.Placements.Where( it => it.Export ).Select( it => it.Uid ) ),
                Parameters = data.FamilyParameters,
            };

            // The data is stored so that a later replay run takes the AQS branch above and gets
            // the same data back.
            setReplayComponentCreatrorData( componentData );

            return componentData;
        }

        protected override Autodesk.Revit.UI.Result 
        finalizePreprocess(ref string message)
        {
            // If processSubstructureData fails, the command stops before any item is changed.
            if ( !m_structure.processSubstructureData() )
                return Autodesk.Revit.UI.Result.Failed;

            // Every selected instance receives the same vertical flag, family, symbol, offsets,
            // orientation and rotation from m_elementData, so a per-item difference in these
            // values is overwritten.
            foreach( var item in m_items )
            {
                item.Value.CreateVertical = m_elementData.CreateVertical;
                item.Value.FamilyName     = m_elementData.FamilyName;
                item.Value.SymbolName     = m_elementData.SymbolName;
                item.Value.SymbolId       = m_elementData.SymbolId;
                item.Value.OffsetX        = m_elementData.OffsetX;
                item.Value.OffsetY        = m_elementData.OffsetY;
                item.Value.OffsetZ        = m_elementData.OffsetZ;
                item.Value.Orientation    = m_elementData.Orientation;
                item.Value.Rotation       = m_elementData.Rotation;
            }

            // Each element id is mapped to its definition, the axis placement with an equal id
            // (null if there is none) and the family instance looked up by that id.
            m_structure.setPreselectedInstances( m_items.ToDictionary(
                it => it.Key,
                it => new RelatedSubstructureComponent() {
                        Definition = it.Value,
                        Placement = m_axisData.placements.FirstOrDefault( t => t.HasEqualId( it.Value.Id ) ),
                        Instance = m_revitDocument.getElement<Autodesk.Revit.DB.FamilyInstance>( it.Key )
                    } ) );

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        #endregion


        /// <summary>
        /// Multi-pick through the selection filter. Any exception, including the one Revit raises
        /// when the user cancels, returns null and leaves m_elements untouched. References that
        /// resolve to no element are dropped, and the first remaining element is returned.
        /// </summary>
        protected virtual Autodesk.Revit.DB.Element selectSubstructureElements( Autodesk.Revit.UI.UIDocument uiDoc )
        {
            IList<Autodesk.Revit.DB.Reference> refTargets;
            try
            {
                using ( var assistant = new global::BrareRio.Revit.SelectionAssistant( m_UIDocument ) )
                {
                    var filter = new SubstructureSelectionFilter();
                    refTargets = assistant.PickObjects(
                       Autodesk.Revit.UI.Selection.ObjectType.Element,
                       filter,
                       InfraResources.Instance.Provider.GetString( "SIX_SUBSTRUCTURE_SELECT" ),
                       false );
                }
            }
            catch
            {
                return null;
            }

            m_elements = new List<Autodesk.Revit.DB.Element>();
            foreach( var reference in refTargets )
            {
                var element = uiDoc.Document.getElement( reference );
                if( element != null )
                {
                    m_elements.Add( element );
                }
            }

            return m_elements.FirstOrDefault();
        }

        /// <summary>
        /// Single-pick variant with the same filter and prompt. Any exception during the pick
        /// returns null.
        /// </summary>
        public static Autodesk.Revit.DB.Element selectSubstructure( Autodesk.Revit.UI.UIDocument uiDoc )
        {
            var filter = new SubstructureSelectionFilter();
            Autodesk.Revit.DB.Reference refTarget;
            try
            {
                refTarget = uiDoc.Selection.PickObject(
                       Autodesk.Revit.UI.Selection.ObjectType.Element,
                       filter,
                       InfraResources.Instance.Provider.GetString( "SIX_SUBSTRUCTURE_SELECT" ) );
            }
            catch( System.Exception )
            {
                refTarget = null;
                return null;
            }

            var element = uiDoc.Document.getElement( refTarget );
            return element;
        }


        #region Internal Helper Classes
        /// <summary>
        /// Accepts a generic form inside a family document. It also accepts an adaptive component
        /// instance whose family point count passes s_validationRule4Families and which carries
        /// substructure data.
        /// </summary>
        internal class SubstructureSelectionFilter
            : Autodesk.Revit.UI.Selection.ISelectionFilter
        {
            #region ISelectionFilter implementation
            public bool AllowElement( Autodesk.Revit.DB.Element elem )
            {
                if( elem == null )
                    return false;

                // In a family document a GenericForm passes without any substructure data check.
                if( elem.Document.IsFamilyDocument && elem is Autodesk.Revit.DB.GenericForm )
                    return true;

                if( elem is Autodesk.Revit.DB.FamilyInstance
                 && Autodesk.Revit.DB.AdaptiveComponentInstanceUtils.IsAdaptiveComponentInstance(
                        elem as Autodesk.Revit.DB.FamilyInstance ) )
                {
                    var num = Autodesk.Revit.DB.AdaptiveComponentFamilyUtils.GetNumberOfPlacementPoints(
                                    (elem as Autodesk.Revit.DB.FamilyInstance).Symbol.Family );
                    // The substructure data check runs only after the point-count rule passes. An
                    // instance that fails either check falls through to false.
                    if( s_validationRule4Families( num, s_numberOfPointsInFamilies ) )
                    {
                        return SubstructureManager.HasSubstructureData( elem );
                    }
                }

                return false;
            }

            /// <summary>
            /// Every reference is allowed, so all filtering is done per element in AllowElement.
            /// </summary>
            public bool AllowReference( Autodesk.Revit.DB.Reference r, Autodesk.Revit.DB.XYZ p )
            {
                return true;
            }
            #endregion
        }
        #endregion
    }


    /// <summary>
    /// Skips the pick when exactly one element is already selected and passes the filter. With
    /// zero, several or a rejected selected element, it falls back to the interactive multi-pick.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction( Autodesk.Revit.Attributes.TransactionMode.Manual )]
    public class ContextualEditSubstructureCmd
        : EditSubstructureCmd
    {
        protected override Autodesk.Revit.DB.Element selectSubstructureElements( Autodesk.Revit.UI.UIDocument uiDoc )
        {
            var selection = uiDoc.Selection.GetElementIds();
            if( selection.Count == 1 )
            {
                var filter = new SubstructureSelectionFilter();
                var element = m_UIDocument.Document.getElement( selection.First() );
                if( filter.AllowElement( element ) )
                {
                    m_elements = new List<Autodesk.Revit.DB.Element>(){ element };
                    return element;
                }
            }

            return base.selectSubstructureElements( uiDoc );
        }
    }

    /// <summary>
    /// Removes the axis link from the picked substructures. select repeats the base loading but
    /// skips the axis checks, preprocess sets each AxisId to the invalid id, and run writes the
    /// changed definitions back to their elements.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction( Autodesk.Revit.Attributes.TransactionMode.Manual )]
    public class DisconnectSubstructure
        : EditSubstructureCmd
    {
        protected override Autodesk.Revit.UI.Result select(ref string message)
        {
            _ = this.selectSubstructureElements( m_UIDocument );
            if( m_elements == null || !m_elements.Any() )
                return Autodesk.Revit.UI.Result.Failed;

            m_items = new Dictionary<Autodesk.Revit.DB.ElementId, SubstructureDefinition>();
            foreach( var element in m_elements )
            {
                var item = deserialize( element );
                if( item != null )
                {
                    m_items[ element.Id ] = item;
                }
            }

            if( !m_items.Any() )
            {
                message += InfraResources.Instance.Provider.GetString( "SIX_SUBSTRUCTURE_NO_VALID_ITEMS" );
                return Autodesk.Revit.UI.Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        protected override Autodesk.Revit.UI.Result preprocess(ref string message)
        {
            // Only the in-memory definitions change here. Nothing reaches the elements until run
            // serializes them.
            m_items.ForEach( it => {
                it.Value.AxisId = AxisModeler.InvalidId;
            } );

            return Autodesk.Revit.UI.Result.Succeeded;
        }
        /// <summary>
        /// The no-op override replaces the base step that requires processSubstructureData and
        /// copies element data onto the items.
        /// </summary>
        protected override Autodesk.Revit.UI.Result finalizePreprocess(ref string message)
        {
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        protected override Autodesk.Revit.UI.Result run(ref string message)
        {
            // Missing collections fail the command, while an empty item set succeeds without
            // writing anything.
            if( m_items == null || m_elements == null )
                return Autodesk.Revit.UI.Result.Failed;

            if( !m_items.Any() )
                return Autodesk.Revit.UI.Result.Succeeded;

            // Items are paired with elements by id, so each serialized definition is written
            // back to the element it was read from.
            foreach( var item in m_items.Select( i => new { i, e = m_elements.First( el => el.Id.Equals( i.Key ) ) } ) )
            {
                // A definition that cannot be serialized is logged and skipped, and the remaining
                // items are still written.
                var sser = serialize( item.i.Value.Id, item.i.Value );
                if( sser == null )
                {
                    Application.Instance.logError( "Cannot serialize substructure data" );
                    continue;
                }

                var access = new InfraElementDictionaryAccess( item.e );
                // The definition is stored under s_SubstructureData, replacing the element's
                // previous definition under that key.
                access.serializeToDictionary( s_SubstructureData, sser );
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Empty override, so no finishing work from the base class runs for this command.
        /// </summary>
        protected override void finalize()
        {
        }
    }

    /// <summary>
    /// Moves the picked substructures to a different axis. It keeps DisconnectSubstructure's select
    /// and no-op finalizePreprocess, replaces preprocess to pick the new axis, and replaces run to
    /// relocate or delete each instance.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction( Autodesk.Revit.Attributes.TransactionMode.Manual )]
    public class RehostSubstructure
        : DisconnectSubstructure
    {
        protected override Autodesk.Revit.UI.Result preprocess(ref string message)
        {
            // A pick that yields no axis element returns Cancelled rather than Failed, and no item
            // is changed.
            m_element = AxisModeler.selectModelAxis( m_UIDocument );
            if( m_element == null )
                return Autodesk.Revit.UI.Result.Cancelled;

            var axisData = AxisModeler.readAxisData( m_element );
            if( axisData == null )
            {
                message += InfraResources.Instance.Provider.GetString( "SIX_AXIS_ERROR_NO_DATA" );
                return Autodesk.Revit.UI.Result.Failed;
            }

            // The location is set on the axis data before that data is shared with the definitions
            // below.
            AxisModeler.setLocation( axisData, m_element );
            m_axisData = axisData;

            // Both the axis data and the axis uid are set, so the serialized definition now points
            // at the new axis.
            m_items.ForEach( it => {
                it.Value.Axis = m_axisData;
                it.Value.AxisId = m_axisData.uid;
            } );

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        protected override Autodesk.Revit.UI.Result run( ref string message )
        {
            if( m_axisData == null || m_items == null )
            {
                return Autodesk.Revit.UI.Result.Failed;
            }

            if( !m_items.Any() )
            {
                return Autodesk.Revit.UI.Result.Succeeded;
            }

            // Items whose placement id exists on the new axis are moved, and the others are
            // deleted from the document. For example, with axis placements P1 and P2 and items on
            // P1 and P3, the P1 instance is relocated and the P3 instance is deleted.
            var placementsIds = m_axisData.placements;
            foreach( var item in m_items )
            {
                if( placementsIds.Any( pl => pl.HasEqualId( item.Value.Id) ) )
                {
                    var instance = m_revitDocument.getElement< Autodesk.Revit.DB.FamilyInstance >( item.Key );
                    var updated = SubstructureGenerator.updateSubstructureLocation( new RelatedSubstructureComponent() {
                            Definition = item.Value,
                            Instance   = instance,
                            Placement  = m_axisData.placements.FirstOrDefault( pl => pl.HasEqualId( item.Value.Id) )
                        } );
                    // The definition is rewritten only when the location update reports success.
                    // Otherwise the element keeps its old serialized data.
                    if( updated )
                    {
                        // 5. create serialization
                        var sser = serialize( item.Value.Id, item.Value );
                        if( sser == null )
                        {
                            Application.Instance.logError( "Cannot serialize substructure data" );
                            continue;
                        }

                        var access = new InfraElementDictionaryAccess( instance );
                        access.serializeToDictionary( s_SubstructureData, sser );
                    }
                }
                else
                {
                    m_revitDocument.Delete( item.Key );
                }
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    /// <summary>
    /// Plain holder for a curve parameter, a point and a transform, with no behavior of its own.
    /// </summary>
    public class AdaptiveComponentLocation
    {
        public double Parameter;
        public Autodesk.Revit.DB.XYZ Pt;
        public Autodesk.Revit.DB.Transform Xform;
    }

    /// <summary>
    /// Edge data for placement. IsValid checks only Edg, Element and Xform, so Curve and SourceType
    /// may be unset on a valid instance.
    /// </summary>
    public class PlacementEdge
    {
        public bool IsValid
        {
            get { return ( Edg != null )
                      && ( Element != null )
                      && ( Xform != null ); }
        }
        public Autodesk.Revit.DB.Edge Edg;
        public Autodesk.Revit.DB.Curve Curve;
        public Autodesk.Revit.DB.Element Element;
        public Autodesk.Revit.DB.Transform Xform;
        public GeometricSource SourceType;
    }
}
