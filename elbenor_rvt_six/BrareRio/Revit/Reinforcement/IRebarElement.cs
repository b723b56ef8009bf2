using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrareRio.Revit;
using BrareRio.Revit.Geometry;

namespace BrareRio.Revit.Reinforcement
{
    /// <summary>
    /// Wraps a Rebar, RebarInSystem, RebarContainer or FabricSheet behind one interface. m_class
    /// picks which field is set, and every switch on it throws "Non supported class" for any kind
    /// it does not handle.
    /// </summary>
    public class IRebarElement
    {
        /// <summary>
        /// Set once by a constructor and never changed afterwards. It also decides which typed
        /// field is filled: both Rebar and FreeFormRebar use m_rebar, both RebarContainer and
        /// FreeFormContainer use m_rebarContainer, and the remaining fields stay null.
        /// </summary>
        IRebarElement.RebarClass m_class;
        Rebar m_rebar;
        /// <summary>
        /// The element exactly as passed in. Parameter reads, the owning document and every
        /// name-based container check go through it, whatever the class turns out to be.
        /// </summary>
        Element m_elem;
        RebarInSystem m_rebarInSystem;
        FabricSheet m_fabricSheet;
        RebarContainer m_rebarContainer;
        /// <summary>
        /// Bar count behind Anz. It holds the Revit quantity for bars and bars in systems, the sum
        /// of item quantities or the size of the running-length list for containers, and 1 for
        /// fabric sheets, chairs and splitting tensile sets.
        /// </summary>
        int m_anz;
        /// <summary>
        /// RunningLength
        /// </summary>
        double m_runningLength4Set;
        /// <summary>
        /// Because a SortedList keeps its keys in ascending order, the flat bar index of an entry
        /// is its rank by running length. GetIndices relies on this through ElementAt(index), and
        /// GetIndex, GetFirstIndex and GetLastIndex walk the values in the same order. Each value
        /// pairs the container item index (Key) with the position inside that item (Value).
        /// </summary>
        SortedList<double, KeyValuePair<int, int>> m_paramOnDistrLineList; // Triple: RunningLength (evaluated for distrPath), nrOfItem, nrInItem
        /// <summary>
        /// Nullable so that "not read yet" can be told apart from a real value. The first
        /// constructor leaves it empty, so Multiplier reads the parameter on first use; the second
        /// constructor sets it to 1.
        /// </summary>
        int? m_multiplier;
        /// <summary>
        /// A null value means the layer has not been read yet; the Layer getter fills it on first
        /// access.
        /// </summary>
        string m_layer;

        double m_maxSpacing;
        /// <summary>
        /// Filled on first access to DistrPath, or set directly by a caller.
        /// </summary>
        Curve m_distrPath;
        /// <summary>
        /// Filled on first access to Normal with calculateNormal for bar 0, unless a caller assigns
        /// a normal first.
        /// </summary>
        XYZ m_normal;
        Transform m_trans;
        XYZ m_basePoint;
        XYZ m_endPoint;

        /// <summary>
        /// Both coupler ids are read from shared parameters in each constructor, before the class
        /// switch. They are public fields, so callers can read and overwrite them directly.
        /// </summary>
        public ElementId m_eIdCouplerStart;
        public ElementId m_eIdCouplerEnd;

        /// <summary>
        /// Only the second constructor sets this. The first constructor leaves it at 0.
        /// </summary>
        int m_index;
        /// <summary>
        /// The four rounding fields start at 0 with Nearest in both constructors.
        /// initializeRounding then overwrites them with the manager's values converted to meters.
        /// </summary>
        double m_applicableSegmentLengthRounding;
        double m_applicableTotalLengthRounding;
        Autodesk.Revit.DB.RoundingMethod m_applicableTotalLengthRoundingMethod;
        Autodesk.Revit.DB.RoundingMethod m_applicableSegmentLengthRoundingMethod;
        /// <summary>
        /// Bar-position counts per container item index. NumberOfBarPositions, GetCenterlineCurves
        /// and GetIndices all fill it lazily, so after the first read a count is never asked of the
        /// item again.
        /// </summary>
        Dictionary<int, int> m_numberOfBarPositions;
        /// <summary>
        /// Quantities per container item index. The first constructor fills it completely from
        /// every item; Quantity(idx) fills missing entries on demand.
        /// </summary>
        Dictionary<int, int> m_containerTotalQuantity;
        /// <summary>
        /// Item curves per item index, then per flag combination. The curves have no bar-position
        /// transform applied. GetCenterlineCurvesForItem writes here, and so does
        /// GetCenterlineCurves when a running-length list is set.
        /// </summary>
        Dictionary<int, Dictionary<CenterLinesMode, IList<Curve>>> m_containerItemCurves;
        /// <summary>
        /// Final curves per flat bar index, then per flag combination. GetCenterlineCurves returns
        /// an entry here on a cache hit without re-deriving it.
        /// </summary>
        Dictionary<int, Dictionary<CenterLinesMode, IList<Curve>>> m_curves;
        /// <summary>
        /// Cached shape element. The RebarShape getter reuses it only while the Revit object is
        /// still valid.
        /// </summary>
        RebarShape m_rebarShape;
        /// <summary>
        /// RunningLength
        /// </summary>
        public double RunningLength4Set
        {
            get
            {
                return m_runningLength4Set;
            }
            set
            {
                m_runningLength4Set = value;
            }
        }
        public double Length { get; set; }
        /// <summary>
        /// Assigning a new list here changes how later GetIndices and GetCenterlineCurves calls map
        /// flat indices. It does not recompute Anz and does not clear the curve caches that were
        /// built with the old list.
        /// </summary>
        public SortedList<double, KeyValuePair<int, int>> paramOnDistrLineList
        {
            get
            {
                return m_paramOnDistrLineList;
            }
            set
            {
                m_paramOnDistrLineList = value;
            }
        }
        /// <summary>
        /// The multiplier is read lazily from the shared parameter and defaults to 1. If the
        /// parameter exists but is empty, it is written back as 1, which needs an open transaction.
        /// </summary>
        public int Multiplier
        {
            set
            {
                m_multiplier = value;
            }
            get
            {
                if (!m_multiplier.HasValue)
                {
                    var guid = BrareRio.SharedParameter.getParameterGUID(BrareRio.SharedParameter.Parameter.rcad_reibar_multiplier);
                    // The parameter is found by the GUID of the shared multiplier definition. If
                    // the element has no such parameter, val keeps its default of 1 and nothing is
                    // written.
                    var pm = Element.get_Parameter(guid);
                    int val = 1;
                    if (pm != null)
                    {
                        // When the parameter exists but is empty, setParameter writes 1 while val
                        // keeps its default of 1. Both branches therefore cache the same value
                        // that the element now holds.
                        if (pm.HasValue)
                            BrareRio.DBUtils.Parameters.readParameter(Element, BrareRio.SharedParameter.Parameter.rcad_reibar_multiplier, out val);
                        else
                            BrareRio.DBUtils.Parameters.setParameter(Element, BrareRio.SharedParameter.Parameter.rcad_reibar_multiplier, 1);
                    }
                    m_multiplier = val;
                }
                return m_multiplier.Value;
            }
        }
        public int Index => m_index;
        public string Layer
        {
            get
            {
                // The parameter is read straight into the field. If the read leaves the field
                // null, the next access reads the parameter again.
                if (m_layer == null)
                    BrareRio.DBUtils.Parameters.readParameter(Element, BrareRio.SharedParameter.Parameter.p_layer, out m_layer);
                return m_layer;
            }
            set
            {
                m_layer = value;
            }
        }
        public double MaxSpacing
        {
            get
            {
                return m_maxSpacing;
            }
            set
            {
                m_maxSpacing = value;
            }
        }
        public XYZ Normal
        {
            get
            {
                // The getter calls calculateNormal with its default index 0, so the cached normal
                // always belongs to the first bar or item. Assigning a normal replaces the
                // computed one.
                if (m_normal == null)
                    m_normal = calculateNormal();
                return m_normal;
            }
            set
            {
                m_normal = value;
            }
        }
        public XYZ BasePoint
        {
            get
            {
                return m_basePoint;
            }
            set
            {
                m_basePoint = value;
            }
        }
        public XYZ EndPoint
        {
            get
            {
                return m_endPoint;
            }

            set
            {
                m_endPoint = value;
            }
        }
        public Autodesk.Revit.DB.Transform Trans
        {
            get
            {
                return m_trans;
            }
            set
            {
                m_trans = value;
            }
        }
        public Curve DistrPath
        {
            get
            {
                // GetDistributionPath is called with both indices at -1. For containers this means
                // the path spans the first through the last item.
                if (m_distrPath == null)
                    m_distrPath = GetDistributionPath();
                return m_distrPath;
            }
            set
            {
                m_distrPath = value;
            }
        }
        public Autodesk.Revit.DB.RoundingMethod ApplicableSegmentLengthRoundingMethod
        {
            get
            {
                return m_applicableSegmentLengthRoundingMethod;
            }
            set
            {
                m_applicableSegmentLengthRoundingMethod = value;
            }
        }
        public double ApplicableTotalLengthRounding
        {
            get
            {
                return m_applicableTotalLengthRounding;

            }
            set
            {
                m_applicableTotalLengthRounding = value;
            }
        }
        public Autodesk.Revit.DB.RoundingMethod ApplicableTotalLengthRoundingMethod
        {
            get
            {
                return m_applicableTotalLengthRoundingMethod;
            }
            set
            {
                m_applicableTotalLengthRoundingMethod = value;
            }
        }
        public double ApplicableSegmentLengthRounding
        {
            get
            {
                return m_applicableSegmentLengthRounding;
            }
            set
            {
                m_applicableSegmentLengthRounding = value;
            }
        }
        public XYZ VecFirstLeg { get; set; }
        /// <summary>
        /// Both accessors are null for any class other than the one each is built for. Callers such
        /// as Spacing, GetDistributionPath and barsOnNormalSide use them only in the matching case
        /// of their switch.
        /// </summary>
        private Autodesk.Revit.DB.Structure.RebarShapeDrivenAccessor ShapeAccessor => (m_class == RebarClass.Rebar) ? m_rebar.GetShapeDrivenAccessor() : null;
        private Autodesk.Revit.DB.Structure.RebarFreeFormAccessor FreeFormAccessor => (m_class == RebarClass.FreeFormRebar) ? m_rebar.GetFreeFormAccessor() : null;
        public RebarContainer RebarContainer => m_rebarContainer;
        public Rebar Rebar => m_rebar;
        public FabricSheet FabricSheet => m_fabricSheet;
        public RebarInSystem RebarInSystem => m_rebarInSystem;
        /// <summary>
        /// The test looks only at the element's name through SOFRebarContainerType.getType. It does
        /// not check the element's runtime type, so any element whose name maps to FreeFormRebar
        /// passes.
        /// </summary>
        public static bool isFreeFormContainer(Element elem)
        {
            return elem != null && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.FreeFormRebar;
        }

        /// <summary>
        /// Two separate routes make a set variable: a Rebar with varying-length distribution and a
        /// layout other than Single, or any container whose name maps to Variable_RebarSet.
        /// </summary>
        public static bool isVariableRebarSet(Element elem)
        {
            if (elem != null && elem is Rebar && (elem as Rebar).DistributionType == DistributionType.VaryingLength && (elem as Rebar).LayoutRule != Autodesk.Revit.DB.Structure.RebarLayoutRule.Single)
                return true;
            if (elem != null && elem is RebarContainer && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.Variable_RebarSet)
                return true;
            return false;
        }
        /// <summary>
        /// Broader than isVariableRebarSet. Any container qualifies regardless of its name, and a
        /// varying-length Rebar qualifies even when its layout is Single.
        /// </summary>
        public static bool isVariableOrContainer(Element elem)
        {
            if (elem != null && elem is Rebar && (elem as Rebar).DistributionType == DistributionType.VaryingLength)
                return true;
            if (elem != null && elem is RebarContainer)
                return true;
            return false;
        }

