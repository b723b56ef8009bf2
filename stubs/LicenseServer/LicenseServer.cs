// Stand-in for the licence server: it knows no licence and refuses every login.
/// <summary>
/// The licence server's calls. Status codes: 0 granted, 10 no entitlement. This stand-in never
/// grants anything.
/// </summary>
public static class LicenseServer
{
    /// <summary>The refusal every login gets.</summary>
    public const int NO_ENTITLEMENT = 10;

    /// <summary>Whether a licence of this name is installed; none is.</summary>
    public static bool exists(string licence)
    {
        return false;
    }

    /// <summary>Asks for the licence; the answer is always the refusal, with its text.</summary>
    public static int login(string licence, int language, out string message)
    {
        message = "No licence '" + licence + "' is available from the licence server.";
        return NO_ENTITLEMENT;
    }

    /// <summary>The expiration date of the licence held; none is held, so it is empty.</summary>
    public static string expirationDate()
    {
        return string.Empty;
    }

    /// <summary>Gives back the access taken by a login; none was taken.</summary>
    public static void release()
    {
    }

    /// <summary>Ends the session; there is none.</summary>
    public static void logout()
    {
    }
}
