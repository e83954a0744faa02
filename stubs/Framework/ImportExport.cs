// Stand-in for the GALREVAN framework's export helpers (GALREVAN.Framework.BackgroundProcesses.ImportExport: ExcelFileHandler,
// WordFileHandler, ExcelHepler), handing the work on to NPOI (XSSF for .xlsx, XWPF for .docx); not the maker's code.
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Syncfusion.DocIO.DLS;
using Syncfusion.XlsIO;

namespace GALREVAN.Framework.BackgroundProcesses.ImportExport
{
    /// <summary>An Excel workbook loaded into memory from a file (the file is not kept open or written back).</summary>
    public class ExcelFileHandler : IDisposable
    {
        private readonly XSSFWorkbook _workbook;

        /// <summary>Reads the .xlsx workbook at filePath.</summary>
        public ExcelFileHandler(string filePath, FileMode fileMode)
        {
            using var content = ReadFile(filePath, fileMode);
            _workbook = new XSSFWorkbook(content);
        }

        /// <summary>Asks Excel to recalculate the template's formulas when the file is opened (they see the written data).</summary>
        public void DefaultConfigureExcel()
        {
            _workbook.SetForceFormulaRecalculation(true);
        }

        public IWorksheet GetWorksheet(int index) => new NpoiWorksheet(_workbook.GetSheetAt(index));

        /// <summary>Table body cell: thin borders, centred, vertically centred, wrapped.</summary>
        public Syncfusion.XlsIO.IStyle CreateStyleTableRowCenter() => CreateTableRowStyle(NPOI.SS.UserModel.HorizontalAlignment.Center);

        /// <summary>Table body cell: thin borders, left-aligned, vertically centred, wrapped.</summary>
        public Syncfusion.XlsIO.IStyle CreateStyleTableRowLeft() => CreateTableRowStyle(NPOI.SS.UserModel.HorizontalAlignment.Left);

        /// <summary>Table body cell: thin borders, right-aligned, vertically centred, wrapped.</summary>
        public Syncfusion.XlsIO.IStyle CreateStyleTableRowRight() => CreateTableRowStyle(NPOI.SS.UserModel.HorizontalAlignment.Right);

        /// <summary>The workbook as it is now, as a new stream at position 0.</summary>
        public MemoryStream SaveMemoryStream()
        {
            using var buffer = new MemoryStream();
            _workbook.Write(buffer, true);
            return new MemoryStream(buffer.ToArray());
        }

        public void Dispose()
        {
            _workbook.Close();
            GC.SuppressFinalize(this);
        }

        private Syncfusion.XlsIO.IStyle CreateTableRowStyle(NPOI.SS.UserModel.HorizontalAlignment alignment)
        {
            var style = _workbook.CreateCellStyle();
            style.BorderTop = BorderStyle.Thin;
            style.BorderBottom = BorderStyle.Thin;
            style.BorderLeft = BorderStyle.Thin;
            style.BorderRight = BorderStyle.Thin;
            style.Alignment = alignment;
            style.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            style.WrapText = true;
            return new NpoiStyle(style);
        }

        internal static MemoryStream ReadFile(string filePath, FileMode fileMode)
        {
            using var file = new FileStream(filePath, fileMode, FileAccess.Read, FileShare.ReadWrite);
            var content = new MemoryStream();
            file.CopyTo(content);
            content.Position = 0;
            return content;
        }
    }

    /// <summary>A Word document loaded into memory from a file (the file is not kept open or written back).</summary>
    public class WordFileHandler : IDisposable
    {
        private readonly XWPFDocument _document;
        private WordDocument _wordDocument;

        /// <summary>Reads the .docx at filePath.</summary>
        public WordFileHandler(string filePath, FileMode fileMode)
        {
            using var content = ExcelFileHandler.ReadFile(filePath, fileMode);
            _document = new XWPFDocument(content);
        }

        /// <summary>Makes sure the document has a styles part (paragraph styles can then be added).</summary>
        public void DefaultConfigureWord()
        {
            _document.CreateStyles();
        }

        /// <summary>The document to edit (the same object on every call).</summary>
        public WordDocument GetDocument() => _wordDocument ??= new WordDocument(_document);

        /// <summary>The document as it is now, as a new stream at position 0.</summary>
        public MemoryStream SaveMemoryStream()
        {
            using var buffer = new MemoryStream();
            _document.Write(buffer);
            return new MemoryStream(buffer.ToArray());
        }

        public void Dispose()
        {
            _document.Close();
            GC.SuppressFinalize(this);
        }
    }

    public static class ExcelHepler
    {
        /// <summary>The file folderPath/fileName as a stream at position 0.</summary>
        public static async Task<MemoryStream> GetFileTemplate(string folderPath, string fileName)
        {
            var bytes = await File.ReadAllBytesAsync(Path.Combine(folderPath, fileName));
            var stream = new MemoryStream();
            await stream.WriteAsync(bytes);
            stream.Position = 0;
            return stream;
        }
    }
}
