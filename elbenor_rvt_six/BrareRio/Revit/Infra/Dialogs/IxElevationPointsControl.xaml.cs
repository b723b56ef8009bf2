/*
 * Implements a user control for elevation-point settings. Assigning Data binds the control itself
 * and passes the same ElevationPointsData to the Fammily child, and its StationingtData to the
 * StationingLayout child.
 */
using BrareRio.Revit.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaktionslogik für IxElevationPointsControl.xaml
    /// </summary>
    public partial class IxElevationPointsControl : System.Windows.Controls.UserControl
    {
        private ElevationPointsData m_data;

        public ElevationPointsData Data
        {
            get { return this.m_data; }
            // The value must not be null, because StationingtData is read from it.
            set
            {
                this.m_data = value;
                this.DataContext = m_data;
                this.Fammily.Data = m_data;
                this.StationingLayout.Data = m_data.StationingtData;
            }
        }

        public IxElevationPointsControl()
        {
            // The parameterless constructor binds new data only to this control's DataContext. The
            // child controls get nothing until Data is assigned.
            InitializeComponent();
            m_data = new ElevationPointsData();
            this.DataContext = m_data;
        }

        public IxElevationPointsControl(ElevationPointsData dat)
        {
            InitializeComponent();
            this.Data = dat;
        }
    }
}
