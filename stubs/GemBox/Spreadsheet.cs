// Stand-in for GemBox.Spreadsheet (not served by the package registry): the workbook, sheet, row
// and cell members the plug-ins call, written on NPOI's HSSF so SaveXls writes a real .xls file.
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace GemBox.Spreadsheet
{
    public class ExcelFile
    {
        private readonly HSSFWorkbook _workbook = new HSSFWorkbook();

        public ExcelFile() { Worksheets = new ExcelWorksheetCollection(_workbook); }

        public ExcelWorksheetCollection Worksheets { get; }

        public void SaveXls(string fileName)
        {
            using (FileStream stream = File.Create(fileName))
                _workbook.Write(stream);
        }
    }

    public class ExcelWorksheetCollection
    {
        private readonly HSSFWorkbook _workbook;
        private ICellStyle _dateStyle;

        internal ExcelWorksheetCollection(HSSFWorkbook workbook) { _workbook = workbook; }

        public ExcelWorksheet Add(string name) { return new ExcelWorksheet(_workbook.CreateSheet(name), this); }

        internal ICellStyle DateStyle
        {
            get
            {
                if (_dateStyle == null)
                {
                    _dateStyle = _workbook.CreateCellStyle();
                    _dateStyle.DataFormat = _workbook.CreateDataFormat().GetFormat("dd.mm.yyyy hh:mm:ss");
                }
                return _dateStyle;
            }
        }
    }

    public class ExcelWorksheet
    {
        internal ExcelWorksheet(ISheet sheet, ExcelWorksheetCollection owner) { Rows = new ExcelRowCollection(sheet, owner); }

        public ExcelRowCollection Rows { get; }
    }

    public class ExcelRowCollection
    {
        private readonly ISheet _sheet;
        private readonly ExcelWorksheetCollection _owner;

        internal ExcelRowCollection(ISheet sheet, ExcelWorksheetCollection owner) { _sheet = sheet; _owner = owner; }

        public ExcelRow this[int index] { get { return new ExcelRow(_sheet.GetRow(index) ?? _sheet.CreateRow(index), _owner); } }
    }

    public class ExcelRow
    {
        internal ExcelRow(IRow row, ExcelWorksheetCollection owner) { Cells = new ExcelCellCollection(row, owner); }

        public ExcelCellCollection Cells { get; }
    }

    public class ExcelCellCollection
    {
        private readonly IRow _row;
        private readonly ExcelWorksheetCollection _owner;

        internal ExcelCellCollection(IRow row, ExcelWorksheetCollection owner) { _row = row; _owner = owner; }

        public ExcelCell this[int index] { get { return new ExcelCell(_row.GetCell(index) ?? _row.CreateCell(index), _owner); } }
    }

    public class ExcelCell
    {
        private readonly ICell _cell;
        private readonly ExcelWorksheetCollection _owner;

        internal ExcelCell(ICell cell, ExcelWorksheetCollection owner) { _cell = cell; _owner = owner; }

        /// <summary>A DateTime becomes a date cell, anything else its text.</summary>
        public object Value
        {
            // Value can only be set in this stub, while GemBox also lets it be read. Every value
            // except a DateTime, including a number, is stored here as its text, whereas GemBox
            // keeps a number as a number cell.
            set
            {
                if (value is DateTime)
                {
                    _cell.SetCellValue((DateTime)value);
                    _cell.CellStyle = _owner.DateStyle;
                }
                else
                    _cell.SetCellValue(value == null ? null : value.ToString());
            }
        }
    }
}
