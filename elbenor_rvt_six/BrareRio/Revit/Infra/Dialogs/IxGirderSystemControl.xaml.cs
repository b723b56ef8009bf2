/*
 * A WPF user control with two tabs, one for the girder reference family and one for the span
 * layout, both bound to one shared GirderSystemCreatorData. Assigning Data sends that object to
 * the DataContext and to both child controls. Switching tabs releases the preview of the tab being
 * left and redraws the preview of the tab being shown. Entering the spans tab also rebuilds the
 * girder references from the family's reference curves. The references are stored as one geometry
 * per axis placement, under the system's Id.
 */
using Autodesk.Revit.DB;
using BrareRio.Revit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using brarerio.model.bridge;
using BrareRio.Geometry;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for IxGirderSystemControl.xaml
    /// </summary>
    public partial class IxGirderSystemControl : UserControl
    {
        /// <summary>
        /// Backing field shared with the child controls. The constructors set it without forwarding
        /// it to GirderReference or GirderLayout; only the Data setter does that.
        /// </summary>
        private GirderSystemCreatorData m_data;
        public GirderSystemCreatorData Data
        {
            get => m_data;
            // m_data is assigned before the children are updated, so they all see the same
            // instance. A null value throws when SpansData is read.
            set
            {
                m_data = value;
                DataContext = m_data;
                GirderReference.Data = m_data;
                GirderLayout.Data = m_data.SpansData;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public IxGirderSystemControl()
        {
            this.InitializeComponent();
            // The designer path has no Revit document, so the data is built with null.
            m_data = new GirderSystemCreatorData(null);
            DataContext = m_data;
        }

        /// <summary>
        /// Unlike the Data setter, this constructor leaves the child controls unsynced, so callers
        /// still need to assign Data.
        /// </summary>
        public IxGirderSystemControl(GirderSystemCreatorData dat)
        {
            InitializeComponent();
            m_data = dat;
            DataContext = m_data;
        }

        private void OnTabChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
                return;

            // Ignores selection changes that don't carry a TabItem.
            if (!(e.AddedItems[0] is TabItem tabItem))
                return;

            List<IPreviewControl> items = new List<IPreviewControl>();
            IPreviewControl curSelectedObject;
            // Entering the reference tab releases the span preview and shows the family. Entering
            // the spans tab releases the family preview and rebuilds the references first. Any
            // other tab leaves everything untouched.
            switch(tabItem.Name)
            {
                case nameof(GirderRerefenceItem):
                    items.Add(GirderLayout.ModelView);
                    curSelectedObject = GirderReference.Family;
                    break;
                case nameof(SpansItem):
                    items.Add(GirderReference.Family);
                    curSelectedObject = GirderLayout.ModelView;
                    this.setCurrentGirderReferences();
                    break;
                default:
                    return;
            }

            // If there is nothing to show, the other tab's preview is kept as well.
            if (curSelectedObject == null)
                return;

            // releaseCurrentPreview may return null, so Dispose is called only on a real object.
            items.ForEach(it => it.releaseCurrentPreview()?.Dispose());

            // fake GirderSYstemData to update the 3D visualization for the family.
            curSelectedObject?.updateModelPreview(null);
            curSelectedObject.updateVisualization();
        }

        private void setCurrentGirderReferences()
        {
            // Gathers the text boxes inside the six start/end coordinate panels of the offsets
            // control.
            var ctrl = GirderReference.Offsets;

            // current textboxes
            var tbx =
                ctrl.StartX.Children.OfType<TextBox>() .Concat(
                ctrl.StartY.Children.OfType<TextBox>()).Concat(
                ctrl.StartZ.Children.OfType<TextBox>()).Concat(
                ctrl.EndX.Children.OfType<TextBox>()).Concat(
                ctrl.EndY.Children.OfType<TextBox>()).Concat(
                ctrl.EndZ.Children.OfType<TextBox>()).ToList();
            foreach(var txt in tbx)
            {
                // Only the first focused box is handled. Its focus scope's logical focus is
                // cleared before the references are rebuilt.
                if( txt.IsFocused)
                {
                    FocusManager.SetFocusedElement(
                        FocusManager.GetFocusScope(txt), null);
                    break;
                }
            }

            this.DefineGirderReferences();
        }

        public void DefineGirderReferences()
        {
            // Returns silently when the data, its reference map or the reference control is not
            // there yet.
            if (m_data == null ||
                m_data.GirderReferences == null || 
                GirderReference == null)
                return;

            // always adapt the current stored girder references...
            m_data.GirderReferences.Clear();

            // Only curves drawn with the "BrareRio_Girder_Reference" line style count as
            // references. They are cloned so the result does not share curves with the family
            // geometry.
            Func<List<AssociatedCurve>, List<Autodesk.Revit.DB.Curve>> FilterReferenceCurve = curves =>
                curves.Where(cv => cv.Element != null && cv.Element.LineStyle.Name == "BrareRio_Girder_Reference").
                Select(cv => cv.GeometryCurve.Clone()).ToList();  

            // True when every family parameter is INDEPENDENT, and also when there are no
            // parameters, since All is true on an empty list. In that case one reference, taken at
            // the start placement's station, is reused for every placement.
            bool z_parameters = GirderReference.Family.paramTable.Data.Content.All(param => param.VariationType == ParameterVariation.INDEPENDENT);

            BrareRio.Geometry.Curve3d onlyRef = null;
            if( z_parameters)
            {
                var curs = GirderReference.Family.GetFamilyGeometryAtStation<Autodesk.Revit.DB.Curve>(m_data.StartPlacement.station, FilterReferenceCurve);
                onlyRef = GirderSystem.DefineGirderReferenceGeometry(curs, m_data.ParameterizationMode, m_data.Offsets);
                // Leaves the map cleared, with no system entry at all.
                if (onlyRef == null)
                    return; // can not create a proper reference
            }

            // create the referenced system
            if (!m_data.GirderReferences.TryGetValue(m_data.Id, out var references))
            {
                // The entry is keyed by m_data.Id. Because the map was just cleared, a new entry
                // is made on every call.
                references = new GirderSystemReferences
                {
                    System = m_data.RawData() // create the coordinates and compute the axis length...
                };

                m_data.GirderReferences[m_data.Id] = references;
            }

            // store one reference for each girder segment...
            foreach (var pl in m_data.Axis.placements)
            {
                // When parameters vary, the family geometry is sampled again at each placement's
                // own station.
                var refn = z_parameters ? onlyRef : GirderSystem.DefineGirderReferenceGeometry(
                    GirderReference.Family.GetFamilyGeometryAtStation<Autodesk.Revit.DB.Curve>(
                        pl.station, FilterReferenceCurve), m_data.ParameterizationMode, m_data.Offsets);
                // Placements without usable reference geometry get no entry.
                if (refn == null)
                    continue; // no valid reference...

                // Entries are keyed by placement uid, so a repeated uid keeps only the last
                // definition.
                references[pl.uid] = new GirderReferenceDefinition
                {
                    Placement = pl,
                    Geometry = refn,
                };
            }
        }
    }
}
