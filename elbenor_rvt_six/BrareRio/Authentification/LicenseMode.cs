namespace BrareRio.Authentification
{
    /// <summary>
    /// The language the BrareRio licences are managed in.
    /// </summary>
    public enum LicenseMode
    {
        BrareRioEN = 0,
        BrareRioDE = 1
    }
}
