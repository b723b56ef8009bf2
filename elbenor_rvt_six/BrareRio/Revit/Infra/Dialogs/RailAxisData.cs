/*
 * Holds the dialog state for an axis that is associated with a host axis and a secondary host
 * axis. It pairs that state with a serializable base class that raises change notifications.
 * RailAxisData keeps the placement lists, the chosen start and end placements, a length offset and
 * UI flags. Its setters notify bound controls. load copies another instance's state into this one,
 * ToDefinition turns the current state into an AssociatedAxisDefinition, and the offset text is
 * formatted and parsed with document units that are fetched lazily.
 */
using System;
using System.Linq;

using Autodesk;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using brarerio.model.bridge;
using BrareRio.Utils;
using BrareRio.Revit;
using BrareRio.Revit.Infra;
using BrareRio.Revit.ExtensionMethods;
using Curve = Autodesk.Revit.DB.Curve;
using System.ComponentModel;
using BrareRio.Geometry;
using System.Collections.ObjectModel;

namespace BrareRio.Revit.Infra.Dialogs {
    [Serializable]
    public class DataNotifyPropertyBase : INotifyPropertyChanged {
        /// <summary>
        /// The event's backing field is excluded from serialization so that subscribed UI handlers
        /// are not serialized with the data.
        /// </summary>
        [field: NonSerializedAttribute()]
        private event PropertyChangedEventHandler m_propertyChanged;
        /// <summary>
        /// The explicit add and remove accessors put subscribers on the non-serialized backing
        /// field, so the public event works as usual while handlers stay out of the serialized
        /// data.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged {
            add { 
                m_propertyChanged += value; 
            }
            remove {
                m_propertyChanged -= value; 
            }
        }

