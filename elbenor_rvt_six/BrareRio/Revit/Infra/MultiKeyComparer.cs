using System.Collections.Generic;
using System.Linq;

namespace BrareRio.Revit.Infra
{
    /// <summary>
    /// Compares lists used as dictionary keys by their items, in order.
    /// </summary>
    public class MultiKeyComparer<T> : IEqualityComparer<List<T>>
    {
        public bool Equals(List<T> a, List<T> b)
        {
            if (a == null || b == null)
                return a == b;
            return a.SequenceEqual(b);
        }

        public int GetHashCode(List<T> key)
        {
            return key == null ? 0 : key.Aggregate(17, (hash, item) => hash * 31 + (item == null ? 0 : item.GetHashCode()));
        }
    }
}
