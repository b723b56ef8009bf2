namespace BrareRio
{
    /// <summary>
    /// Checks of conditions the code expects; a failed check is logged and the caller goes on.
    /// </summary>
    public static class Debug
    {
        public static void rvt_assert(bool condition, string message = null)
        {
            if (!condition)
            {
                Application.Instance.logWarning("Assertion failed" + (message == null ? "." : ": " + message));
            }
        }
        public static void Assert(bool condition)
        {
            rvt_assert(condition);
        }
    }
}
