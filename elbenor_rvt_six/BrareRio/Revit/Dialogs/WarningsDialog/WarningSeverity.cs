namespace BrareRio.Revit.Dialogs.WarningsDialog
{
    /// <summary>
    /// How bad a warning is: a critical one keeps the warnings dialog from closing with OK.
    /// </summary>
    public enum WarningSeverity
    {
        Warning,
        Critical
    }
}
