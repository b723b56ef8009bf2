namespace BrareRio.DB
{
    /// <summary>
    /// Whether a Cdb holds a lock on one of its keys.
    /// </summary>
    public enum CdbLockMode
    {
        Unlocked = 0,
        Locked = 1
    }
}
