/*
 * Defines the Bond schema classes for a bridge model. An Axis holds its AxisGeometry (curve, plan
 * view, elevation view and global coordinate system), its Variables, its Placements and its
 * secondary axes, and BridgeSegment and SectionParameter build on Axis, Placement and Variable. A
 * second tree under BridgeDataList groups extrusion data with its axis curve, placements and
 * variables, and keeps Tendons with their prestress data beside them. Every class holds only
 * properties with initial values, and no code here reads, orders or checks them. The enums at the
 * end give many alias names to a few distinct numeric values.
 */
namespace brarerio.model.bridge
{
    using Bond;
    using brarerio.model.geometry;

    /// <summary>
    /// One entry of ElevationView.points. It pairs a station with a height and may add a radius,
    /// secant lengths and a curve type. The DisplayName, Category and MinimumValue attributes are
    /// Bond schema metadata strings, and nothing in this class acts on them.
    /// </summary>
    [Schema]
    public class ElevationViewPoint
    {
        /// <summary>
        /// Id values are the Bond field ordinals that identify each field in serialized data.
        /// Changing or reusing one breaks reading data written with the old numbers, so a new field
        /// needs a new, unused ordinal.
        /// </summary>
        [Id(0)]
        [Attribute("DisplayName", "Station")]
        [Attribute("Category", "General")]
        public double station { get; set; }

        [Id(1)]
        [Attribute("DisplayName", "Height")]
        [Attribute("Category", "General")]
        public double height { get; set; }

