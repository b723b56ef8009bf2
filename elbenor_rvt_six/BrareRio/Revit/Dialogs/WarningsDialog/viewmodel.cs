using System.Linq;
using Autodesk.Revit.DB;
using BrareRio.DBUtils;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrareRio.Revit.Dialogs.WarningsDialog
{
    sealed class ViewModel : INotifyPropertyChanged
    {
        /// <summary> A reference to the Revit document from which warnings were dumped </summary>
        private readonly Document m_document;
        private WarningElement m_activeWarning;
        private WarningsBlock m_activeWarningsBlock;
        private string m_activeDescription;
        private bool m_isItemSelected;
        private bool m_isIssueSelected;

        /// <summary> Shows detialed information about the select warning / group, should be automatically reset if both selections are null </summary>
        /// <value> Small description showing additional helpfull information </value>
        public string ActiveDescription
        {
            set
            {
                m_activeDescription = value;
                // The literal must match the property name if it is renamed.
                RaisePropertyChanged("ActiveDescription");
            }
            get { return m_activeDescription; }
        }

        #region Constructor
        public ViewModel(IEnumerable<WarningsBlock> data)
        {
            // ActiveElement looks elements up through this document, while the Document property
            // reads through UiDocument.
            m_document = BrareRio.Application.Instance.RevitDocument;
            UiDocument = BrareRio.Application.Instance.RevitUIDocument;

            // The blocks are copied into a new collection, so later changes to the passed sequence
            // do not show here.
            CategoryNodes = new ObservableCollection<WarningsBlock>(data);
        }
        #endregion

        #region ViewModel part

        #region Miscellaneous Properties
        /// <summary> Collection of parsed warnings collection based on various collection types, </summary>
        public ObservableCollection<WarningsBlock> CategoryNodes { get; set; }

        /// <summary> A reference to the Revit document from which warnings were dumped </summary>
        public Document Document
        {
            get { return UiDocument?.Document; }
        }

        /// <summary> Cached pointer to the active revit application </summary>
        /// <value> A handle to the related revit application </value>
        public UIDocument UiDocument { get; }

        public Element ActiveElement
        {
            get
            {
                // Null when no warning is selected.
                if (ActiveWarning == null)
                    return null;

                var name = ActiveWarning.Name;
                return m_document.getElement(name);
            }
        }

        public WarningElement ActiveWarning
        {
            get { return m_activeWarning; }
            set
            {
                // Raises no change notification for ActiveWarning itself, and a null selection
                // leaves ActiveDescription as it was. Whichever of warning or block was set last
                // supplies the description.
                m_activeWarning = value;
                if (m_activeWarning != null)
                    ActiveDescription = m_activeWarning.DescriptionString;
            }
        }

        public WarningsBlock ActiveWarningsBlock
        {
            get { return m_activeWarningsBlock; }
            set
            {
                m_activeWarningsBlock = value;
                if (m_activeWarningsBlock != null)
                    ActiveDescription = m_activeWarningsBlock.DescriptionString;
            }
        }

        public bool IsItemSelected
        {
            get { return m_isItemSelected; }
            set
            {
                m_isItemSelected = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Backed by m_isIssueSelected; the notification carries the property name
        /// IsWarningSelected.
        /// </summary>
        public bool IsWarningSelected
        {
            get { return m_isIssueSelected; }
            set
            {
                m_isIssueSelected = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Command Handler Region Algorithms

        /// <summary> Indicates if the dialog may be closed</summary>
        /// <returns> If there are no critical warnings - true </returns>
        public bool IsOkEnabled
        {
            get
            {
                // Recomputed on each read by walking the whole tree and never announced through
                // PropertyChanged, so the view must query it again. No blocks means true.
                foreach (var node in CategoryNodes)
                {
                    //all leaf nodes (warning groups), if one contains critical warnings, we still may not leave!
                    //go through the whole hierachy
                    var warnings = GetAllWarnings(node);
                    if (warnings.Any(o => o.Severity == WarningSeverity.Critical))
                        return false;
                }

                //Apparently not found within the critical warnings - all warnings unimportant
                return true;
            }
        }


        #endregion

        #region LINQ – Command Handler Help Algorithms
        /// <summary> Collects all warnings below the given node, walking through all nested blocks</summary>
        public IEnumerable<WarningElement> GetAllWarnings(WarningNode node)
        {
            var warnings = new List<WarningElement>();
            // A null node, or one that is neither a block nor a warning, adds nothing. A block
            // holding one warning and a nested block of two yields three.
            switch (node)
            {
                case WarningsBlock block:
                    foreach (var nodeElement in block.InnerNodes)
                    {
                        warnings.AddRange(GetAllWarnings(nodeElement));
                    }
                    break;
                case WarningElement element:
                    warnings.Add(element);
                    break;
            }

            return warnings;
        }
        #endregion

        #endregion

        #region Update UI cache handler
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Notifies the view about a changed property </summary>
        /// <param name="propertyName"> Automatically set based on its backing members name </param>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
