/*
 * Holds the editable state of an axis dialog as three sub-models (alignment, variables, dependent
 * axes) around one raw bridge Axis object kept in m_raw. The constructor seeds a default layout of
 * a 30 m line, a 60 m arc and a 60 m transition, with placements at each segment boundary. load
 * replaces that state from an existing axis after checkConsistency has filled in missing parts.
 * RawData writes the sub-models back into the same m_raw and returns it. m_raw is shared: the
 * dependent-axes model holds it as its parent, and Id reads and writes its uid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using BrareRio.DB;
using BrareRio.Revit.Infra.Dialogs;
using BrareRio.Utils;

namespace BrareRio.Revit.Infra.Dialogs
{

    public class AxisCreatorData : INotifyPropertyChanged
    {
        public static readonly string Sof_Key = "BRARERIO_AXISCREATOR_DATA";
        /// <summary>
        /// The single raw axis for this dialog. Its uid is set in the constructor and replaced by
        /// load, and RawData fills and returns this same object, so a caller's reference sees the
        /// changes made by any later RawData call.
        /// </summary>
        private brarerio.model.bridge.Axis m_raw;
        
        /// <summary>
        /// rvtDoc is optional: without it, lengths are shown as the plain strings "30.0" and
        /// "60.0", the radius as "450.0", and the axis id stays empty. The family-document check
        /// further down reads the application's current document instead of rvtDoc.
        /// </summary>
        internal AxisCreatorData(Document rvtDoc = null)
        {
            Autodesk.Revit.DB.Units units = rvtDoc?.GetUnits();

            // Each length is given in metres and passed through m2ft before being formatted with
            // the document's length units for display in the table.
            double l1 = BrareRio.Utils.Units.m2ft(30);
            string l1s = units == null ? "30.0" : UnitFormatHelper.Format(units, UnitType.UT_Length, l1, true, true);
            double l2 = BrareRio.Utils.Units.m2ft(60);
            string l2s = units == null ? "60.0" : UnitFormatHelper.Format(units, UnitType.UT_Length, l2, true, true);
            double l3 = BrareRio.Utils.Units.m2ft(60);
            string l3s = units == null ? "60.0" : UnitFormatHelper.Format(units, UnitType.UT_Length, l3, true, true);

            // Stations are cumulative segment ends: s0 = 30 m, s1 = 30 + 60 = 90 m, s2 = 90 + 60 =
            // 150 m, each held in the converted unit.
            double s0 = l1;
            double s1 = s0 + l2;
            double s2 = s1 + l3;

            // Radius of 450 m, used as the arc's end radius and the transition's start radius so
            // that curvature carries across the joint between them.
            string ri = units == null ? "450.0" : UnitFormatHelper.Format(units, UnitType.UT_Length, BrareRio.Utils.Units.m2ft(450), true, true);

            m_raw = new brarerio.model.bridge.Axis()
            {
                uid = Guid.NewGuid().ToString()
            };

            Alignment = new IxAlignmentData();

            // Default stations are 0, s0 and s2 (0, 30 and 150 m); s1 is not in this list,
            // although the placements below do include it.
            Variables = new IxVariablesData()
            {
                DefaultStations = new List<double> { 0, s0, s2 }
            };

            // The dependent-axes model gets m_raw itself as ParentAxis, so it works on the same
            // object that RawData later fills.
            DependentAxes = new IxSecondaryAxisData()
            {
                DefaultStations = new List<double> { 0, s0, s2 },
                ParentAxis = m_raw
            };

            Alignment.Horizontal.Parameters.Content.Add(new HorizontalAlignmentTableContent()
            {
                CurveType = brarerio.model.bridge.PlanViewCurveKind.Line,
                Length = l1s
            });

            // The arc row starts at radius "0.0" and ends at ri, and the transition row below
            // starts at ri.
            Alignment.Horizontal.Parameters.Content.Add(new HorizontalAlignmentTableContent()
            {
                CurveType = brarerio.model.bridge.PlanViewCurveKind.Arc,
                Length = l2s,
                StartRadius = "0.0",
                EndRadius = ri
            });
            Alignment.Horizontal.Parameters.Content.Add(new HorizontalAlignmentTableContent()
            {
                CurveType = brarerio.model.bridge.PlanViewCurveKind.Transition,
                Length = l3s,
                StartRadius = ri
            });
            // Called once all three horizontal rows are in place; load makes the same call after
            // rebuilding the rows.
            Alignment.Horizontal.UpdateStations();

            Alignment.Vertical.Parameters.Content.Add(new VerticalAlignmentTableContent()
            {
                Station = 0,
                Height = "0.0"
            });

            // Four placements, P0 to P3, one at each segment boundary: 0, s0, s1 and s2.
            Alignment.Placements.Parameters.Content.Add(new PlacementsInAxisTableContent() { Station = 0, Type = brarerio.model.bridge.Type.Default, Id = "P0" });
            Alignment.Placements.Parameters.Content.Add(new PlacementsInAxisTableContent() { Station = s0, Type = brarerio.model.bridge.Type.Default, Id = "P1" });
            Alignment.Placements.Parameters.Content.Add(new PlacementsInAxisTableContent() { Station = s1, Type = brarerio.model.bridge.Type.Default, Id = "P2" });
            Alignment.Placements.Parameters.Content.Add(new PlacementsInAxisTableContent() { Station = s2, Type = brarerio.model.bridge.Type.Default, Id = "P3" });
            Alignment.Placements.OrthogonalPlacements = false;


            // The two flags are combined, and a single preview object is shared by all three
            // sub-models, so this view mode applies to each of them.
            ModelInteractionData.Mode mode = ModelInteractionData.Mode.Curve3D | ModelInteractionData.Mode.PlanView;
            Alignment.ModelPreview.ViewMode = mode;
            Variables.ModelPreview = Alignment.ModelPreview;
            DependentAxes.ModelPreview = Alignment.ModelPreview;

            Alignment.Horizontal.AxisId = rvtDoc != null ? rvtDoc.getNewAxisName() : string.Empty;

            Document doc = BrareRio.Application.Instance.RevitDocument;
            // In a family document the horizontal alignment is forced to the global coordinate
            // system. The index is set to the enum's integer value so that both stay in step.
            if (doc.IsFamilyDocument)
            {
                Alignment.Horizontal.SelectedCoordinateSystem = CoordinateSystemType.Global;
                Alignment.Horizontal.SelectedCoordinateSystemIndex = (int)CoordinateSystemType.Global;
            }
        }

        /// <summary>
        /// When data is null, the category falls back to Main and the coordinate system to Global,
        /// and the placement-representation and stationing values stay as they were. When dependent
        /// is null, the existing dependent axes are kept.
        /// </summary>
        public void load(brarerio.model.bridge.Axis source, SupplementaryAxisDefinition data = null, AssociatedAxisDefinition assoc = null,
            List<DependentAxisDefinition> dependent = null)
        {
            // Runs first so that geometry, plan view, elevation points and variables are non-null
            // for the loops below. Placements are not filled in and are guarded separately.
            source = checkConsistency(source);

            m_raw.uid = source.uid;
            m_raw.id = source.id;

            Alignment.Geometry = source.geometry.curve;
            Alignment.Category = data != null ? data.Category : AxisCategory.Main;
            // Only a ConstrainedAxisDefinition sets Constrained; any other associated definition
            // leaves it unchanged.
            if (assoc != null && assoc is ConstrainedAxisDefinition mainAssoc)
            {
                Alignment.Constrained = mainAssoc.Align;
            }

            // Horizontal (3D & Plan projection)
            Alignment.Horizontal.SetRaw(source.geometry.plan_view);
            // The id is decoded here and encoded again in RawData, so the table edits the decoded
            // form.
            Alignment.Horizontal.AxisId = source.id.decodeAxisId();
            Alignment.Horizontal.Parameters.Content.Clear();
            foreach (var p in source.geometry.plan_view.curves) {
                HorizontalAlignmentTableContent widget = new HorizontalAlignmentTableContent();
                widget.SetRaw(p);
                Alignment.Horizontal.Parameters.Content.Add(widget);
            }
            Alignment.Horizontal.UpdateStations();

            m_raw.geometry.geometry_type = source.geometry.geometry_type;

            Alignment.Horizontal.SelectedCoordinateSystem = data != null ? data.CoordinateSystem : CoordinateSystemType.Global;

            // Vertical
            Alignment.Vertical.Parameters.Content.Clear();
            foreach (var p in source.geometry.elevation_view.points)
            {
                VerticalAlignmentTableContent widget = new VerticalAlignmentTableContent();
                widget.SetRaw(p);
                Alignment.Vertical.Parameters.Content.Add(widget);
            }

            // Placements
            Alignment.Placements.Parameters.Content.Clear();
            if (source.placements != null)
            foreach (var p in source.placements) {
                // Placements without a uid get a new GUID written into the source object itself,
                // so each table row carries an identity.
                if (string.IsNullOrEmpty(p.uid))
                {
                    p.uid = Guid.NewGuid().ToString();
                }
                PlacementsInAxisTableContent widget = new PlacementsInAxisTableContent();
                widget.SetRaw(p);
                Alignment.Placements.Parameters.Content.Add(widget);
            }
            // The orientation comes from the first placement only. If that value is null,
            // OrthogonalPlacements keeps its earlier value, which is false after the constructor.
            if (source.placements != null && source.placements.Any())
            {
                brarerio.model.bridge.PlacementOrientation? orientation = source.placements.First().default_orientation;
                if (orientation.HasValue)
                {
                    Alignment.Placements.OrthogonalPlacements = source.placements.First().default_orientation ==
                                                                brarerio.model.bridge.PlacementOrientation.Orthogonal;
                }
            }
            if (data != null)
            {
                Alignment.Placements.CreatePlacementRepresentation = data.CreatePlacementRepresentation;
                Alignment.Horizontal.StationingBeginningValue = data.StationingBeginning;
            }

            // Variables
            Variables.Variables.Clear();
            // checkConsistency guarantees this list is non-null. Each variable becomes one
            // AxisVariableData whose table gets a row for every progression point.
            foreach (var m in source.variables)
            {
                AxisVariableData variableData = new AxisVariableData()
                {
                    Id = m.name,
                    Units = m.unit,
                    Equation = m.formula
                };

                variableData.Parameters.Content.Clear();

                foreach (brarerio.model.bridge.VariableProgression p in m.points)
                {
                    AxisVariableTableContent widget = new AxisVariableTableContent();
                    widget.SetRaw(p);
                    variableData.Parameters.Content.Add(widget);
                }
                Variables.Variables.Add(variableData);
            }

            // Dependent "axes"
            DependentAxes.ParentAxis = m_raw;
            if (dependent != null)
            {
                DependentAxes.Axes.Clear();
                foreach (DependentAxisDefinition d in dependent)
                {
                    DependentAxisData depend = new DependentAxisData() { Id = d.Id, Parent = m_raw };

                    // Dependent variables
                    if (d.Offsets.ContainsKey(DependentAxisDefinition.OffsetDirection.U))
                    {
                        brarerio.model.bridge.Variable varU = d.Offsets[DependentAxisDefinition.OffsetDirection.U];
                        depend.VariableU = new AxisVariableData()
                        {
                            Id = varU.name,
                            Units = varU.unit,
                            Equation = varU.formula
                        };

                        depend.VariableU.Parameters.Content.Clear();

                        foreach (brarerio.model.bridge.VariableProgression p in varU.points)
                        {
                            AxisVariableTableContent widget = new AxisVariableTableContent();
                            widget.SetRaw(p);
                            depend.VariableU.Parameters.Content.Add(widget);
                        }
                    }
                    else
                    {
                        depend.VariableU = new AxisVariableData();
                    }

                    if (d.Offsets.ContainsKey(DependentAxisDefinition.OffsetDirection.V))
                    {
                        brarerio.model.bridge.Variable varV = d.Offsets[DependentAxisDefinition.OffsetDirection.V];
                        depend.VariableV = new AxisVariableData()
                        {
                            Id = varV.name,
                            Units = varV.unit,
                            Equation = varV.formula
                        };

                        depend.VariableV.Parameters.Content.Clear();

                        foreach (brarerio.model.bridge.VariableProgression p in varV.points)
                        {
                            AxisVariableTableContent widget = new AxisVariableTableContent();
                            widget.SetRaw(p);
                            depend.VariableV.Parameters.Content.Add(widget);
                        }
                    }
                    else
                    {
                        depend.VariableV = new AxisVariableData();
                    }

                    DependentAxes.Axes.Add(depend);
                }

            }
        }

        private brarerio.model.bridge.Axis checkConsistency(brarerio.model.bridge.Axis source)
        {
            // A null source returns a new Axis at once, without the defaults filled in below.
            if (source == null) return new brarerio.model.bridge.Axis();

            if (source.geometry == null) source.geometry = new brarerio.model.bridge.AxisGeometry();

            if (source.geometry.plan_view == null) source.geometry.plan_view = new brarerio.model.bridge.PlanView();
            if (source.geometry.plan_view.curves == null) source.geometry.plan_view.curves = new List<brarerio.model.bridge.PlanViewCurve>();

            if (source.geometry.elevation_view == null) source.geometry.elevation_view = new brarerio.model.bridge.ElevationView();
            // A null or empty elevation list gets a single point at station 0, height 0, so the
            // vertical table always has at least one row. A missing plan-view curve list becomes
            // an empty list with no default curve.
            if (source.geometry.elevation_view.points == null)
                source.geometry.elevation_view.points = new List<brarerio.model.bridge.ElevationViewPoint>()
                {
                    new brarerio.model.bridge.ElevationViewPoint()
                    {
                        station = 0,
                        height = 0
                    }
                };
            if (!source.geometry.elevation_view.points.Any())
            {
                source.geometry.elevation_view.points.Add(new brarerio.model.bridge.ElevationViewPoint()
                {
                    station = 0,
                    height = 0
                });
            }

            // An empty list is enough here, since load only iterates it.
            if (source.variables == null) source.variables = new List<brarerio.model.bridge.Variable>();

            return source;
        }


        public IxAlignmentData Alignment { get; set; }
        public IxVariablesData Variables { get; set; }
        public IxSecondaryAxisData DependentAxes { get; set; }
        /// <summary>
        /// Maps to the raw axis's uid, not its id, and raises PropertyChanged with the name "Id".
        /// </summary>
        public string Id
        {
            get
            {
                return m_raw.uid;
            }
            set
            {
                m_raw.uid = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Geometry, placements and variables are replaced from the sub-models, and the id is
        /// encoded from the horizontal AxisId. secondary_axis is then rebuilt with one Parallel
        /// entry per dependent-axis definition, named after its Key. The uid is left as it is.
        /// </summary>
        public brarerio.model.bridge.Axis RawData()
        {
            m_raw.geometry = Alignment.RawData();
            m_raw.placements = Alignment.Placements.RawData();
            m_raw.variables = Variables.RawData();
            m_raw.id = Alignment.Horizontal.AxisId.encodeAxisId();
            m_raw.secondary_axis.Clear();
            DependentAxes.RawData().ForEach(it => 
            {
                m_raw.secondary_axis.Add(new brarerio.model.bridge.SecondaryAxis()
                {
                    geometry_type = brarerio.model.bridge.GeometryType.Parallel,
                    name = it.Key
                }); 
            
            });
            return m_raw;
        }
        public List<DependentAxisDefinition> RawDependentAxesData()
        {
            return DependentAxes.RawData();
        }
        /// <summary>
        /// The category comes from the cat argument, not from Alignment.Category as set by load, so
        /// callers must pass it to keep a non-main category.
        /// </summary>
        public SupplementaryAxisDefinition RawAdditionalAxisData(AxisCategory cat = AxisCategory.Main)
        {
            SupplementaryAxisDefinition adef = new SupplementaryAxisDefinition()
            {
                AxisUid = m_raw.uid,
                CreatePlacementRepresentation = Alignment.Placements.CreatePlacementRepresentation,
                StationingBeginning = Alignment.Horizontal.StationingBeginningValue,
                CoordinateSystem = Alignment.Horizontal.SelectedCoordinateSystem,
                Category = cat
            };
            return adef;
        }



        /// <summary>
        /// Marks the event's backing field so that serialization skips the subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so Id's setter reports "Id".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
