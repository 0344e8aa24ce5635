// Stand-in for the EPPlus package (only versions below 5 are served here, and ExcelSync uses the
// API of 5 and later): the members that ExcelSync calls, reading and writing the workbook with
// ClosedXML.
using ClosedXML.Excel;
using System;
using System.IO;

namespace OfficeOpenXml
{
    public enum LicenseContext { Commercial }

    public class ExcelPackage : IDisposable
    {
        public static LicenseContext? LicenseContext { get; set; }

        /// <summary>Opens the file, or starts a new workbook when it does not exist.</summary>
        public ExcelPackage(FileInfo file)
        {
            file.Refresh();
            Workbook = new ExcelWorkbook(file.Exists ? new XLWorkbook(file.FullName) : new XLWorkbook());
        }

        public ExcelWorkbook Workbook { get; }

        /// <summary>Saves under the file's name; an .xlsm stays macro-enabled.</summary>
        public void SaveAs(FileInfo file) => Workbook.Book.SaveAs(file.FullName);

        public void Dispose() => Workbook.Book.Dispose();
    }

    public class ExcelWorkbook
    {
        internal ExcelWorkbook(XLWorkbook book)
        {
            Book = book;
            Worksheets = new ExcelWorksheets(book);
        }

        internal XLWorkbook Book { get; }

        public ExcelWorksheets Worksheets { get; }
    }

    public class ExcelWorksheets
    {
        private readonly XLWorkbook book;

        internal ExcelWorksheets(XLWorkbook book) { this.book = book; }

        /// <summary>The sheet of that name, or null.</summary>
        public ExcelWorksheet this[string name] => book.TryGetWorksheet(name, out var sheet) ? new ExcelWorksheet(sheet) : null;

        /// <summary>The sheet at a zero-based position.</summary>
        public ExcelWorksheet this[int position] => new ExcelWorksheet(book.Worksheet(position + 1));

        /// <summary>Adds a copy of another package's sheet under the given name.</summary>
        public ExcelWorksheet Add(string name, ExcelWorksheet copy) => new ExcelWorksheet(copy.Sheet.CopyTo(book, name));

        public void Delete(string name) => book.Worksheets.Delete(name);
    }

    public class ExcelWorksheet
    {
        internal ExcelWorksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
            Cells = new ExcelRange.Indexer(sheet);
        }

        internal IXLWorksheet Sheet { get; }

        /// <summary>The used range, or null on an empty sheet.</summary>
        public ExcelAddressBase Dimension
        {
            get
            {
                var used = Sheet.RangeUsed();
                return used == null ? null : new ExcelAddressBase(used.RowCount());
            }
        }

        public ExcelRange.Indexer Cells { get; }
    }

    public class ExcelAddressBase
    {
        internal ExcelAddressBase(int rows) { Rows = rows; }

        public int Rows { get; }
    }

    public class ExcelRange
    {
        private readonly IXLCell cell;

        internal ExcelRange(IXLCell cell)
        {
            this.cell = cell;
            Style = new ExcelStyle(cell);
        }

        public object Value
        {
            set { cell.Value = XLCellValue.FromObject(value); }
        }

        public Uri Hyperlink
        {
            set { cell.SetHyperlink(new XLHyperlink(value)); }
        }

        public ExcelStyle Style { get; }

        public class Indexer
        {
            private readonly IXLWorksheet sheet;

            internal Indexer(IXLWorksheet sheet) { this.sheet = sheet; }

            public ExcelRange this[int row, int col] => new ExcelRange(sheet.Cell(row, col));
        }
    }

    public class ExcelStyle
    {
        internal ExcelStyle(IXLCell cell) { Font = new ExcelFont(cell); }

        public ExcelFont Font { get; }
    }

    public class ExcelFont
    {
        private readonly IXLCell cell;

        internal ExcelFont(IXLCell cell)
        {
            this.cell = cell;
            Color = new ExcelColor(cell);
        }

        public ExcelColor Color { get; }

        /// <summary>Sets the font; an empty name keeps the font's name.</summary>
        public void SetFromFont(string name, float size, bool bold = false, bool italic = false, bool underline = false, bool strikeout = false)
        {
            var font = cell.Style.Font;
            if (!string.IsNullOrEmpty(name))
                font.FontName = name;
            font.FontSize = size;
            font.Bold = bold;
            font.Italic = italic;
            font.Underline = underline ? XLFontUnderlineValues.Single : XLFontUnderlineValues.None;
            font.Strikethrough = strikeout;
        }
    }

    public class ExcelColor
    {
        private readonly IXLCell cell;

        internal ExcelColor(IXLCell cell) { this.cell = cell; }

        public void SetColor(int alpha, int red, int green, int blue) => cell.Style.Font.FontColor = XLColor.FromArgb(alpha, red, green, blue);
    }

    public class ExcelHyperLink : Uri
    {
        public ExcelHyperLink(string uriString, UriKind uriKind) : base(uriString, uriKind)
        {
        }
    }
}
