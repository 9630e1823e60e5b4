using System.IO;
using EasyLink.Program.Summary;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace EasyLink.Tests
{
    /// <summary>
    /// The report path without WPF: template codes in the shipped default template are replaced
    /// by SummaryParser.replace through the spreadsheet stand-in, and the workbook is saved the
    /// way ExcelParser.closeExcel saves it.
    /// </summary>
    public class ReportTemplateTests
    {
        private static string CopyDefaultTemplate()
        {
            string dir = System.AppDomain.CurrentDomain.BaseDirectory;
            string copy = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xls");
            File.Copy(Path.Combine(dir, "template", "bta", "default.xls"), copy);
            return copy;
        }

        [Fact]
        public void CommonCodeIsReplacedAndSaved()
        {
            string file = CopyDefaultTemplate();
            Excel.Application app = new Excel.Application();
            Excel.Worksheet sheet = (Excel.Worksheet)app.Workbooks.Open(file).Worksheets[1];
            SummaryParser parser = new SummaryParser();
            parser.Operator = "Ann";
            int next;
            // Row 6 of the default template holds "#OPERATOR" in column B.
            Assert.True(parser.replace(sheet.Cells[6, 2], out next));
            app.ActiveWorkbook.Save();
            app.ActiveWorkbook.Close(true);

            Excel.Application again = new Excel.Application();
            Excel.Worksheet reread = (Excel.Worksheet)again.Workbooks.Open(file).Worksheets[1];
            Assert.Equal("Ann", reread.Cells[6, 2].Value2);
            File.Delete(file);
        }
    }
}
