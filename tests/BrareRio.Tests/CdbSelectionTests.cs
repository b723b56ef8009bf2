/*
 * Checks CdbSelectionManager against databases built by hand. put writes each record in the layout
 * the reader expects, at the path the application gives for a saved document's main system. The
 * tests then read design cases, load cases and reinforcement maxima and area-weighted sums back
 * through the manager. An unsaved document, a missing file or a file without the record at (10, 0)
 * gives the tests empty lists or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using BrareRio.Analysis.Import;
using BrareRio.DB;
using BrareRio.Revit.Reinforcement;
using Xunit;

namespace BrareRio.Tests
{
    public class CdbSelectionTests
    {
        /// <summary>Writes one record in SystemCdb's layout: numbers little-endian, strings length-prefixed UTF-8.</summary>
        static unsafe void put(ICdb cdb, int kwh, int kwl, params object[] values)
        {
            // Disposing the writer closes this stream, but ToArray still works on a closed
            // MemoryStream.
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                foreach (object value in values)
                {
                    // int is 4 bytes and double is 8, always little-endian in BinaryWriter. Any
                    // other value is cast to string, so a value of another type throws.
                    if (value is int i) writer.Write(i);
                    else if (value is double d) writer.Write(d);
                    else writer.Write((string)value);
                }
            }
            byte[] data = stream.ToArray();
            // Pins the array so write can take a pointer to it.
            fixed (byte* p = data)
                Assert.Equal(CdbError.NONE, cdb.write(kwh, kwl, p, (ulong)data.Length, CdbReadWriteMode.Default));
        }

        static Document savedDocument(out string cdbPath)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cdbselection_" + Guid.NewGuid());
            // Nothing is saved at this path; the document only needs a PathName so the manager
            // counts it as saved.
            var document = new Document { PathName = Path.Combine(dir, "Bridge.rvt") };
            cdbPath = Application.Instance.MainSystemPathName(document);
            // The database's folder is created so that FileCdb.open can create the file inside it.
            Directory.CreateDirectory(Path.GetDirectoryName(cdbPath));
            return document;
        }

        [Fact]
        public void DesignCasesLoadCasesAndMaximumReinforcementComeFromTheDatabase()
        {
            Document document = savedDocument(out string cdbPath);
            // The deck's UniqueId is written into the structural area record below, which ties
            // quads 1 and 2 to this element.
            Element deck = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_Lines));
            using (var cdb = new FileCdb())
            {
                Assert.Equal(CdbError.NONE, cdb.open(cdbPath));
                // The record at (10, 0). The second test leaves it out and gets no results.
                put(cdb, 10, 0, 1);
                put(cdb, SystemCdb.c_loadCaseKwh, 101, (int)CdbLoadCase.LoadCaseType.Load, "Dead load");
                put(cdb, SystemCdb.c_loadCaseKwh, 1, (int)CdbLoadCase.LoadCaseType.Superposition, "ULS");
                put(cdb, SystemCdb.c_loadCaseKwh, 2, (int)CdbLoadCase.LoadCaseType.Superposition, "SLS");
                // The deck's area holds quads 1 and 2; quad 3 belongs to no element.
                put(cdb, SystemCdb.c_structuralAreaKwh, 7, deck.UniqueId, 1, 2);
                // The first value of a quad record is its area, 2.0 here and 3.0 for quad 2, and
                // it weights the sums below.
                put(cdb, SystemCdb.c_quadKwh, 1, 2.0, 0.3);
                put(cdb, SystemCdb.c_quadKwh, 2, 3.0, 0.3);
                put(cdb, SystemCdb.c_quadKwh, 3, 1.0, 0.3);
                // The key high for quad results is the design base plus the quad's element code,
                // and the key low is the design case.
                int quadRfc = SystemCdb.c_designKwh + (int)SystemCdb.ElementCode.quad;
                put(cdb, quadRfc, 1, 1, 1, 1.0, 1.0, 1.0, 1.0);
                // Design case 2 holds three quads, each as a number followed by aso, asoq, asu and
                // asuq: quad 1 has 5, 1, 2, 0.5, quad 2 has 4, 3, 1, 2.5, and quad 3 has 9 in all
                // four.
                put(cdb, quadRfc, 2, 3, 1, 5.0, 1.0, 2.0, 0.5, 2, 4.0, 3.0, 1.0, 2.5, 3, 9.0, 9.0, 9.0, 9.0);
                put(cdb, SystemCdb.c_designKwh + (int)SystemCdb.ElementCode.beam, 2, 1, 11, (int)BarType.Longitudinal, 1, 7.5);
            }

            var manager = new CdbSelectionManager(document);
            Assert.True(manager.m_isDocumentValid);
            Assert.Equal(CdbSelectionManager.selectionType.projectSystem, manager.defineSystemType(cdbPath));
            // The manager reads from this file from here on.
            manager.setSelectedCdb(cdbPath);

            // Cases 1 and 2 come from the design records, and each is listed once.
            Assert.Equal(new[] { 1, 2 }, manager.getDesignCases().OrderBy(dc => dc));
            List<CdbLoadCase> loadCases = manager.getLoadCases();
            // Load cases come back sorted by number, so Dead load at 101 is last.
            Assert.Equal(new[] { (1, "ULS"), (2, "SLS"), (101, "Dead load") }, loadCases.Select(lc => (lc.Number, lc.Title)));
            Assert.Equal(CdbLoadCase.LoadCaseType.Load, loadCases.Last().Type);

            // Without elements, the maximum runs over every quad in case 2, including quad 3,
            // which lies outside any area, so the result is 9 for each value.
            CdbQuadRFC maxAs = manager.getMaximunReinforcement(2);
            Assert.Equal(new[] { 9.0, 9.0, 9.0, 9.0 }, new[] { maxAs[PlateRfcType.aso], maxAs[PlateRfcType.asoq], maxAs[PlateRfcType.asu], maxAs[PlateRfcType.asuq] });
            // Case 3 has no design record.
            Assert.Null(manager.getMaximunReinforcement(3));

            // For the deck only its own quads count: the maximum of quads 1 and 2, and As times area summed.
            manager.getRefereceReinforcement(2, new List<Element> { deck }, out QuadRFC deckMax, out QuadRFC deckVolume);
            Assert.Equal(5.0, deckMax[PlateRfcType.aso]);
            Assert.Equal(3.0, deckMax[PlateRfcType.asoq]);
            // asuq is max(0.5, 2.5) = 2.5. asu, max(2, 1), is not checked.
            Assert.Equal(2.5, deckMax[PlateRfcType.asuq]);
            // The sum is 5 × 2 + 4 × 3 = 22; quad 3 is left out.
            Assert.Equal(5.0 * 2.0 + 4.0 * 3.0, deckVolume[PlateRfcType.aso]);
            Assert.Equal(0.5 * 2.0 + 2.5 * 3.0, deckVolume[PlateRfcType.asuq]);
            // Deletes the folder two levels above the database file.
            Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(cdbPath)), true);
        }

        [Fact]
        public void UnsavedDocumentMissingFileAndDatabaseWithoutSystemGiveNoResults()
        {
            var unsaved = new CdbSelectionManager(new Document());
            // With no PathName the document is invalid, and no related systems are found.
            Assert.False(unsaved.m_isDocumentValid);
            Assert.Empty(unsaved.getRelatedSystems());

            Document document = savedDocument(out string cdbPath);
            var manager = new CdbSelectionManager(document);
            manager.setSelectedCdb(cdbPath);
            // The file does not exist yet.
            Assert.Equal(CdbSelectionManager.selectionType.invalidFile, manager.defineSystemType(cdbPath));
            Assert.Empty(manager.getDesignCases());

            // A database with results but without the system record is not read.
            using (var cdb = new FileCdb())
            {
                // Opening creates the file, with results but without (10, 0).
                Assert.Equal(CdbError.NONE, cdb.open(cdbPath));
                put(cdb, SystemCdb.c_loadCaseKwh, 1, (int)CdbLoadCase.LoadCaseType.Superposition, "ULS");
                put(cdb, SystemCdb.c_designKwh + (int)SystemCdb.ElementCode.quad, 1, 1, 1, 1.0, 1.0, 1.0, 1.0);
            }
            Assert.Empty(manager.getDesignCases());
            Assert.Empty(manager.getLoadCases());
            Assert.Null(manager.getMaximunReinforcement(1));
            Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(cdbPath)), true);
        }
    }
}
