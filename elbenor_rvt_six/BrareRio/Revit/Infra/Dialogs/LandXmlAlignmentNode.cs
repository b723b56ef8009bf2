using System.Xml;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// One importable alignment of a LandXML file: the alignment node and the name of the profile
  /// taken with it. Several entries share a node when the alignment has several profiles.
  /// </summary>
  public class LandXmlAlignmentNode
  {
    public XmlNode Node { get; set; }

    /// <summary>
    /// Null when the alignment has no profile.
    /// </summary>
    public string ProfileName { get; set; }
  }
}