        /// <summary>
        /// MinimumValue "0" is metadata only, and the auto-property setter accepts negative
        /// numbers. The nullable tag lets Bond carry null, which keeps "no radius" apart from a
        /// radius of 0.
        /// </summary>
        [Id(2)]
        [Attribute("DisplayName", "Radius")]
        [Attribute("Category", "General")]
        [Attribute("MinimumValue", "0")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? radius { get; set; }

        [Id(3)]
        [Attribute("Category", "General")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? secant_length_to_left { get; set; }

        [Id(4)]
        [Attribute("Category", "General")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? secant_length_to_right { get; set; }

        /// <summary>
        /// Starts as Parabola, numeric value 0, so the alias names Parabolic and PARABOLIC hold the
        /// same value.
        /// </summary>
        [Id(5)]
        [Attribute("Category", "General")]
        public VerticalCurveType type { get; set; } = VerticalCurveType.Parabola;

        /// <summary>
        /// The public constructor chains to the protected one, whose body is empty, so the two name
        /// strings are discarded. C# runs the property initializers in the constructor that does
        /// not chain with this(...), here the protected one. A subclass that calls it directly
        /// still gets every default. Every class below follows this pattern.
        /// </summary>
        public ElevationViewPoint() : this("brarerio.model.bridge.ElevationViewPoint", "ElevationViewPoint") { }
        protected ElevationViewPoint(string fullName, string name) { }
    }

    /// <summary>
    /// A start elevation (default 0) plus a list of points. The list keeps insertion order and does
    /// nothing to sort points by station.
    /// </summary>
    [Schema]
    public class ElevationView
    {
        /// <summary>
        /// Created empty for each instance, so a new ElevationView never has a null list.
        /// </summary>
        [Id(0)] public System.Collections.Generic.List<ElevationViewPoint> points { get; set; } = new System.Collections.Generic.List<ElevationViewPoint>();
        [Id(1)] public double start_elevation { get; set; }

        public ElevationView() : this("brarerio.model.bridge.ElevationView", "ElevationView") { }
        protected ElevationView(string fullName, string name) { }
    }

    [Schema]
    public class AxisGeometry
    {
        /// <summary>
        /// Defaults to Brarerio, not Autocad, even though Autocad is member 0. An object built in
        /// code and one whose field was left at the wire default can disagree.
        /// </summary>
        [Id(0)] public GeometryType geometry_type { get; set; } = GeometryType.Brarerio;
        /// <summary>
        /// Each AxisGeometry builds its own curve, views and coordinate system, so two instances
        /// share no nested object unless code assigns one to both.
        /// </summary>
        [Id(1)] public PolyCurve curve { get; set; } = new PolyCurve();
        [Id(2)] public PlanView plan_view { get; set; } = new PlanView();
        [Id(3)] public ElevationView elevation_view { get; set; } = new ElevationView();
        [Id(4)] public CoordinateSystem global_coord_sys { get; set; } = new CoordinateSystem();

        public AxisGeometry() : this("brarerio.model.bridge.AxisGeometry", "AxisGeometry") { }
        protected AxisGeometry(string fullName, string name) { }
    }

    [Schema]
    public class Offset
    {
        /// <summary>
        /// Both offsets default to 0.
        /// </summary>
        [Id(0)] public double y_offset { get; set; }
        [Id(1)] public double z_offset { get; set; }

        public Offset() : this("brarerio.model.bridge.Offset", "Offset") { }
        protected Offset(string fullName, string name) { }
    }

    /// <summary>
    /// A named axis beside the main one, with an offset, its own curve and a geometry type.
    /// </summary>
    [Schema]
    public class SecondaryAxis
    {
        [Id(0)] public string name { get; set; } = "";
        [Id(1)] public Offset offset { get; set; } = new Offset();
        [Id(2)] public AnyCurve curve { get; set; } = new AnyCurve();
        /// <summary>
        /// Same initializer as AxisGeometry.geometry_type, so a new SecondaryAxis also starts at
        /// Brarerio, value 1, not at the 0 of Autocad.
        /// </summary>
        [Id(3)] public GeometryType geometry_type { get; set; } = GeometryType.Brarerio;

        public SecondaryAxis() : this("brarerio.model.bridge.SecondaryAxis", "SecondaryAxis") { }
        protected SecondaryAxis(string fullName, string name) { }
    }

    /// <summary>
    /// One station and value pair in Variable.points, with a transition kind and an optional slope.
    /// </summary>
    [Schema]
    public class VariableProgression
    {
        [Id(0)]
        [Attribute("DisplayName", "Station")]
        [Attribute("Category", "General")]
        public double station { get; set; }

        [Id(1)]
        [Attribute("DisplayName", "Value")]
        [Attribute("Category", "General")]
        public double value { get; set; }

        /// <summary>
        /// Defaults to Polygonal, value 0. None, RelativeToPolygonLength, LINEAR, Schubus and
        /// Constant are aliases of it, so any of those names parses to the same 0.
        /// </summary>
        [Id(2)]
        [Attribute("DisplayName", "Transition")]
        [Attribute("Category", "General")]
        public Progression progression { get; set; } = Progression.Polygonal;

        /// <summary>
        /// Nullable, so a missing slope stays null instead of becoming 0.
        /// </summary>
        [Id(3)]
        [Attribute("DisplayName", "Slope")]
        [Attribute("Category", "General")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? inclination { get; set; }

        public VariableProgression() : this("brarerio.model.bridge.VariableProgression", "VariableProgression") { }
        protected VariableProgression(string fullName, string name) { }
    }

    /// <summary>
    /// Field ordinals here start at 1, and no field uses Id 0.
    /// </summary>
    [Schema]
    public class Variable
    {
        [Id(1)] public string name { get; set; } = "";
        [Id(2)] public System.Collections.Generic.List<VariableProgression> points { get; set; } = new System.Collections.Generic.List<VariableProgression>();
        /// <summary>
        /// A plain int with no enum attached, so any integer can be stored.
        /// </summary>
        [Id(3)] public int unit { get; set; }
        [Id(4)] public string formula { get; set; } = "";

        public Variable() : this("brarerio.model.bridge.Variable", "Variable") { }
        protected Variable(string fullName, string name) { }
    }

    /// <summary>
    /// Three optional rotations. Each one stays null until set, which keeps "not given" apart from
    /// a rotation of 0.
    /// </summary>
    [Schema]
    public class PlacementLocalXform
    {
        [Id(0)]
        [Attribute("DisplayName", "Rot. Local X")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? x { get; set; }

        [Id(1)]
        [Attribute("DisplayName", "Rot. Local Y")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? y { get; set; }

        [Id(2)]
        [Attribute("DisplayName", "Rot. Local Z")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? z { get; set; }

        public PlacementLocalXform() : this("brarerio.model.bridge.PlacementLocalXform", "PlacementLocalXform") { }
        protected PlacementLocalXform(string fullName, string name) { }
    }

    /// <summary>
    /// SortBy is a metadata string only. The lists that hold Placement objects are not kept in
    /// station order by any code here.
    /// </summary>
    [Schema]
    [Attribute("SortBy", "station")]
    public class Placement
    {
        [Id(0)]
        [Attribute("DisplayName", "ID")]
        [Attribute("Category", "General")]
        public string id { get; set; } = "";

        [Id(1)]
        [Attribute("DisplayName", "Station")]
        [Attribute("Category", "General")]
        public double station { get; set; }

        /// <summary>
        /// Inside this namespace the bare name Type resolves to the Type enum below, not
        /// System.Type. The Bond attribute on the nullable fields is therefore written out as
        /// Bond.Type. The default is SupportAxis, value 1.
        /// </summary>
        [Id(2)]
        [Attribute("DisplayName", "Type")]
        [Attribute("Category", "General")]
        public Type type { get; set; } = Type.SupportAxis;

        [Id(3)]
        [Attribute("DisplayName", "Global Direction")]
        [Attribute("Category", "General")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? layout_direction { get; set; }

        /// <summary>
        /// A second identifier beside id. Both start as empty strings, and nothing here ties one to
        /// the other.
        /// </summary>
        [Id(4)] public string uid { get; set; } = "";

        [Id(5)]
        [Attribute("DisplayName", "Local Rotation")]
        public PlacementLocalXform local_xform { get; set; } = new PlacementLocalXform();

        /// <summary>
        /// Nullable through the Bond tag, so an unset orientation stays null. When set it holds
        /// only 0 (OrthogonalToGeometry) or 1 (Vertical).
        /// </summary>
        [Id(6)]
        [Bond.Type(typeof(Bond.Tag.nullable<PlacementOrientation>))]
        public PlacementOrientation? default_orientation { get; set; }

        public Placement() : this("brarerio.model.bridge.Placement", "Placement") { }
        protected Placement(string fullName, string name) { }
    }

    [Schema]
    public class Axis
    {
        /// <summary>
        /// Starts at -1, not 0, so a new Axis can be told apart from one given id 0.
        /// </summary>
        [Id(0)] public int id { get; set; } = -1;
        [Id(1)] public string uid { get; set; } = "";
        [Id(2)] public AxisGeometry geometry { get; set; } = new AxisGeometry();
        [Id(3)] public System.Collections.Generic.List<Variable> variables { get; set; } = new System.Collections.Generic.List<Variable>();
        [Id(4)] public System.Collections.Generic.List<Placement> placements { get; set; } = new System.Collections.Generic.List<Placement>();
        /// <summary>
        /// Starts as an empty list. The property name is singular, but the list may hold any number
        /// of SecondaryAxis entries.
        /// </summary>
        [Id(5)] public System.Collections.Generic.List<SecondaryAxis> secondary_axis { get; set; } = new System.Collections.Generic.List<SecondaryAxis>();

        public Axis() : this("brarerio.model.bridge.Axis", "Axis") { }
        protected Axis(string fullName, string name) { }
    }

    /// <summary>
    /// Declares no fields and no constructor, so the compiler supplies a parameterless one.
    /// </summary>
    [Schema]
    public class CSCurve
    {
    }

    [Schema]
    public class ValueOrFormula
    {
        /// <summary>
        /// These two members have no Bond.Type nullable tag, unlike the other double? fields. How
        /// Bond maps a bare double? here rests on its own rules. formula defaults to "", so it
        /// starts out empty rather than null.
        /// </summary>
        [Id(0)] public double? value { get; set; }
        [Id(1)] public string formula { get; set; } = "";

        public ValueOrFormula() : this("brarerio.model.bridge.ValueOrFormula", "ValueOrFormula") { }
        protected ValueOrFormula(string fullName, string name) { }
    }

    [Schema]
    public class CSPoint
    {
        /// <summary>
        /// Point label, default empty string.
        /// </summary>
        [Id(0)] public string id { get; set; } = "";
        /// <summary>
        /// New instances are created here so every CSPoint has non-null u and v. Each
        /// ValueOrFormula inside still starts with a null value and an empty formula.
        /// </summary>
        [Id(1)] public ValueOrFormula u { get; set; } = new ValueOrFormula();
        [Id(2)] public ValueOrFormula v { get; set; } = new ValueOrFormula();

        public CSPoint() : this("brarerio.model.bridge.CSPoint", "CSPoint") { }
        protected CSPoint(string fullName, string name) { }
    }

    /// <summary>
    /// An ordered list of CSPoint. List keeps the order in which points are added.
    /// </summary>
    [Schema]
    public class CSPoly
    {
        [Id(0)] public System.Collections.Generic.List<CSPoint> points { get; set; } = new System.Collections.Generic.List<CSPoint>();

        public CSPoly() : this("brarerio.model.bridge.CSPoly", "CSPoly") { }
        protected CSPoly(string fullName, string name) { }
    }

    [Schema]
    public class SimpleCrossSection
    {
        /// <summary>
        /// Holds any number of polygons and starts empty.
        /// </summary>
        [Id(0)] public System.Collections.Generic.List<CSPoly> polygons { get; set; } = new System.Collections.Generic.List<CSPoly>();

        public SimpleCrossSection() : this("brarerio.model.bridge.SimpleCrossSection", "SimpleCrossSection") { }
        protected SimpleCrossSection(string fullName, string name) { }
    }

    /// <summary>
    /// Prestress data for a tendon. Every number defaults to 0, and no field is range-checked, so
    /// counts and diameters can be zero or negative.
    /// </summary>
    [Schema]
    public class PrestressSystem
    {
        [Id(0)]
        [Attribute("DisplayName", "Id")]
        [Attribute("Category", "General")]
        public int id { get; set; }

        [Id(1)]
        [Attribute("DisplayName", "Number of tendons")]
        [Attribute("Category", "General")]
        public int num_tendons { get; set; }

        [Id(2)]
        [Attribute("DisplayName", "Number of wires")]
        [Attribute("Category", "General")]
        public int num_wires { get; set; }

        [Id(3)]
        [Attribute("DisplayName", "Interior diameter")]
        [Attribute("Category", "General")]
        public double interior_diameter { get; set; }

        [Id(4)]
        [Attribute("DisplayName", "Outer diameter")]
        [Attribute("Category", "General")]
        public double outer_diameter { get; set; }

        public PrestressSystem() : this("brarerio.model.bridge.PrestressSystem", "PrestressSystem") { }
        protected PrestressSystem(string fullName, string name) { }
    }

    /// <summary>
    /// Points and tangents are separate lists, and nothing here keeps their lengths equal. The
    /// geometry member is its own AxisGeometry instance.
    /// </summary>
    [Schema]
    public class BridgeCurveData
    {
        [Id(0)] public System.Collections.Generic.List<brarerio.model.geometry.Point3d> points { get; set; } = new System.Collections.Generic.List<brarerio.model.geometry.Point3d>();
        [Id(1)] public System.Collections.Generic.List<brarerio.model.geometry.Vector3> tangents { get; set; } = new System.Collections.Generic.List<brarerio.model.geometry.Vector3>();
        [Id(2)] public AxisGeometry geometry { get; set; } = new AxisGeometry();

        public BridgeCurveData() : this("brarerio.model.bridge.BridgeCurveData", "BridgeCurveData") { }
        protected BridgeCurveData(string fullName, string name) { }
    }

    /// <summary>
    /// A tendon with an integer id, its own curve data and its own PrestressSystem. Neither nested
    /// object is shared with other tendons after construction.
    /// </summary>
    [Schema]
    public class Tendon
    {
        [Id(0)]
        [Attribute("DisplayName", "Id")]
        [Attribute("Category", "General")]
        public int id { get; set; }

        [Id(1)]
        [Attribute("DisplayName", "Geometric curve in space")]
        [Attribute("Category", "General")]
        public BridgeCurveData geometry { get; set; } = new BridgeCurveData();

        [Id(2)]
        [Attribute("DisplayName", "Prestress schema")]
        [Attribute("Category", "General")]
        public PrestressSystem psystem { get; set; } = new PrestressSystem();

        public Tendon() : this("brarerio.model.bridge.Tendon", "Tendon") { }
        protected Tendon(string fullName, string name) { }
    }

    /// <summary>
    /// One extruded piece: a uid, extrusion sections from the fea namespace, and its own
    /// placements, axis curve and variables.
    /// </summary>
    [Schema]
    public class BridgeExtrusionData
    {
        [Id(0)]
        [Attribute("DisplayName", "UId")]
        [Attribute("Category", "General")]
        public string uid { get; set; } = "";

        [Id(1)]
        [Attribute("DisplayName", "Extrusion Sections on axis")]
        [Attribute("Category", "General")]
        public brarerio.model.fea.ExtrusionDataList geometry { get; set; } = new brarerio.model.fea.ExtrusionDataList();

        [Id(2)]
        [Attribute("DisplayName", "Placements on Axis")]
        [Attribute("Category", "General")]
        public System.Collections.Generic.List<Placement> placements { get; set; } = new System.Collections.Generic.List<Placement>();

        [Id(3)]
        [Attribute("DisplayName", "Axis Curve in space")]
        [Attribute("Category", "General")]
        public BridgeCurveData axis_curve { get; set; } = new BridgeCurveData();

        [Id(4)]
        [Attribute("DisplayName", "VAriables on Axis")]
        [Attribute("Category", "General")]
        public System.Collections.Generic.List<Variable> variables { get; set; } = new System.Collections.Generic.List<Variable>();

        public BridgeExtrusionData() : this("brarerio.model.bridge.BridgeExtrusionData", "BridgeExtrusionData") { }
        protected BridgeExtrusionData(string fullName, string name) { }
    }

    [Schema]
    public class BridgeExtrusionCollection
    {
        /// <summary>
        /// Starts empty.
        /// </summary>
        [Id(0)] public System.Collections.Generic.List<BridgeExtrusionData> datalist { get; set; } = new System.Collections.Generic.List<BridgeExtrusionData>();

        public BridgeExtrusionCollection() : this("brarerio.model.bridge.BridgeExtrusionCollection", "BridgeExtrusionCollection") { }
        protected BridgeExtrusionCollection(string fullName, string name) { }
    }

    [Schema]
    public class TendonCollection
    {
        /// <summary>
        /// Starts empty.
        /// </summary>
        [Id(0)] public System.Collections.Generic.List<Tendon> data { get; set; } = new System.Collections.Generic.List<Tendon>();

        public TendonCollection() : this("brarerio.model.bridge.TendonCollection", "TendonCollection") { }
        protected TendonCollection(string fullName, string name) { }
    }

    /// <summary>
    /// Root holder pairing the extrusion collection with the tendon collection. Both are created
    /// non-null.
    /// </summary>
    [Schema]
    public class BridgeDataList
    {
        [Id(0)]
        [Attribute("DisplayName", "Bridge Geometry")]
        public BridgeExtrusionCollection bridge_data { get; set; } = new BridgeExtrusionCollection();

        [Id(1)]
        [Attribute("DisplayName", "Bridge Tendo")]
        public TendonCollection tendons { get; set; } = new TendonCollection();

        public BridgeDataList() : this("brarerio.model.bridge.BridgeDataList", "BridgeDataList") { }
        protected BridgeDataList(string fullName, string name) { }
    }

    /// <summary>
    /// A named cross-section parameter. The value, variable and axis_id fields are always present
    /// together. Setting type clears or ignores none of them.
    /// </summary>
    [Schema]
    public class SectionParameter
    {
        [Id(0)]
        [Attribute("DisplayName", "Id")]
        [Attribute("Category", "General")]
        public string name { get; set; } = "";

        /// <summary>
        /// Defaults to Constant, value 0.
        /// </summary>
        [Id(1)]
        [Attribute("DisplayName", "Type of Variation")]
        [Attribute("Category", "General")]
        public ParameterVariation type { get; set; } = ParameterVariation.Constant;

        [Id(2)]
        [Attribute("DisplayName", "Value")]
        [Attribute("Category", "General")]
        public double value { get; set; }

        /// <summary>
        /// A full Variable object embedded here, not a reference by name to one of Axis.variables.
        /// </summary>
        [Id(3)]
        [Attribute("DisplayName", "Parameter Variable")]
        [Attribute("Category", "General")]
        public Variable variable { get; set; } = new Variable();

        [Id(4)]
        [Attribute("DisplayName", "Reference Axis Id")]
        [Attribute("Category", "General")]
        public string axis_id { get; set; } = "";

        public SectionParameter() : this("brarerio.model.bridge.SectionParameter", "SectionParameter") { }
        protected SectionParameter(string fullName, string name) { }
    }

    /// <summary>
    /// A segment on a host axis with start and end placements, parameters and optional offsets.
    /// </summary>
    [Schema]
    public class BridgeSegment
    {
        [Id(0)]
        [Attribute("DisplayName", "Host Axis")]
        [Attribute("Category", "General")]
        public Axis Axis { get; set; } = new Axis();

        /// <summary>
        /// start_placement and end_placement start as new Placement objects, separate from any
        /// entry in Axis.placements.
        /// </summary>
        [Id(1)]
        [Attribute("DisplayName", "Placemen at Start")]
        [Attribute("Category", "General")]
        public Placement start_placement { get; set; } = new Placement();

        [Id(2)]
        [Attribute("DisplayName", "Placemen at End")]
        [Attribute("Category", "General")]
        public Placement end_placement { get; set; } = new Placement();

        [Id(3)]
        [Attribute("DisplayName", "Segment Parameters")]
        [Attribute("Category", "General")]
        public System.Collections.Generic.List<SectionParameter> Parameters { get; set; } = new System.Collections.Generic.List<SectionParameter>();

        /// <summary>
        /// Nullable through the Bond tag, so null means no offset was given, as opposed to 0.
        /// </summary>
        [Id(4)]
        [Attribute("DisplayName", "Offset at Start")]
        [Attribute("Category", "General")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? start_offset { get; set; }

        [Id(5)]
        [Attribute("DisplayName", "Offset at End")]
        [Attribute("Category", "General")]
        [Bond.Type(typeof(Bond.Tag.nullable<double>))]
        public double? end_offset { get; set; }

        public BridgeSegment() : this("brarerio.model.bridge.BridgeSegment", "BridgeSegment") { }
        protected BridgeSegment(string fullName, string name) { }
    }

    /// <summary>
    /// Three distinct values: Autocad 0, Brarerio 1 and Revit 2. Revit has no initializer, so it
    /// takes the previous member's value plus one. That member, generating_curves, equals Brarerio
    /// (1), so Revit is 2. Enum.Parse accepts any alias and returns the shared value. ToString on a
    /// shared value may return any of its names, so a particular spelling does not round-trip.
    /// </summary>
    public enum GeometryType
    {
        Autocad,
        Brarerio,
        // Other names the add-in uses for a value stand after it; the first name of a value is its own.
        ixbridge_plan_view = Brarerio,
        Plan_view = Brarerio,
        PLAN_ELEVATION = Brarerio,
        Parallel = Brarerio,
        generating_curves = Brarerio,
        Revit
        , GT_HORIZONTAL_2D = Revit,
        user_defined = Revit,
    }

    /// <summary>
    /// Five distinct values: Polygonal 0, TransitionLeft 1, TransitionRight 2, TransitionLeftRight
    /// 3 and Spline 4. Each member without an initializer takes the previous value plus one. For
    /// example, TransitionLeft follows Constant = Polygonal (0) and becomes 1.
    /// </summary>
    public enum Progression
    {
        Polygonal,
        // Other names the add-in uses for a value stand after it; the first name of a value is its own.
        None = Polygonal,
        RelativeToPolygonLength = Polygonal,
        LINEAR = Polygonal,
        Schubus = Polygonal,
        Constant = Polygonal,
        TransitionLeft,
        Linear = TransitionLeft,
        TransitionRight,
        EaseOut = TransitionRight,
        Squared = TransitionRight,
        TransitionLeftRight,
        EaseInOut = TransitionLeftRight,
        Parabolic = TransitionLeftRight,
        Scaled = TransitionLeftRight,
        Spline
        , EaseIn = Spline,
        Integrated = Spline,
        Locked = Spline,
    }

    /// <summary>
    /// Only two distinct values. OrthogonalToGeometry is 0, and Vertical follows by_curve_tangent
    /// (0) and becomes 1. Every listed alias maps to one of those two.
    /// </summary>
    public enum PlacementOrientation
    {
        OrthogonalToGeometry,
        // Other names the add-in uses for a value stand after it; the first name of a value is its own.
        ORTHOGONAL = OrthogonalToGeometry,
        Orthogonal = OrthogonalToGeometry,
        orthogonal = OrthogonalToGeometry,
        ORHOGONAL_TO_AXIS = OrthogonalToGeometry,
        TangentBased = OrthogonalToGeometry,
        bridging = OrthogonalToGeometry,
        PLUMB = OrthogonalToGeometry,
        PLACEMENT_ORIENTATION_VERTICAL = OrthogonalToGeometry,
        Local = OrthogonalToGeometry,
        PO_BRIDGE = OrthogonalToGeometry,
        forward = OrthogonalToGeometry,
        by_curve_tangent = OrthogonalToGeometry,
        Vertical
        , VERTICAL = Vertical,
        Horizontal = Vertical,
        RelativeToStructure = Vertical,
        ON_AXIS = Vertical,
        positive = Vertical,
        right = Vertical,
        Right = Vertical,
        RIGHT = Vertical,
        left = Vertical,
        LEFT = Vertical,
        kOutside = Vertical,
        BridgeAxisCurvePlaneCenter = Vertical,
        HorizontalProjection = Vertical,
        PO_CIVIL = Vertical,
        BRARERIO_DEFAULT = Vertical,
        radial = Vertical,
        Normal = Vertical,
        UNSPECIFIED = Vertical,
        RelativeToElementFace = Vertical,
        Increasing = Vertical,
    }

    /// <summary>
    /// Three distinct values: Constant 0, ReferenceToVariable 1 and ReferenceToAxis 2.
    /// ReferenceToVariable has no initializer and follows INDEPENDENT (0), so it becomes 1.
    /// </summary>
    public enum ParameterVariation
    {
        Constant,
        // Other names the add-in uses for a value stand after it; the first name of a value is its own.
        CONST = Constant,
        FIXED_VALUE = Constant,
        Fixed = Constant,
        Fix = Constant,
        INDEPENDENT = Constant,
        ReferenceToVariable,
        FUNCTION = ReferenceToVariable,
        CurveMap = ReferenceToVariable,
        Profiled = ReferenceToVariable,
        PARAMETER_PIECEWISE_GENERIC = ReferenceToVariable,
        AXIS_VARIATION = ReferenceToVariable,
        Variable = ReferenceToVariable,
        /// <summary>
        /// ReferenceToAxis follows Variable (1) and becomes 2.
        /// </summary>
        ReferenceToAxis
        , BRIDGE_DEPENDENT_PROPERTY = ReferenceToAxis,
        CurveReference = ReferenceToAxis,
        OTHER_AXIS = ReferenceToAxis,
        DependentVariation = ReferenceToAxis,
        REFERENCE_TO_AXIS = ReferenceToAxis,
        referenced_axis = ReferenceToAxis,
        REFERENCES_TO_LOCAL_AXES = ReferenceToAxis,
        Composite = ReferenceToAxis,
        AxisDist = ReferenceToAxis,
        DistancedByAxis = ReferenceToAxis,
        OffsetAxisRelated = ReferenceToAxis,
        VAR_RPV = ReferenceToAxis,
        PV_IX_AXIS = ReferenceToAxis,
        Polynomial = ReferenceToAxis,
        Function = ReferenceToAxis,
        variable = ReferenceToAxis,
    }

    /// <summary>
    /// Values are None 0, SupportAxis 1 and ConstructionPointJoint 2, because it follows START (1).
    /// Then come 4, 8 and 0x80 (128). The enum has no Flags attribute, so an OR of two members,
    /// such as 4 | 8 = 12, has no name.
    /// </summary>
    public enum Type : int
    {
        None,
        SupportAxis,
        // Other names the add-in uses for a value stand after it; the first name of a value is its own.
        Default = SupportAxis,
        Standard = SupportAxis,
        PT_NORMAL = SupportAxis,
        START = SupportAxis,
        ConstructionPointJoint,
        /// <summary>
        /// Explicit hexadecimal values 4, 8 and 128 leave 3 and the numbers between 8 and 128
        /// unnamed.
        /// </summary>
        ExcessBeginning = 0x4,
        ExcessEnd = 0x8,
        ConstructionPointCable = 0x80
    }

    /// <summary>
    /// Three distinct values: Parabola 0, CircularArc 1 and AssymetricCurve 2. AssymetricCurve has
    /// no initializer and follows CIRCULAR (1), so it becomes 2.
    /// </summary>
    public enum VerticalCurveType
    {
        Parabola,
        // Other names the add-in uses for a value stand after it; the first name of a value is its own.
        Parabolic = Parabola,
        PARABOLIC = Parabola,
        CircularArc,
        Circular = CircularArc,
        CIRCULAR = CircularArc,
        AssymetricCurve
        , Asymmetrical = AssymetricCurve,
        ASYMETRIC = AssymetricCurve,
        Center = AssymetricCurve,
    }
}
