/*
 * Chooses a template for an alignment node by checking whether other entries in the enclosing
 * import control's data share the same underlying node.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
    public class LandXmlAlingmentProfileTemplateSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate Profile { get; set; }

        public DataTemplate Alingment { get; set; }
        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            bool onlyOneUniqueAlingment = false;
            LandXmlAlignmentNode al;
            // If there is no ancestor control, Data is null, or the item is not an alignment node,
            // the flag stays false and Profile is returned.
            if (InfraExtension.findParent<LandXmlImportControl>(container) is LandXmlImportControl control)
            {
                if (control.Data != null)
                {
                    if (item is LandXmlAlignmentNode alingment)
                    {
                        al = alingment;
                        var sourceCollection = control.Data.Alignments;
                        // The casts to object force a reference comparison; a node found at most
                        // once selects Alingment, and two or more select Profile.
                        onlyOneUniqueAlingment = sourceCollection.Count(it => (object)it.Node == (object)al.Node) <= 1;
                    }
                }
            }

            if (!onlyOneUniqueAlingment)
            {
                return Profile;
            }
            else
            {
                return Alingment;
            }
        }


    }
}