        /// <summary>
        /// This method and the next three classify only by name, comparing the type that getType
        /// returns for elem.Name with one fixed container set type. A null element gives false.
        /// </summary>
        public static bool isMovedRebarSet(Element elem)
        {
            return elem != null && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.Moved_RebarSet;
        }
        public static bool isSegmentedRebarSet(Element elem)
        {
            return elem != null && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.Moved_RebarSet_Segmented;
        }
        public static bool isContainerRebarSet(Element elem)
        {
            return elem != null && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.RebarSet;
        }
        public static bool isPolarRebarSet(Element elem)
        {
            return elem != null && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.Polar_RebarSet;
        }
        /// <summary>
        /// Passing the null test, the type is taken from the name twice, once for each bound of the
        /// range.
        /// </summary>
        public static bool isContainerRebarSetAnyType(Element elem)
        {
            // Any container set type falls in the type range from 256 up to, but not including,
            // 2049.
            return elem != null && (int)SOFRebarContainerType.getType(elem.Name) >= 256 && (int)SOFRebarContainerType.getType(elem.Name) < 2049;
        }

        /// <summary>
        /// A null element gives false, because both is-tests fail on null. A free-form Rebar counts
        /// as a chair only when it carries serialized chair data.
        /// </summary>
        public static bool isChair(Element elem)
        {
            if (elem is RebarContainer && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.Chair)
                return true;
            if (elem is Rebar && isFreeFormSpacer((Rebar)elem))
                return true;
            return false;
        }

        public static bool isFreeFormSpacer(Rebar bar)
        {
            // Shape-driven bars are rejected here, before any dictionary access happens.
            if (!bar.IsRebarFreeForm()) return false;

            // The result is simply whether deserialization found an entry under the chair key. The
            // deserialized content itself is not looked at.
            bool isSerialized;
            var rcadWidget = new BrareRio.DBUtils.ElementDictionaryAccess(bar);
            rcadWidget.deserializeFromDictionary("BrareRio_Chair", out isSerialized);
            return isSerialized;
        }

        /// <summary>
        /// Requires both the container type and a name that maps to SplittingTensileRein. A Rebar
        /// with a matching name does not qualify.
        /// </summary>
        public static bool isSplittingTensileReinf(Element elem)
        {
            return elem != null && elem is RebarContainer && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.SplittingTensileRein;
        }
        public static bool isFabricSheet(Element elem)
        {
            return elem is FabricSheet;
        }

        /// <summary>
        /// Like the splitting tensile check, this needs a real RebarContainer, not just a matching
        /// name.
        /// </summary>
        public static bool isUserDefinedMesh(Element elem)
        {
            return elem != null && elem is RebarContainer && SOFRebarContainerType.getType(elem.Name) == SOFRebarContainerType.Type.UserMesh;
        }

        /// <summary>
        /// Null gives false, because the is-test fails before the cast is reached.
        /// </summary>
        public static bool isFreeForm(Element elem)
        {
            return elem is Rebar && ((Rebar)elem).IsRebarFreeForm();
        }
        public IRebarElement(Element source)
        {
            // m_elem must be set first. The Element property used by the coupler reads further
            // down returns this field.
            m_elem = source;
            m_paramOnDistrLineList = null;
            // Neutral defaults are set before the class switch, so later members never see a null
            // transform, base point or end point.
            m_trans = Transform.Identity;
            m_basePoint = XYZ.Zero;
            m_endPoint = XYZ.Zero;
            m_index = 0;
            m_applicableSegmentLengthRounding = 0;
            m_applicableTotalLengthRounding = 0;
            m_applicableTotalLengthRoundingMethod = Autodesk.Revit.DB.RoundingMethod.Nearest;
            m_applicableSegmentLengthRoundingMethod = Autodesk.Revit.DB.RoundingMethod.Nearest;
            m_numberOfBarPositions = new Dictionary<int, int>();
            m_containerTotalQuantity = new Dictionary<int, int>();
            m_curves = new Dictionary<int, Dictionary<CenterLinesMode, IList<Curve>>>(); ;
            m_containerItemCurves = new Dictionary<int, Dictionary<CenterLinesMode, IList<Curve>>>();

            // Both coupler reads happen for every supported class, and also for an element that is
            // then rejected as unsupported.
            BrareRio.DBUtils.Parameters.readParameter(Element, BrareRio.SharedParameter.Parameter.CouplerStartId, out m_eIdCouplerStart);
            BrareRio.DBUtils.Parameters.readParameter(Element, BrareRio.SharedParameter.Parameter.CouplerEndId, out m_eIdCouplerEnd);


            // A free-form bar is a Rebar too, so it is told apart here by IsRebarFreeForm, not by
            // a separate type test.
            if (source is Rebar)
            {
                m_rebar = source as Rebar;
                m_class = m_rebar.IsRebarFreeForm() ? RebarClass.FreeFormRebar : RebarClass.Rebar;
                m_anz = m_rebar.Quantity;
            }
            else if (source is RebarInSystem)
            {
                m_class = RebarClass.RebarInSystem;
                m_rebarInSystem = source as RebarInSystem;
                m_anz = m_rebarInSystem.Quantity;
            }
            else if (source is RebarContainer)
            {
                m_rebarContainer = source as RebarContainer;
                if (isFreeFormContainer(source))
                {
                    m_class = RebarClass.FreeFormContainer;
                }
                else
                {
                    m_class = RebarClass.RebarContainer;
                }

                // An empty container stops construction at once, with the element id in the
                // message. Any caller of this constructor must be ready for that exception.
                if (m_rebarContainer.ItemsCount < 1)
                    throw new Exception(string.Format("No ContainerItems in Element {0}", source.Id.IntegerValue));
                else
                {
                    // The list is always null in this constructor, so the quantity is summed from
                    // the container items.
                    if (m_paramOnDistrLineList != null)
                    {
                        m_anz = m_paramOnDistrLineList.Count;
                    }
                    else
                    {
                        // Every item's quantity is stored by item index, and Quantity(idx) later
                        // reads it back. For example, items with 4 and 6 bars give entries {0:4,
                        // 1:6} and Anz 10.
                        for (int i = 0; i < m_rebarContainer.ItemsCount; ++i)
                        {
                            m_containerTotalQuantity[i] = m_rebarContainer.GetItem(i).Quantity;
                        }
                        m_anz = m_containerTotalQuantity.Sum(it => it.Value);
                    }

                }
                // Chairs and splitting-tensile reinforcement always count as one piece.
                if (isChair(Element) || isSplittingTensileReinf(Element)) //Hack max Anz = 1 for IfcChair and Cranchshaftreinf
                    m_anz = 1;
            }
            else if (source is FabricSheet)
            {
                // A fabric sheet always counts as one piece.
                m_class = RebarClass.FabricSheet;
                m_fabricSheet = source as FabricSheet;
                m_anz = 1;
            }
            else
            {
                // The tag is set to Undefined just before the throw, so no half-built instance
                // with a valid tag escapes.
                m_class = RebarClass.Undefined;
                throw new Exception("Non supported class");
            }
            // isSuitableElement admits only exact Rebar, RebarInSystem and non-user-mesh
            // RebarContainer types. Fabric sheets, free-form subclasses and user meshes therefore
            // keep MaxSpacing at 0.
            if (isSuitableElement(source))
            {
                MaxSpacing = calculate_MaxSpacing;
            }

            // This runs last because GetRebarRoundingManager dispatches on m_class, which is only
            // set by the switch above.
            initializeRounding();
        }

        /// <summary>
        /// Unlike the first constructor, this one treats every container as RebarContainer, never
        /// FreeFormContainer. It also does not reject containers with no items, and it fixes the
        /// multiplier to 1 instead of reading it.
        /// </summary>
        public IRebarElement(Element source, int index = 0, SortedList<double, KeyValuePair<int, int>> paramOnDistrLineList = null)
        {
            // A call that passes only the element binds to the first constructor, because C#
            // prefers the candidate that needs no default arguments. This constructor runs only
            // when an index or a list is passed.
            m_elem = source;
            m_index = index;
            m_paramOnDistrLineList = paramOnDistrLineList;
            m_multiplier = 1;
            m_trans = Transform.Identity;
            m_basePoint = XYZ.Zero;
            m_endPoint = XYZ.Zero;
            m_applicableSegmentLengthRounding = 0;
            m_applicableTotalLengthRounding = 0;
            m_applicableTotalLengthRoundingMethod = Autodesk.Revit.DB.RoundingMethod.Nearest;
            m_applicableSegmentLengthRoundingMethod = Autodesk.Revit.DB.RoundingMethod.Nearest;
            m_numberOfBarPositions = new Dictionary<int, int>();
            m_containerTotalQuantity = new Dictionary<int, int>();
            m_curves = new Dictionary<int, Dictionary<CenterLinesMode, IList<Curve>>>(); ;
            m_containerItemCurves = new Dictionary<int, Dictionary<CenterLinesMode, IList<Curve>>>(); ;

            BrareRio.DBUtils.Parameters.readParameter(Element, BrareRio.SharedParameter.Parameter.CouplerStartId, out m_eIdCouplerStart);
            BrareRio.DBUtils.Parameters.readParameter(Element, BrareRio.SharedParameter.Parameter.CouplerEndId, out m_eIdCouplerEnd);


            // Containers are tested first here. Their tag is always RebarContainer, even when the
            // name maps to a free-form container.
            if (source is RebarContainer)
            {
                m_rebarContainer = source as RebarContainer;
                m_class = RebarClass.RebarContainer;
                // With a list, Anz is the number of list entries, so every bar listed along the
                // path counts once. For example, a list of 7 entries gives Anz 7, whatever the
                // item quantities are.
                if (m_paramOnDistrLineList != null)
                {
                    m_anz = m_paramOnDistrLineList.Count;
                }
                else
                {
                    // Without a list, the quantities are summed per item, just as in the first
                    // constructor.
                    for (int i = 0; i < m_rebarContainer.ItemsCount; ++i)
                    {
                        m_containerTotalQuantity[i] = m_rebarContainer.GetItem(i).Quantity;
                    }
                    m_anz = m_containerTotalQuantity.Sum(it => it.Value);
                }
                // This cap runs after the quantity is set, so it overrides the list count as well.
                if (isChair(Element) || isSplittingTensileReinf(Element)) //Hack max Anz = 1 for IfcChair and Cranchshaftreinf
                    m_anz = 1;
            }
            else if (source is Rebar)
            {
                m_rebar = source as Rebar;
                m_class = m_rebar.IsRebarFreeForm() ? RebarClass.FreeFormRebar : RebarClass.Rebar;
                m_anz = m_rebar.Quantity;
            }
            else if (source is RebarInSystem)
            {
                m_class = RebarClass.RebarInSystem;
                m_rebarInSystem = source as RebarInSystem;
                m_anz = m_rebarInSystem.Quantity;
            }
            else if (source is FabricSheet)
            {
                m_class = RebarClass.FabricSheet;
                m_fabricSheet = source as FabricSheet;
                m_anz = 1;
            }
            else
            {
                m_class = RebarClass.Undefined;
                throw new Exception("Non supported class");
            }
            if (isSuitableElement(source))
            {
                MaxSpacing = calculate_MaxSpacing;
            }

            initializeRounding();
        }
        public Document Document => m_elem.Document;
        public Element Element => m_elem;
        public RebarClass BarClass => m_class;
        /// <summary>
        /// Anz can be overwritten. getIndexFromPoint loops over Anz bars when it is given no count
        /// of its own.
        /// </summary>
        public int Anz
        {
            get
            {
                return m_anz;
            }
            set
            {
                m_anz = value;
            }
        }
        /// <summary>
        /// The quantity for containers comes per item and is cached. Other classes return Anz
        /// regardless of idx.
        /// </summary>
        public int Quantity(int idx = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.RebarInSystem:
                case RebarClass.FreeFormContainer:
                case RebarClass.FreeFormRebar:
                    return this.Anz;
                case RebarClass.RebarContainer:
                    int Quant;
                    // Entries from the first constructor are found here. After the second
                    // constructor with a list, the map is empty, and each item's quantity is read
                    // and stored on first request.
                    if (!m_containerTotalQuantity.TryGetValue(idx, out Quant))
                    {
                        Quant = m_rebarContainer.GetItem(idx).Quantity;
                        m_containerTotalQuantity[idx] = Quant;
                    }

                    return Quant;
                default:
                    throw new Exception("Non supported class");
            }
        }
        public double Volume
        {
            get
            {
                switch (m_class)
                {
                    case RebarClass.Rebar:
                    case RebarClass.FreeFormRebar:
                        return m_rebar.Volume;
                    case RebarClass.RebarInSystem:
                        return m_rebarInSystem.Volume;
                    case RebarClass.RebarContainer:
                    case RebarClass.FreeFormContainer:
                        // The container is enumerated item by item and the item volumes are added.
                        // Fabric sheets reach the default branch.
                        return m_rebarContainer.Sum(it => it.Volume);
                    default:
                        throw new Exception("Non supported class");
                }
            }
        }

