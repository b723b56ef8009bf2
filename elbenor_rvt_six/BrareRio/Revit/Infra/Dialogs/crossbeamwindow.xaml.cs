/*
 * Edits a CrossBeamData that is filled from an existing system definition when one is given, and
 * shares it with the DataContext and the CrossBeamCreator element.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BrareRio.Revit.Infra.Dialogs {
    public partial class CrossBeamWindow : InfraWindowBase {
        /******************************************************************************/

        CrossBeamData m_data = null;

        /// <summary>
        /// Hides the base Data with new, so calls made through an InfraWindowBase reference do not
        /// reach this setter.
        /// </summary>
        public new CrossBeamData Data {

            get { return m_data; }

            set {
                m_data = value;
                DataContext = m_data;
                CrossBeamCreator.Data = m_data;
            }
        }

        public CrossBeamWindow(CrossBeamSystemDefinition source, List<ReferencedAxis> dependent, List<FamilySymbol> symbols) {
            m_data = new CrossBeamData();
            // With a null source the window starts from default data, and dependent and symbols
            // are ignored.
            if (source != null) { m_data.load(source, dependent, symbols); }
            Initialize();
            Data = m_data;
        }

        protected override void DelegateInitializeComponent() {
            InitializeComponent();
        }
    }
}
