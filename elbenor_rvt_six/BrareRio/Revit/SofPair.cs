/*
 * Holds two values of possibly different types together, both settable after construction.
 */
namespace BrareRio.Revit
{
    /// <summary>
    /// Two values kept together.
    /// </summary>
    public class SofPair<T1, T2>
    {
        /// <summary>
        /// Leaves both values at their type defaults.
        /// </summary>
        public SofPair()
        {
        }

        public SofPair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; set; }

        public T2 Second { get; set; }
    }
}
