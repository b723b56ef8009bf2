/*
 * Reuses the station-based view creator control for component arrays. It sets its own header and
 * hides the envelope, rotation and extra creation options.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrareRio.Revit.Infra.Dialogs
{
   /// <summary>
   /// MODIFIED VIEW CREATOR CONTROL FOR COMPONENT ARRAY
   /// </summary>
   public class IxItemStationsControl : IxViewCreatorControl
   {
      public IxItemStationsControl() : base()
      {
         SectionGroup.Header = InfraResources.Instance.Provider.GetString("SIX_COMPONENTARRAY_HEADER");
         ItemCreateEnvelope.Visibility = Visibility.Collapsed;
         Data.RotationVisibility = Visibility.Collapsed;
         CreationExtraOptions.Visibility = Visibility.Collapsed;
      }
   }
}
