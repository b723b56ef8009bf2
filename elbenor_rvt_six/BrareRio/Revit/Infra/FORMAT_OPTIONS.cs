namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// The unit a variable value is given in, as the unit id that a variable's unit holds.
    /// </summary>
    public enum FORMAT_OPTIONS
    {
        /// <summary>A length, in metres.</summary>
        FOT_LENGTH = 13
    }
}
