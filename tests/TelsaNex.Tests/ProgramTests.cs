/*
 * Runs the console program end to end. Each test builds input files in a temporary folder, calls
 * the program's entry point with a command word and paths, then reads the written text or workbook
 * back to check it. Run swaps the console streams around the call and returns whatever was
 * printed, so the failure test reads its error messages from that text. xUnit makes a fresh class
 * instance per test, so every test gets its own folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace TelsaNex.Tests
{
    // One class, so the tests that swap the console never run at the same time.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Created in the field initializer, so each per-test instance starts with its own empty
        /// folder and files from one test never meet another's.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("telsanex").FullName;

        /// <summary>
        /// The delete is recursive because the tests leave workbooks and text files inside the
        /// folder.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        string PathOf(string name) => Path.Combine(dir, name);

        // Starts the program through its entry point, as its caller does, and returns what it printed.
        static string Run(params string[] args)
        {
            TextWriter oldOut = Console.Out;
            TextReader oldIn = Console.In;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            // An empty reader gives the program no console input, so it cannot sit waiting on the
            // real console during a test.
            Console.SetIn(new StringReader(""));
            try
            {
                // The entry point takes one string array, so args is wrapped in an object array;
                // passed alone, the string array would be taken as the whole parameter list.
                typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // This is in finally so a throwing entry point does not leave later tests writing
                // into this test's StringWriter.
                Console.SetOut(oldOut);
                Console.SetIn(oldIn);
            }
            return output.ToString();
        }

        [Fact]
        public void SheetNamesWritesEachNameInOrder()
        {
            using (XLWorkbook wb = new XLWorkbook())
            {
                wb.Worksheets.Add("First");
                wb.Worksheets.Add("Second");
                wb.Worksheets.Add("Third");
                wb.SaveAs(PathOf("in.xlsx"));
            }

            Run("sheetnames", PathOf("in.xlsx"), PathOf("names.txt"));

            Assert.Equal(new[] { "First", "Second", "Third" }, File.ReadAllLines(PathOf("names.txt")));
        }

        [Fact]
        public void LoadWritesTheIndexedSheetBetweenSkipRowsAndRowLimit()
        {
            using (XLWorkbook wb = new XLWorkbook())
            {
                wb.Worksheets.Add("Other").Cell("A1").SetValue("not this one");
                IXLWorksheet ws = wb.Worksheets.Add("Data");
                ws.Cell("A1").SetValue("Name");
                ws.Cell("B1").SetValue("Code");
                ws.Cell("A2").SetValue("skipped");
                ws.Cell("B2").SetValue(1);
                ws.Cell("A3").SetValue("Ali");
                ws.Cell("B3").SetValue("a\nb");
                ws.Cell("B4").SetValue(5);
                ws.Cell("A5").SetValue("x");
                ws.Cell("B5").SetValue("z");
                ws.Cell("A6").SetValue("past the limit");
                ws.Cell("B6").SetValue(9);
                wb.SaveAs(PathOf("in.xlsx"));
            }

            // Going by the expected lines, index 1 picks the second sheet, "Data", and only rows 3
            // to 5 are written as data, so rows 2 and 6 are left out.
            Run("load", PathOf("in.xlsx"), PathOf("out.txt"), "1", "2", "5");

            // Each row is a cell count followed by one line per cell. The first block gives
            // full-height column ranges instead of header text, the line break in B3 is dropped so
            // "a\nb" becomes "ab", empty A4 becomes an empty line, and the number in B4 prints as
            // 5.
            Assert.Equal(new[]
            {
                "2", "Data!A1:A1048576", "Data!B1:B1048576",
                "2", "Ali", "ab",
                "2", "", "5",
                "2", "x", "z",
            }, File.ReadAllLines(PathOf("out.txt")));
        }

        // A header and eleven data rows, the typed cases among the first three.
        void WriteExportData()
        {
            // This uses the same count-then-values row layout that load writes.
            string[] lines = { "3", "Name", "Code", "Amount",
                "3", "Ali", "42", "007",
                "3", "Bob", "0", "0.5",
                "3", "Sara", "١٢٣", "" };
            // Eight more rows, Row 0 to Row 7, bring the data rows to eleven, so Row 7 lands in
            // A12.
            lines = lines.Concat(Enumerable.Range(0, 8).SelectMany(i => new[] { "3", "Row " + i, i.ToString(), "0" + i })).ToArray();
            File.WriteAllLines(PathOf("in.txt"), lines);
        }

        [Fact]
        public void ExportWritesARightToLeftWorkbookWithAFrozenHeaderAndTypedValues()
        {
            WriteExportData();
            // A workbook with a sheet named Old already sits at the output path; the single-sheet
            // check below shows export replaces it rather than adding to it.
            using (XLWorkbook old = new XLWorkbook())
            {
                old.Worksheets.Add("Old");
                old.SaveAs(PathOf("out.xlsx"));
            }

            Run("export", PathOf("out.xlsx"), PathOf("in.txt"));

            using (XLWorkbook wb = new XLWorkbook(PathOf("out.xlsx")))
            {
                IXLWorksheet ws = wb.Worksheets.Single();
                Assert.Equal("Sheet1", ws.Name);
                Assert.True(ws.RightToLeft);
                Assert.Equal(1, ws.SheetView.SplitRow);
                Assert.Equal(new[] { "Name", "Code", "Amount" }, new[] { "A1", "B1", "C1" }.Select(a => ws.Cell(a).GetString()));
                Assert.True(ws.Cell("C1").Style.Font.Bold);
                Assert.Equal(XLAlignmentHorizontalValues.Center, ws.Cell("A1").Style.Alignment.Horizontal);
                Assert.Equal(XLColor.LightGreen, ws.Cell("A1").Style.Fill.BackgroundColor);
                Assert.Equal(XLDataType.Text, ws.Cell("B1").DataType);
                // Code values become numbers, including the fourth line's Arabic-Indic digits read
                // as 123, while Amount values such as "007" and "0.5" stay text.
                Assert.Equal(42.0, ws.Cell("B2").Value);
                Assert.Equal(0.0, ws.Cell("B3").Value);
                Assert.Equal(123.0, ws.Cell("B4").Value);
                Assert.Equal("007", ws.Cell("C2").Value);
                Assert.Equal("0.5", ws.Cell("C3").Value);
                Assert.Equal("Row 7", ws.Cell("A12").GetString());
                Assert.InRange(ws.Column(1).Width, 10, 60);
            }
        }

        [Fact]
        public void ExportNoHeaderLeavesTheHeaderPlainAndUnfrozen()
        {
            WriteExportData();

            Run("exportnoheader", PathOf("out.xlsx"), PathOf("in.txt"));

            using (XLWorkbook wb = new XLWorkbook(PathOf("out.xlsx")))
            {
                IXLWorksheet ws = wb.Worksheet(1);
                // A split row of 0 means no frozen pane, yet the numbers below are still typed.
                Assert.Equal(0, ws.SheetView.SplitRow);
                Assert.Equal("Name", ws.Cell("A1").GetString());
                Assert.False(ws.Cell("A1").Style.Font.Bold);
                Assert.Equal(42.0, ws.Cell("B2").Value);
                Assert.Equal("007", ws.Cell("C2").Value);
            }
        }

        [Fact]
        public void BadArgumentsAndFailuresArePrinted()
        {
            // Here sheetnames gets only two arguments; the empty folder afterwards shows nothing
            // was written before the message.
            Assert.Contains("Invalid number of arguments.", Run("sheetnames", PathOf("in.xlsx")));
            Assert.Empty(Directory.GetFiles(dir));

            // The exception's type name comes back in the printed text, so the program reports the
            // failure instead of letting it escape from Run.
            string output = Run("load", PathOf("missing.xlsx"), PathOf("out.txt"), "0");
            Assert.Contains("FileNotFoundException", output);
        }

        [Fact]
        public void ColumnHeadersGoPastZ()
        {
            // Indexes are zero-based: 25 is Z, 26 rolls over to AA, and 701 is 26 + 676 - 1, the
            // last two-letter header ZZ.
            Assert.Equal(new[] { "A", "Z", "AA", "AB", "ZZ" },
                new[] { 0, 25, 26, 27, 701 }.Select(Program.ColumnIndexToColumnHeader));
        }
    }
}
