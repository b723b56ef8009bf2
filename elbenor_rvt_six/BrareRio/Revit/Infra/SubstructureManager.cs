/*
 * Shared flow for substructure commands. select picks a model axis element. preprocess reads and
 * locates its axis data, gathers the eligible adaptive families and gets the user's choices from a
 * dialog or from journal replay. It then builds a SubstructureGenerator and hands over to the
 * subclass's finalizePreprocess. run relies on the fields preprocess set: it asks the generator
 * for the created items and writes a serialized definition into each element's dictionary under a
 * fixed key, which deserialize and HasSubstructureData later read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BrareRio.Revit.Infra
{
    [TransactionAttribute(TransactionMode.Manual)]
    public abstract class SubstructureManager : InfraExtraCommand
    {
        /// <summary>
        /// Passed as the point count to getAdaptiveFamilies together with the validation rule below
        /// when collecting candidate families.
        /// </summary>
        protected static readonly int s_numberOfPointsInFamilies = 1;

        /// <summary>
        /// Accepts n only within 0..maxN inclusive; e.g. with maxN=1, n=1 gives true, while n=2 or
        /// n=-1 gives false.
        /// </summary>
        protected static readonly Func<int, int, bool> s_validationRule4Families = (int n, int maxN) =>
        {
            return (n < 0 || n > maxN) ? false : true;
        };

        #region Execution Variable

        /// <summary>
        /// Cached axis model: preprocess reads the axis only while this is null, and run returns
        /// Failed if it is still null.
        /// </summary>
        protected brarerio.model.bridge.Axis m_axisData = null;

        protected List<RelatedComponent> m_relatedComponents;

        /// <summary>
        /// Built in preprocess from the confirmed definition, family, placement ids and parameters;
        /// run calls it without a null check.
        /// </summary>
        protected SubstructureGenerator m_structure;

        protected SubstructureDefinition m_elementData;

        protected Autodesk.Revit.DB.FamilySymbol m_elementFamily = null;

        private List<DirectShape> m_allDirectShapes = null;
        /// <summary>
        /// Collects the document's DirectShape elements on first access and returns that same list
        /// afterwards, so shapes added later are not in it.
        /// </summary>
        protected List<DirectShape> AllDirectShapes
        {
            get
            {
                if (m_allDirectShapes == null)
                {
                    m_allDirectShapes = Revit.Common.collectElements<DirectShape>(m_revitDocument);
                }
                return m_allDirectShapes;
            }
        }

        /// <summary>
        /// Key under which run stores each created element's definition, and from which deserialize
        /// and HasSubstructureData read it.
        /// </summary>
        public const string s_SubstructureData = "BRARERIO_SIX_SUBSTRUCTURE_COMPONENT_DATA";

        /// <summary>
        /// Default journal key for replay data, returned by getReplayStorageKey unless a subclass
        /// overrides it.
        /// </summary>
        protected const string s_SubstructureCreatorData = "BRARERIO_SIX_SUBSTRUCTURE_CREATOR_DATA";

        protected override Result select(ref string message)
        {
            // m_element stays null when no axis is picked, which fails the command here.
            m_element = AxisModeler.selectModelAxis(m_UIDocument);
            if (m_element is null)
            {
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        protected override Result preprocess(ref string message)
        {
            if (m_element is null)
            {
                return Result.Failed;
            }

            // When the axis is read, its location is set from the selected element before it is
            // cached.
            if (m_axisData is null)
            {
                var axisData = AxisModeler.readAxisData(m_element);
                if (axisData is null)
                {
                    // The error text is appended to message here, whereas the missing-family case
                    // below replaces message.
                    message += InfraResources.Instance.Provider.GetString("SIX_AXIS_ERROR_NO_DATA");
                    return Result.Failed;
                }
                AxisModeler.setLocation(axisData, m_element);

                m_axisData = axisData;
            }

            var families = getSubstructureFamilies(m_revitDocument);
            if (!families.Any())
            {
                message = InfraResources.Instance.Provider.GetString("SIX_SUBSTRUCTURE_ERROR_NO_FAMILY");
                return Result.Failed;
            }

            // Null means the dialog was not confirmed or no matching replay data exists, and it is
            // reported as Cancelled rather than Failed.
            var data = getAdaptiveFamilyData(families);
            if (data is null)
            {
                return Result.Cancelled;
            }

            m_elementData = data.Definition;
            m_elementFamily = data.Family;

            m_structure = new SubstructureGenerator(m_revitDocument, m_elementData, m_elementFamily, data.PlacementIds, data.Parameters);
            if (!m_structure.processAxisData()) return Result.Failed;

            return finalizePreprocess(ref message);
        }

        protected abstract Result finalizePreprocess(ref string message);

        protected override Result run(ref string message)
        {
            if (m_axisData is null)
                return Result.Failed;

            // Each entry's value pairs an element id (Item1) with the placement id (Item2);
            // entries whose element cannot be found are skipped without error.
            var sets = m_structure.createSubstructureItmes();
            foreach (var set in sets)
            {
                var eb = BrareRio.DBUtils.DocumentHelper.getElement(m_revitDocument, set.Value.Item1);
                if (eb is null) continue;

                // The same m_elementData is serialized for every item, so only Id and Uid differ
                // between the stored records.
                var ser = serialize(set.Value.Item2, m_elementData);

                var wall = new InfraElementDictionaryAccess(eb);
                wall.serializeToDictionary<SubstructureSerializableDefinition>(s_SubstructureData, ser);
            }

            return Result.Succeeded;
        }

        protected override void finalize()
        {
            InfraExtension.cleanWorkingDirectory(m_revitDocument);
        }
        #endregion

        #region Static Operations

        /// <summary>
        /// In-memory form of the user's choices. asSerializable copies the parameter dictionary and
        /// placement set rather than sharing them, and it leaves out Family, which replay resolves
        /// again from the stored symbol id and names.
        /// </summary>
        protected class IxSubstructureData
        {
            public SubstructureDefinition Definition;

            public Autodesk.Revit.DB.FamilySymbol Family;

            public HashSet<string> PlacementIds;

            public Dictionary<string, double> Parameters;

            public IxSubstructureSerializableData asSerializable()
            {
                return new IxSubstructureSerializableData()
                {
                    Definition = this.Definition.asSerializable(),
                    Parameters = new Dictionary<string, double>(this.Parameters),
                    PlacementIds = new HashSet<string>(this.PlacementIds),
                };
            }
        }

        [Serializable]
        protected class IxSubstructureSerializableData
        {
            public SubstructureSerializableDefinition Definition;

            public HashSet<string> PlacementIds;

            public Dictionary<string, double> Parameters;

            /// <summary>
            /// Returns null when the stored definition belongs to another axis uid; otherwise it
            /// rebuilds the definition with fresh copies of the collections and attaches the given
            /// axis.
            /// </summary>
            public IxSubstructureData toIxSubstructureData(brarerio.model.bridge.Axis axis)
            {
                if (axis.uid != Definition.AxisId)
                {
                    return null;
                }
                IxSubstructureData res = new IxSubstructureData()
                {
                    Definition = this.Definition.toSubstructureDefinition(),
                    Parameters = new Dictionary<string, double>(this.Parameters),
                    PlacementIds = new HashSet<string>(this.PlacementIds),
                };
                res.Definition.Axis = axis;
                return res;
            }
        }

        protected virtual string getReplayStorageKey()
        {
            return s_SubstructureCreatorData;
        }

        /// <summary>
        /// Returns null when there is no journal data, no candidate symbols, no stored record, or a
        /// record made for a different axis; otherwise it picks Family from the given symbols using
        /// the stored symbol id and names.
        /// </summary>
        protected IxSubstructureData getReplayComponentCreatrorData(List<FamilySymbol> families)
        {
            if (!RevitJournalData.Any() || families == null || !families.Any())
            {
                return null;
            }
            else
            {
                IxSubstructureSerializableData replays = AqsUtils.getReplayData<IxSubstructureSerializableData>(this, getReplayStorageKey());
                if (replays == null)
                    return null;
                IxSubstructureData cdata = replays.toIxSubstructureData(m_axisData);
                if (cdata == null)
                    return null;
                cdata.Family = InfraExtension.getFamilySymbol(cdata.Definition.SymbolId, cdata.Definition.SymbolName, cdata.Definition.FamilyName, families);
                return cdata;
            }
        }

        protected void setReplayComponentCreatrorData(IxSubstructureData def)
        {
            // Stores the confirmed choices under getReplayStorageKey so that
            // getReplayComponentCreatrorData can rebuild them on replay.
            AqsUtils.writeReplayDataToJournal<IxSubstructureSerializableData>(this, getReplayStorageKey(), def.asSerializable());
        }

        protected virtual IxSubstructureData getAdaptiveFamilyData(List<Autodesk.Revit.DB.Family> families)
        {
            List<FamilySymbol> symbols = InfraExtension.getFamilySymbols(families);

            // When AQS.IsAQS is set, no dialog is shown and the data comes only from replay.
            if (AQS.IsAQS)
            {
                return getReplayComponentCreatrorData(symbols);
            }

            Dialogs.IxSubstructureWindow w = new Dialogs.IxSubstructureWindow(m_UIDocument, m_axisData, symbols); ;
            WindowHandle.setRevitAsOwner(w);
            // ShowDialog returns a nullable bool; both null and false count as cancel.
            if (w.ShowDialog() ?? false)
            {
                Dialogs.SubstructureCreatorData data = w.getData().IxSubstructure;

                // Only placements flagged Export contribute their Uid, and duplicate Uids collapse
                // into one entry of the set.
                var placements = new HashSet<string>(data.Placements.Where(it => it.Export).Select(it => it.Uid));

                var data_res = new IxSubstructureData()
                {
                    Definition = data.RawData(),
                    Family = data.SelectedFamily,
                    PlacementIds = placements,
                    Parameters = data.FamilyParameters
                };

                // Written only on confirm, so a cancelled dialog leaves no replay record.
                setReplayComponentCreatrorData(data_res);

                return data_res;
            }
            return null;
        }

        /// <summary>
        /// Collects all Substructure families from the document.
        /// </summary>
        /// <param name="rvtDoc">The document for the collector</param>
        /// <returns>the relevant adaptive component families</returns>
        public static List<Family> getSubstructureFamilies(Document rvtDoc)
        {
            List<Family> families = InfraExtension.getAdaptiveFamilies(rvtDoc, s_numberOfPointsInFamilies, s_validationRule4Families);

            // Profile and railing entries are reduced to file names without extension and compared
            // with family names; e.g. an entry Rail.rfa excludes a family named Rail.
            var exceptFamilyNames = InfraExtension.getProfileFamilyName().Concat(InfraExtension.getRailingFamilyNames()).Select(fm => System.IO.Path.GetFileNameWithoutExtension(fm)).ToList();

            families = Enumerable.ToList(families.Where(fm => !exceptFamilyNames.Contains(fm.Name)));

            // Default families are fetched before the validity check. If any collected family is
            // no longer valid, the list is collected and filtered again and the defaults are not
            // appended; otherwise any non-null defaults are added.
            List<Family> defaultFamilies = AxisComponentCreator.getDefaultFamilies(rvtDoc, families, InfraExtension.getSubstructureFamilyName());

            if (families.Any(fm => !fm.IsValidObject))
            {
                families = Enumerable.ToList(Enumerable.Where(InfraExtension.getAdaptiveFamilies(rvtDoc, s_numberOfPointsInFamilies, s_validationRule4Families), fm => !exceptFamilyNames.Contains(fm.Name)));
            }
            else if (defaultFamilies != null)
            {
                families.AddRange(defaultFamilies);
            }

            return families;
        }

        /// <summary>
        /// Copies the shared definition and stamps it with the placement's Name and Guid, so each
        /// created element carries its own identity.
        /// </summary>
        public static SubstructureSerializableDefinition serialize(PlacementId id, SubstructureDefinition data)
        {
            var asSerializable = data.asSerializable();
            asSerializable.Id = id.Name;
            asSerializable.Uid = id.Guid;
            return asSerializable;
        }

        /// <summary>
        /// Without an axis it returns the definition with no Axis set; with an axis it returns null
        /// when the stored AxisId differs from axis.uid. A missing record also yields null.
        /// </summary>
        public static SubstructureDefinition deserialize(Element element, brarerio.model.bridge.Axis axis = null)
        {
            var wall = new InfraElementDictionaryAccess(element);
            wall.deserializeFromDictionary<SubstructureSerializableDefinition>(s_SubstructureData, out SubstructureSerializableDefinition data);

            if (data == null) return null;

            // Only these fields are carried over from the stored record into the new definition.
            var res = new SubstructureDefinition()
            {
                Id = new PlacementId(data.Id, data.Uid),
                FamilyName = data.FamilyName,
                SymbolName = data.SymbolName,
                SymbolId = data.SymbolId,
                Orientation = data.Orientation,
                OffsetX = data.OffsetX,
                OffsetY = data.OffsetY,
                OffsetZ = data.OffsetZ,
                Rotation = data.Rotation,
                CreateVertical = data.CreateVertical,
                AxisId = data.AxisId,
            };
            if (axis == null) return res;

            if (axis.uid != data.AxisId) return null;
            res.Axis = axis;

            return res;
        }

        /// <summary>
        /// True when the element holds a record under s_SubstructureData that reads back non-null;
        /// it does not check which axis the record belongs to.
        /// </summary>
        protected static bool HasSubstructureData(Element element)
        {
            var wall = new InfraElementDictionaryAccess(element);
            wall.deserializeFromDictionary<SubstructureSerializableDefinition>(s_SubstructureData, out SubstructureSerializableDefinition data);
            return data != null;
        }

        #endregion
    }
}
