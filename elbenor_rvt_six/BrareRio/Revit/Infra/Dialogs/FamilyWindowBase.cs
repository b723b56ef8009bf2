using System;
using System.Windows;

namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Base of window classes used by BrareRio.
  /// Concrete classes are expected to contain a designer-generated type by the same name
  /// that implements the DelegateInitializeComponent method required by this class.
  /// </summary>
  public abstract class FamilyWindowBase : InfraWindowBase
  {
    public override void Configure()
    {
      base.Configure();
      // Limits the window to the work area, the screen minus the taskbar, so it always fits the
      // screen.
      MaxWidth = SystemParameters.WorkArea.Width;
      MaxHeight = SystemParameters.WorkArea.Height;
    }




    protected override void OnStateChanged(EventArgs e)
    {
      // A fixed MaxWidth or MaxHeight keeps a maximized window from filling the screen, so the
      // limits are dropped on maximize.
      if (WindowState == WindowState.Maximized)
      {
        // Workaround: Window takes MaxHeight and MaxWidth as constant screen size and ignores the resizing options

        if (!double.IsInfinity(MaxHeight))
        {
          ClearValue(MaxHeightProperty); // reset back to default
        }

        if (!double.IsInfinity(MaxWidth))
        {
          ClearValue(MaxWidthProperty); // reset back to default
        }
      }

      // The limits are not put back on restore; they return only when Configure runs again.
      base. OnStateChanged(e);
    }
  }
}
