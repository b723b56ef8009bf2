using System;

namespace BrareRio
{
    /// <summary>
    /// Checks of what the code takes for granted. A failed check is written to the add-in's log as a
    /// warning, with where it failed, and the code goes on.
    /// </summary>
    public static class Debug
    {
        public static void rvt_assert(bool condition)
        {
            rvt_assert(condition, null);
        }

        public static void rvt_assert(bool condition, string message)
        {
            if (!condition)
            {
                Application.Instance.logWarning("Assertion failed: " + message + Environment.NewLine + Environment.StackTrace);
            }
        }
    }
}
