// Stand-in for the Microsoft Excel primary interop assembly (Microsoft.Office.Interop.Excel):
// the reports drive Excel, a host program, through COM. This holds the workbook's cells and
// reads and writes the workbook file (.xls or .xlsx) through the NPOI package. Only the types and
// members the program calls are here. Worksheet.Paste (a picture from the clipboard) stores
// nothing: the pictures are not put into the workbook. Border and Borders are in
// 001_EasyLink/src/Microsoft/Office/Interop/Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlDirection { xlDown = -4121, xlToLeft = -4159, xlToRight = -4161, xlUp = -4162 }
    public enum XlCellType { xlCellTypeLastCell = 11 }
    public enum XlVAlign { xlVAlignBottom = -4107, xlVAlignCenter = -4108, xlVAlignTop = -4160 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }
    public enum XlBordersIndex { xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }

    public class Application
    {
        public Workbooks Workbooks { get; private set; }

        public Application()
        {
            Workbooks = new Workbooks();
        }

        /// <summary>The workbook opened last and not yet closed, or null.</summary>
        public Workbook ActiveWorkbook
        {
            get { return Workbooks.open.Count > 0 ? Workbooks.open[Workbooks.open.Count - 1] : null; }
        }

        public void Quit()
        {
            Workbooks.Close();
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> open = new List<Workbook>();

        public Workbook Open(string Filename)
        {
            Workbook wb = new Workbook(this, Filename);
            open.Add(wb);
            return wb;
        }

        /// <summary>Closes every workbook without saving.</summary>
        public void Close()
        {
            open.Clear();
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;
        private readonly string path;
        internal readonly IWorkbook book;
        private readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();

        public Sheets Worksheets { get; private set; }

        internal Workbook(Workbooks owner, string path)
        {
            if (!File.Exists(path)) throw new COMException("'" + path + "' could not be found.");
            this.owner = owner;
            this.path = path;
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
            {
                book = WorkbookFactory.Create(ms);
            }
            Worksheets = new Sheets(this);
        }

        public void Save()
        {
            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                book.Write(fs);
            }
        }

        /// <summary>
        /// Only SaveChanges is read here; Filename and RouteWorkbook are ignored, unlike Excel,
        /// where a Filename with a true SaveChanges saves under that name. A missing SaveChanges
        /// closes without saving, where Excel can ask the user about unsaved changes.
        /// </summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            if (SaveChanges is bool && (bool)SaveChanges) Save();
            owner.open.Remove(this);
        }

        /// <summary>A copy of the cell's style with one change, shared by equal requests.</summary>
        internal ICellStyle StyleWith(ICellStyle from, string change, Action<ICellStyle> apply)
        {
            string key = from.Index + "|" + change;
            ICellStyle style;
            if (!styles.TryGetValue(key, out style))
            {
                style = book.CreateCellStyle();
                style.CloneStyleFrom(from);
                apply(style);
                styles[key] = style;
            }
            return style;
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook workbook;
        private readonly Dictionary<ISheet, Worksheet> sheets = new Dictionary<ISheet, Worksheet>();

        internal Sheets(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public int Count
        {
            get { return workbook.book.NumberOfSheets; }
        }

        /// <summary>Index is 1-based, or the sheet's name.</summary>
        [System.Runtime.CompilerServices.IndexerName("Sheet")]
        public object this[object Index]
        {
            get { return get_Item(Index); }
        }

        public object get_Item(object Index)
        {
            ISheet s = Index is string ? workbook.book.GetSheet((string)Index) : workbook.book.GetSheetAt(Convert.ToInt32(Index) - 1);
            if (s == null) throw new COMException("Invalid index.");
            Worksheet ws;
            if (!sheets.TryGetValue(s, out ws))
            {
                ws = new Worksheet(workbook, s);
                sheets[s] = ws;
            }
            return ws;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++) yield return get_Item(i);
        }
    }

    public class _Worksheet
    {
        internal readonly Workbook workbook;
        internal readonly ISheet sheet;

        internal _Worksheet(Workbook workbook, ISheet sheet)
        {
            this.workbook = workbook;
            this.sheet = sheet;
        }

        public string Name
        {
            get { return sheet.SheetName; }
        }

        /// <summary>All cells of the sheet; Cells[row, column] is 1-based.</summary>
        public Range Cells
        {
            get { return new Range((Worksheet)this, 1, 1, sheet.Workbook.SpreadsheetVersion.MaxRows, sheet.Workbook.SpreadsheetVersion.MaxColumns); }
        }

        /// <summary>Range["A1"], Range["A1:B4"] or Range[cell1, cell2].</summary>
        public Range Range
        {
            get { return Cells; }
        }

        public Range get_Range(object Cell1, object Cell2 = null)
        {
            return Cells[Cell1, Cell2];
        }

        public bool ProtectContents
        {
            get { return sheet.Protect; }
        }

        public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null,
            object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null,
            object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null,
            object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null,
            object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
        {
            // Only the password is used and every other argument is ignored, so each sheet gets
            // the same full protection, unlike Excel, which honours UserInterfaceOnly and the
            // Allow switches.
            sheet.ProtectSheet(Password as string ?? "");
        }

        /// <summary>Like Excel, a wrong password throws and leaves the sheet protected.</summary>
        public void Unprotect(object Password = null)
        {
            if (!sheet.Protect) return;
            string pw = Password as string ?? "";
            NPOI.HSSF.UserModel.HSSFSheet hs = sheet as NPOI.HSSF.UserModel.HSSFSheet;
            NPOI.XSSF.UserModel.XSSFSheet xs = sheet as NPOI.XSSF.UserModel.XSSFSheet;
            bool ok = hs != null ? hs.Password == (short)NPOI.POIFS.Crypt.CryptoFunctions.CreateXorVerifier1(pw)
                                 : xs == null || xs.ValidateSheetPassword(pw);
            if (!ok) throw new COMException("The password you supplied is not correct.");
            sheet.ProtectSheet(null);
        }

        public void Activate()
        {
            workbook.book.SetActiveSheet(workbook.book.GetSheetIndex(sheet));
        }

        /// <summary>Excel pastes the clipboard (here: a chart picture); this stand-in stores nothing.</summary>
        public void Paste(object Destination = null, object Link = null)
        {
        }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook workbook, ISheet sheet) : base(workbook, sheet) { }
    }

    /// <summary>A block of cells, rows r1..r2 and columns c1..c2 (1-based, inclusive).</summary>
    public class Range
    {
        private readonly Worksheet ws;
        private readonly int r1, c1, r2, c2;

        internal Range(Worksheet ws, int r1, int c1, int r2, int c2)
        {
            this.ws = ws;
            this.r1 = r1;
            this.c1 = c1;
            this.r2 = r2;
            this.c2 = c2;
        }

        public Worksheet Worksheet { get { return ws; } }
        public int Row { get { return r1; } }
        public int Column { get { return c1; } }
        public Range Cells { get { return this; } }

        /// <summary>
        /// [row, column] relative to this range (1-based; column a number or letters), or an
        /// address on the sheet: ["A1"], ["A1:C3"], ["A1", "C3"], [range1, range2].
        /// </summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                if (RowIndex is string || RowIndex is Range)
                {
                    Range a = Address(RowIndex);
                    if (ColumnIndex == null || ColumnIndex is System.Reflection.Missing) return a;
                    Range b = Address(ColumnIndex);
                    return new Range(ws, Math.Min(a.r1, b.r1), Math.Min(a.c1, b.c1), Math.Max(a.r2, b.r2), Math.Max(a.c2, b.c2));
                }
                int r = r1 + Convert.ToInt32(RowIndex) - 1;
                int c = c1 + (ColumnIndex is string ? ColumnNumber((string)ColumnIndex) : Convert.ToInt32(ColumnIndex)) - 1;
                return new Range(ws, r, c, r, c);
            }
        }

        public Offsets Offset { get { return new Offsets(this); } }

        public class Offsets
        {
            private readonly Range from;
            internal Offsets(Range from) { this.from = from; }

            public Range this[object RowOffset, object ColumnOffset]
            {
                get
                {
                    int dr = Convert.ToInt32(RowOffset), dc = Convert.ToInt32(ColumnOffset);
                    return new Range(from.ws, from.r1 + dr, from.c1 + dc, from.r2 + dr, from.c2 + dc);
                }
            }
        }

        public Range EntireRow
        {
            get { return new Range(ws, r1, 1, r2, ws.sheet.Workbook.SpreadsheetVersion.MaxColumns); }
        }

        /// <summary>One cell: its value (string, double, bool or null); more: object[,] (1-based).</summary>
        public object Value2
        {
            get
            {
                if (r1 == r2 && c1 == c2) return GetValue(r1, c1);
                object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { r2 - r1 + 1, c2 - c1 + 1 }, new[] { 1, 1 });
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++) values[r - r1 + 1, c - c1 + 1] = GetValue(r, c);
                return values;
            }
            set
            {
                object[,] values = value as object[,];
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                        SetValue(r, c, values != null ? values[values.GetLowerBound(0) + r - r1, values.GetLowerBound(1) + c - c1] : value);
            }
        }

        public object Value
        {
            // Value is the same as Value2 here, so a date cell comes back as a double, unlike
            // Excel's Value, which gives a DateTime for it.
            get { return Value2; }
            set { Value2 = value; }
        }

        /// <summary>A formula is "=..."; a cell without one gives its value as text.</summary>
        public object Formula
        {
            get
            {
                ICell cell = GetCell(r1, c1, false);
                if (cell != null && cell.CellType == CellType.Formula) return "=" + cell.CellFormula;
                // Convert.ToString uses the current culture, so 1.5 can come back as "1,5", unlike
                // Excel's Formula, which writes constants in English notation.
                return Convert.ToString(GetValue(r1, c1)) ?? "";
            }
            set
            {
                string f = value as string;
                for (int r = r1; r <= r2; r++)
                    for (int c = c1; c <= c2; c++)
                    {
                        if (f != null && f.StartsWith("=")) GetCell(r, c, true).SetCellFormula(f.Substring(1));
                        else SetValue(r, c, value);
                    }
            }
        }

        public object NumberFormat
        {
            get
            {
                ICell cell = GetCell(r1, c1, false);
                return cell == null ? "General" : cell.CellStyle.GetDataFormatString();
            }
            set
            {
                string format = Convert.ToString(value);
                short index = ws.workbook.book.CreateDataFormat().GetFormat(format);
                Restyle("format " + format, s => s.DataFormat = index);
            }
        }

        public object HorizontalAlignment
        {
            // Always gives left, whatever the cells hold, unlike Excel, which reads the cells'
            // alignment and gives null for a mixed range. The setter turns any value but center or
            // right into left, where Excel also takes its other alignment constants.
            get { return XlHAlign.xlHAlignLeft; }
            set
            {
                HorizontalAlignment a = Convert.ToInt32(value) == (int)XlHAlign.xlHAlignCenter ? NPOI.SS.UserModel.HorizontalAlignment.Center
                    : Convert.ToInt32(value) == (int)XlHAlign.xlHAlignRight ? NPOI.SS.UserModel.HorizontalAlignment.Right : NPOI.SS.UserModel.HorizontalAlignment.Left;
                Restyle("halign " + a, s => s.Alignment = a);
            }
        }

        public object VerticalAlignment
        {
            // Always gives bottom, unlike Excel, which reads the cells. The setter turns any value
            // but center or top into bottom.
            get { return XlVAlign.xlVAlignBottom; }
            set
            {
                VerticalAlignment a = Convert.ToInt32(value) == (int)XlVAlign.xlVAlignCenter ? NPOI.SS.UserModel.VerticalAlignment.Center
                    : Convert.ToInt32(value) == (int)XlVAlign.xlVAlignTop ? NPOI.SS.UserModel.VerticalAlignment.Top : NPOI.SS.UserModel.VerticalAlignment.Bottom;
                Restyle("valign " + a, s => s.VerticalAlignment = a);
            }
        }

        /// <summary>Setting false splits every merged area that touches the range.</summary>
        public object MergeCells
        {
            get
            {
                for (int i = 0; i < ws.sheet.NumMergedRegions; i++)
                    if (Touches(ws.sheet.GetMergedRegion(i))) return true;
                return false;
            }
            set
            {
                if (Convert.ToBoolean(value)) ws.sheet.AddMergedRegion(new CellRangeAddress(r1 - 1, r2 - 1, c1 - 1, c2 - 1));
                else
                    for (int i = ws.sheet.NumMergedRegions - 1; i >= 0; i--)
                        if (Touches(ws.sheet.GetMergedRegion(i))) ws.sheet.RemoveMergedRegion(i);
            }
        }

        /// <summary>Only XlCellType.xlCellTypeLastCell: the last row and column holding cells.</summary>
        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            int lastRow = Math.Max(ws.sheet.LastRowNum + 1, 1), lastCol = 1;
            for (int r = ws.sheet.FirstRowNum; r <= ws.sheet.LastRowNum; r++)
            {
                IRow row = ws.sheet.GetRow(r);
                if (row != null && row.LastCellNum > lastCol) lastCol = row.LastCellNum;
            }
            return new Range(ws, lastRow, lastCol, lastRow, lastCol);
        }

        /// <summary>Deletes the cells; the cells below move up (only XlDirection.xlUp is used).</summary>
        public void Delete(object Shift = null)
        {
            // Shift is ignored and cells always move up. Formulas move as unchanged text and
            // merged areas stay put, unlike Excel, which updates references to the shifted cells.
            int n = r2 - r1 + 1;
            int last = ws.sheet.LastRowNum + 1;
            for (int c = c1; c <= Math.Min(c2, LastColumn()); c++)
                for (int r = r1; r <= last; r++)
                    MoveCell(r + n, c, r, c);
        }

        /// <summary>Copies values, formulas and styles to the block starting at Destination.</summary>
        public void Copy(object Destination = null)
        {
            // A null Destination throws here, unlike Excel, which copies to the clipboard.
            // Formulas are written with their references unchanged, where Excel shifts relative
            // references by the distance copied.
            Range dest = (Range)Destination;
            int rows = r2 - r1 + 1, cols = c2 - c1 + 1;
            ICell[,] snapshot = new ICell[rows, cols];
            object[,] values = new object[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    snapshot[r, c] = GetCell(r1 + r, c1 + c, false);
                    values[r, c] = snapshot[r, c] == null ? null : (snapshot[r, c].CellType == CellType.Formula ? (object)("=" + snapshot[r, c].CellFormula) : GetValue(r1 + r, c1 + c));
                }
            ICellStyle[,] styleCopy = new ICellStyle[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++) styleCopy[r, c] = snapshot[r, c] == null ? null : snapshot[r, c].CellStyle;
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    Range to = new Range(dest.ws, dest.r1 + r, dest.c1 + c, dest.r1 + r, dest.c1 + c);
                    to.Formula = values[r, c];
                    if (styleCopy[r, c] != null) to.GetCell(to.r1, to.c1, true).CellStyle = styleCopy[r, c];
                }
        }

        public void ClearContents()
        {
            for (int r = r1; r <= Math.Min(r2, ws.sheet.LastRowNum + 1); r++)
                for (int c = c1; c <= Math.Min(c2, LastColumn()); c++) SetValue(r, c, null);
        }

        private int LastColumn()
        {
            return SpecialCells(XlCellType.xlCellTypeLastCell).Column;
        }

        private bool Touches(CellRangeAddress a)
        {
            return a.FirstRow <= r2 - 1 && a.LastRow >= r1 - 1 && a.FirstColumn <= c2 - 1 && a.LastColumn >= c1 - 1;
        }

        private void Restyle(string change, Action<ICellStyle> apply)
        {
            for (int r = r1; r <= r2; r++)
                for (int c = c1; c <= c2; c++)
                {
                    ICell cell = GetCell(r, c, true);
                    cell.CellStyle = ws.workbook.StyleWith(cell.CellStyle, change, apply);
                }
        }

        private void MoveCell(int fromRow, int fromCol, int toRow, int toCol)
        {
            ICell from = GetCell(fromRow, fromCol, false);
            if (from == null)
            {
                ICell to0 = GetCell(toRow, toCol, false);
                if (to0 != null) to0.Row.RemoveCell(to0);
                return;
            }
            ICell to = GetCell(toRow, toCol, true);
            to.CellStyle = from.CellStyle;
            if (from.CellType == CellType.Formula) to.SetCellFormula(from.CellFormula);
            else SetValue(toRow, toCol, GetValue(fromRow, fromCol));
            from.Row.RemoveCell(from);
        }

        private ICell GetCell(int r, int c, bool create)
        {
            IRow row = ws.sheet.GetRow(r - 1);
            if (row == null)
            {
                if (!create) return null;
                row = ws.sheet.CreateRow(r - 1);
            }
            ICell cell = row.GetCell(c - 1);
            if (cell == null && create) cell = row.CreateCell(c - 1);
            return cell;
        }

        private object GetValue(int r, int c)
        {
            ICell cell = GetCell(r, c, false);
            if (cell == null) return null;
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.String: return cell.StringCellValue == "" ? null : cell.StringCellValue;
                case CellType.Numeric: return cell.NumericCellValue;
                case CellType.Boolean: return cell.BooleanCellValue;
                // Error cells give null here, unlike Excel's Value2, which gives an Int32 error
                // code for them.
                default: return null;
            }
        }

        /// <summary>
        /// Text that begins with "=" is stored as text, unlike Excel, where setting Value or Value2
        /// to such text enters a formula; only the Formula setter makes formulas here.
        /// </summary>
        private void SetValue(int r, int c, object value)
        {
            if (value == null || value is System.Reflection.Missing)
            {
                ICell old = GetCell(r, c, false);
                if (old != null) old.SetBlank();
                return;
            }
            ICell cell = GetCell(r, c, true);
            if (value is bool) cell.SetCellValue((bool)value);
            else if (value is DateTime) cell.SetCellValue((DateTime)value);
            else if (value is double || value is float || value is int || value is long || value is short || value is decimal || value is byte)
                cell.SetCellValue(Convert.ToDouble(value));
            else cell.SetCellValue(Convert.ToString(value));
        }

        private Range Address(object a)
        {
            Range range = a as Range;
            if (range != null) return range;
            string[] parts = ((string)a).Replace("$", "").Split(':');
            int ar, ac, br, bc;
            Cell(parts[0], out ar, out ac);
            if (parts.Length > 1) Cell(parts[1], out br, out bc);
            else { br = ar; bc = ac; }
            return new Range(ws, Math.Min(ar, br), Math.Min(ac, bc), Math.Max(ar, br), Math.Max(ac, bc));
        }

        private static void Cell(string a1, out int row, out int col)
        {
            Match m = Regex.Match(a1.Trim().ToUpperInvariant(), "^([A-Z]+)([0-9]+)$");
            if (!m.Success) throw new COMException("Exception from HRESULT: 0x800A03EC");
            col = ColumnNumber(m.Groups[1].Value);
            row = int.Parse(m.Groups[2].Value);
        }

        private static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (char ch in letters.ToUpperInvariant()) n = n * 26 + (ch - 'A' + 1);
            return n;
        }
    }
}
