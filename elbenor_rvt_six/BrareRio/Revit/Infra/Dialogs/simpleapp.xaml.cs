/*
 * Modal dialog window with the product icon; OK and Cancel set DialogResult, and IsClosed records
 * that the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrareRio.Revit.Infra.Dialogs
{
    /// <summary>
    /// Interaction logic for SimpleApp.xaml
    /// </summary>
    public partial class SimpleApp : Window
    {
        public bool IsClosed { get; private set; }

        public SimpleApp()
    {
      InitializeComponent();

      ImageSource icon = InfraResources.Instance.getEmbeddedPng("brarerio_16.png");
      Icon = icon;
            // Lets callers check whether the window is gone, since a closed WPF Window cannot be
            // shown again.
            Closed += (object a, EventArgs b) =>
            {
                IsClosed = true;
            };
        }

        private void OnButtonOKClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
