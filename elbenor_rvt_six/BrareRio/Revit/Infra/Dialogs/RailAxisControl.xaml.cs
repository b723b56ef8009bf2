/*
 * A dialog control for choosing the start and end placements of a rail axis in the Revit model,
 * bound to a RailAxisData that is set as its DataContext. The Revit element ids and geometries of
 * the host and secondary host axes are worked out on first access and then reused. Each select
 * button hides the dialog window and runs an interactive placement pick on the matching axis. The
 * picked placement is then swapped for the entry with the same id in the data's own placement
 * list. The two converters turn a placement name into a label built from a resource string.
 */
using System;
using System.Linq;
using System.Text;

using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Autodesk.Revit.DB;

using BrareRio.Geometry;
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;

namespace BrareRio.Revit.Infra.Dialogs {
    /// <summary>
    /// Interaction logic for RailAxisControl.xaml
    /// </summary>
    public partial class RailAxisControl : UserControl { 
        private RailAxisData m_data;
        public RailAxisData Data {
            get { return m_data; }
            set {
                m_data = value;
                this.DataContext = this.m_data;
            }
        }
        public RailAxisControl() {
            // DataContext is thus already set when InitializeComponent creates the XAML bindings.
            this.Data = new RailAxisData();
            InitializeComponent();
        }

        private Autodesk.Revit.DB.ElementId m_hostAxisId;
        /// <summary>
        /// Looks up the Revit element of the host axis by its uid. A failed lookup stores
        /// InvalidElementId, which is non-null, so the lookup is not tried again.
        /// </summary>
        private Autodesk.Revit.DB.ElementId HostAxisId {
            get {
                // With no host axis, InvalidElementId is returned but not cached, so a host axis
                // set later can still be resolved.
                if( this.m_data == null || this.m_data.HostAxis == null )
                    return Autodesk.Revit.DB.ElementId.InvalidElementId;
                if( m_hostAxisId == null ) {
                    m_hostAxisId = AxisModeler.getRelatedAxis(Data.HostAxis.uid,
                                                              Application.Instance.RevitDocument)?.Item1.Id
                                ?? Autodesk.Revit.DB.ElementId.InvalidElementId;
                }
                return m_hostAxisId;
            }
        }

        private Curve3d m_hostAxisGeometry;
        /// <summary>
        /// Converts the host axis geometry into a Curve3d once and keeps it; returns null when
        /// there is no host axis.
        /// </summary>
        private Curve3d HostAxisGeometry {
            get {
                if (this.m_data == null || this.m_data.HostAxis == null )
                    return null;
                if (m_hostAxisGeometry == null) {
                    m_hostAxisGeometry = InfraCurveFactory.computeSofGeoCurve(m_data.HostAxis.geometry);
                }
                return m_hostAxisGeometry;
            }
        }

        private Autodesk.Revit.DB.ElementId m_seconddaryAxisId;
        /// <summary>
        /// Same lookup and caching as HostAxisId, but for the secondary host axis.
        /// </summary>
        private Autodesk.Revit.DB.ElementId SecondaryAxisId {
            get {
                if (this.m_data == null || this.m_data.SecondaryHostAxis == null)
                    return Autodesk.Revit.DB.ElementId.InvalidElementId;
                if (m_seconddaryAxisId == null) {
                    m_seconddaryAxisId = AxisModeler.getRelatedAxis(Data.SecondaryHostAxis.uid,
                                                                    Application.Instance.RevitDocument)?.Item1.Id
                                        ?? Autodesk.Revit.DB.ElementId.InvalidElementId;
                }
                return m_seconddaryAxisId;
            }
        }

        private Curve3d m_secondaryAxisGeometry;
        /// <summary>
        /// Same conversion and caching as HostAxisGeometry, but for the secondary host axis.
        /// </summary>
        private Curve3d SecondaryAxisGeometry {
            get {
                if (this.m_data == null || this.m_data.SecondaryHostAxis == null)
                    return null;
                if (m_secondaryAxisGeometry == null) {
                    m_secondaryAxisGeometry = InfraCurveFactory.computeSofGeoCurve(m_data.SecondaryHostAxis.geometry);
                }
                return m_secondaryAxisGeometry;
            }
        }

