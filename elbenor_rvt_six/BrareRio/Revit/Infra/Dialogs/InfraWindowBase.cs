using static BrareRio.ResourceProvider;
using System.Threading;
using System.Windows;
using System.Windows.Markup;


namespace BrareRio.Revit.Infra.Dialogs
{
  /// <summary>
  /// Base of window classes used by BrareRio.
  /// Concrete classes are expected to contain a designer-generated type by the same name
  /// that implements the DelegateInitializeComponent method required by this class.
  /// </summary>
  public abstract class InfraWindowBase : System.Windows.Window
  {
    /// <summary>
    ///  Requirement to implement on InitializeComponent for designer-generated type of this window.
    /// </summary>
    protected abstract void DelegateInitializeComponent();

    /// <summary>
    /// Default constructor is left as is, as some (.NET) class mechanisms may require it.
    /// (e.g. Clone methods)
    /// Initialize should be called manually, ideally just after construction of an instance.
    /// This allows for intercepting the default initialization.
    /// </summary>
    public InfraWindowBase()
    {
    }

    public void Initialize()
    {
      // Components must be built under the chosen culture before Configure adds its handlers and
      // icon.
      initializeApplyingCulture();

      Configure();
    }

    /// <summary>
    /// This can be overridden by most derived classes, as necessary.
    /// </summary>
    virtual public void Configure()
    {
      // Attached on SourceInitialized because the window handle that the minimize button depends
      // on only exists from then on.
      SourceInitialized += (s, e) =>
                           {
                             WindowsHelper.DisableMinimizeButton(this);
                           };
      var sofLogo = InfraResources.Instance.getEmbeddedPng("brarerio_16.png");
      Icon = sofLogo;
    }

    /// <summary>
    /// Concrete classes call this method to initialize to culture-overriding culture.
    /// If no culture override is necessary directly call DelegateInitializeComponent.
    /// If not already set by the designer, sets the window's Language property.
    /// Culture override affects the current thread only, 
    /// re-instates current culture after initialization is done.
    /// </summary>
    protected void initializeApplyingCulture(RevitAddin addin = RevitAddin.OpenBrarerio)
    {
      // Saved so the thread's culture can be put back once the components are built.
      var cultureCurrent = Thread.CurrentThread.CurrentUICulture;

      var cultureOverride = getOverrideCulture(addin);

      // With no override the thread keeps its current culture, so the window follows Revit's
      // language.
      Thread.CurrentThread.CurrentUICulture = (cultureOverride != null) ? cultureOverride : cultureCurrent;

      var xmlLanguage = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
      // Language must be set before the components load so that bindings and formatting pick up
      // this culture.
      Language = xmlLanguage; // applied before delegate initialization 

      DelegateInitializeComponent();

      // Restored here; if DelegateInitializeComponent throws, the thread keeps the override
      // culture.
      Thread.CurrentThread.CurrentUICulture = cultureCurrent;
    }

    /// <summary>
    /// Result depends on whether the window is really a modal dialog or not. (i.e. design-time reveals.)
    /// </summary>
    protected virtual void OnButtonOKClick(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

    protected virtual void OnButtonCancelClick(object sender, RoutedEventArgs e)
    {
      // Setting DialogResult already closes a modal dialog; Close also covers a window shown
      // modelessly.
      try
      {
        DialogResult = false;
      }
      catch (System.InvalidOperationException)
      {
        // The window was not shown as a modal dialog.
      }
      Close();
    }
  }
}
