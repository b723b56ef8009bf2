/*
 * Loads the XAML layout first, then applies the constructor argument as the element Name.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Dialogs
{
    /// <summary>
    /// Interaction logic for ScrolledControl.xaml
    /// </summary>
    public partial class ScrolledControl 
    {
        public ScrolledControl(string name)
        {
            InitializeComponent();
            Name = name;
        }
    }
}
