/*
 * Contract for dialogs that refresh their visualization and take or hand back a Revit
 * PreviewControl.
 */
using Autodesk.Revit.UI;

namespace BrareRio.Revit.Infra.Dialogs
{
    public interface IPreviewControl
    {
        void updateVisualization();
        void updateModelPreview(PreviewControl preview);
        PreviewControl releaseCurrentPreview();
    }
}
