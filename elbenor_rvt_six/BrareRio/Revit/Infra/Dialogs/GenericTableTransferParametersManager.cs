/*
 * Process-wide toggle for carrying parameters over from one section to another, shown as an image
 * button on a GenericTableControl. One lazily created instance wires a table's option button: it
 * makes the button visible, sets the image and tooltip for the current state, and subscribes to
 * OnOptionClick. Each click then flips the static TransferParameters flag and swaps that button's
 * image. Since the flag is static, every table wired through the manager reads the same state.
 */
using BrareRio.Revit;
using BrareRio.Revit.ExtensionMethods;
using BrareRio.Revit.Infra;
using BrareRio.Revit.Infra.Dialogs;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrareRio.Revit.Infra.Dialogs
{
    internal class GenericTableTransferParametersManager
    {
        /// <summary>
        /// Starts false; only UpdateTransferImage changes it.
        /// </summary>
        internal static bool TransferParameters { get; private set; } = false;

        /// <summary>
        /// Both images are loaded once from embedded PNGs when the class is first used.
        /// </summary>
        internal static ImageSource TransferImageOn { get; } =
           InfraResources.Instance.getEmbeddedPng("six_transfer_parameters_on_16x16.png");

        internal static ImageSource TransferImageOff { get; } =
          InfraResources.Instance.getEmbeddedPng("six_transfer_parameters_off_16x16.png");

        internal static GenericTableTransferParametersManager m_manager = null;

        /// <summary>
        /// Creates the single instance on the first read.
        /// </summary>
        internal static GenericTableTransferParametersManager Instance
        {
            get
            {
                if (m_manager == null)
                {
                    m_manager = new GenericTableTransferParametersManager();
                }
                return m_manager;
            }
        }

        /// <summary>
        /// Show the option button of the table with the action that toggles
        /// the transfer of the parameters from a section to another.
        /// </summary>
        public void SetupTransferParametersOption<T>(GenericTableControl<T> control)
            where T : class, INotifyPropertyChanged, new()
        {
            control.ButtonOption.Visibility = Visibility.Visible;

            Image image = new Image()
            {
                Stretch = Stretch.None,
                Source = GetCurrentTransferImage()
            };
            control.ButtonOption.Content = image;
            control.ButtonOption.ToolTip = InfraResources.Instance.Provider.GetString("SIX_CROSSSECTION_CONTROL_MATCH_PARAMETERS");                                         

            // Each call adds another handler, so a control set up twice flips the flag twice per
            // click, leaving it unchanged.
            control.OnOptionClick += new Action(() => UpdateTransferImage(control));
        }

        /// <summary>
        /// Update the logic and the appearance of the button onClick.
        /// </summary>
        private void UpdateTransferImage<T>(GenericTableControl<T> control)
            where T : class, INotifyPropertyChanged, new()
        {
            // If the button content is no longer an Image, the click does nothing and the flag is
            // not flipped.
            if (!(control.ButtonOption.Content is Image image))
            {
                return;
            }
            TransferParameters = !TransferParameters;
            // Only this control's image is updated; other wired controls keep their image until
            // their own button is clicked.
            image.Source = GetCurrentTransferImage();
        }

        /// <summary>
        /// Get the current image according to the current option state.
        /// </summary>
        private ImageSource GetCurrentTransferImage()
        {         
            if (TransferParameters)
            {
                return TransferImageOn;
            }
            else
            {
                return TransferImageOff;
            }            
        }
    }
}
