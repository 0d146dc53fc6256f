/*
 * Converts between Excel workbooks and a line-based text format using ClosedXML, choosing the
 * direction from the first argument. The second argument is always the workbook path and the third
 * the text file path. "sheetnames" lists worksheet names. "load" writes a column count, one line
 * per column, then each row as a count line followed by one cell value per line. "export" and
 * "exportnoheader" read that same count-prefixed shape back into a new right-to-left workbook,
 * replacing any file at the workbook path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML;
using ClosedXML.Excel;
using System.IO;

namespace TelsaNex
{
    class Program
    {
        /// <summary>
        /// Positions in args. The length guard below checks only the first three, so "load" needs a
        /// fourth argument for the sheet index, and the skip and limit positions are read only when
        /// present.
        /// </summary>
        const int ARG_OPERATIONTYPENAME = 0;
        const int ARG_EXCELFILENAME = 1;
        const int ARG_OUTPUTFILENAME = 2;
        const int ARG_SHEETNUMBER = 3;
        const int ARG_SKIPROWS = 4;
        const int ARG_ROWLIMIT = 5;
        /// <summary>
        /// When true, each echoed value is followed by a wait for Enter, so the run can be stepped
        /// through at the console.
        /// </summary>
        static bool DebugMode = false;
        static void Main(string[] args)
        {
            try
            {
                // Fewer than three arguments prints a message and returns before any file is
                // opened or created.
                if (args.Length < 3)
                {
                    Console.WriteLine("Invalid number of arguments.");
                    if (DebugMode)
                    {
                        Console.ReadLine();
                    }
                    return;
                }
                string operationTypeName = args[ARG_OPERATIONTYPENAME];
                Console.WriteLine(operationTypeName);
                if (DebugMode)
                {
                    Console.ReadLine();
                }
                string excelFileName = args[ARG_EXCELFILENAME];
                Console.WriteLine(excelFileName);
                if (DebugMode)
                {
                    Console.ReadLine();
                }
                string outputFileName = args[ARG_OUTPUTFILENAME];
                Console.WriteLine(outputFileName);
                if (DebugMode)
                {
                    Console.ReadLine();
                }
                // An unknown operation name falls to the default branch, so the run ends after
                // only echoing the arguments.
                switch (operationTypeName)
                {
                    case "sheetnames":
                        using (TextWriter tw = new StreamWriter(outputFileName))
                        {
                            // The workbook is opened from disk, and its names are written in the
                            // order the Worksheets collection yields them, to both the output file
                            // and the console.
                            IXLWorksheet[] worksheets = new XLWorkbook(excelFileName).Worksheets.ToArray();
                            for (int i = 0; i < worksheets.Length; i++)
                            {
                                tw.WriteLine(worksheets[i].Name);
                                Console.WriteLine(worksheets[i].Name);
                            }
                        }
                        Console.WriteLine("finished");
                        if (DebugMode)
                        {
                            Console.ReadLine();
                        }
                        break;
                    case "load":
                        // A zero-based position into the worksheet array built at the StreamWriter
                        // block.
                        int sheetIndex = int.Parse(args[ARG_SHEETNUMBER]);

                        Console.WriteLine(sheetIndex.ToString());
                        if (DebugMode)
                        {
                            Console.ReadLine();
                        }

                        // Zero for either value means no skipping and no limit, which is also what
                        // applies when the arguments are absent.
                        int skipRows = 0;
                        int rowLimit = 0;
                        if (args.Length >= 5)
                        {
                            skipRows = int.Parse(args[ARG_SKIPROWS]);
                            Console.WriteLine("skipRows: " + skipRows.ToString());
                            if (DebugMode)
                            {
                                Console.ReadLine();
                            }
                            if (args.Length >= 6)
                            {
                                rowLimit = int.Parse(args[ARG_ROWLIMIT]);
                                Console.WriteLine("rowLimit: " + rowLimit.ToString());
                                if (DebugMode)
                                {
                                    Console.ReadLine();
                                }
                            }
                        }

                        using (TextWriter tw = new StreamWriter(outputFileName))
                        {
                            IXLWorksheet worksheet1 = new XLWorkbook(excelFileName).Worksheets.ToArray()[sheetIndex];
                            // Every row later writes exactly this many cells, taken from positions
                            // 1 to colCnt, so this count fixes the width of every record.
                            int colCnt = worksheet1.Columns().Count();
                            
                            tw.WriteLine( colCnt.ToString() );

                            foreach (IXLColumn col in worksheet1.Columns())
                            {
                                tw.WriteLine(col.ToString());
                            }

                            // Both the skip and the limit compare against this enumeration
                            // position, so rowLimit is an end position, not a count. With skipRows
                            // 1 and rowLimit 5, position 0 is skipped, positions 1 to 4 are
                            // written and the loop stops at 5, giving four rows.
                            int rowIndex = -1;
                            foreach (IXLRow rw in worksheet1.Rows())
                            {
                                rowIndex++;

                                if (skipRows > 0)
                                {
                                    if (rowIndex < skipRows)
                                    {
                                        continue;
                                    }
                                }
                                if (rowLimit > 0)
                                {
                                    if(rowIndex >= rowLimit)
                                    {
                                        break;
                                    }
                                }
                                // Repeating the count before each row lets a reader know how many
                                // value lines follow, which is exactly what the export loop
                                // consumes.
                                tw.WriteLine(colCnt.ToString()); // NewRow-Cell : for each row
                                for (int cIndx = 0; cIndx < colCnt; cIndx++)
                                {
                                    IXLCell cel = rw.Cell(cIndx + 1);
                                    if (cel.Value == null)
                                    {
                                        tw.WriteLine();
                                    }
                                    else
                                    {
                                        // Line breaks are removed so each value stays on one line.
                                        // A CRLF pair becomes a space, while a lone CR or LF is
                                        // dropped, so "a\r\nb" gives "a b" but "a\nb" gives "ab".
                                        tw.WriteLine(cel.Value.ToString().Replace("\r\n", " ").Replace("\r", "").Replace("\n", ""));
                                    }
                                }
                            }
                            
                        }
                        Console.WriteLine("finished");
                        if (DebugMode)
                        {
                            Console.ReadLine();
                        }
                        break;
                    case "export":
                    case "exportnoheader":
                        // Built in memory and only written to disk by the SaveAs at the end of
                        // this case.
                        XLWorkbook wb = new XLWorkbook();
                        wb.RightToLeft = true;
                        IXLWorksheet worksheet = wb.Worksheets.Add("Sheet1");

                        // In the export direction the third argument is the input text and the
                        // second is the workbook written.
                        string excelExportDataFileName = outputFileName;
                        int colMaxCnt = 0;
                        int rowCnt = 0;

                        List<string> columns = new List<string>();
                        using (TextReader tr = new StreamReader(excelExportDataFileName))
                        {
                            // A missing or empty first line leaves the sheet empty, but the
                            // workbook is still saved.
                            string mystr = tr.ReadLine();
                            if (!string.IsNullOrEmpty(mystr))
                            {
                                colMaxCnt = int.Parse(mystr);
                                for (int colIndex = 0; colIndex < colMaxCnt; colIndex++)
                                {
                                    mystr = tr.ReadLine();
                                    // Header lines go to row 1 as text for both operations.
                                    // "exportnoheader" only skips the freezing and styling.
                                    columns.Add(ColumnIndexToColumnHeader(colIndex));
                                    worksheet.Cell(columns[colIndex] + "1").SetValue(mystr).SetDataType(XLDataType.Text);
                                }
                                if (operationTypeName != "exportnoheader")
                                {
                                    // Freezing keeps the header row in view. A header, when there
                                    // is one, is also bolded and shaded across columns A to the
                                    // last used letter.
                                    worksheet.SheetView.FreezeRows(1);
                                    if (colMaxCnt > 0)
                                    {
                                        worksheet.Range("A1:" + columns[colMaxCnt - 1] + "1").Style.Font.SetBold().Fill.SetBackgroundColor(XLColor.LightGreen).Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                                    }
                                }

                                mystr = tr.ReadLine();
                                rowCnt = 0;
                                // Rows continue until a blank line or end of file. Each row's
                                // count indexes the columns list, so it must not exceed the header
                                // count, or the lookup throws.
                                while (!string.IsNullOrEmpty(mystr))
                                {
                                    int len = int.Parse(mystr);
                                    for (int cIndx = 0; cIndx < len; cIndx++)
                                    {
                                        mystr = tr.ReadLine();
                                        // Arabic-Indic digits are mapped to ASCII digits so that
                                        // the numeric test below can recognise them.
                                        mystr = mystr.Replace("٠", "0").Replace("١", "1").Replace("٢", "2").Replace("٣", "3").Replace("٤", "4").Replace("٥", "5").Replace("٦", "6").Replace("٧", "7").Replace("٨", "8").Replace("٩", "9");
                                        // Data starts at row 2, below the header, so the first
                                        // row's first cell is "A2".
                                        var celAddress = columns[cIndx] + (rowCnt + 2).ToString();
                                        // A value becomes a number only if it parses as a double
                                        // and has no leading zero, unless it is a single
                                        // character. So "0" and "42" are numbers, while "007" and
                                        // "0.5" stay text.
                                        worksheet.Cell(celAddress).SetValue(mystr).SetDataType((!mystr.StartsWith("0") || mystr.Length == 1) && double.TryParse(mystr, out _) ? XLDataType.Number : XLDataType.Text);
                                    }
                                    rowCnt++;
                                    mystr = tr.ReadLine();
                                }
                            }
                        }

                        // Widths are fitted to content but kept between 10 and 60.
                        worksheet.Columns().AdjustToContents(10.0, 60.0);

                        // Any existing workbook is deleted first. If that fails, the error is
                        // printed, the console waits for Enter, and the run returns without
                        // saving.
                        if(File.Exists(excelFileName))
                        {
                            try
                            {
                                File.Delete(excelFileName);
                            }
                            catch (Exception fex)
                            {
                                Console.WriteLine(fex.ToString());
                                Console.ReadLine();
                                return;
                            }
                        }

                        wb.SaveAs(excelFileName);

                        break;
                    default:
                        //do nothing
                        break;

                }
            }
            catch (Exception ex)
            {
                // Any exception in the argument handling or the operations lands here. It is
                // printed, and the console waits for a line whatever DebugMode is.
                Console.WriteLine(ex.ToString());
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Turns a zero-based column index into spreadsheet letters by recursing on the quotient
        /// minus one. For example, 25 gives "Z", 26 gives "A" then "A" for "AA", and 702 recurses
        /// on 26 ("AA") and appends "A" for "AAA".
        /// </summary>
        public static string ColumnIndexToColumnHeader(int ColumnIndex)
        {
            string ColumnHeader = "";
            if (ColumnIndex > 25)
            {
                ColumnHeader = ColumnIndexToColumnHeader(ColumnIndex / 26 - 1);
            }
            ColumnHeader = ColumnHeader + ((char)(65 + ColumnIndex % 26)).ToString();
            return ColumnHeader;
        }

    }
}
