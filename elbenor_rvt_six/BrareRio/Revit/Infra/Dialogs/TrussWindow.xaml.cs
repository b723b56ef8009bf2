/*
 * Window for editing a truss definition: the constructor copies the given definition, placements
 * and family symbols into a new TrussData, then shares that object with the bindings and the
 * TrussCreator control.
 */
using Autodesk.Revit.DB;
using brarerio.model.bridge;
using System.Collections.Generic;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for TrussWindow.xaml
    /// </summary>
    public partial class TrussWindow : InfraWindowBase
    {
        private TrussData m_data;
        public TrussData Data
        {
            get { return m_data; }
            set
            {
                m_data = value;
                DataContext = m_data;
                TrussCreator.Data = m_data;
            }
        }

        public TrussWindow(TrussElementDefinition source, List<Placement> placements, List<FamilySymbol> symbols)
        {
            m_data = new TrussData();
            // With a null definition, the window opens on an empty TrussData and nothing is
            // loaded.
            if(source!=null)
            {
                m_data.load(source, placements, symbols);
            }

            Initialize();

            Data = m_data;
        }

        protected override void DelegateInitializeComponent()
        {
            InitializeComponent();
        }
    }
}
