// Replacement for the native module: one open database file, where its records lie in the file, the
// records read into memory and the locked keys.
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The file is a log of entries: kwh, kwl (int), length (long) and the record's bytes; a length of
/// -1 deletes the key. Every write and delete is appended at once, and reading the log on open keeps
/// the last entry of each key.
/// </summary>
internal sealed class CdbFile
{
    public CdbFile(string path)
    {
        m_path = path;
        using (var stream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
        using (var reader = new BinaryReader(stream))
        {
            while (stream.Position < stream.Length)
            {
                long key = makeKey(reader.ReadInt32(), reader.ReadInt32());
                long place = stream.Position;
                long length = reader.ReadInt64();
                if (length < 0)
                    m_places.Remove(key);
                else
                    m_places[key] = place;
                stream.Seek(System.Math.Max(length, 0), SeekOrigin.Current);
            }
        }
    }

    public int nextKey(ref int kwh, ref int kwl)
    {
        long after = makeKey(kwh, kwl);
        foreach (long key in m_places.Keys)
        {
            if (key > after)
            {
                kwh = (int)(key >> 32);
                kwl = (int)key ^ int.MinValue;
                return 0;
            }
        }
        return Module1.CDB_NO_KEY;
    }

    public int read(int index, int kwh, int kwl, int mode, out byte[] bytes)
    {
        long key = makeKey(kwh, kwl);
        long place;
        bytes = null;
        if (!m_places.TryGetValue(key, out place))
            return Module1.CDB_NO_KEY;
        if (mode != 1 && lockedElsewhere(index, key))
            return Module1.CDB_LOCKED;
        if (!m_loaded.TryGetValue(key, out bytes))
        {
            using (var stream = new FileStream(m_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new BinaryReader(stream))
            {
                stream.Seek(place, SeekOrigin.Begin);
                bytes = reader.ReadBytes((int)reader.ReadInt64());
            }
            m_loaded[key] = bytes;
        }
        return 0;
    }

    /// <summary>Appends the record of the key, or deletes the key when bytes is null.</summary>
    public int write(int index, int kwh, int kwl, int mode, byte[] bytes)
    {
        long key = makeKey(kwh, kwl);
        if (bytes == null && !m_places.ContainsKey(key))
            return Module1.CDB_NO_KEY;
        if (mode != 1 && lockedElsewhere(index, key))
            return Module1.CDB_LOCKED;
        using (var stream = new FileStream(m_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(kwh);
            writer.Write(kwl);
            long place = stream.Position;
            writer.Write(bytes == null ? -1L : bytes.LongLength);
            if (bytes == null)
            {
                m_places.Remove(key);
                m_loaded.Remove(key);
                return 0;
            }
            writer.Write(bytes);
            m_places[key] = place;
            m_loaded[key] = bytes;
        }
        return 0;
    }

    public int setLock(int index, int kwh, int kwl, bool locked)
    {
        long key = makeKey(kwh, kwl);
        if (lockedElsewhere(index, key))
            return Module1.CDB_LOCKED;
        if (locked)
            m_locks[key] = index;
        else
            m_locks.Remove(key);
        return 0;
    }

    public void unlockAll(int index)
    {
        foreach (var entry in new List<KeyValuePair<long, int>>(m_locks))
        {
            if (entry.Value == index)
                m_locks.Remove(entry.Key);
        }
    }

    public int free(int kwh, int kwl)
    {
        m_loaded.Remove(makeKey(kwh, kwl));
        return 0;
    }

    public int freeAll()
    {
        m_loaded.Clear();
        return 0;
    }

    private bool lockedElsewhere(int index, long key)
    {
        int owner;
        return m_locks.TryGetValue(key, out owner) && owner != index;
    }

    /// <summary>One long per key, ordered as (kwh, kwl); flipping kwl's sign bit keeps negative kwl first.</summary>
    private static long makeKey(int kwh, int kwl)
    {
        return ((long)kwh << 32) | (uint)(kwl ^ int.MinValue);
    }

    public readonly string m_path;
    public int m_users;
    private readonly SortedDictionary<long, long> m_places = new SortedDictionary<long, long>();
    private readonly Dictionary<long, byte[]> m_loaded = new Dictionary<long, byte[]>();
    private readonly Dictionary<long, int> m_locks = new Dictionary<long, int>();
}
