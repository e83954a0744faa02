// Stand-in for Syncfusion.DocIO.DLS (WordDocument, sections, tables, paragraphs, formats: the members StockExportService uses),
// working live on an NPOI XWPFDocument; not Syncfusion's code.
using NPOI.OpenXmlFormats.Wordprocessing;
using NPOI.XWPF.UserModel;
using Color = Syncfusion.Drawing.Color;

namespace Syncfusion.DocIO.DLS
{
    /// <summary>
    /// This enum has only four members, while Syncfusion's HorizontalAlignment has more (such as
    /// Distribute). Here any stored alignment other than center, right or both reads back as Left.
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    public enum VerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }

    /// <summary>A Word document (.docx). Opened through WordFileHandler.GetDocument().</summary>
    public class WordDocument
    {
        /// <summary>
        /// Syncfusion's WordDocument has public constructors for a new or loaded document; this one
        /// can only be built internally, around an NPOI document that is already open.
        /// </summary>
        internal WordDocument(XWPFDocument document)
        {
            Document = document;
            Sections = new WSectionCollection();
            // The loaded body is the document's one section.
            Sections.Add(new WSection(this, document.BodyElements.ToList()));
        }

        internal XWPFDocument Document { get; }

        public WSectionCollection Sections { get; }

        /// <summary>Adds an empty section at the end of the document. (Content added to it goes to the end of the body;
        /// no section break is written between sections.)</summary>
        public IWSection AddSection()
        {
            var section = new WSection(this, new List<IBodyElement>());
            Sections.Add(section);
            return section;
        }

        /// <summary>Adds a paragraph style of this name to the document's styles (or returns the existing one).</summary>
        public IWParagraphStyle AddParagraphStyle(string name)
        {
            var styles = Document.CreateStyles();
            var id = new string(name.Where(char.IsLetterOrDigit).ToArray());
            var existing = styles.GetStyle(id);
            if (existing != null)
            {
                return new WParagraphStyle(existing.GetCTStyle());
            }

            var ctStyle = new CT_Style
            {
                styleId = id,
                name = new CT_String { val = name },
                type = ST_StyleType.paragraph,
                typeSpecified = true,
                customStyle = ST_OnOff.on,
                customStyleSpecified = true,
                rPr = new CT_RPr(),
                pPr = new CT_PPr()
            };
            styles.AddStyle(new XWPFStyle(ctStyle, styles));
            return new WParagraphStyle(ctStyle);
        }

        /// <summary>Width of the text area of the page in twips (page width less margins; 9360 when unknown).</summary>
        internal int TextWidthTwips
        {
            get
            {
                var sectPr = Document.Document?.body?.sectPr;
                var width = (long)(sectPr?.pgSz?.w ?? 0) - (long)(sectPr?.pgMar?.left ?? 0) - (long)(sectPr?.pgMar?.right ?? 0);
                return width > 0 ? (int)width : 9360;
            }
        }

        internal void RemoveBodyElement(IBodyElement element)
        {
            var index = Document.BodyElements.IndexOf(element);
            if (index >= 0)
            {
                Document.RemoveBodyElement(index);
            }
        }
    }

    public class WSectionCollection
    {
        private readonly List<WSection> _sections = new();

        public int Count => _sections.Count;

        public WSection this[int index] => _sections[index];

        /// <summary>Removes the section and its content from the document.</summary>
        public void RemoveAt(int index)
        {
            var section = _sections[index];
            _sections.RemoveAt(index);
            section.RemoveContent();
        }

        internal void Add(WSection section) => _sections.Add(section);
    }

    public interface IWSection
    {
        /// <summary>Adds a table (without cells until ResetCells) at the end of the section.</summary>
        IWTable AddTable();
    }

    public class WSection : IWSection
    {
        private readonly WordDocument _document;
        private readonly List<IBodyElement> _elements;

        internal WSection(WordDocument document, List<IBodyElement> elements)
        {
            _document = document;
            _elements = elements;
        }

        /// <summary>
        /// Nothing enters the document here; the table is added to the body only when ResetCells
        /// runs. Syncfusion's AddTable puts the table into the section at once.
        /// </summary>
        public IWTable AddTable() => new WTable(_document, this);

        internal void AddElement(IBodyElement element) => _elements.Add(element);

        internal void ReplaceElement(IBodyElement oldElement, IBodyElement newElement)
        {
            _elements.Remove(oldElement);
            _elements.Add(newElement);
        }

        internal void RemoveContent()
        {
            foreach (var element in _elements)
            {
                _document.RemoveBodyElement(element);
            }
            _elements.Clear();
        }
    }

    public interface IWTable
    {
        /// <summary>The cell at row, column (indices of the grid set by ResetCells; merging keeps them).</summary>
        WTableCell this[int row, int column] { get; }

        WRowCollection Rows { get; }

        /// <summary>Gives the table rows × columns empty cells of equal width across the page.</summary>
        void ResetCells(int rows, int columns);

        /// <summary>Merges cells startCell..endCell of the row into one (gridSpan); content goes into startCell.</summary>
        void ApplyHorizontalMerge(int rowIndex, int startCellIndex, int endCellIndex);
    }

    public class WTable : IWTable
    {
        private readonly WordDocument _document;
        private readonly WSection _section;
        private XWPFTable _table;
        private WTableCell[,] _cells = new WTableCell[0, 0];
        private List<WTableRow> _rows = new();

        internal WTable(WordDocument document, WSection section)
        {
            _document = document;
            _section = section;
        }

        public WTableCell this[int row, int column] => _cells[row, column];

        public WRowCollection Rows => new(_rows);

        public void ResetCells(int rows, int columns)
        {
            // NPOI's CreateTable appends to the end of the whole body, so a second ResetCells
            // moves the table behind anything added since. Syncfusion rebuilds the table where it
            // stands.
            var table = _document.Document.CreateTable(rows, columns);
            if (_table == null)
            {
                _section.AddElement(table);
            }
            else
            {
                _document.RemoveBodyElement(_table);
                _section.ReplaceElement(_table, table);
            }
            _table = table;

            var ctTbl = table.GetCTTbl();
            var columnWidth = (ulong)(_document.TextWidthTwips / Math.Max(1, columns));
            var grid = ctTbl.tblGrid ?? ctTbl.AddNewTblGrid();
            grid.gridCol.Clear();
            for (var c = 0; c < columns; c++)
            {
                var gridCol = grid.AddNewGridCol();
                gridCol.w = columnWidth;
                gridCol.wSpecified = true;
            }
            var tblPr = ctTbl.tblPr ?? ctTbl.AddNewTblPr();
            tblPr.tblW = new CT_TblWidth { w = (columnWidth * (ulong)columns).ToString(), type = ST_TblWidth.dxa, typeSpecified = true };

            _cells = new WTableCell[rows, columns];
            _rows = new List<WTableRow>();
            for (var r = 0; r < rows; r++)
            {
                var row = table.GetRow(r);
                _rows.Add(new WTableRow(row));
                for (var c = 0; c < columns; c++)
                {
                    var cell = row.GetCell(c);
                    SetCellWidth(cell, columnWidth);
                    _cells[r, c] = new WTableCell(cell);
                }
            }
        }

        public void ApplyHorizontalMerge(int rowIndex, int startCellIndex, int endCellIndex)
        {
            if (endCellIndex <= startCellIndex) return;

            var first = _cells[rowIndex, startCellIndex];
            var row = first.Cell.GetTableRow();
            var span = 0;
            ulong width = 0;
            for (var c = startCellIndex; c <= endCellIndex; c++)
            {
                var cell = _cells[rowIndex, c].Cell;
                var tcPr = cell.GetCTTc().tcPr;
                span += int.TryParse(tcPr?.gridSpan?.val, out var s) && s > 0 ? s : 1;
                width += ulong.TryParse(tcPr?.tcW?.w, out var w) ? w : 0;
                if (c > startCellIndex)
                {
                    var position = row.GetTableCells().IndexOf(cell);
                    if (position >= 0) row.RemoveCell(position);
                }
            }

            var firstPr = first.Cell.GetCTTc().tcPr ?? first.Cell.GetCTTc().AddNewTcPr();
            (firstPr.gridSpan ?? firstPr.AddNewGridspan()).val = span.ToString();
            SetCellWidth(first.Cell, width);
        }

        private static void SetCellWidth(XWPFTableCell cell, ulong width)
        {
            var tcPr = cell.GetCTTc().tcPr ?? cell.GetCTTc().AddNewTcPr();
            tcPr.tcW = new CT_TblWidth { w = width.ToString(), type = ST_TblWidth.dxa, typeSpecified = true };
        }
    }

    public class WRowCollection
    {
        private readonly List<WTableRow> _rows;

        internal WRowCollection(List<WTableRow> rows) => _rows = rows;

        public int Count => _rows.Count;

        public WTableRow this[int index] => _rows[index];
    }

    public class WTableRow
    {
        private readonly XWPFTableRow _row;

        internal WTableRow(XWPFTableRow row) => _row = row;

        /// <summary>Minimum row height in points.</summary>
        public float Height
        {
            get => _row.Height / 20f;
            set => _row.Height = (int)Math.Round(value * 20);
        }
    }

    public class WTableCell
    {
        private bool _firstParagraphClaimed;

        internal WTableCell(XWPFTableCell cell) => Cell = cell;

        internal XWPFTableCell Cell { get; }

        public CellFormat CellFormat => new(Cell);

        public WParagraphCollection Paragraphs => new(Cell);

        /// <summary>Adds a paragraph at the end of the cell (the empty paragraph a new cell holds is used first).</summary>
        public IWParagraph AddParagraph()
        {
            var paragraphs = Cell.Paragraphs;
            if (!_firstParagraphClaimed && paragraphs.Count == 1 && paragraphs[0].Runs.Count == 0)
            {
                _firstParagraphClaimed = true;
                return new WParagraph(paragraphs[0]);
            }
            _firstParagraphClaimed = true;
            return new WParagraph(Cell.AddParagraph());
        }
    }

    public class CellFormat
    {
        private readonly XWPFTableCell _cell;

        internal CellFormat(XWPFTableCell cell) => _cell = cell;

        public VerticalAlignment VerticalAlignment
        {
            get => _cell.GetVerticalAlignment() switch
            {
                XWPFTableCell.XWPFVertAlign.CENTER => VerticalAlignment.Middle,
                XWPFTableCell.XWPFVertAlign.BOTTOM => VerticalAlignment.Bottom,
                _ => VerticalAlignment.Top
            };
            set => _cell.SetVerticalAlignment(value switch
            {
                VerticalAlignment.Middle => XWPFTableCell.XWPFVertAlign.CENTER,
                VerticalAlignment.Bottom => XWPFTableCell.XWPFVertAlign.BOTTOM,
                _ => XWPFTableCell.XWPFVertAlign.TOP
            });
        }

        /// <summary>Cell shading.</summary>
        public Color BackColor
        {
            get => Color.FromHex(_cell.GetColor());
            set => _cell.SetColor(value.ToHex());
        }
    }

    public class WParagraphCollection
    {
        private readonly XWPFTableCell _cell;

        internal WParagraphCollection(XWPFTableCell cell) => _cell = cell;

        public int Count => _cell.Paragraphs.Count;

        public WParagraph this[int index] => new(_cell.Paragraphs[index]);
    }

    public interface IWParagraph
    {
        WParagraphFormat ParagraphFormat { get; }

        /// <summary>Adds a run with this text at the end of the paragraph.</summary>
        IWTextRange AppendText(string text);
    }

    public class WParagraph : IWParagraph
    {
        private readonly XWPFParagraph _paragraph;

        internal WParagraph(XWPFParagraph paragraph) => _paragraph = paragraph;

        public WParagraphFormat ParagraphFormat => new(() =>
        {
            var ctp = _paragraph.GetCTP();
            return ctp.pPr ?? ctp.AddNewPPr();
        });

        public IWTextRange AppendText(string text)
        {
            var run = _paragraph.CreateRun();
            run.SetText(text ?? string.Empty);
            return new WTextRange(run);
        }
    }

    public interface IWTextRange
    {
        WCharacterFormat CharacterFormat { get; }
    }

    public class WTextRange : IWTextRange
    {
        private readonly XWPFRun _run;

        internal WTextRange(XWPFRun run) => _run = run;

        public WCharacterFormat CharacterFormat => new(() =>
        {
            var ctr = _run.GetCTR();
            return ctr.rPr ?? ctr.AddNewRPr();
        });
    }

    public interface IWParagraphStyle
    {
        WCharacterFormat CharacterFormat { get; }
        WParagraphFormat ParagraphFormat { get; }
    }

    public class WParagraphStyle : IWParagraphStyle
    {
        private readonly CT_Style _style;

        internal WParagraphStyle(CT_Style style) => _style = style;

        public WCharacterFormat CharacterFormat => new(() => _style.rPr ??= new CT_RPr());

        public WParagraphFormat ParagraphFormat => new(() => _style.pPr ??= new CT_PPr());
    }

    /// <summary>Font of a run or style.</summary>
    public class WCharacterFormat
    {
        private readonly Func<CT_RPr> _rPr;

        internal WCharacterFormat(Func<CT_RPr> rPr) => _rPr = rPr;

        public string FontName
        {
            get => _rPr().rFonts?.ascii;
            set
            {
                var rPr = _rPr();
                var fonts = rPr.rFonts ?? rPr.AddNewRFonts();
                fonts.ascii = value;
                fonts.hAnsi = value;
                fonts.cs = value;
                fonts.eastAsia = value;
            }
        }

        /// <summary>Font size in points.</summary>
        public float FontSize
        {
            get => (_rPr().sz?.val ?? 0) / 2f;
            set
            {
                var rPr = _rPr();
                var halfPoints = (ulong)Math.Round(value * 2);
                (rPr.sz ?? rPr.AddNewSz()).val = halfPoints;
                (rPr.szCs ?? rPr.AddNewSzCs()).val = halfPoints;
            }
        }
    }

    /// <summary>Alignment and spacing of a paragraph or style (spacings in points).</summary>
    public class WParagraphFormat
    {
        private readonly Func<CT_PPr> _pPr;

        internal WParagraphFormat(Func<CT_PPr> pPr) => _pPr = pPr;

        public HorizontalAlignment HorizontalAlignment
        {
            get => _pPr().jc?.val switch
            {
                ST_Jc.center => HorizontalAlignment.Center,
                ST_Jc.right => HorizontalAlignment.Right,
                ST_Jc.both => HorizontalAlignment.Justify,
                _ => HorizontalAlignment.Left
            };
            set
            {
                var pPr = _pPr();
                (pPr.jc ?? pPr.AddNewJc()).val = value switch
                {
                    HorizontalAlignment.Center => ST_Jc.center,
                    HorizontalAlignment.Right => ST_Jc.right,
                    HorizontalAlignment.Justify => ST_Jc.both,
                    _ => ST_Jc.left
                };
            }
        }

        public float BeforeSpacing
        {
            get => (Spacing().before ?? 0) / 20f;
            set => Spacing().before = (ulong)Math.Round(value * 20);
        }

        public float AfterSpacing
        {
            get => (Spacing().after ?? 0) / 20f;
            set => Spacing().after = (ulong)Math.Round(value * 20);
        }

        /// <summary>Line spacing in points where 12 is single spacing (written as an "auto" multiple of a line).</summary>
        public float LineSpacing
        {
            get => float.TryParse(Spacing().line, out var line) ? line / 20f : 12f;
            set
            {
                var spacing = Spacing();
                spacing.line = ((int)Math.Round(value * 20)).ToString();
                spacing.lineRule = ST_LineSpacingRule.auto;
                spacing.lineRuleSpecified = true;
            }
        }

        private CT_Spacing Spacing()
        {
            var pPr = _pPr();
            return pPr.spacing ?? pPr.AddNewSpacing();
        }
    }
}
