/*
 * Keeps ints in a block of unmanaged memory that push_back grows by doubling and clear frees; size
 * and at read the values back in push order.
 */
using System;
using System.Runtime.InteropServices;

namespace std
{
    /// <summary>
    /// A growing list of low keys in unmanaged memory, filled by ICdb.getKeysForKwhAndRange. Its
    /// owner gives the memory back with clear.
    /// </summary>
    public unsafe struct KwlBuffer
    {
        public void push_back(int kwl)
        {
            if (m_size == m_capacity)
            {
                // Capacity goes 16, 32, 64 and so on; the first push allocates, and later growth
                // reallocates so the values already stored stay in place.
                m_capacity = m_capacity == 0 ? 16 : 2 * m_capacity;
                var bytes = (IntPtr)(m_capacity * sizeof(int));
                m_data = (int*)(m_data == null ? Marshal.AllocHGlobal(bytes) : Marshal.ReAllocHGlobal((IntPtr)m_data, bytes));
            }
            m_data[m_size++] = kwl;
        }

        public int size()
        {
            return m_size;
        }

        public int at(int index)
        {
            // After clear, size is 0, so every index is rejected here.
            if (index < 0 || index >= m_size)
                throw new ArgumentOutOfRangeException(nameof(index));
            return m_data[index];
        }

        /// <summary>
        /// Also works on a buffer that never held a value; the next push_back then allocates anew.
        /// </summary>
        public void clear()
        {
            if (m_data != null)
                Marshal.FreeHGlobal((IntPtr)m_data);
            m_data = null;
            m_size = 0;
            m_capacity = 0;
        }

        private int* m_data;
        private int m_size;
        private int m_capacity;
    }
}