        /// <summary>
        /// User meshes count only when asked for visibility. The exact-type checks leave out
        /// FabricSheet and subclasses.
        /// </summary>
        public static bool isSuitableElement(Element elem, bool b4Visibility = false)
        {
            if (elem.GetType() == typeof(RebarContainer))
            {
                RebarContainer cont = elem as RebarContainer;
                // For a container, b4Visibility set to true admits user meshes. Every other
                // container type is admitted whatever the flag says.
                return !(SOFRebarContainerType.getType(cont.Name) == SOFRebarContainerType.Type.UserMesh) || b4Visibility;
            }

            return elem.GetType() == typeof(Rebar) || elem.GetType() == typeof(RebarInSystem);
        }
        /// <summary>
        /// The index is used only for RebarContainer, where it selects the item. Bars and bars in
        /// systems ignore it.
        /// </summary>
        public RebarLayoutRule LayoutRule(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.LayoutRule;
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.LayoutRule;
                case RebarClass.RebarContainer:
                    return m_rebarContainer.GetItem(index).LayoutRule;
                case RebarClass.FreeFormContainer:
                    // A free-form container is always reported as a single layout, whatever its
                    // items hold.
                    return RebarLayoutRule.Single;
                default:
                    throw new Exception("Non supported class");
            }
        }
        public bool isRebarInSection(Autodesk.Revit.DB.View view, int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.IsRebarInSection(view);
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.IsRebarInSection(view);
                case RebarClass.RebarContainer:
                    return m_rebarContainer.GetItem(index).IsRebarInSection(view);
                case RebarClass.FreeFormContainer:
                    // Free-form containers are never reported as being in section.
                    return false;
                default:
                    throw new Exception("Non supported class");
            }
        }
        public RebarShape RebarShape
        {
            get
            {
                // A cached shape that Revit has since invalidated is not returned. The shape id is
                // then looked up again.
                if (m_rebarShape != null && m_rebarShape.IsValidObject)
                    return m_rebarShape;

                ElementId shapeId = null;
                switch (m_class)
                {
                    case RebarClass.Rebar:
                    case RebarClass.FreeFormRebar:
                        // Shapes are matched by id. A mismatch only shows a message, and the first
                        // shape id is still used.
                        if (m_rebar.CanBeMatchedWithMultipleShapes())
                        {
                            IList<ElementId> multipleIds = m_rebar.GetAllRebarShapeIds();
                            // A bar with no shape ids returns null right away, and nothing is
                            // cached.
                            if (multipleIds.IsNullOrEmpty())
                                return null;
                            shapeId = multipleIds.First();
                            foreach (ElementId eid in multipleIds)
                                if (shapeId.IntegerValue != eid.IntegerValue)
                                    MessageBox.Show($"Error: RCD does not support rebar objects with multiple shapes", "BrareRio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                            shapeId = m_rebar.GetShapeId();
                        break;
                    case RebarClass.RebarInSystem:
                        shapeId = m_rebarInSystem.RebarShapeId;
                        break;
                    case RebarClass.RebarContainer:
                    case RebarClass.FreeFormContainer:
                        // Containers take the shape of item 0 only, even if other items use
                        // different shapes.
                        shapeId = m_rebarContainer.GetItem(0).RebarShapeId;
                        break;
                    default:
                        // Fabric sheets and any other class end up with the invalid element id
                        // here.
                        shapeId = ElementId.InvalidElementId;
                        break;
                }

                if (shapeId != null)
                    m_rebarShape = m_elem.Document.GetElement(shapeId) as RebarShape;
                return m_rebarShape;
            }
        }
        public int NumberOfBarPositions(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.NumberOfBarPositions;
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.NumberOfBarPositions;
                case RebarClass.RebarContainer:
                    int val;
                    // Bar-position counts are cached per item index, in the same map that
                    // GetIndices and GetCenterlineCurves fill.
                    if (!m_numberOfBarPositions.TryGetValue(index, out val))
                    {
                        val = m_rebarContainer.GetItem(index).NumberOfBarPositions;
                        m_numberOfBarPositions[index] = val;
                    }
                    return val;
                case RebarClass.FreeFormContainer:
                    // A free-form container always reports one bar position.
                    return 1;
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// The flags serve only as a cache key in m_curves and m_containerItemCurves.
        /// </summary>
        [Flags]
        private enum CenterLinesMode
        {
            Default = 0,
            AdjustForSelfIntersection = 1,
            SuppressHooks = 2,
            SuppressBendRadius = 4,
            MultiplanarCurves = 8,
        };
        /// <summary>
        /// Results are cached per bar index and per flag combination, so repeated calls with the
        /// same arguments return the same list instance. Callers must not modify the returned list.
        /// </summary>
        public IList<Curve> GetCenterlineCurves(bool adjustForSelfIntersection = false, bool suppressHooks = true, bool suppressBendRadius = true, bool processMultiPlanarDefinition = false, int index = 0)
        {
            IList<Curve> ret;

            // With the default arguments, suppressHooks and suppressBendRadius are true and the
            // rest false, so the key is 2 | 4 = 6.
            CenterLinesMode mode = getCenterLinesMode(adjustForSelfIntersection, suppressHooks, suppressBendRadius, processMultiPlanarDefinition);
            Dictionary<CenterLinesMode, IList<Curve>> dict;
            // A hit needs both the bar index and the same flag combination. Any other flag set is
            // derived fresh and stored under its own key.
            if (m_curves.TryGetValue(index, out dict))
            {
                if (dict.TryGetValue(mode, out ret))
                {
                    return ret;
                }
            }


            switch (m_class)
            {
                case RebarClass.Rebar:
                {


                        // If no shape can be resolved, the multiplanar definition is null.
                        // processMultiPlanarDefinition then has no effect and only planar curves
                        // are requested.
                        var multiPlanarDef = RebarShape?.GetMultiplanarDefinition();
                        if (multiPlanarDef != null && processMultiPlanarDefinition)
                        {
                            ret = m_rebar.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, MultiplanarOption.IncludeAllMultiplanarCurves, index);
                        }
                        else
                        {
                            ret = m_rebar.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, MultiplanarOption.IncludeOnlyPlanarCurves, index);
                        }
                        // When hooks are kept but bends are suppressed, the hook bend radius is
                        // taken out explicitly. The radius used is half the bar diameter plus the
                        // hook bend radius; for example, a 0.05 diameter with a 0.1 radius gives
                        // 0.125.
                        if (!suppressHooks && suppressBendRadius && ReinforcementHelper.hasHooks(this))
                        {
                            double rad = this.BendData(index).BarDiameter * 0.5 + this.BendData(index).HookBendRadius;
                            ret = ReinforcementHelper.removeBendRadius(ret, rad);
                        }

                        // The curves are moved to the position of the requested bar within the
                        // set.
                        Transform trans = m_rebar.GetShapeDrivenAccessor().GetBarPositionTransform(index);


                        // Each curve is replaced by a transformed copy, so the list stored in the
                        // cache holds positioned curves.
                        ret = ret.Select(cv => cv.CreateTransformed(trans)).ToList();
                        break;
                    }
                case RebarClass.FreeFormRebar:
                    // Free-form bars get neither the hook bend-radius handling nor a position
                    // transform. The curves are only simplified with a tolerance of 0.0001.
                    ret = m_rebar.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, MultiplanarOption.IncludeOnlyPlanarCurves, index);
                    ret = DBUtils.CurveGeometryHelper.Simplify(ret, 0.0001);
                    break;

                case RebarClass.RebarInSystem:
                    // RebarInSystem curves take no bar index, so the index only tells the cache
                    // entries apart for this class.
                    ret = m_rebarInSystem.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius);
                    break;
                case RebarClass.RebarContainer:
                {
                        // A flat index is split into item and position. Untransformed item curves
                        // are cached per item only when a distribution-line list is present;
                        // without that list the item's curves are returned as-is, with no
                        // transform and no caching.
                        GetIndices(index, out var iItem, out var nri);


                        RebarContainerItem item = null;
                        // The item cache is looked up by item index and flag combination. A hit
                        // skips the Revit query and the hook radius step.
                        if (!m_containerItemCurves.TryGetValue(iItem, out dict) || !dict.TryGetValue(mode, out ret))
                        {

                            // Shape detection goes through RebarShape, which for containers always
                            // resolves item 0's shape, even when iItem is another item.
                            item = m_rebarContainer.GetItem(iItem);
                            var multiPlanarDef = RebarShape?.GetMultiplanarDefinition();
                            if (multiPlanarDef != null && processMultiPlanarDefinition)
                            {
                                ret = item.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, MultiplanarOption.IncludeAllMultiplanarCurves);
                            }
                            else
                            {
                                ret = item.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, MultiplanarOption.IncludeOnlyPlanarCurves);
                            }
                            if (!suppressHooks && suppressBendRadius && ReinforcementHelper.hasHooks(this))
                            {
                                double rad = this.BendData(iItem).BarDiameter * 0.5 + this.BendData(iItem).HookBendRadius;
                                ret = ReinforcementHelper.removeBendRadius(ret, rad);

                            }

                            if (m_paramOnDistrLineList != null)
                            {
                                if (!this.m_containerItemCurves.ContainsKey(iItem))
                                    this.m_containerItemCurves[iItem] = new Dictionary<CenterLinesMode, IList<Curve>>();
                                this.m_containerItemCurves[iItem][mode] = ret;
                            }
                            else
                            {
                                return ret;
                            }
                        }

                        // The item's position count is needed to bound nri below, so it is fetched
                        // once and cached.
                        if (!this.m_numberOfBarPositions.ContainsKey(iItem))
                        {
                            this.m_numberOfBarPositions[iItem] = m_rebarContainer.GetItem(iItem).NumberOfBarPositions;
                        }
                        // Position 0 is the item's own curves. Positions outside the item's range
                        // are left untransformed.
                        if (nri > 0 && nri < this.m_numberOfBarPositions[iItem])
                        {
                            // item is still null when the curves came from the cache, so the item
                            // is fetched here only when a transform is actually needed.
                            Transform trans = (item ?? m_rebarContainer.GetItem(iItem)).GetBarPositionTransform(nri);
                            ret = ret.Select(cv => cv.CreateTransformed(trans)).ToList();
                        }
                        // This branch is reached without a list when GetCenterlineCurvesForItem
                        // has already filled the item cache. The positioned curves are then
                        // returned without a per-bar cache entry.
                        if (m_paramOnDistrLineList == null)
                        {
                            return ret;
                        }
                    }
                    // With a list, control falls through, and the positioned curves are stored
                    // under the flat index.
                    break;
                case RebarClass.FabricSheet:
                {
                        // The fabric bend profile is rotated about Z by the angle from the X axis
                        // to the bend orientation vector, pivoting on the profile's first point.
                        CurveLoop c_loop = suppressBendRadius ? m_fabricSheet.GetBendProfile() : m_fabricSheet.GetBendProfileWithFillets();
                        if (c_loop == null)
                        {
                            // A sheet without a bend profile is logged and gives null. The null is
                            // not cached, so the next call tries again.
                            Application.Instance.logError("Cannot get centerLines for FabricSheet: " + m_elem.Id.IntegerValue);
                            return null;
                        }
                        var normalBendDir = m_fabricSheet.BendFinalLoopOrientationVector;
                        var angle = XYZ.BasisX.AngleOnPlaneTo(normalBendDir, XYZ.BasisZ);
                        // For example, if the orientation vector is (0,1,0), the angle from X
                        // about Z is π/2, and the profile is turned a quarter turn about its first
                        // point.
                        var trans = Transform.CreateRotationAtPoint(XYZ.BasisZ, angle, c_loop.ElementAt(0).GetEndPoint(0));
                        IList<Curve> curves = new List<Curve>();
                        foreach (var cv in c_loop)
                        {
                            var ncv = cv.CreateTransformed(trans);
                            curves.Add(ncv);
                        }
                        ret = curves;
                        break;
                    }
                case RebarClass.FreeFormContainer:
                {
                        var containerCurves = new List<Curve>();
                        // Curves are gathered from every item in container order; the index is
                        // used only for the bend radius below.
                        this.m_rebarContainer.ForEach(it => containerCurves.AddRange(it.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius)));
                        // Item curves are joined into one chain, then the bend radius is removed
                        // or added so the result matches the suppressBendRadius flag.
                        containerCurves = DBUtils.CurveGeometryHelper.makeContiguous(containerCurves, 0.000000001).ToList();
                        // br is the item's bend radius plus half the bar diameter. For example, a
                        // bend radius of 0.1 and a diameter of 0.04 give 0.12.
                        var br = this.m_rebarContainer.GetItem(index).GetBendData().BendRadius + this.Diameter(index) * 0.5;
                        containerCurves = (suppressBendRadius ? ReinforcementHelper.removeBendRadius(containerCurves, br) : ReinforcementHelper.addBendRadius(containerCurves, br)).ToList();
                        ret = containerCurves;
                        break;
                    }
                default:
                    throw new Exception("Non supported class");
            }

            // Every class that reaches this point caches its result under the flat index. The
            // caller then gets the same list instance that the cache holds.
            if (!this.m_curves.ContainsKey(index))
                m_curves[index] = new Dictionary<CenterLinesMode, IList<Curve>>();
            this.m_curves[index][mode] = ret;
            return ret;
        }

        /// <summary>
        /// Packs the four flags into the cache key. Each combination maps to a distinct value
        /// between 0 and 15.
        /// </summary>
        CenterLinesMode getCenterLinesMode(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, bool processMultiPlanarDefinition)
        {
            CenterLinesMode mode = CenterLinesMode.Default;
            // Each flag sets its own bit, so for example adjustForSelfIntersection with
            // processMultiPlanarDefinition gives 1 | 8 = 9.
            if (adjustForSelfIntersection) mode |= CenterLinesMode.AdjustForSelfIntersection;
            if (suppressHooks) mode |= CenterLinesMode.SuppressHooks;
            if (suppressBendRadius) mode |= CenterLinesMode.SuppressBendRadius;
            if (processMultiPlanarDefinition) mode |= CenterLinesMode.MultiplanarCurves;
            return mode;
        }

        /// <summary>
        /// For containers, returns the curves of the whole item at the given index, with no
        /// bar-position transform applied, and caches them per item.
        /// </summary>
        public IList<Curve> GetCenterlineCurvesForItem(bool adjustForSelfIntersection, bool suppressHooks, bool suppressBendRadius, bool processMultiPlanarDefinition = false, int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.RebarInSystem:
                case RebarClass.FabricSheet:
                case RebarClass.FreeFormContainer:
                case RebarClass.FreeFormRebar:
                    // For these classes the index is passed on as a bar index, so the result
                    // matches GetCenterlineCurves, positioning included.
                    return GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, processMultiPlanarDefinition, index);
                case RebarClass.RebarContainer:
                    IList<Curve> ret;
                    CenterLinesMode mode = getCenterLinesMode(adjustForSelfIntersection, suppressHooks, suppressBendRadius, processMultiPlanarDefinition);

                    Dictionary<CenterLinesMode, IList<Curve>> dict;
                    if (m_containerItemCurves.TryGetValue(index, out dict))
                    {
                        if (dict.TryGetValue(mode, out ret))
                        {
                            return ret;
                        }
                    }


                    var item = m_rebarContainer.GetItem(index);
                    // Unlike GetCenterlineCurves, this does not check the shape for a multiplanar
                    // definition. The flag alone selects the multiplanar option.
                    ret = item.GetCenterlineCurves(adjustForSelfIntersection, suppressHooks, suppressBendRadius, processMultiPlanarDefinition ? MultiplanarOption.IncludeAllMultiplanarCurves : MultiplanarOption.IncludeOnlyPlanarCurves);
                    if (!suppressHooks && suppressBendRadius && ReinforcementHelper.hasHooks(this))
                    {
                        double rad = this.BendData(index).BarDiameter * 0.5 + this.BendData(index).HookBendRadius;
                        ret = ReinforcementHelper.removeBendRadius(ret, rad);

                    }
                    if (!this.m_containerItemCurves.ContainsKey(index))
                    {
                        this.m_containerItemCurves[index] = new Dictionary<CenterLinesMode, IList<Curve>>();
                    }
                    // This is the same item cache that GetCenterlineCurves reads. Entries stored
                    // here are later reused, and then positioned, by that method.
                    this.m_containerItemCurves[index][mode] = ret;

                    return ret;

                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// For containers with several items, or with a single bar, the path runs from the origin
        /// along the distance between the base points of the first and last item, projected onto
        /// the normal. When that distance is below tolerance, it falls back to the normal as the
        /// direction.
        /// </summary>
        public Line GetDistributionPath(int firstIndex = -1, int lastIndex = -1)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                    // Shape-driven bars return the accessor's own path unchanged.
                    return ShapeAccessor.GetDistributionPath();
                case RebarClass.FreeFormRebar:
                    {
                        if (this.m_rebar.LayoutRule != RebarLayoutRule.Single)
                        {
                            RebarFreeFormAccessor acc = FreeFormAccessor;
                            // A custom path is used only when the accessor has a valid server and
                            // its first curve is exactly a Line. The result is a new bound line
                            // between that line's end points.
                            Curve cv = acc?.HasValidServer() == true ? acc.GetCustomDistributionPath().FirstOrDefault() : null;
                            if (cv != null && cv.GetType() == typeof(Line))
                                return Line.CreateBound(cv.GetEndPoint(0), cv.GetEndPoint(1));
                            // With no custom straight path, the direction is taken between the
                            // first and last bar. The last bar's line is made unbound so the first
                            // start point projects onto it, which removes any offset along the
                            // bar.
                            IList<Curve> l1 = this.m_rebar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, 0);
                            IList<Curve> l2 = this.m_rebar.GetCenterlineCurves(false, true, true, MultiplanarOption.IncludeAllMultiplanarCurves, this.m_rebar.NumberOfBarPositions - 1);
                            // For bars without curves, a unit X line is returned so callers always
                            // get a bound line.
                            if (!l1.Any() || !l2.Any())
                                return Line.CreateBound(XYZ.Zero, XYZ.BasisX);


                            XYZ firstStart = l1.First().GetEndPoint(0);
                            XYZ lastStart = l2.First().GetEndPoint(0);
                            var lastLine = l2.First() as Line;
                            if (lastLine != null)
                            {
                                lastLine.MakeUnbound();
                                lastStart = lastLine.Project(firstStart).XYZPoint;
                            }

                            XYZ dir = lastStart - firstStart;
                            // Bars that sit on top of each other give a direction that is too
                            // short. The tangent at the start of the last bar's first curve is
                            // used then, or X when that curve is unbound.
                            if (dir.GetLength() <= GeomFunc.ShortCurveTolerance)
                                dir = l2.First().IsBound ? l2.First().ComputeDerivatives(0, true).BasisX : XYZ.BasisX;

                            return Line.CreateBound(XYZ.Zero, dir);

                        }
                        else
                            return Line.CreateBound(XYZ.Zero, Normal);
                    }
                case RebarClass.RebarInSystem:
                    // Bars in systems return Revit's own distribution path.
                    return m_rebarInSystem.GetDistributionPath();
                case RebarClass.RebarContainer:
                    // A container with one item laid out as a set uses that item's path directly.
                    if (m_rebarContainer.GetItem(0).LayoutRule != RebarLayoutRule.Single && m_rebarContainer.ItemsCount == 1)
                        return m_rebarContainer.GetItem(0).GetDistributionPath();

                    // -1 stands for the first and last item. Both indices then go through
                    // getBasePoint as flat bar indices.
                    if (firstIndex == -1)
                        firstIndex = 0;
                    if (lastIndex == -1)
                        lastIndex = m_rebarContainer.ItemsCount - 1;

                    XYZ basePoint = getBasePoint(firstIndex);
                    XYZ layoutPoint = getBasePoint(lastIndex);


                    // Projecting onto a line through the base point along Normal keeps only the
                    // offset along the normal. For example, a base (0,0,0), a last point (3,0,4)
                    // and normal Z give (0,0,4), and so a path of length 4.
                    Line layoutLine = Line.CreateUnbound(basePoint, Normal);
                    IntersectionResult res = layoutLine.Project(layoutPoint);
                    layoutPoint = res.XYZPoint;

                    if (layoutPoint.DistanceTo(basePoint) < GeomFunc.ShortCurveTolerance)
                    {
                        return Line.CreateBound(XYZ.Zero, Normal);
                    }
                    // The path always starts at the origin, so callers get a direction and length,
                    // not a location in the model.
                    return Line.CreateBound(XYZ.Zero, layoutPoint - basePoint);
                case RebarClass.FreeFormContainer:

                    // A free-form container gives a path along its normal, with the normal's
                    // length.
                    return Line.CreateBound(XYZ.Zero, Normal);
                default:
                    throw new Exception("Non supported class");
            }


        }


        public IList<Curve> GetCustomDistributionPath()
        {
            switch (m_class)
            {
                // Only free-form bars return their custom path, which can hold several curves. The
                // other supported classes wrap their straight distribution path in a one-element
                // list, and fabric sheets reach the default branch.
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetFreeFormAccessor().GetCustomDistributionPath();
                case RebarClass.Rebar:
                case RebarClass.RebarInSystem:
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return new List<Curve>() { GetDistributionPath() };
                default:
                    throw new Exception("Non supported class");
            }
        }
        public ElementId GetHostId()
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetHostId();
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.GetHostId();
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return m_rebarContainer.GetHostId();
                case RebarClass.FabricSheet:
                    // Fabric sheets report their host through the HostId property rather than
                    // through a method call.
                    return m_fabricSheet.HostId;
                default:
                    throw new Exception("Non supported class");
            }
        }

        public ElementId GetTypeId(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetTypeId();
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.GetTypeId();
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    // For containers, the index selects the item, and the item's bar type id is
                    // returned.
                    return m_rebarContainer.GetItem(index).BarTypeId;
                default:
                    throw new Exception("Non supported class");
            }
        }
        public ElementId GetHookTypeId(int iend, int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetHookTypeId(iend);
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.GetHookTypeId(iend);
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return m_rebarContainer.GetItem(index).GetHookTypeId(iend);
                default:
                    // Unlike most dispatch members here, unsupported classes, fabric sheets among
                    // them, get the invalid id instead of an exception.
                    return ElementId.InvalidElementId;

            }
        }
        public Autodesk.Revit.DB.Structure.RebarHookOrientation GetHookOrientation(int iend, int index = 0)
        {



            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetHookOrientation(iend);
                case RebarClass.RebarInSystem:
                    // Bars in systems have no orientation of their own, so it is derived from the
                    // owning system element.
                    var sysId = m_rebarInSystem.SystemId;
                    var sys = BrareRio.DBUtils.DocumentHelper.getElement(this.m_rebarInSystem.Document, sysId);
                    // If the system element cannot be found, the default enum value is returned.
                    if (sys == null)
                        return default(RebarHookOrientation);
                    if (sys.GetType() == typeof(AreaReinforcement))
                    {
                        RevitHookOrientationInternal rheo = ReinforcementHelper.getHookOrientation(this.m_rebarInSystem, (AreaReinforcement)sys);
                        return ReinforcementHelper.toRebarHookOrientation(rheo);

                    }
                    else if (sys.GetType() == typeof(PathReinforcement))
                    {
                        // Path reinforcement always maps to the Down orientation.
                        return ReinforcementHelper.toRebarHookOrientation(RevitHookOrientationInternal.Down);
                    }
                    // Any other system type triggers the project's assert and returns the default
                    // enum value.
                    Debug.rvt_assert(false, "Non supported rebar system type.");
                    return default(RebarHookOrientation);
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return m_rebarContainer.GetItem(index).GetHookOrientation(iend);
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// Spacing: 0 for a single layout or at most one position. For number-with-spacing it reads
        /// the element's spacing parameter. Otherwise it is the path length divided by the gaps;
        /// for example, a 2.0 path with 5 positions gives 0.5. Containers return the item's
        /// MaxSpacing directly.
        /// </summary>
        public double Spacing(int index = 0)
        {
            // The switch below sets layoutRule again for bars and bars in systems, and returns
            // early for containers. The value used afterwards therefore comes from the bar element
            // itself.
            RebarLayoutRule layoutRule = this.LayoutRule(index);
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    layoutRule = m_rebar.LayoutRule;
                    break;
                case RebarClass.RebarInSystem:
                    layoutRule = m_rebarInSystem.LayoutRule;
                    break;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    // Containers return the item's MaxSpacing at once, without looking at the
                    // layout rule or the position count.
                    return m_rebarContainer.GetItem(index).MaxSpacing;
                default:
                    throw new Exception("Non supported class");
            }
            int numberOfBarPositions = NumberOfBarPositions(index);
            if (layoutRule == RebarLayoutRule.Single || numberOfBarPositions <= 1)
                return 0;

            Parameter parameter;
            if (layoutRule == RebarLayoutRule.NumberWithSpacing)
            {
                // The spacing is read from a built-in parameter given by its numeric id. A missing
                // parameter gives 0.
                parameter = m_elem.get_Parameter((BuiltInParameter)(-1017013));
                if (parameter != null)
                    return parameter.AsDouble();
                return 0;
            }

            // For example, a path of length 2.0 with 5 positions has 4 gaps, giving a spacing of
            // 0.5.
            Autodesk.Revit.DB.Line distrPath = this.GetDistributionPath();
            return distrPath.Length / (numberOfBarPositions - 1);
        }
        public double ArrayLength(int index = 0)
        {
            double val = 0;
            switch (m_class)
            {
                case RebarClass.Rebar:
                    val = m_rebar.LayoutRule != RebarLayoutRule.Single ? ShapeAccessor.ArrayLength : 0;
                    break;
                case RebarClass.FreeFormRebar:
                    // Free-form bars have no array length of their own, so the approximate lengths
                    // of all custom path curves are added up.
                    val = m_rebar.LayoutRule != RebarLayoutRule.Single ? FreeFormAccessor.GetCustomDistributionPath().Sum(cv => cv.ApproximateLength) : 0;
                    break;
                case RebarClass.RebarInSystem:
                    val = m_rebarInSystem.LayoutRule != RebarLayoutRule.Single ? m_rebarInSystem.ArrayLength : 0;
                    break;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    val = m_rebarContainer.GetItem(index).LayoutRule != RebarLayoutRule.Single ? m_rebarContainer.GetItem(index).ArrayLength : 0;
                    break;
                default:
                    throw new Exception("Non supported class");
            }
            return val;
        }
        /// <summary>
        /// Both constructors call this only for elements that isSuitableElement admits, so the
        /// fabric sheet default branch is not reached from there.
        /// </summary>
        public double calculate_MaxSpacing
        {
            get
            {
                switch (m_class)
                {
                    case RebarClass.Rebar:
                    case RebarClass.FreeFormRebar:
                        // A single bar has no spacing, so 0 is returned before MaxSpacing is read.
                        if (m_rebar.LayoutRule == RebarLayoutRule.Single) return 0;
                        return m_rebar.MaxSpacing;
                    case RebarClass.RebarContainer:
                    case RebarClass.FreeFormContainer:
                        {
                            // Containers read the same numeric built-in parameter that Spacing
                            // reads from bars, and give 0 when it is missing.
                            Parameter arg = m_rebarContainer.get_Parameter((BuiltInParameter)(-1017013));
                            if (arg != null)
                                return arg.AsDouble();
                            return 0;
                        }
                    case RebarClass.RebarInSystem:
                        {
                            ElementId eid = m_rebarInSystem.SystemId;
                            var elem = BrareRio.DBUtils.DocumentHelper.getElement(this.m_rebarInSystem.Document, eid);
                            // A system element that cannot be found gives 0.
                            if (elem == null)
                                return 0;
                            if (elem.GetType() == typeof(AreaReinforcement))
                            {
                                // Area reinforcement holds up to four layer spacings. The one
                                // closest to the bar's own spacing parameter is reported.
                                List<double> spacings = new List<double>(4);
                                BuiltInParameter[] aPara = { (BuiltInParameter)(-1018121),
                                          (BuiltInParameter)(-1018122),
                                          (BuiltInParameter)(-1018123),
                                          (BuiltInParameter)(-1018124)
                                        };
                                foreach (BuiltInParameter para in aPara)
                                {
                                    Autodesk.Revit.DB.Parameter p = elem.get_Parameter(para);
                                    if (p != null)
                                        spacings.Add(p.AsDouble());
                                }
                                if (spacings.Count == 0)
                                    return 0;
                                // The reference is the bar's own value of the same built-in
                                // parameter that Spacing reads. Without it, 0 is returned.
                                Autodesk.Revit.DB.Parameter bst = m_rebarInSystem.get_Parameter((BuiltInParameter)(-1017013));
                                if (bst == null)
                                    return 0;
                                double dist = bst.AsDouble();
                                // The closest candidate wins. For example, layer spacings 0.1,
                                // 0.15, 0.2 and 0.25 with a bar value of 0.16 give 0.15. Because
                                // OrderBy is stable, a tie keeps the earlier listed layer.
                                return spacings.OrderBy(it => Math.Abs(it - dist)).First();
                            }
                            else if (elem.GetType() == typeof(PathReinforcement))
                            {
                                // Path reinforcement reads one spacing parameter, given by its
                                // numeric id, and gives 0 when it is missing.
                                Parameter p = elem.get_Parameter((BuiltInParameter)(-1018302));
                                if (p != null)
                                    return p.AsDouble();
                                return 0;
                            }
                            // Any other system type triggers the project's assert and gives 0.
                            Debug.rvt_assert(false, "Non supported rebar system type.");
                            return 0;
                        }
                    default:
                        throw new Exception("Non supported class");
                }

            }
        }
        public double GetBendRadius(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetBendData().BendRadius;
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.GetBendData().BendRadius;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return m_rebarContainer.GetItem(index).GetBendData().BendRadius;
                case RebarClass.FabricSheet:
                    // Fabric sheets have no bend data, so the radius comes from the wire type
                    // through the sheet type. A missing type stops with an exception.
                    ElementId eid = m_fabricSheet.GetTypeId();
                    FabricSheetType f_type = m_elem.Document.GetElement(eid) as FabricSheetType;
                    if (f_type == null) throw new Exception("FabricSheetType not found");
                    // Bend direction at its default value uses the major-direction wire type; any
                    // other value uses the minor one.
                    var ftwId = FabricSheet.BentFabricBendDirection == default(BentFabricBendDirection) ? f_type.MajorDirectionWireType : f_type.MinorDirectionWireType;
                    var ftw = m_elem.Document.GetElement(ftwId) as FabricWireType;
                    if (ftw == null) throw new Exception("FabricWireType not found");
                    // The wire's bend diameter is halved. For example, a bend diameter of 0.04
                    // gives a radius of 0.02.
                    return 0.5 * ftw.BendDiameter;
                default:
                    throw new Exception("Non supported class");
            }

        }
        public double Diameter(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetBendData().BarDiameter;
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.GetBendData().BarDiameter;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return m_rebarContainer.GetItem(index).GetBendData().BarDiameter;
                case RebarClass.FabricSheet:
                    ElementId eid = m_fabricSheet.GetTypeId();
                    FabricSheetType f_type = m_elem.Document.GetElement(eid) as FabricSheetType;
                    if (f_type == null) throw new Exception("FabricSheetType not found");
                    var ftwId = FabricSheet.BentFabricBendDirection == default(BentFabricBendDirection) ? f_type.MajorDirectionWireType : f_type.MinorDirectionWireType;
                    var ftw = m_elem.Document.GetElement(ftwId) as FabricWireType;
                    if (ftw == null) throw new Exception("FabricWireType not found");
                    // This uses the same choice of major or minor wire as GetBendRadius, and
                    // returns the wire diameter unchanged.
                    return ftw.WireDiameter;
                default:
                    throw new Exception("Non supported class");
            }

        }
        /// <summary>
        /// A single layout always counts as including its first bar. For bars, LayoutRule ignores
        /// the index; for containers, it selects the item.
        /// </summary>
        public bool IncludeFirstBar(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    if (this.LayoutRule(index) == RebarLayoutRule.Single)
                        return true;
                    return m_rebar.IncludeFirstBar;
                case RebarClass.RebarInSystem:
                    // Bars in systems always report that the first bar is included.
                    return true;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    if (this.LayoutRule(index) == RebarLayoutRule.Single)
                        return true;
                    return m_rebarContainer.GetItem(index).IncludeFirstBar;
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// This changes how the view presents the bar, so like any Revit edit it must run inside an
        /// open transaction.
        /// </summary>
        public void SetBarHiddenStatus(Autodesk.Revit.DB.View view, int index, bool hide)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    // Single layouts are skipped without notice, and so are views where
                    // presentation modes do not apply. No exception is raised in either case.
                    if (this.LayoutRule(index) != RebarLayoutRule.Single && this.m_rebar.CanApplyPresentationMode(view))
                    {
                        this.m_rebar.SetBarHiddenStatus(view, index, hide);
                    }
                    break;
                case RebarClass.RebarInSystem:
                    if (this.m_rebarInSystem.CanApplyPresentationMode(view))
                    {
                        this.m_rebarInSystem.SetBarHiddenStatus(view, index, hide);
                    }
                    break;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    {
                        int iItem, nri;
                        // The flat index is split, so the item decides whether the call applies
                        // and nri picks the bar inside that item.
                        this.GetIndices(index, out iItem, out nri);
                        if (this.LayoutRule(iItem) != RebarLayoutRule.Single && this.m_rebarContainer.GetItem(iItem).CanApplyPresentationMode(view))
                        {
                            this.m_rebarContainer.GetItem(iItem).SetBarHiddenStatus(view, nri, hide);
                        }
                        break;
                    }
                default:
                    throw new Exception("Non supported class");
            }
        }
        public bool isBarHidden(Autodesk.Revit.DB.View view, int index)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    // A single layout is never reported as hidden, without asking Revit.
                    if (this.LayoutRule(index) == RebarLayoutRule.Single)
                        return false;
                    return this.m_rebar.IsBarHidden(view, index);
                case RebarClass.RebarInSystem:
                    return this.m_rebarInSystem.IsBarHidden(view, index);
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    int iItem, nri;
                    this.GetIndices(index, out iItem, out nri);
                    if (this.LayoutRule(iItem) == RebarLayoutRule.Single)
                        return false;
                    return this.m_rebarContainer.GetItem(iItem).IsBarHidden(view, nri);
                default:
                    throw new Exception("Non supported class");
            }
        }
        public bool barsOnNormalSide(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                    if (m_rebar.LayoutRule == RebarLayoutRule.Single)
                        return true;
                    return ShapeAccessor.BarsOnNormalSide;
                case RebarClass.FreeFormRebar:
                    // Free-form bars are always treated as lying on the normal side.
                    return true;
                case RebarClass.RebarInSystem:
                    if (m_rebarInSystem.LayoutRule == RebarLayoutRule.Single)
                        return true;
                    return m_rebarInSystem.BarsOnNormalSide;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    if (m_rebarContainer.GetItem(index).LayoutRule == RebarLayoutRule.Single)
                        return true;
                    return m_rebarContainer.GetItem(index).BarsOnNormalSide;
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// This mirrors IncludeFirstBar: single layouts and bars in systems always report true.
        /// </summary>
        public bool IncludeLastBar(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    if (this.LayoutRule(index) == RebarLayoutRule.Single)
                        return true;
                    return m_rebar.IncludeLastBar;
                case RebarClass.RebarInSystem:
                    return true;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    if (this.LayoutRule(index) == RebarLayoutRule.Single)
                        return true;
                    return m_rebarContainer.GetItem(index).IncludeLastBar;
                default:
                    throw new Exception("Non supported class");
            }
        }
        public bool DoesBarExistAtPosition(int i)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.DoesBarExistAtPosition(i);
                case RebarClass.RebarInSystem:
                    // Only bars ask Revit whether a bar exists at a position. Bars in systems and
                    // containers report every position as present, and fabric sheets reach the
                    // default branch.
                    return true;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return true;
                default:
                    throw new Exception("Non supported class");
            }
        }

        public bool IsSolidInView(Autodesk.Revit.DB.View3D view)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.IsSolidInView(view);
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.IsSolidInView(view);
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    // For containers, the setting is read and written for the whole container, not
                    // per item.
                    return m_rebarContainer.IsSolidInView(view);
                default:
                    throw new Exception("Non supported class");
            }
        }
        public void SetSolidInView(Autodesk.Revit.DB.View3D view, bool solid)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    m_rebar.SetSolidInView(view, solid);
                    break;
                case RebarClass.RebarInSystem:
                    m_rebarInSystem.SetSolidInView(view, solid);
                    break;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    m_rebarContainer.SetSolidInView(view, solid);
                    break;
                default:
                    throw new Exception("Non supported class");
            }
        }
        public bool IsUnobscuredInView(Autodesk.Revit.DB.View view)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.IsUnobscuredInView(view);
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.IsUnobscuredInView(view);
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return m_rebarContainer.IsUnobscuredInView(view);
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// As with SetBarHiddenStatus, this changes a view setting and needs an open transaction.
        /// </summary>
        public void SetUnobscuredInView(Autodesk.Revit.DB.View view, bool unobscured)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    m_rebar.SetUnobscuredInView(view, unobscured);
                    break;
                case RebarClass.RebarInSystem:
                    m_rebarInSystem.SetUnobscuredInView(view, unobscured);
                    break;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    m_rebarContainer.SetUnobscuredInView(view, unobscured);
                    break;
                default:
                    throw new Exception("Non supported class");
            }

        }
        public RebarBendData BendData(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetBendData();
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.GetBendData();
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return m_rebarContainer.GetItem(index).GetBendData();
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// initializeRounding relies on this to choose between rebar and fabric rounding settings.
        /// The result is cast to RebarRoundingManager or FabricRoundingManager there.
        /// </summary>
        public ReinforcementRoundingManager GetRebarRoundingManager()
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return m_rebar.GetReinforcementRoundingManager();
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.GetReinforcementRoundingManager();
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return m_rebarContainer.GetReinforcementRoundingManager();
                case RebarClass.FabricSheet:
                    return m_fabricSheet.GetReinforcementRoundingManager();
                default:
                    throw new Exception("Non supported class");
            }

        }

        public double MultiplanarDepth(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                    // Only shape-driven bars whose shape has a multiplanar definition report a
                    // depth. Every other supported class gives 0.
                    var multiPlanarDef = RebarShape.GetMultiplanarDefinition();
                    return multiPlanarDef != null ? ShapeAccessor.MultiplanarDepth : 0;
                case RebarClass.RebarInSystem:
                    return 0;
                case RebarClass.RebarContainer:
                    return 0;
                case RebarClass.FabricSheet:
                    return 0;
                case RebarClass.FreeFormRebar:
                    return 0;
                case RebarClass.FreeFormContainer:
                    return 0;
                default:
                    throw new Exception("Non supported class");
            }
        }
        public bool IsStraightRebarSet(int index = 0)
        {

            // The number of positions comes from NumberOfBarPositions(index), while each loop step
            // asks for the curves of flat bar index i.
            for (int i = 0; i < NumberOfBarPositions(index); ++i)
            {
                IList<Curve> lines = this.GetCenterlineCurves(false, true, true, false, i);
                // A bar counts as straight only when it has no curve other than a Line and at most
                // one curve. A bar with no curves passes both tests.
                if (lines.Any(o => !(o is Line)))
                    return false;
                else if (lines.Count > 1)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// The normal is derived per class. For free-form bars the order is: curve-set analysis,
        /// then a view-based cross product for bars whose constraints cannot be edited, then the
        /// host-surface face normal. If there are no curves, the active section or plan view
        /// direction is used, else Z.
        /// </summary>
        public XYZ calculateNormal(int index = 0)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                    // Shape-driven bars take the normal from their accessor.
                    return ShapeAccessor.Normal;
                case RebarClass.FreeFormRebar:
                {
                        // The empty check below looks at bar 0, whatever index is passed.
                        var cvs = GetCenterlineCurves(false, true, true, false, 0).ToList();

                        if (!cvs.Any())
                        {
                            Application.Instance.logWarning(string.Format("Rebar {0} has not curves", m_elem.Id.IntegerValue));

                            // With no curves at all, an active section or plan view supplies its
                            // view direction. Any other view, or none, gives Z.
                            if (m_elem.Document.ActiveView != null && (m_elem.Document.ActiveView is ViewSection || m_elem.Document.ActiveView is ViewPlan))
                                return m_elem.Document.ActiveView.ViewDirection;
                            return XYZ.BasisZ;
                        }
                        // Analysing the curve set comes first. Only when it finds no consistent
                        // normal do the constraint-based steps below run.
                        var ret = calcNormalOfFreeForm();
                        if (ret != null)
                        {
                            return ret;
                        }

                        if (!m_rebar.ConstraintsCanBeEdited())
                        {
                            var xAxis = cvs.First().ComputeDerivatives(0, true).BasisX;
                            // The tangent at the start of the first curve is crossed with the
                            // reversed view direction and then normalized. A zero result means the
                            // bar runs along the view direction.
                            var normal = xAxis.CrossProduct(m_elem.Document.ActiveView.ViewDirection.Negate()).Normalize();

                            if (!normal.IsZeroLength())
                                return normal;

                            // Non-coplanar curves are reduced to their first curve, so
                            // assignBarNormal always gets a planar input.
                            var lcvs = GetCenterlineCurves(false, true, true, false, index).ToList();
                            List<Curve> svcvs;
                            if (!GeomFunc.areCurvesCoplanar(lcvs, 0.00000001))
                            {
                                svcvs = new List<Curve>(1);
                                svcvs.Add(lcvs.First());
                            }
                            else
                                svcvs = lcvs;
                            return ReinforcementHelper.assignBarNormal(svcvs);
                        }
                        var mgr = m_rebar.GetRebarConstraintsManager();
                        var handles = mgr.GetAllConstrainedHandles();
                        // With no constrained handles there is no host face to read, so the first
                        // curve alone sets the normal.
                        if (!handles.Any())
                            return ReinforcementHelper.assignBarNormal(cvs.First());
                        var hostNormal = XYZ.BasisX;
                        // Prefers the handle named "Host Surface". Otherwise it takes the second
                        // handle, so at least two handles must exist.
                        var hs = handles.FirstOrDefault(hd => hd.GetHandleType() == (RebarHandleType)5 && hd.GetHandleName() == "Host Surface") ?? handles[1];
                        // The constraint on the chosen handle gives the host face reference. Its
                        // geometry must be a Face for the normal to be read from it.
                        var constHs = mgr.GetCurrentConstraintOnHandle(hs);
                        var hostRef = constHs.GetTargetHostFaceReference(0);
                        var hostElem = m_rebar.Document.GetElement(hostRef);
                        var geo = hostElem.GetGeometryObjectFromReference(hostRef) as Face;
                        if (geo == null)
                        {
                            Debug.rvt_assert(false, "Cannot define Rebar normal from Host Surface");
                            return ReinforcementHelper.assignBarNormal(cvs.First());
                        }
                        // The face normal at the reference's UV point is reversed, so the returned
                        // normal points into the host rather than out of it.
                        hostNormal = geo.ComputeNormal(hostRef.UVPoint).Negate();
                        return hostNormal;
                    }
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.Normal;
                case RebarClass.RebarContainer:
                {
                        RebarContainerItem isPolar = null;
                        // The first item that is not a single straight line ends the scan and
                        // marks the set as polar-like.
                        for (int i = 0; i < this.m_rebarContainer.ItemsCount; i++)
                        {
                            var cvs = this.GetCenterlineCurvesForItem(false, true, true, false, i);
                            // Any item that is not a single straight line marks the set as
                            // polar-like. Its normal is then taken from the item at the requested
                            // index.
                            if (cvs.Count > 1 || !(cvs.First() is Line))
                            {
                                isPolar = this.m_rebarContainer.GetItem(index);
                                break;
                            }
                        }
                        XYZ ret = null;
                        // Only straight sets with more than one item take the geometric route
                        // below. A single item, or a polar-like set, uses an item's Revit normal.
                        if (isPolar == null && this.m_rebarContainer.ItemsCount > 1)
                        {
                            var curves = this.GetCenterlineCurves(false, true, true, false, index);
                            // For straight multi-item sets, the normal lies in the plane of the
                            // bar and its neighbour offset, perpendicular to the bar. Index 0
                            // pairs with item 1.
                            XYZ p1 = this.getBasePoint(Math.Max(0, index - 1));
                            // Two neighbouring items give the offset between bars. For example,
                            // index 0 uses items 0 and 1, and index 3 uses items 2 and 3.
                            XYZ p2 = this.getBasePoint(Math.Max(1, index));
                            XYZ crossVec = p2 - p1;
                            XYZ cv0 = curves.First().GetEndPoint(1) - curves.First().GetEndPoint(0); //bar direction
                            // For example, an offset of (0,1,0) and a bar direction of (1,0,0)
                            // give (0,0,-1) here, and then (0,-1,0) below. The normal thus lies in
                            // the bar plane, opposite to the offset.
                            XYZ cross = crossVec.CrossProduct(cv0).Normalize();
                            ret = cross.CrossProduct(cv0).Normalize();
                            // When the offset runs parallel to the bar, the cross product is zero,
                            // and the item's own normal is used.
                            if (ret.IsZeroLength())
                            {
                                ret = m_rebarContainer.GetItem(index).Normal;
                            }
                        }
                        else
                        {
                            // The polar item was fetched with the requested index, so both routes
                            // give the normal of the item at index.
                            ret = (isPolar ?? m_rebarContainer.GetItem(index)).Normal;
                        }

                        return ret;
                    }
                case RebarClass.FabricSheet:
                case RebarClass.FreeFormContainer:
                    {
                        // Fabric sheets and free-form containers derive the normal from their
                        // centerline curves alone.
                        IList<Curve> cvs = GetCenterlineCurves(false, true, true, false, index).ToList();
                        List<Curve> svcvs;
                        if (!GeomFunc.areCurvesCoplanar(cvs, 0.00000001))
                        {
                            svcvs = new List<Curve>(1);
                            svcvs.Add(cvs.First());
                        }
                        else
                            svcvs = cvs.ToList();
                        return ReinforcementHelper.assignBarNormal(svcvs);
                    }
                default:
                    throw new Exception("Non supported class");
            }
        }

        /// <summary>
        /// A single curve never counts as 3D; at least two curves must fail the coplanarity test
        /// with a tolerance of 1e-8.
        /// </summary>
        static private bool is3D(IList<Curve> curves)
        {
            return curves.Count > 1 && !GeomFunc.areCurvesCoplanar(curves, 0.00000001);
        }

        /// <summary>
        /// Returns null when no single consistent normal exists: 3D bars in a set, a 3D straight
        /// set, a degenerate plane, or bars whose normals are not codirectional.
        /// </summary>
        XYZ calcNormalOfFreeForm(int index = 0)
        {
            IList<Curve> curves0 = this.GetCenterlineCurves(false, true, true, false, 0);
            if (is3D(curves0))
            {
                // A 3D bar that belongs to a set gives null. A single 3D bar takes the helper's
                // normal.
                if (this.LayoutRule(0) != RebarLayoutRule.Single) return null;
                return ReinforcementHelper.assignBarNormal(curves0.ToList());
            }

            // With one position there is no neighbour to compare, so bar 0's normal is the answer.
            if (this.NumberOfBarPositions(index) == 1)
                return ReinforcementHelper.assignBarNormal(curves0.ToList());


            List<Curve> l = new List<Curve>();
            XYZ n;
            // The curves of every bar position are gathered, so planarity can be tested over the
            // whole set.
            for (int i = 0; i < this.NumberOfBarPositions(index); i++)
            {
                IList<Curve> lnew = this.GetCenterlineCurves(false, true, true, false, i);
                l.AddRange(lnew);
            }
            if (this.IsStraightRebarSet(index))
            {
                if (is3D(l)) //Attention: l can be a concatenated rebarSet
                    return null;

                // Needs at least two bar positions, which the single-position return above
                // guarantees.
                IList<Curve> curves1 = this.GetCenterlineCurves(false, true, true, false, 1);
                XYZ p0 = curves0.First().GetEndPoint(0);
                XYZ p1 = curves0.First().GetEndPoint(1);
                XYZ p2 = curves1.First().GetEndPoint(0);

                // Three points span the sheet: both ends of bar 0 and the start of bar 1. A null
                // result means the helper found no usable plane.
                XYZ sheetNormal = DBUtils.GeometryHelper.calculateSurfaceNormal(new List<XYZ> { p0, p1, p2 });
                if (sheetNormal == null)
                    return null;
                Line zline = (Line)curves0.First();
                // For example, if bar 0 runs along X and the helper returns a sheet normal of +Z,
                // the result is X × Z = (0,-1,0).
                return zline.Direction.CrossProduct(sheetNormal); // dir x sheetNormal
            }
            else
            {
                // Shaped bars that together lie in one plane share bar 0's normal.
                if (!is3D(l))
                {
                    return ReinforcementHelper.assignBarNormal(curves0.ToList());
                }
                else
                {
                    //filter rebars in centerline plane
                    n = ReinforcementHelper.assignBarNormal(curves0.ToList());


                    // Every later bar must be planar by itself and must give a normal
                    // codirectional with bar 0's; the first bar that fails ends the search with
                    // null.
                    for (int i = 1; i < this.NumberOfBarPositions(index); i++)
                    {
                        IList<Curve> curves = this.GetCenterlineCurves(false, true, true, false, i);
                        if (is3D(curves))
                            return null;

                        XYZ n1 = ReinforcementHelper.assignBarNormal(curves.ToList());
                        if (n1 == null)
                            return null;
                        if (!DBUtils.GeometryHelper.isCodirectional(n, n1))
                        {

                            return null;
                        }
                    }
                }
            }

            return n;
        }

        /// <summary>
        /// For free-form bars and containers, the transform is a pure translation between bar 0 and
        /// the requested bar, measured at the start or end point. Polar sets also rotate around the
        /// axis spanned by the normals of bars 0 and 1.
        /// </summary>
        public Autodesk.Revit.DB.Transform GetBarPositionTransform(int index, bool isStart = true)
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                    // Shape-driven bars return Revit's own position transform.
                    return ShapeAccessor.GetBarPositionTransform(index);
                case RebarClass.FreeFormRebar:
                    // Bar 0 is the reference, so its transform is the identity.
                    if (index == 0)
                        return Transform.Identity;
                    Transform ret = Transform.Identity;
                    XYZ p0 = isStart ? this.getBasePoint(0) : this.getEndPoint(0);
                    XYZ p = isStart ? this.getBasePoint(index) : this.getEndPoint(index);
                    // Only the origin is set, so this is a pure shift. For example, a bar 0 base
                    // of (0,0,0) and a bar 3 base of (0,0.6,0) give a translation of (0,0.6,0).
                    ret.Origin = p - p0;
                    return ret;
                case RebarClass.RebarInSystem:
                    return m_rebarInSystem.GetBarPositionTransform(index);
                case RebarClass.RebarContainer:
                    Transform trans = Transform.Identity;
                    int iItem, nri;
                    GetIndices(index, out iItem, out nri);
                    // getBasePoint and getEndPoint take flat bar indices, so the shift runs from
                    // bar 0 to the bar at index.
                    XYZ p00 = isStart ? this.getBasePoint(0) : this.getEndPoint(0);
                    XYZ pp = isStart ? this.getBasePoint(index) : this.getEndPoint(index);
                    trans.Origin = pp - p00;
                    if (isPolarRebarSet(m_elem) && index > 0)
                    {
                        XYZ cvUp = this.calculateNormal(0);
                        XYZ cvLeft = this.calculateNormal(1);
                        XYZ cvCo = this.calculateNormal(index);
                        // The rotation axis is normal to the planes of bars 0 and 1, and the angle
                        // is measured from bar 0's normal to the normal at index.
                        XYZ rotAxis = cvUp.CrossProduct(cvLeft).Normalize();
                        // When the normals of bars 0 and 1 are parallel, the axis has no length,
                        // and the translation is returned unchanged.
                        if (rotAxis.GetLength() > 0)
                        {
                            double ang = cvUp.AngleOnPlaneTo(cvCo, rotAxis);

                            Transform rotTrans = Transform.CreateRotationAtPoint(rotAxis, ang, p00);
                            trans *= rotTrans;
                        }
                    }
                    return trans;
                case RebarClass.FreeFormContainer:
                    // A free-form container always gives the identity, for every index.
                    return Transform.Identity;
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// Only bars ask Revit; every other supported class reports shape-driven.
        /// </summary>
        public bool IsRebarShapeDriven()
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return this.m_rebar.IsRebarShapeDriven();
                case RebarClass.RebarInSystem:
                case RebarClass.RebarContainer:
                case RebarClass.FabricSheet:
                case RebarClass.FreeFormContainer:
                    return true;
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// Only bars can be free-form here. A free-form container still reports false.
        /// </summary>
        public bool IsRebarFreeForm()
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return this.m_rebar.IsRebarFreeForm();
                case RebarClass.RebarInSystem:
                case RebarClass.RebarContainer:
                case RebarClass.FabricSheet:
                case RebarClass.FreeFormContainer:
                    return false;
                default:
                    throw new Exception("Non supported class");
            }
        }
        public RebarFreeFormAccessor GetFreeFormAccessor()
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.RebarInSystem:
                case RebarClass.RebarContainer:
                case RebarClass.FabricSheet:
                case RebarClass.FreeFormContainer:
                    return null;
                case RebarClass.FreeFormRebar:
                    return this.FreeFormAccessor;
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// Only the Rebar class gets an accessor; free-form bars and all other classes get null.
        /// </summary>
        public RebarShapeDrivenAccessor GetShapeDrivenAccessor()
        {
            switch (m_class)
            {
                case RebarClass.Rebar:
                    return this.ShapeAccessor;
                case RebarClass.RebarInSystem:
                case RebarClass.RebarContainer:
                case RebarClass.FabricSheet:
                case RebarClass.FreeFormRebar:
                case RebarClass.FreeFormContainer:
                    return null;
                default:
                    throw new Exception("Non supported class");
            }
        }
        /// <summary>
        /// Index 0 means the first existing bar, so it skips to position 1 when the first bar is
        /// excluded. Multiplanar curves are included here but not in getEndPoint.
        /// </summary>
        public XYZ getBasePoint(int index = 0)
        {
            int i = 0;
            if (index == 0)
            {
                int n;
                // When the first bar of a set is excluded, index 0 is moved to position 1, so the
                // point always lies on a bar that exists.
                if (this.LayoutRule(index) == RebarLayoutRule.Single || this.IncludeFirstBar(index))
                    n = 0;
                else
                    n = 1;
                i = n;
            }
            else i = index;
            // The first curve's start is the base point. For example, a bar running from (0,0,0)
            // to (2,0,0) has its base point at (0,0,0).
            IList<Curve> cvs = this.GetCenterlineCurves(false, true, true, true, i);
            Curve cv = cvs.First();
            return cv.GetEndPoint(0);
        }
        public XYZ getEndPoint(int index = 0)
        {
            int i = 0;
            if (index == 0)
            {
                int n;
                if (this.LayoutRule(index) == RebarLayoutRule.Single || this.IncludeFirstBar(index))
                    n = 0;
                else
                    n = 1;
                i = n;
            }
            else i = index;
            // The last curve's end is the end point, so for a hooked bar it lies at the end of the
            // final segment.
            IList<Curve> cvs = this.GetCenterlineCurves(false, true, true, false, i);
            Curve cv = cvs.Last();
            return cv.GetEndPoint(1);
        }
        /// <summary>
        /// The item's own first curve is moved by this instance's bar-position transform at
        /// nrInItem, and then its start is returned.
        /// </summary>
        XYZ getBasePoint(RebarContainerItem item, int nrInItem = 0)
        {
            IList<Curve> cvs = item.GetCenterlineCurves(false, true, true);
            Curve cv = cvs.FirstOrDefault();
            // An item without curves gives the origin instead of failing.
            if (cv == null)
                return XYZ.Zero;

            // Excluded first bars never serve as the reference position.
            if (item.LayoutRule != RebarLayoutRule.Single && !item.IncludeFirstBar) //!item.IncludeFirstBar => bad linestyle problem solved, item.IncludeFirstBar => normal selection behavior
                nrInItem = Math.Max(1, nrInItem);


            var trans = this.GetBarPositionTransform(nrInItem);
            cv = cv.CreateTransformed(trans);
            return cv.GetEndPoint(0);
        }
        XYZ getEndPoint(RebarContainerItem item, int nrInItem = 0)
        {
            // Unlike the base-point variant, this overload does not guard against an item without
            // curves.
            IList<Curve> cvs = item.GetCenterlineCurves(false, true, true);
            Curve cv = cvs.Last();

            if (item.LayoutRule != RebarLayoutRule.Single && !item.IncludeFirstBar) //!item.IncludeFirstBar => bad linestyle problem solved, item.IncludeFirstBar => normal selection behavior
                nrInItem = Math.Max(1, nrInItem);

            var trans = this.GetBarPositionTransform(nrInItem);
            cv = cv.CreateTransformed(trans);


            return cv.GetEndPoint(1);
        }

        public Element getSystemOrFabricArea()
        {
            Element el = null;
            ElementId eid = null;
            // Only fabric sheets and bars in systems have an owner. Every other class returns
            // null.
            if (this.m_fabricSheet != null)
            {
                eid = this.m_fabricSheet.FabricAreaOwnerId;
            }
            if (this.m_rebarInSystem != null)
            {
                eid = this.m_rebarInSystem.SystemId;
            }
            // A missing or invalid owner id also gives null, without a document lookup.
            if (eid != null && eid != ElementId.InvalidElementId)
            {
                el = this.Document.GetElement(eid);
            }
            return el;
        }

        public DistributionType DistributionType
        {
            get
            {
                switch (m_class)
                {
                    case RebarClass.Rebar:
                    case RebarClass.FreeFormRebar:
                        return m_rebar.DistributionType;
                    case RebarClass.RebarInSystem:
                        return DistributionType.Uniform;
                    case RebarClass.RebarContainer:
                    case RebarClass.FreeFormContainer:
                        // Containers are classed as varying-length only when their name marks them
                        // as a variable set.
                        if (isVariableRebarSet(m_elem))
                            return DistributionType.VaryingLength;
                        else
                            return DistributionType.Uniform;
                    default:
                        throw new Exception("Non supported class");
                }
            }
        }

        /// <summary>
        /// Only bars carry couplers here; bars in systems and containers give the invalid id, and
        /// fabric sheets reach the default branch.
        /// </summary>
        public ElementId GetCouplerId(int end)
        {
            switch (this.m_class)
            {
                case RebarClass.Rebar:
                case RebarClass.FreeFormRebar:
                    return this.m_rebar.GetCouplerId(end);
                case RebarClass.RebarInSystem:
                    return ElementId.InvalidElementId;
                case RebarClass.RebarContainer:
                case RebarClass.FreeFormContainer:
                    return ElementId.InvalidElementId;
                default:
                    throw new Exception("Non supported class");
            }
        }

        public double TotalLength
        {
            get
            {
                switch (m_class)
                {
                    case RebarClass.Rebar:
                    case RebarClass.FreeFormRebar:
                        return m_rebar.TotalLength;
                    case RebarClass.RebarInSystem:
                        return m_rebarInSystem.TotalLength;
                    case RebarClass.RebarContainer:
                    case RebarClass.FreeFormContainer:
                        // Containers add up the total lengths of their items.
                        return m_rebarContainer.Sum(it => it.TotalLength);
                    default:
                        throw new Exception("Non supported class");
                }
            }
        }

        /// <summary>
        /// True when some container item's start point lies more than 0.001 off the plane of the
        /// reference bar and its distribution offset. Fewer than two items, or fewer than three
        /// bars in total, count as in plane.
        /// </summary>
        public static bool barsNotInPlane(Element cont, int index = 0)
        {
            if (!(cont is RebarContainer))
                return false;
            // This binds to the first constructor, which throws when the container has no items.
            IRebarElement rbel = new IRebarElement(cont);
            // Fewer than three points cannot define a plane.
            if (Math.Max(rbel.Anz, rbel.m_rebarContainer.ItemsCount) < 3 || rbel.m_rebarContainer.ItemsCount < 2)
                return false; //not enught information, assume bars with coincident ends are always the same bar, not tz.e. needed min 2 not inplane liens needed to define palne
            // The first curve of the item at index is the reference line for the plane.
            var refLine = rbel.m_rebarContainer.GetItem(index).GetCenterlineCurves(false, true, true).First();
            XYZ p3 = null;
            Curve dPath = rbel.m_rebarContainer.GetItem(index).GetDistributionPath();
            // When the item has no usable path, the start of item 1 is the third point. Otherwise
            // the reference start is shifted by the path vector.
            if (rbel.m_rebarContainer.GetItem(index).GetDistributionPath() == null || rbel.m_rebarContainer.GetItem(index).GetDistributionPath().Length < 0.001)
                p3 = rbel.m_rebarContainer.GetItem(1).GetCenterlineCurves(false, true, true).First().GetEndPoint(0);
            else
                p3 = refLine.GetEndPoint(0) + dPath.GetEndPoint(1) - dPath.GetEndPoint(0);
            // A null result means the three points are collinear, and the bars are then treated as
            // lying in plane.
            var pts = DBUtils.CurveGeometryHelper.findPointsDefiningPlane(new List<XYZ>() {  refLine.GetEndPoint(0),
                                                                                     refLine.GetEndPoint(1),
                                                                                     p3 });
            if (pts == null)
                return false;

            Plane pln = Plane.CreateByThreePoints(refLine.GetEndPoint(0), refLine.GetEndPoint(1), p3);

            // Each item is tested only by the start point of its first curve. The tolerance is
            // 0.001 on either side of the plane.
            foreach (var it in rbel.m_rebarContainer)
            {
                double dist = DBUtils.GeometryHelper.distanceToPlane(pln, it.GetCenterlineCurves(false, true, true).First().GetEndPoint(0));
                if (Math.Abs(dist) > 0.001)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Finds the bar position nearest to insPt and returns it. insPt is snapped to that bar's
        /// start point, but not for end marks. After the call, intSubPos holds the container item
        /// index plus 1, while the return value is the flat position.
        /// </summary>
        public int getIndexFromPoint(ref XYZ insPt, ref int intSubPos, ref int indexItem, ref int indexNrInItem, bool isRebarEndMark = false, int anz = 0, int indexfirst = -1, int indexLast = -1)
        {
            //Enabled abilty to switch between different RebarContainer or RebarSet leg
            //Enables doupleclick on rebar to give rebar as char except for hidden Containers/Sets
            double distmin = 99999;
            XYZ returnpt = null;


            // The first bar is used as the reference for both ends.
            XYZ startpt = this.getBasePoint(0);
            XYZ endpt = this.getEndPoint(0);
            // Measures from whichever bar end is closer to the picked point, so that picks near
            // the far end still project onto a layout line through that end.
            if (insPt.DistanceTo(startpt) > insPt.DistanceTo(endpt))
            {
                startpt = endpt;
                endpt = this.getBasePoint(0);
            }

            // The layout line runs through the chosen end along the direction of the distribution
            // path between indexfirst and indexLast.
            Line layoutLine = Line.CreateUnbound(startpt, this.GetDistributionPath(indexfirst, indexLast).Direction);
            IntersectionResult res = layoutLine.Project(insPt);
            XYZ point = res.XYZPoint;

            // A count of 0 means all bars, as given by Anz.
            anz = anz == 0 ? this.Anz : anz;
            for (int i = 0; i < anz; ++i)
            {
                // Positions where no bar exists are skipped, so they can never be chosen.
                if (this.DoesBarExistAtPosition(i))
                {
                    Transform trans = null;
                    trans = this.GetBarPositionTransform(i);

                    XYZ p3 = trans.OfPoint(startpt);
                    double dist = 0;
                    // Non-polar sets are compared along the distribution line. For polar sets the
                    // distances from both bar ends to the point are summed, because rotated bars
                    // are not spread along one line.
                    if (!isPolarRebarSet(m_elem))
                    {
                        res = layoutLine.Project(p3);
                        p3 = res.XYZPoint;
                        dist = p3.DistanceTo(point);
                    }
                    else
                    {
                        XYZ p4 = trans.OfPoint(endpt);
                        dist = p3.DistanceTo(insPt) + p4.DistanceTo(insPt);
                    }
                    // The comparison is strict, so on equal distances the lower position wins.
                    if (dist < distmin)
                    {
                        distmin = dist;
                        returnpt = p3;
                        intSubPos = i; //Id to pass out the barposition
                    }
                }
            }

            // If no bar was chosen, intSubPos keeps the caller's value and is returned as it was,
            // while insPt and both indices stay untouched.
            int ret = intSubPos;
            if (returnpt != null)
            {
                if (!isRebarEndMark) //needed because rebarendmark does not work with annotation crop
                    insPt = returnpt;
                // The chosen flat position is split into container item and position within the
                // item.
                this.GetIndices(intSubPos, out indexItem, out indexNrInItem);


                // The item is reported 1-based. The flat index was already captured in ret before
                // this overwrite.
                intSubPos = indexItem + 1;
            }

            return ret;
        }

        /// <summary>
        /// Turns a flat bar index into (container item, position within item). Non-container
        /// classes return the index unchanged with position 0. When a distribution-line list is
        /// set, that list decides the mapping. Otherwise the per-item bar positions are counted up
        /// in order; for example, with items of 3 and 4 positions, index 5 maps to item 1, position
        /// 2. An index past the total leaves item 0, position 0.
        /// </summary>
        public void GetIndices(int index, out int indexItem, out int indexNrInItem)
        {
            indexItem = index;
            indexNrInItem = 0;
            // For every class other than RebarContainer, the index is passed through as the item,
            // with position 0.
            if (m_class != RebarClass.RebarContainer) return;
            indexItem = 0;

            int totNr = 0;
            // The list is used only when it holds the index. A shorter list falls back to counting
            // bar positions per item.
            if (m_paramOnDistrLineList != null && m_paramOnDistrLineList.Count > index)
            {
                Debug.rvt_assert(index >= 0 && index < m_paramOnDistrLineList.Count);
                indexItem = m_paramOnDistrLineList.ElementAt(index).Value.Key;
                indexNrInItem = m_paramOnDistrLineList.ElementAt(index).Value.Value;
                return;
            }



            // The count is taken from the item and stored the first time it is needed.
            for (int i = 0, e = m_rebarContainer.ItemsCount; i < e; ++i)
            {
                int val;
                if (!m_numberOfBarPositions.TryGetValue(i, out val))
                {
                    var item = m_rebarContainer.GetItem(i);
                    val = item.NumberOfBarPositions;
                    m_numberOfBarPositions[i] = val;
                }

                // The first item whose running total passes the index holds the bar.
                if (totNr + val > index)
                {
                    indexItem = i;
                    indexNrInItem = index - totNr;
                    break;
                }
                // For example, with items of 3 and 4 positions, index 2 stops at item 0, while
                // index 3 adds 3 and stops at item 1, position 0.
                totNr += val;

            }
        }

        /// <summary>
        /// Works only with a distribution-line list: it counts list entries up to the wanted
        /// occurrence of the item. Otherwise it returns 0.
        /// </summary>
        public int GetIndex(int indexItem, int indexNrInItem)
        {
            int nr = 0;

            // Anything other than a container gives 0.
            if (m_rebarContainer == null)
                return nr;

            int totNr = 0;
            int nrInItem = 0;
            if (m_paramOnDistrLineList != null)
            {
                // Entries are walked in running-length order. For example, with item keys
                // [0,0,1,1,1], GetIndex(1,2) returns 4: that is the fifth entry and the third
                // entry of item 1.
                foreach (var val in m_paramOnDistrLineList.Values)
                {
                    int currIndexItem = val.Key;
                    if (currIndexItem == indexItem)
                    {
                        if (nrInItem == indexNrInItem)
                            return totNr;

                        nrInItem++;
                    }
                    totNr++;
                }
            }

            // If the pair is not found, or there is no list, the result is 0, which cannot be told
            // apart from a real first position.
            return nr;
        }

        public int GetFirstIndex()
        {
            int nr = 0;

            if (m_rebarContainer == null)
                return nr;

            if (m_paramOnDistrLineList != null)
            {
                // Entries are walked in running-length order. The flat position of the first entry
                // with in-item position 0 is returned.
                foreach (var val in m_paramOnDistrLineList.Values)
                {
                    // Returns the flat position of the first entry whose in-item position is 0.
                    int currIndexItem = val.Value;
                    if (currIndexItem == 0)
                        return nr;

                    nr++;
                }
            }

            // Without a list the result is 0. If no entry matches, it is the list's count.
            return nr;
        }

        public int GetLastIndex()
        {
            int nr = 0;

            if (m_rebarContainer == null)
                return nr;

            if (m_paramOnDistrLineList != null)
            {
                foreach (var val in m_paramOnDistrLineList.Values)
                {
                    // Returns the flat position of the first entry whose in-item position equals
                    // the list count minus 1. If none matches, it returns the list count.
                    int currIndexItem = val.Value;
                    if (currIndexItem == m_paramOnDistrLineList.Count - 1)
                        return nr;

                    nr++;
                }
            }

            // As in GetFirstIndex, having no list gives 0.
            return nr;

        }

        /// <summary>
        /// Rounding values are converted from the display unit to meters; for example, 10 in
        /// centimeters becomes 0.1. If no manager is available, the rounding stays 0 with the
        /// Nearest method.
        /// </summary>
        void initializeRounding()
        {
            // A null manager leaves the 0 and Nearest defaults set by the constructor.
            var mgr = GetRebarRoundingManager();
            if (mgr == null)
                return;

            // The factor turns one display unit into meters. Multiplying by it converts each
            // rounding value.
            double factor = UnitUtils.Convert(1, mgr.LengthDisplayUnit, DisplayUnitType.DUT_METERS);
            if (m_class != RebarClass.FabricSheet)
            {
                var roundingSettings = mgr as RebarRoundingManager;
                // If the manager is not of the expected rounding type, nothing is changed.
                if (roundingSettings == null)
                    return;
                m_applicableSegmentLengthRounding = roundingSettings.ApplicableSegmentLengthRounding * factor;
                m_applicableTotalLengthRounding = roundingSettings.ApplicableTotalLengthRounding * factor;
                m_applicableSegmentLengthRoundingMethod = roundingSettings.ApplicableSegmentLengthRoundingMethod;
                m_applicableTotalLengthRoundingMethod = roundingSettings.ApplicableTotalLengthRoundingMethod;
            }
            else
            {
                // Fabric sheets read the same four settings, but from a FabricRoundingManager.
                var roundingSettings = mgr as FabricRoundingManager;
                if (roundingSettings == null)
                    return;
                m_applicableSegmentLengthRounding = roundingSettings.ApplicableSegmentLengthRounding * factor;
                m_applicableTotalLengthRounding = roundingSettings.ApplicableTotalLengthRounding * factor;
                m_applicableSegmentLengthRoundingMethod = roundingSettings.ApplicableSegmentLengthRoundingMethod;
                m_applicableTotalLengthRoundingMethod = roundingSettings.ApplicableTotalLengthRoundingMethod;
            }

        }

        public enum RebarClass
        {
            /// <summary>
            /// Undefined is only set just before a constructor throws, so no finished instance
            /// carries it.
            /// </summary>
            Undefined,
            Rebar,
            RebarInSystem,
            RebarContainer,
            FabricSheet,
            FreeFormContainer,
            FreeFormRebar
        };

    }
}
