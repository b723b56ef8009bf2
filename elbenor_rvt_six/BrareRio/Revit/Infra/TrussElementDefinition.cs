using System;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// A truss between two placements of an axis, hosted on one of the axes it refers to; stored
    /// on the truss under Sof_Key.
    /// </summary>
    [Serializable]
    public class TrussElementDefinition
    {
        public TrussElementDefinition()
        {
            AxisId = AxisModeler.InvalidId;
            HostAxisId = AxisModeler.InvalidId;
            TypeOfElement = AssociatedItemType.TrussElement;
            StartPlacement = new PlacementId();
            EndPlacement = new PlacementId();
            FamilyName = string.Empty;
            SymbolName = string.Empty;
            // -1 means no family symbol has been chosen yet.
            SymbolId = -1;
            ApplyRotations = true;
        }

        public static TrussElementDefinition ReadTrussElementDefinition(Element element)
        {
            var dataAccess = new InfraElementDictionaryAccess(element);
            dataAccess.deserializeFromDictionary<TrussElementDefinition>(Sof_Key, out TrussElementDefinition definition);
            return definition;
        }

        /// <summary>
        /// A copy with its own placement ids, so changing the copy leaves this definition as it is.
        /// </summary>
        public TrussElementDefinition Duplicate()
        {
            return new TrussElementDefinition()
            {
                AxisId = AxisId,
                HostAxisId = HostAxisId,
                TypeOfElement = TypeOfElement,
                StartPlacement = new PlacementId(StartPlacement),
                EndPlacement = new PlacementId(EndPlacement),
                FamilyName = FamilyName,
                SymbolName = SymbolName,
                SymbolId = SymbolId,
                ApplyRotations = ApplyRotations
            };
        }

        #region properties
        public string AxisId;
        public string HostAxisId;
        public AssociatedItemType TypeOfElement;

        public PlacementId StartPlacement;
        public PlacementId EndPlacement;

        public string FamilyName;
        public string SymbolName;
        public int SymbolId;

        public bool ApplyRotations;
        #endregion properties

        public static readonly string Sof_Key = "BRARERIO_TRUSS_ELEMENT_DATA";
    }
}
