namespace BrareRio.DB
{
    /// <summary>
    /// Whether a read or write may reach keys that another user of the Cdb has locked.
    /// </summary>
    public enum CdbReadWriteMode
    {
        Default = 0,
        AllowLocked = 1
    }
}
