// Replacement for the native module reached through Module1: the analysis database functions, which
// keep records in files on disk, the control values, the native free and PostMessageW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// The native functions. A database is reached through the index that sof_cdb_open hands out (1 and
/// up); its functions return 0 on success or one of the error codes below.
/// </summary>
public static unsafe class Module1
{
    /// <summary>No database is open under the index.</summary>
    public const int CDB_NOT_OPEN = 1;
    /// <summary>The database file cannot be read or written.</summary>
    public const int CDB_FILE_ERROR = 2;
    /// <summary>No record, or no further key, under the key.</summary>
    public const int CDB_NO_KEY = 3;
    /// <summary>The key is locked through another index.</summary>
    public const int CDB_LOCKED = 4;
    /// <summary>The buffer is shorter than the record; the record's length is handed back.</summary>
    public const int CDB_BUFFER_TOO_SMALL = 5;

    /// <summary>
    /// Opens the database file at path, creating it when missing. All indexes open on one file share
    /// its records and locks.
    /// </summary>
    public static int sof_cdb_open(char* path, int* index)
    {
        lock (s_lock)
        {
            CdbFile file;
            try
            {
                string fullPath = Path.GetFullPath(new string(path));
                if (!s_files.TryGetValue(fullPath, out file))
                    s_files.Add(fullPath, file = new CdbFile(fullPath));
            }
            catch (Exception)
            {
                return CDB_FILE_ERROR;
            }
            file.m_users++;
            *index = ++s_lastIndex;
            s_handles.Add(*index, file);
            return 0;
        }
    }

    /// <summary>Closes the index and releases its locks; the last index on a file lets it go.</summary>
    public static int sof_cdb_close(int index)
    {
        return call(index, file =>
        {
            s_handles.Remove(index);
            file.unlockAll(index);
            if (--file.m_users == 0)
                s_files.Remove(file.m_path);
            return 0;
        });
    }

    /// <summary>Lets go of every record read into memory; the file already holds them all.</summary>
    public static void sof_cdb_flush(int index)
    {
        call(index, file => file.freeAll());
    }

    /// <summary>Lets go of one record read into memory.</summary>
    public static void sof_cdb_free_ex(int index, int kwh, int kwl)
    {
        call(index, file => file.free(kwh, kwl));
    }

    /// <summary>Replaces (kwh, kwl) by the next larger key of the database.</summary>
    public static int sof_cdb_next_key(int index, int* kwh, int* kwl)
    {
        int h = *kwh, l = *kwl;
        int result = call(index, file => file.nextKey(ref h, ref l));
        *kwh = h;
        *kwl = l;
        return result;
    }

    /// <summary>
    /// Reads the record into data, *len being the buffer's length on entry and the record's on
    /// return. Without data only the length is handed back. Mode 1 reads keys locked elsewhere too.
    /// </summary>
    public static int sof_cdb_read(int index, int kwh, int kwl, void* data, ulong* len, int mode)
    {
        byte[] bytes = null;
        int result = call(index, file => file.read(index, kwh, kwl, mode, out bytes));
        if (result != 0)
            return result;
        bool fits = *len >= (ulong)bytes.Length;
        if (data != null && fits)
            Marshal.Copy(bytes, 0, (IntPtr)data, bytes.Length);
        *len = (ulong)bytes.Length;
        return data == null || fits ? 0 : CDB_BUFFER_TOO_SMALL;
    }

    /// <summary>Writes len bytes from data as the record of the key. Mode 1 writes keys locked elsewhere too.</summary>
    public static int sof_cdb_write(int index, int kwh, int kwl, void* data, ulong len, int mode)
    {
        var bytes = new byte[len];
        if (len > 0)
            Marshal.Copy((IntPtr)data, bytes, 0, bytes.Length);
        return call(index, file => file.write(index, kwh, kwl, mode, bytes));
    }

    /// <summary>Deletes the record of the key.</summary>
    public static int sof_cdb_delete(int index, int kwh, int kwl)
    {
        return call(index, file => file.write(index, kwh, kwl, 0, null));
    }

    /// <summary>Locks the key for this index: other indexes can no longer read or write it.</summary>
    public static int sof_cdb_lock(int index, int kwh, int kwl)
    {
        return call(index, file => file.setLock(index, kwh, kwl, true));
    }

    /// <summary>Unlocks a key that this index locked.</summary>
    public static int sof_cdb_unlock(int index, int kwh, int kwl)
    {
        return call(index, file => file.setLock(index, kwh, kwl, false));
    }

    /// <summary>Returns a control value of the native library; none is set here, so all are 0.</summary>
    public static int sof_get_ctrl(int id)
    {
        return 0;
    }

    /// <summary>Frees native memory (allocated from the global heap).</summary>
    public static void uj(void* p)
    {
        if (p != null)
            Marshal.FreeHGlobal((IntPtr)p);
    }

    /// <summary>Posts a window message; there are no windows here, so it always fails with 0.</summary>
    public static int PostMessageW(HWND__* hWnd, uint msg, ulong wParam, int lParam)
    {
        return 0;
    }

    private static int call(int index, Func<CdbFile, int> action)
    {
        lock (s_lock)
        {
            CdbFile file;
            if (!s_handles.TryGetValue(index, out file))
                return CDB_NOT_OPEN;
            try
            {
                return action(file);
            }
            catch (IOException)
            {
                return CDB_FILE_ERROR;
            }
        }
    }

    private static readonly object s_lock = new object();
    private static readonly Dictionary<int, CdbFile> s_handles = new Dictionary<int, CdbFile>();
    private static readonly Dictionary<string, CdbFile> s_files = new Dictionary<string, CdbFile>();
    private static int s_lastIndex;
}
