// Stand-in for Syncfusion.XlsIO (IWorksheet, IRange, IStyle: the members StockExportService uses), backed by NPOI; not Syncfusion's code.
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Syncfusion.XlsIO
{
    /// <summary>A cell style of a workbook (created by ExcelFileHandler).</summary>
    public interface IStyle
    {
    }

    /// <summary>A cell or block of cells.</summary>
    public interface IRange
    {
        /// <summary>The cell or block at an A1 address ("A3", "A3:F3").</summary>
        IRange this[string name] { get; }

        /// <summary>Get: the first cell's text. Set: writes the text into every cell of the range.</summary>
        string Text { get; set; }

        /// <summary>Get: the first cell's style. Set: gives every cell of the range this style.</summary>
        IStyle CellStyle { get; set; }
    }

    public interface IWorksheet
    {
        /// <summary>The sheet's used block; index it with an address to reach any cell.</summary>
        IRange Range { get; }
    }

    internal sealed class NpoiStyle : IStyle
    {
        internal NpoiStyle(ICellStyle cellStyle) => CellStyle = cellStyle;

        internal ICellStyle CellStyle { get; }
    }

    internal sealed class NpoiWorksheet : IWorksheet
    {
        private readonly ISheet _sheet;

        internal NpoiWorksheet(ISheet sheet) => _sheet = sheet;

        public IRange Range
        {
            get
            {
                var lastColumn = 0;
                for (var r = _sheet.FirstRowNum; r <= _sheet.LastRowNum; r++)
                {
                    var row = _sheet.GetRow(r);
                    if (row != null) lastColumn = Math.Max(lastColumn, row.LastCellNum - 1);
                }
                return new NpoiRange(_sheet, new CellRangeAddress(Math.Max(0, _sheet.FirstRowNum), Math.Max(0, _sheet.LastRowNum), 0, Math.Max(0, lastColumn)));
            }
        }
    }

    internal sealed class NpoiRange : IRange
    {
        private readonly ISheet _sheet;
        private readonly CellRangeAddress _address;

        internal NpoiRange(ISheet sheet, CellRangeAddress address)
        {
            _sheet = sheet;
            _address = address;
        }

        public IRange this[string name] => new NpoiRange(_sheet, CellRangeAddress.ValueOf(name));

        public string Text
        {
            get
            {
                var cell = _sheet.GetRow(_address.FirstRow)?.GetCell(_address.FirstColumn);
                return cell == null ? string.Empty : new DataFormatter().FormatCellValue(cell);
            }
            set
            {
                foreach (var cell in Cells()) cell.SetCellValue(value);
            }
        }

        public IStyle CellStyle
        {
            get
            {
                var cell = _sheet.GetRow(_address.FirstRow)?.GetCell(_address.FirstColumn);
                return cell == null ? null : new NpoiStyle(cell.CellStyle);
            }
            set
            {
                var style = ((NpoiStyle)value)?.CellStyle;
                foreach (var cell in Cells()) cell.CellStyle = style;
            }
        }

        private IEnumerable<ICell> Cells()
        {
            for (var r = _address.FirstRow; r <= _address.LastRow; r++)
            {
                var row = _sheet.GetRow(r) ?? _sheet.CreateRow(r);
                for (var c = _address.FirstColumn; c <= _address.LastColumn; c++)
                {
                    yield return row.GetCell(c) ?? row.CreateCell(c);
                }
            }
        }
    }
}
