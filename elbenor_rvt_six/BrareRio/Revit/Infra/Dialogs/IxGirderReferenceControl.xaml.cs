/*
 * Implements a user control for girder reference settings. Assigning Data binds the control
 * itself, gives the whole GirderSystemCreatorData to the Family child and gives its Offsets to the
 * Offsets child.
 */
using BrareRio.Revit.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaktionslogik für IxGirderReferenceControl.xaml
    /// </summary>
    public partial class IxGirderReferenceControl : System.Windows.Controls.UserControl
    {
        private GirderSystemCreatorData m_data;

        public GirderSystemCreatorData Data
        {
            get { return this.m_data; }
            // The value must not be null, because Offsets is read from it.
            set
            {
                this.m_data = value;
                this.DataContext = m_data;
                this.Family.Data = m_data;
                this.Offsets.Data = this.m_data.Offsets;
            }
        }

        public IxGirderReferenceControl()
        {
            InitializeComponent();
            // Creates data with a null argument and binds it only to this control. The child
            // controls stay unset until Data is assigned.
            m_data = new GirderSystemCreatorData(null);
            this.DataContext = m_data;
        }
    }
}
