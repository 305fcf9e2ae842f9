/*
 * Checks that BusinessFunction1 reads a workbook's sheet names from both the .xls and the .xlsx
 * format. The tests cover two results: the returned first sheet name, and the full excelSheets
 * list the same call fills in. Each name carries a trailing '$'. A file that does not exist yields
 * null rather than an exception.
 */
namespace AutosysJobRunUtility.Tests
{
    using System;
    using System.IO;
    using Xunit;

    /// <summary>
    /// Reads the sheet names of the two-sheet workbooks in data/.
    /// </summary>
    public class BusinessFunction1Tests
    {
        private static string Data(string file)
        {
            // Resolving against the application base directory keeps the tests independent of the
            // current working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file);
        }

        [Fact]
        public void GetXLSSheetNames_ReadsTheSheetsOfAnXlsWorkbook()
        {
            var workbook = new BusinessFunction1();
            Assert.Equal("First$", workbook.GetXLSSheetNames(Data("two-sheets.xls")));
            Assert.Equal(new[] { "First$", "Second$" }, workbook.excelSheets);
        }

        [Fact]
        public void GetXLSXSheetNames_ReadsTheSheetsOfAnXlsxWorkbook()
        {
            var workbook = new BusinessFunction1();
            Assert.Equal("First$", workbook.GetXLSXSheetNames(Data("two-sheets.xlsx")));
            Assert.Equal(new[] { "First$", "Second$" }, workbook.excelSheets);
        }

        [Fact]
        public void AMissingWorkbookGivesNull()
        {
            // Only the null result is checked here, and excelSheets is left unexamined.
            Assert.Null(new BusinessFunction1().GetXLSXSheetNames(Data("missing.xlsx")));
        }
    }
}
