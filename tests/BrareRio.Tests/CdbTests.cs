/*
 * Exercises the FileCdb key-value store and its helpers. Records keyed by a pair of ints (kwh,
 * kwl) are written, overwritten, read, walked in key order, and deleted either singly or by kwh,
 * then checked again after closing and reopening. Further tests cover CdbHelper's copy and sync
 * between two databases, reading error records into CdbErrorData, and a Database that opens with
 * its document and closes only when that document's close succeeds. Each test uses fresh temporary
 * files and removes them when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using BrareRio.DB;
using Xunit;

namespace BrareRio.Tests
{
    public class CdbTests
    {
        /// <summary>
        /// A new GUID each time, so no two tests or databases share a file.
        /// </summary>
        static string newPath() => Path.Combine(Path.GetTempPath(), "cdbtest_" + Guid.NewGuid() + ".cdb");

        static FileCdb open(string path)
        {
            var cdb = new FileCdb();
            Assert.Equal(CdbError.NONE, cdb.open(path));
            return cdb;
        }

        static unsafe void put(ICdb cdb, int kwh, int kwl, byte[] data)
        {
            fixed (byte* p = data)
                Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, p, (ulong)data.Length, CdbReadWriteMode.Default));
        }

        /// <summary>
        /// Returns null when the key does not exist.
        /// </summary>
        static byte[] get(ICdb cdb, int kwh, int kwl) => CdbRawDataHelper.readRawDataFromCDB(cdb, kwh, kwl);

        static List<(int, int)> allKeys(ICdb cdb)
        {
            var keys = new List<(int, int)>();
            // kwh -1 is below every key written in these tests, so the first getNextKey gives the
            // smallest key. Each later call moves the pair to the following key, and the loop ends
            // at the first result other than NONE.
            int kwh = -1, kwl = 0;
            while (cdb.getNextKey(ref kwh, ref kwl) == CdbError.NONE)
                keys.Add((kwh, kwl));
            return keys;
        }

        [Fact]
        public unsafe void RecordsSurviveCloseAndReopenByteForByte()
        {
            string path = newPath();
            var records = new Dictionary<(int, int), byte[]>
            {
                [(1, 3)] = new byte[] { 1, 2, 3 },
                [(1, 7)] = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray(),
                [(14, 0)] = new byte[0],
            };
            using (var cdb = open(path))
            {
                // Written first and then overwritten with three bytes. The later BUFFER_TOO_SMALL
                // reports 3, so overwriting replaced the length as well as the bytes.
                put(cdb, 1, 3, new byte[] { 9, 9, 9, 9 });
                foreach (var record in records)
                    put(cdb, record.Key.Item1, record.Key.Item2, record.Value);
                // The record can still be read after free and after the file is reopened.
                cdb.free(1, 7);
                cdb.flush();
                Assert.Equal(records[(1, 7)], get(cdb, 1, 7));
            }
            using (var cdb = open(path))
            {
                foreach (var record in records)
                    Assert.Equal(record.Value, get(cdb, record.Key.Item1, record.Key.Item2));
                // A zero-length record still exists as a key.
                Assert.True(cdb.exists(14, 0));

                // A missing key: the read fails with NO_KEY, the raw helper gives null, nothing exists.
                var buffer = new byte[8];
                // len goes in as the buffer's size and comes back as the record's length.
                ulong len = (ulong)buffer.Length;
                fixed (byte* p = buffer)
                    Assert.Equal(CdbError.NO_KEY, cdb.read(1, 4, p, &len, CdbReadWriteMode.Default));
                Assert.Null(get(cdb, 1, 4));
                Assert.False(cdb.exists(1, 4));

                // A buffer shorter than the record is refused and told the record's length.
                len = 2;
                fixed (byte* p = buffer)
                    Assert.Equal(CdbError.BUFFER_TOO_SMALL, cdb.read(1, 3, p, &len, CdbReadWriteMode.Default));
                Assert.Equal(3UL, len);
                // remove deletes the file itself.
                cdb.remove();
            }
            Assert.False(File.Exists(path));
        }

        [Fact]
        public unsafe void KeysWalkInOrderAndDeletesLastAcrossReopen()
        {
            string path = newPath();
            using (var cdb = open(path))
            {
                // The keys are written out of order on purpose.
                foreach (var key in new[] { (2, 5), (1, 9), (2, 1), (1, 2), (3, 0), (2, 3) })
                    put(cdb, key.Item1, key.Item2, new byte[] { (byte)key.Item2 });
                // The walk sorts by kwh first and then by kwl.
                Assert.Equal(new[] { (1, 2), (1, 9), (2, 1), (2, 3), (2, 5), (3, 0) }, allKeys(cdb));

                var kwls = new HashSet<int>();
                Assert.Equal(CdbError.NONE, cdb.getKeysForKwh(2, kwls));
                Assert.Equal(new[] { 1, 3, 5 }, kwls.OrderBy(k => k));
                var buffer = new std.KwlBuffer();
                // Of kwl 1, 3 and 5, the range 2 to 5 gives 3 and 5, so its upper end is included.
                Assert.Equal(CdbError.NONE, cdb.getKeysForKwhAndRange(2, &buffer, 2, 5));
                Assert.Equal(2, buffer.size());
                Assert.Equal((3, 5), (buffer.at(0), buffer.at(1)));
                // The native buffer is cleared before it goes out of scope.
                buffer.clear();

                Assert.Equal(CdbError.NONE, cdb.del(1, 9));
                // A second delete of the same key finds nothing to delete.
                Assert.Equal(CdbError.NO_KEY, cdb.del(1, 9));
                // Deleting with only a kwh removes every key under it: (2, 1), (2, 3) and (2, 5).
                Assert.Equal(CdbError.NONE, cdb.del(2));
            }
            using (var cdb = open(path))
            {
                Assert.Equal(new[] { (1, 2), (3, 0) }, allKeys(cdb));
                cdb.remove();
            }
        }

        [Fact]
        public void CopyTakesListedKeysAndSyncOnlyUpdatesKeysTheTargetHas()
        {
            using (var from = open(newPath()))
            using (var to = open(newPath()))
            {
                put(from, 10, 1, new byte[] { 11 });
                put(from, 10, 2, new byte[] { 12 });
                put(from, 0, 101, new byte[] { 101 });
                put(to, 10, 1, new byte[] { 0 });
                put(to, 10, 3, new byte[] { 3 });

                // sync overwrites (10, 1), does not add (10, 2), which the target lacks, and
                // leaves the target-only (10, 3) alone.
                CdbHelper.sync(from, to, 10);
                Assert.Equal(new byte[] { 11 }, get(to, 10, 1));
                Assert.False(to.exists(10, 2));
                Assert.Equal(new byte[] { 3 }, get(to, 10, 3));

                CdbHelper.copy(from, to, 0, 101);
                // Key 99 does not exist in the source, so nothing is copied.
                CdbHelper.copy(from, to, 0, new[] { 99 });
                Assert.Equal(new byte[] { 101 }, get(to, 0, 101));
                Assert.False(to.exists(0, 99));
                // Without a key list, every key under kwh 10 is copied, which adds (10, 2).
                CdbHelper.copy(from, to, 10);
                Assert.Equal(new byte[] { 12 }, get(to, 10, 2));
                from.remove();
                to.remove();
            }
        }

        /// <summary>
        /// The layout is level, number, program and text, then a count of element entries of (int,
        /// int, string). Strings are length-prefixed UTF-8.
        /// </summary>
        static byte[] errorRecord(int level, int number, string program, string text, params (int, int, string)[] elements)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(level);
                writer.Write(number);
                writer.Write(program);
                writer.Write(text);
                writer.Write(elements.Length);
                foreach (var element in elements)
                {
                    writer.Write(element.Item1);
                    writer.Write(element.Item2);
                    writer.Write(element.Item3);
                }
            }
            return stream.ToArray();
        }

        [Fact]
        public void ErrorMessagesAreReadFromTheErrorRecordsInKeyOrder()
        {
            using (var cdb = open(newPath()))
            {
                // Key 5 is written before key 1, but reading follows key order.
                put(cdb, CdbErrorMessages.c_errorKwh, 5, errorRecord(2, 17, "LOADS", "second"));
                put(cdb, CdbErrorMessages.c_errorKwh, 1, errorRecord(3, 4, "MESH", "first", (1, 10, "g1"), (2, 20, "g2")));
                // The list starts with one entry. The result holds exactly the two messages read.
                var messages = new List<CdbErrorData> { new CdbErrorData() };

                CdbHelper.readErrMsg(cdb, messages);

                Assert.Equal(new[] { "first", "second" }, messages.Select(m => m.m_txt));
                Assert.All(messages, m => Assert.False(m.m_empty));
                Assert.Equal((3, 4, "MESH"), (messages[0].m_level, messages[0].m_errorNum, messages[0].m_programName));
                // The second and third parts of each element entry become m_num and m_GUID.
                Assert.Equal(new[] { 10, 20 }, messages[0].m_elementList.Select(e => e.m_num));
                Assert.Equal("g2", messages[0].m_elementList[1].m_GUID);
                Assert.Empty(messages[1].m_elementList);
                cdb.remove();
            }
        }

        [Fact]
        public void DatabaseOpensWithItsDocumentAndClosesWithIt()
        {
            var revit = new ControlledApplication();
            // Connects the application's document events to this ControlledApplication, whose
            // closeDocument below raises them.
            BrareRio.Application.Instance.attachDocumentEvents(revit);
            var document = new Document();
            string path = newPath();
            var database = Database.openDatabase(document, path);
            Assert.Same(database, Database.getDatabase(document));
            // Opening the same document again returns the existing database.
            Assert.Same(database, Database.openDatabase(document, path));
            // getSystem finds the database through an element's document.
            Assert.Same(database.getSystem(), Database.getSystem(new Element { Document = document }));
            Assert.Equal(path, database.getCdb().getPath());

            // A failed close leaves the database open.
            revit.closeDocument(document, RevitAPIEventStatus.Failed);
            Assert.True(database.getCdb().isOpen());

            Database closed = null;
            // Subscribed before the successful close, so the closed database is caught.
            Database.DatabaseClosed += d => closed = d;
            revit.closeDocument(document, RevitAPIEventStatus.Succeeded);
            Assert.Same(database, closed);
            Assert.Null(Database.getDatabase(document));
            Assert.False(database.getCdb().isOpen());
            // remove was never called, so the file is deleted directly.
            File.Delete(path);
        }
    }
}