        /// <summary>
        /// Returns null without picking when there is no data. Otherwise it returns whatever the
        /// interactive pick on the given axis yields.
        /// </summary>
        private brarerio.model.bridge.Placement SelectPlacement(brarerio.model.bridge.Axis axis, Autodesk.Revit.DB.ElementId axisId, Curve3d geo) {
            if (Data == null )
                return null;

            var window = System.Windows.Window.GetWindow(this);
            // The dialog is hidden so the user can pick in the Revit view.
            window.Hide();

            // pick a placement at a section axis ...
            var pl = InfraExtension.SelectPlacement(Application.Instance.RevitUIDocument,
                                                    axisId, axis, geo, 
                                                    InfraResources.Instance.Provider.GetString(@"SIX_COMPONENT_SELECT_PLACEMENT"));
            return pl;
        }

        /// <summary>
        /// A cancelled pick, or a placement with no matching id in HostPlacements, leaves
        /// StartPlacement unchanged. On a match, StartPlacement refers to the list's own object,
        /// not to the picked one.
        /// </summary>
        private void OnSelectStartPlacementClick(object sender, RoutedEventArgs e) {
            var pl = SelectPlacement(Data.HostAxis, HostAxisId, HostAxisGeometry);
            if (pl == null)
                return;
            var adjustedPlacement = m_data.HostPlacements.FirstOrDefault(p => p.HasEqualId(pl));
            if (adjustedPlacement == null)
                return;
            m_data.StartPlacement = adjustedPlacement;
        }

        /// <summary>
        /// Works like the start pick, but uses the secondary host axis and SecondaryPlacements.
        /// </summary>
        private void OnSelectEndPlacementClick(object sender, RoutedEventArgs e) {
            var pl = SelectPlacement(Data.SecondaryHostAxis, SecondaryAxisId, SecondaryAxisGeometry);
            if (pl == null)
                return;
            var adjustedPlacement = m_data.SecondaryPlacements.FirstOrDefault(p => p.HasEqualId(pl));
            if (adjustedPlacement == null)
                return;
            m_data.EndPlacement = adjustedPlacement;
        }
    }

    /// <summary>
    /// A null, non-string or empty value gives the full resource label, or "" if the resource is
    /// missing. Otherwise the text before the label's first colon is kept and the value is added in
    /// parentheses. For example, a label "Start:" and the value "A1" give "Start (A1) :".
    /// </summary>
    public class AssociatedPlacementStartToStringConverter : IValueConverter {
        private const string c_labelSource = @"SIX_COMPONENT_PLACEMENT_START";
        /// <summary>
        /// Subclasses override this to switch the resource key while keeping the formatting.
        /// </summary>
        protected virtual string getLabelKey() { return c_labelSource; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if ( value == null || !(value is string)
              || String.IsNullOrEmpty((string)value))
                return (InfraResources.Instance.Provider.GetString(getLabelKey()) as string) ?? @"";
            // for starters, get true value then parse it for output
            var orgValue = InfraResources.Instance.Provider.GetString(getLabelKey());
            // The resource label must contain a colon, since IndexOf returns -1 otherwise and
            // Substring throws.
            return orgValue.Substring(0, orgValue.IndexOf(@":")) + @" (" + (string)value + @") :";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // The conversion is one-way in practice; the label text is passed back unchanged.
            return value;
        }
    }

    /// <summary>
    /// Reuses the start converter's formatting with the end-placement resource key.
    /// </summary>
    public class AssociatedPlacementEndToStringConverter : AssociatedPlacementStartToStringConverter {
        private const string c_labelTarget = @"SIX_COMPONENT_PLACEMENT_END";
        protected override string getLabelKey() { return c_labelTarget; }
    }
}
