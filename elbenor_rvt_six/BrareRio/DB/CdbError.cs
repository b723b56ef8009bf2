namespace BrareRio.DB
{
    /// <summary>
    /// Error codes of the Cdb calls, the same numbers as the native module returns. Success goes by
    /// three names, as the callers write it.
    /// </summary>
    public enum CdbError
    {
        NONE = 0,
        None = NONE,
        Ok = NONE,
        /// <summary>The Cdb is not open.</summary>
        NOT_OPEN = 1,
        /// <summary>The Cdb file cannot be read or written.</summary>
        FILE_ERROR = 2,
        /// <summary>No record, or no further key, under the key.</summary>
        NO_KEY = 3,
        /// <summary>The key is locked by another user of the Cdb.</summary>
        LOCKED = 4,
        /// <summary>The buffer is shorter than the record.</summary>
        BUFFER_TOO_SMALL = 5
    }
}
