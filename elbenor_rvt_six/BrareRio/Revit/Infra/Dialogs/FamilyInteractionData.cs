/*
 * Holds a family selection for a dialog, together with a preview image and a map from parameter
 * names to numeric values; everything except the image is serializable.
 */
namespace BrareRio.Revit.Infra.Dialogs
{
  [System.Serializable]
  public class FamilyInteractionData : FamilySelectionData
  {
    /// <summary>
    /// This field is skipped during serialization, so a deserialized instance has a null image.
    /// </summary>
    [System.NonSerialized]
    private System.Windows.Media.ImageSource m_imageSource;

    internal FamilyInteractionData()
    {
      // The constructor starts with an empty family list, an empty parameter map and no preview.
      this.m_families = new System.Collections.ObjectModel.ObservableCollection<Autodesk.Revit.DB.FamilySymbol>();
      this.ImageSource = (System.Windows.Media.ImageSource) null;
      this.m_familyLabel = "Family: ";
      this.FamilyParameters = new System.Collections.Generic.Dictionary<string, double>();
    }

    public System.Windows.Media.ImageSource ImageSource
    {
      get
      {
        return this.m_imageSource;
      }
      set
      {
        this.m_imageSource = value;
      }
    }

    public System.Collections.Generic.Dictionary<string, double> FamilyParameters { get; set; }

    public static readonly string Sof_Key = "BRARERIO_FAMILY_INTERACTION_SETTINGS";
  }
}