        protected virtual void OnPropertyChanged(
            [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
            // With no subscribers the null-conditional call does nothing, so the setters are safe
            // to use during construction before any binding has attached.
            m_propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Matches by method name only, so two handlers with the same name on different targets
        /// count as the same.
        /// </summary>
        public bool IsDelegateSet(Delegate hndlr) {
            // An instance with no subscribers reports false before any name comparison is made.
            if (m_propertyChanged == null)
                return false;
            Delegate[] invList = m_propertyChanged.GetInvocationList();
            return invList.Any(hd => hd.Method.Name == hndlr.Method.Name);
        }
    }

    /// <summary>
    /// The public m_ fields mirror the notifying properties, and code that writes those fields
    /// directly changes the value without telling bound controls.
    /// </summary>
    public class RailAxisData : DataNotifyPropertyBase {
        public string m_id;
        public bool m_bestFitLine;
        private  bool m_CanUpdate;
        private bool m_UpdateExisting;

        /// <summary>
        /// These visibility values decide whether the controls for dependent axes and line fitting
        /// are shown; the constructor collapses the first and shows the second.
        /// </summary>
        public System.Windows.Visibility m_CanCreateDependentAxes;
        public System.Windows.Visibility m_CanFitLine;
        public brarerio.model.bridge.Axis HostAxis { get; set; }
        public brarerio.model.bridge.Axis SecondaryHostAxis { get; set; }

        public string Uid { get; set; }

        public bool m_CreateDependentAxes;
        public double m_offset;

        private brarerio.model.bridge.Placement m_StartPlacement;
        private brarerio.model.bridge.Placement m_EndPlacement;
        private ObservableCollection<brarerio.model.bridge.Placement> m_hostPlacements = new ObservableCollection<brarerio.model.bridge.Placement>();
        private ObservableCollection<brarerio.model.bridge.Placement> m_SecondaryPlacements = new ObservableCollection<brarerio.model.bridge.Placement>();

        /// <summary>
        /// The cached units object is kept out of serialization, so after deserialization the field
        /// is null and getUnits fetches the units again.
        /// </summary>
        [NonSerializedAttribute()]
        private Autodesk.Revit.DB.Units m_units;

        /// <summary>
        /// Host axes start with the invalid uid so that lookups of related axes find nothing until
        /// real data is loaded. The default offset is 5 m converted to feet.
        /// </summary>
        internal RailAxisData() {
            this.HostAxis = new brarerio.model.bridge.Axis() { uid = AxisModeler.InvalidId };
            this.SecondaryHostAxis = new brarerio.model.bridge.Axis() { uid = AxisModeler.InvalidId };

            // Going through the properties here raises notifications, but no handler can be
            // attached yet, so only the stored values matter.
            this.Id = string.Empty;
            this.BestFitLine = false;
            this.m_offset = Utils.Units.m2ft(5.0);
            this.m_CreateDependentAxes = false;
            this.m_CanCreateDependentAxes = System.Windows.Visibility.Collapsed;
            this.m_CanFitLine = System.Windows.Visibility.Visible;
            this.m_UpdateExisting = false;
            this.m_CanUpdate = false;
        }

        public string Id {
            get { return m_id; }
            set { 
                m_id = value;
                base.OnPropertyChanged(@"Id");
            }
        }
        public string HostAxisName {
            get {
                // HostAxis is an auto-property, so replacing it raises no notification, and
                // bindings to this derived name are not refreshed by that change.
                return InfraExtension.decodeAxisId(HostAxis.id);
            }
        }
        public string SecondaryHostAxisName {
            get {
                return InfraExtension.decodeAxisId(SecondaryHostAxis.id);
            }
        }

        public bool BestFitLine { 
            get { return m_bestFitLine; } 
            set { 
                m_bestFitLine = value; 
                base.OnPropertyChanged(@"BestFitLine"); 
            } 
        }
        public bool CanUpdate {
            get { return m_CanUpdate; }
            set { 
                m_CanUpdate = value; 
                base.OnPropertyChanged(@"CanUpdate"); 
            }
        }

        public bool UpdateExisting {
            get { return m_UpdateExisting; }
            set { 
                m_UpdateExisting = value;
                base.OnPropertyChanged(@"UpdateExisting");
            }
        }
        public System.Windows.Visibility CanCreateDependentAxes {
            get { return m_CanCreateDependentAxes; }
            set { 
                m_CanCreateDependentAxes = value; 
                base.OnPropertyChanged(@"CanCreateDependentAxes"); 
            }
        }
        public System.Windows.Visibility CanFitLine {
            get { return m_CanFitLine; }
            set { 
                m_CanFitLine = value; 
                base.OnPropertyChanged(@"CanFitLine");
            }
        }

        public bool CreateDependentAxes {
            get { return m_CreateDependentAxes; }
            set { 
                m_CreateDependentAxes = value; 
                base.OnPropertyChanged(@"CreateDependentAxes");
            }
        }
        /// <summary>
        /// Exposes the raw stored length in internal units, so load can copy the offset without
        /// formatting it to text and parsing it back.
        /// </summary>
        public double OffsetValue {
            get { return m_offset; }
        }
        public string Offset { 
            get { 
                // The text is produced again on every read from the current stored value and the
                // document units.
                return UnitFormatHelper.Format(getUnits(),
					                           UnitType.UT_Length, 
					                           m_offset,
					                           true,
					                           true);
            }
            // Text that fails to parse leaves the stored offset unchanged.
            set { 
                var success = UnitFormatHelper.TryParse(getUnits(),
                                                        UnitType.UT_Length, 
                                                        value, out var vValue);
                if (success)
                    m_offset = vValue;
                // Notification is raised even when parsing fails, so a bound field reads the
                // getter again and shows the last valid offset instead of the rejected text.
                base.OnPropertyChanged(@"Offset"); 
            }
        }
        public brarerio.model.bridge.Placement StartPlacement 
        { 
            get { return m_StartPlacement; }
            set { 
                m_StartPlacement = value;
                base.OnPropertyChanged(@"StartPlacement");
            }
        } 
        public brarerio.model.bridge.Placement EndPlacement {
            get { return m_EndPlacement; }
            set { 
                m_EndPlacement = value;
                base.OnPropertyChanged(@"EndPlacement");
            }
        }
        public ObservableCollection<brarerio.model.bridge.Placement> HostPlacements {
            get { return m_hostPlacements; }
            set { 
                m_hostPlacements = value;
                base.OnPropertyChanged(@"HostPlacements");
            }
        }
        public ObservableCollection<brarerio.model.bridge.Placement> SecondaryPlacements {
            get { return m_SecondaryPlacements; }
            set { 
                m_SecondaryPlacements = value;
                base.OnPropertyChanged(@"SecondaryPlacements");
            }
        }

        /// <summary>
        /// Host placements come from the other object's list if it has one, else from its axis
        /// placements sorted by station. A non-empty list is shared by reference, not copied.
        /// </summary>
        public void load(RailAxisData other) {

            // Clearing first matters for the fallback path, which appends to the existing
            // collection rather than replacing it.
            HostPlacements.Clear();
            if( other.HostPlacements != null && 
                other.HostPlacements.Any())
                this.HostPlacements = other.HostPlacements;
            else {
                // Placements are added in ascending station order, so stations 30, 10 and 20 end
                // up listed as 10, 20, 30; the start default then picks the lowest station.
                foreach (var pl in other.HostAxis.placements.OrderBy(pl => pl.station))
                    HostPlacements.Add(pl);
            }

            SecondaryPlacements.Clear();
            if (other.SecondaryPlacements != null && 
                other.SecondaryPlacements.Any())
                this.SecondaryPlacements = other.SecondaryPlacements;
            else {
                // Sorted the same way, so the end default taken with Last is the secondary
                // placement with the highest station.
                foreach (var pl in other.SecondaryHostAxis.placements.OrderBy(pl => pl.station))
                    SecondaryPlacements.Add(pl);
            }

            // The start defaults to the first host placement and the end to the last secondary
            // one; with both lists empty these calls throw.
            StartPlacement = other.StartPlacement ?? HostPlacements.First();
            EndPlacement = other.EndPlacement ?? SecondaryPlacements.Last(); 
            
            // Id raises a notification, but Uid and both host axes are auto-properties, so their
            // new values reach bound controls only when those controls read them again.
            Id = other.Id;
            Uid = other.Uid;
            this.HostAxis = other.HostAxis;
            this.SecondaryHostAxis = other.SecondaryHostAxis;
            // Written to the field directly, so no change notification is raised for the offset.
            m_offset = other.OffsetValue; 
            // Each flag is copied through its property, so every one raises its own change
            // notification after the copy.
            CreateDependentAxes = other.CreateDependentAxes;
            CanCreateDependentAxes = other.CanCreateDependentAxes;
            CanFitLine = other.CanFitLine;
            BestFitLine = other.BestFitLine;
            CanUpdate = other.CanUpdate;
            UpdateExisting = other.UpdateExisting;
        }
        /// <summary>
        /// Start and end placements must be set before this is called, since their stations are
        /// read without a null check.
        /// </summary>
        public AssociatedAxisDefinition ToDefinition() {
            // The uids of the host axes and the placement ids and stations are written into the
            // definition. Of the flags, only BestFitLine is included; the offset, the
            // dependent-axis settings and the update flags do not appear in the result.
            return new AssociatedAxisDefinition() {
                Id = this.Id,
                AxisId = this.Uid,
                HostAxis = this.HostAxis.uid,
                SecondaryHostAxis = this.SecondaryHostAxis.uid,

                PlacementAtStart = new PlacementId(this.StartPlacement),
                StationAtStart = this.StartPlacement.station,
                PlacementAtEnd = new PlacementId(this.EndPlacement),
                StationAtEnd = this.EndPlacement.station,

                BestFitLine = this.BestFitLine
            };
        }

        /// <summary>
        /// Document units are fetched once and cached for later formatting and parsing.
        /// </summary>
        private Autodesk.Revit.DB.Units getUnits() {
            // The cache is empty on the first call and again after deserialization, and in both
            // cases the units are read from the active Revit document.
            if (this.m_units == null)
                m_units = Application.Instance.RevitDocument.GetUnits();
            return m_units;
        }
    }
}
