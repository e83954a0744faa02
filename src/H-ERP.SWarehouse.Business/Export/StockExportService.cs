/*
 * Builds stock inventory plan exports as Excel or Word files in memory, either as a list of plans
 * from a filtered query or as one plan with its inventory lines. Each Get method first loads data
 * through the injected inventory service. It then copies a template from the ExportFile folder
 * under the application base directory to a temporary file with a fresh Guid in its name, opens
 * that copy with a file handler, passes the handler to its MapDataToSheet counterpart and saves
 * the result to a MemoryStream. A finally block disposes the handler and deletes the copy, and
 * failures inside the try are rethrown as ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.BackgroundProcesses.ImportExport;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using Syncfusion.DocIO.DLS;
using Syncfusion.Drawing;
using IStyle = Syncfusion.XlsIO.IStyle;
using IWorksheet = Syncfusion.XlsIO.IWorksheet;

namespace GALREVAN.SWarehouse.Business.Export
{
    /// <summary>
    /// The four Get methods are the entry points. The MapDataToSheet methods are public virtual, so
    /// a subclass can override the layout step apart from the loading step.
    /// </summary>
    public class StockExportService : IStockExportService
    {
        #region FIELD
        /// <summary>
        /// This is the only state of the class: GetFilterAsync feeds the two list exports and
        /// FindAsync feeds the two detail exports.
        /// </summary>
        private readonly IStockInventoryService _stockInventoryService;

        public StockExportService(IStockInventoryService stockInventoryService)
        {
            _stockInventoryService = stockInventoryService;
        }
        #endregion

        #region XUẤT KẾ HOẠCH KIỂM KÊ ==> EXCEL
        /// <summary>
        /// Passes applicationId and queryModel unchanged to GetFilterAsync, so the exported rows
        /// are exactly the page of Content that query returns, and any paging in the query also
        /// limits the export.
        /// </summary>
        public virtual async Task<MemoryStream> GetStockInventoryPlanExcel(Guid applicationId,
            StockInventoryQueryModel queryModel, RequestUser actor)
        {
            string templateFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), "TemplateStockInventoryPlan.xlsx");
            // The new Guid gives each call its own copy, so concurrent exports do not share a file
            // and the template itself is only read.
            string virtualFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), $"virtual_{Guid.NewGuid()}_TemplateStockInventoryPlan.xlsx");
            // Loaded before the try, so a service failure propagates unwrapped and no temporary
            // file exists yet.
            Pagination<StockInventory> stockInventories = await _stockInventoryService.GetFilterAsync(applicationId, queryModel);
            // Declared outside the try so the finally block can reach it; it is still null if the
            // copy or the constructor throws, which is why Dispose is null-conditional.
            ExcelFileHandler? templateHandler = null!;
            try
            {
                // The true flag overwrites an existing file of that name instead of throwing.
                System.IO.File.Copy(templateFile, virtualFile, true);
                templateHandler = new ExcelFileHandler(virtualFile, FileMode.Open);
                templateHandler.DefaultConfigureExcel();
                var worksheet = templateHandler.GetWorksheet(0);
                // This call is synchronous, so the sheet is fully written before it is saved
                // below.
                MapDataToSheetStockInventoryPlanExcel(templateHandler, stockInventories.Content.ToList());

                // The stream is taken before the finally block disposes the handler and deletes
                // the copy; Task.FromResult only wraps a value that is already built.
                return await Task.FromResult(templateHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                // Callers see every exception from the try, file IO errors included, as
                // ArgumentException with the same message and the original as InnerException.
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                templateHandler?.Dispose();
                // Also runs after a failed copy; File.Delete does not throw for a file that does
                // not exist, so the earlier exception is kept.
                System.IO.File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Writes one row per plan to the first worksheet starting at row 3, leaving rows 1 and 2
        /// to the template heading. Columns A to E take name, voucher date, destination location,
        /// accounting object name and state. Example: with four plans, rows 3 to 6 are filled and
        /// the fourth plan lands on row 6. An empty list writes no rows.
        /// </summary>
        public virtual void MapDataToSheetStockInventoryPlanExcel(ExcelFileHandler handler, List<StockInventory> stockInventory)
        {
            IWorksheet template_worksheet = handler.GetWorksheet(0);
            // Styles are created once per call and shared by every written cell rather than
            // rebuilt per row.
            IStyle styleRowCenter = handler.CreateStyleTableRowCenter();
            IStyle styleRowLeft = handler.CreateStyleTableRowLeft();
            IStyle styleRowRight = handler.CreateStyleTableRowRight();

            int count = 3;
            foreach (var item in stockInventory)
            {
                // Null text fields become empty strings, so each cell is still written and styled.
                template_worksheet.Range[$"A{count}"].Text = item.Name ?? string.Empty;
                template_worksheet.Range[$"A{count}"].CellStyle = styleRowCenter;
                // A null VoucherDate gives an empty cell. In this custom format the '/' is
                // replaced by the current culture's date separator, so the output follows the
                // thread culture.
                template_worksheet.Range[$"B{count}"].Text = item.VoucherDate?.ToString("dd/MM/yyyy") ?? string.Empty;
                template_worksheet.Range[$"B{count}"].CellStyle = styleRowRight;
                template_worksheet.Range[$"C{count}"].Text = item.LocationDestName ?? string.Empty;
                template_worksheet.Range[$"C{count}"].CellStyle = styleRowLeft;
                template_worksheet.Range[$"D{count}"].Text = item.AccoungtingObjectName ?? string.Empty;
                template_worksheet.Range[$"D{count}"].CellStyle = styleRowLeft;
                // Only StockStateEnum.Confirmed prints "Đã duyệt"; every other state value prints
                // "Nháp". The other three exports use the same rule.
                template_worksheet.Range[$"E{count}"].Text = item.StateObj == StockStateEnum.Confirmed ? "Đã duyệt" : "Nháp";
                template_worksheet.Range[$"E{count}"].CellStyle = styleRowCenter;
                count++;
            }
        }
        #endregion

        #region XUẤT KẾ HOẠCH KIỂM KÊ ==> WORD
        /// <summary>
        /// The Word version of the list export follows the same load, copy, map, save and cleanup
        /// steps as the Excel version.
        /// </summary>
        public virtual async Task<MemoryStream> GetStockInventoryPlanWord(Guid applicationId,
            StockInventoryQueryModel queryModel, RequestUser actor)
        {
            string templateFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), "TemplateStockInventoryPlan.docx");
            string virtualFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), $"virtual_{Guid.NewGuid()}_TemplateStockInventoryPlan.docx");
            Pagination<StockInventory> stockInventories = await _stockInventoryService.GetFilterAsync(applicationId, queryModel);

            // When the loaded page has null Content, returns early with whatever
            // ExcelHepler.GetFileTemplate yields for this template name; no temporary copy is made
            // on this path.
            if (stockInventories.Content is null) return await ExcelHepler.GetFileTemplate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), "TemplateStockInventoryPlan.docx");
            WordFileHandler? templateHandler = null!;
            try
            {
                System.IO.File.Copy(templateFile, virtualFile, true);
                templateHandler = new WordFileHandler(virtualFile, FileMode.Open);
                // The returned Task is not awaited, but the called method contains no await, so
                // its whole body has run before it returns and SaveMemoryStream sees the finished
                // table.
                MapDataToSheetStockInventoryPlanWord(templateHandler, stockInventories.Content.ToList());

                return await Task.FromResult(templateHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                templateHandler?.Dispose();
                System.IO.File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Replaces the template's first section with a new one holding a single table of
        /// stockInventory.Count + 2 rows and 5 columns. Row 0 is a title merged across all columns,
        /// row 1 is the header, and each plan fills one row from row 2 on. Example: three plans
        /// give a 5 by 5 table with data in rows 2 to 4. An empty list still produces the title and
        /// header rows.
        /// </summary>
        public virtual async Task MapDataToSheetStockInventoryPlanWord(WordFileHandler handler, List<StockInventory> stockInventory)
        {
            handler.DefaultConfigureWord();

            var document = handler.GetDocument();
            // RemoveAt(0) requires the template to contain at least one section; the section added
            // next is appended after any that remain.
            document.Sections.RemoveAt(0);
            WSection section = (WSection)document.AddSection();

            // Registers a paragraph style named Default with 14-point text, no space before, 8
            // points after and 13.8-point line spacing.
            WParagraphStyle style = (WParagraphStyle)document.AddParagraphStyle("Default");
            style.CharacterFormat.FontName = "TimesNewRoman";
            style.CharacterFormat.FontSize = 14f;
            style.ParagraphFormat.BeforeSpacing = 0f;
            style.ParagraphFormat.AfterSpacing = 8f;
            style.ParagraphFormat.LineSpacing = 13.8f;

            // Thêm một bảng 
            IWTable table = section.AddTable();
            // The table is sized once here; every later table[row, column] index must stay below
            // Count + 2 rows and 5 columns.
            table.ResetCells(stockInventory.Count + 2, 5);
            // Merges columns 0 through 4 of row 0 into one cell, so the title is written only to
            // table[0, 0].
            table.ApplyHorizontalMerge(0, 0, 4);
            table[0, 0].AddParagraph().AppendText("Kế hoạch kiểm kê").CharacterFormat.FontSize = 14F;
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            // Paragraphs[0] exists because AddParagraph, two lines above, created it.
            table[0, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

            table[1, 0].AddParagraph().AppendText("Mã").CharacterFormat.FontSize = 14F;
            table[1, 1].AddParagraph().AppendText("Ngày kiểm kê").CharacterFormat.FontSize = 14F;
            table[1, 2].AddParagraph().AppendText("Địa điểm kiểm kê").CharacterFormat.FontSize = 14F;
            table[1, 3].AddParagraph().AppendText("Người thực hiện").CharacterFormat.FontSize = 14F;
            table[1, 4].AddParagraph().AppendText("Trạng thái").CharacterFormat.FontSize = 14F;
            table.Rows[1].Height = 20;

            // Styles the five header cells with a dark blue fill and centred text, relying on the
            // paragraph each AddParagraph call above created.
            for (int j = 0; j < 5; j++)
            {
                table[1, j].CellFormat.BackColor = Color.DarkBlue;
                table[1, j].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[1, j].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Data rows start after the title and header rows, in the same column order as the
            // Excel list: name, date, location, accounting object and state.
            int rowIndex = 2;
            foreach (var stockInventories in stockInventory)
            {
                table[rowIndex, 0].AddParagraph().AppendText(stockInventories.Name ?? string.Empty);
                table[rowIndex, 1].AddParagraph().AppendText(stockInventories.VoucherDate?.ToString("dd/MM/yyyy") ?? string.Empty);
                table[rowIndex, 2].AddParagraph().AppendText(stockInventories.LocationDestName ?? string.Empty);
                table[rowIndex, 3].AddParagraph().AppendText(stockInventories.AccoungtingObjectName ?? string.Empty);
                table[rowIndex, 4].AddParagraph().AppendText(stockInventories.StateObj == StockStateEnum.Confirmed ? "Đã duyệt" : "Nháp");
                rowIndex++;
            }
        }
        #endregion

        #region XUẤT CHI TIẾT KẾ HOẠCH KIỂM KÊ ==> EXCEL
        /// <summary>
        /// Exports one plan, found by id through FindAsync, with its inventory lines, using the
        /// separate TemplateStockInventoriesPlan.xlsx template. Apart from the data source and the
        /// mapper, it follows the same copy, map, save and cleanup steps as the list Excel export.
        /// </summary>
        public virtual async Task<MemoryStream> GetStockInventoriesPlanExcel(Guid applicationId,
            Guid id, RequestUser actor)
        {
            string templateFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), "TemplateStockInventoriesPlan.xlsx");
            string virtualFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), $"virtual_{Guid.NewGuid()}_TemplateStockInventoriesPlan.xlsx");
            StockInventoryResponseModel stockInventories = await _stockInventoryService.FindAsync(applicationId, id);

            ExcelFileHandler? templateHandler = null!;
            try
            {
                System.IO.File.Copy(templateFile, virtualFile, true);
                templateHandler = new ExcelFileHandler(virtualFile, FileMode.Open);
                templateHandler.DefaultConfigureExcel();
                var worksheet = templateHandler.GetWorksheet(0);
                // The mapper is declared async but contains no await, so its writes finish before
                // the save below even though its Task is not awaited.
                MapDataToSheetStockInventoriesPlanExcel(templateHandler, stockInventories);

                return await Task.FromResult(templateHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                templateHandler?.Dispose();
                System.IO.File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Fills the plan header into fixed template cells, then writes one row per inventory line
        /// from row 8 across columns A to F. The header cells are A3 name, C3 location, A5 a fixed
        /// label, C5 date, D5 accounting object and F5 state. Header cells keep the template's own
        /// formatting, since only line cells get the shared styles. Example: three lines fill rows
        /// 8, 9 and 10.
        /// </summary>
        public virtual async Task MapDataToSheetStockInventoriesPlanExcel(ExcelFileHandler handler, StockInventoryResponseModel stockInventories)
        {
            IWorksheet template_worksheet = handler.GetWorksheet(0);
            IStyle styleRowCenter = handler.CreateStyleTableRowCenter();
            IStyle styleRowLeft = handler.CreateStyleTableRowLeft();
            IStyle styleRowRight = handler.CreateStyleTableRowRight();

            template_worksheet.Range["A3"].Text = stockInventories.Name ?? string.Empty;
            template_worksheet.Range["C3"].Text = stockInventories.LocationDestName ?? string.Empty;
            // This is fixed text, not a field of the plan.
            template_worksheet.Range["A5"].Text = "Tất cả các tài liệu";
            template_worksheet.Range["C5"].Text = stockInventories.VoucherDate?.ToString("dd/MM/yyyy") ?? string.Empty;
            template_worksheet.Range["D5"].Text = stockInventories.AccoungtingObjectName ?? string.Empty;
            template_worksheet.Range["F5"].Text = stockInventories.StateObj == StockStateEnum.Confirmed ? "Đã duyệt" : "Nháp";

            int count = 8;
            foreach (var items in stockInventories.StockInventoryLines)
            {
                template_worksheet.Range[$"A{count}"].Text = items.ObjectName ?? string.Empty;
                template_worksheet.Range[$"A{count}"].CellStyle = styleRowLeft;
                template_worksheet.Range[$"B{count}"].Text = items.LocationDestName ?? string.Empty;
                template_worksheet.Range[$"B{count}"].CellStyle = styleRowLeft;
                // Column C gets empty text and the left style for every line; no line field is
                // mapped to it.
                template_worksheet.Range[$"C{count}"].Text = $"";
                template_worksheet.Range[$"C{count}"].CellStyle = styleRowLeft;
                template_worksheet.Range[$"D{count}"].Text = items.Unit ?? string.Empty;
                template_worksheet.Range[$"D{count}"].CellStyle = styleRowLeft;
                // The int conversion drops any fractional part, so 2.9 is written as 2. Column E
                // holds ProductUnitQuantity and column F holds ProductQuantity.
                template_worksheet.Range[$"E{count}"].Text = ((int)items.ProductUnitQuantity).ToString() ?? "0";
                template_worksheet.Range[$"E{count}"].CellStyle = styleRowCenter;
                template_worksheet.Range[$"F{count}"].Text = ((int)items.ProductQuantity).ToString() ?? "0";
                template_worksheet.Range[$"F{count}"].CellStyle = styleRowCenter;
                count++;
            }
        }
        #endregion

        #region XUẤT CHI TIẾT KẾ HOẠCH KIỂM KÊ ==> WORD
        /// <summary>
        /// Exports one plan with its lines to Word, reading the same
        /// TemplateStockInventoryPlan.docx that the list Word export uses. The mapper replaces the
        /// template's first section with its own table.
        /// </summary>
        public virtual async Task<MemoryStream> GetStockInventoriesPlanWord(Guid applicationId,
            Guid id, RequestUser actor)
        {
            string templateFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), "TemplateStockInventoryPlan.docx");
            string virtualFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), $"virtual_{Guid.NewGuid()}_TemplateStockInventoryPlan.docx");
            // Loaded before the try, so a lookup failure propagates unwrapped.
            StockInventoryResponseModel stockInventories = await _stockInventoryService.FindAsync(applicationId, id);

            // A null plan returns early with the result of ExcelHepler.GetFileTemplate for that
            // template name, before any temporary copy exists.
            if (stockInventories is null) return await ExcelHepler.GetFileTemplate(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExportFile"), "TemplateStockInventoryPlan.docx");
            WordFileHandler? templateHandler = null!;
            try
            {
                System.IO.File.Copy(templateFile, virtualFile, true);
                templateHandler = new WordFileHandler(virtualFile, FileMode.Open);
                // The Task is not awaited, but the async mapper has no await, so the table is
                // complete before SaveMemoryStream runs.
                MapDataToSheetStockInventoriesPlanWord(templateHandler, stockInventories);

                return await Task.FromResult(templateHandler.SaveMemoryStream());
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.Message, ex);
            }
            finally
            {
                templateHandler?.Dispose();
                System.IO.File.Delete(virtualFile);
            }
        }

        /// <summary>
        /// Rebuilds the document as one table of StockInventoryLines.Count + 7 rows by 6 columns.
        /// Row 0 is a full-width title, and rows 1 to 4 form a label and value grid for the plan
        /// header, each value directly under its label. Row 5 is a full-width caption, row 6 holds
        /// the column headings, and lines fill rows 7 onward. Example: two lines give a 9 by 6
        /// table with lines in rows 7 and 8.
        /// </summary>
        public virtual async Task MapDataToSheetStockInventoriesPlanWord(WordFileHandler handler, StockInventoryResponseModel stockInventories)
        {
            handler.DefaultConfigureWord();

            var document = handler.GetDocument();
            document.Sections.RemoveAt(0);
            WSection section = (WSection)document.AddSection();

            WParagraphStyle style = (WParagraphStyle)document.AddParagraphStyle("Default");
            style.CharacterFormat.FontName = "TimesNewRoman";
            style.CharacterFormat.FontSize = 14f;
            style.ParagraphFormat.BeforeSpacing = 0f;
            style.ParagraphFormat.AfterSpacing = 8f;
            style.ParagraphFormat.LineSpacing = 13.8f;

            // Thêm một bảng 
            IWTable table = section.AddTable();
            // Seven fixed rows come before the lines, so an empty StockInventoryLines still yields
            // the full header layout.
            table.ResetCells(stockInventories.StockInventoryLines.Count + 7, 6);
            table.ApplyHorizontalMerge(0, 0, 5);
            table[0, 0].AddParagraph().AppendText("Kế hoạch kiểm kê chi tiết").CharacterFormat.FontSize = 14F;
            table[0, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[0, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;

            // Header grid merges: columns 0 and 1 join for code and type, columns 2 to 5 join for
            // location, and columns 3 and 4 join for the performer. Date sits alone in column 2
            // and state alone in column 5 of rows 3 and 4.
            table.ApplyHorizontalMerge(1, 0, 1);
            table[1, 0].AddParagraph().AppendText("Mã phiếu").CharacterFormat.FontSize = 14F;
            table[1, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[1, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            table.ApplyHorizontalMerge(2, 0, 1);
            table[2, 0].AddParagraph().AppendText(stockInventories.Name).CharacterFormat.FontSize = 14F;
            table[2, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[2, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            table.ApplyHorizontalMerge(1, 2, 5);
            table[1, 2].AddParagraph().AppendText("Địa điểm kiểm kê").CharacterFormat.FontSize = 14F;
            table[1, 2].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[1, 2].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            table.ApplyHorizontalMerge(2, 2, 5);
            table[2, 2].AddParagraph().AppendText(stockInventories.LocationDestName).CharacterFormat.FontSize = 14F;
            table[2, 2].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[2, 2].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            table.ApplyHorizontalMerge(3, 0, 1);
            table[3, 0].AddParagraph().AppendText("Loại kiểm kê").CharacterFormat.FontSize = 14F;
            table[3, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[3, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            table.ApplyHorizontalMerge(4, 0, 1);
            // The inventory type value is fixed text, not taken from the plan.
            table[4, 0].AddParagraph().AppendText("Tất cả các loại").CharacterFormat.FontSize = 14F;
            table[4, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[4, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            table[3, 2].AddParagraph().AppendText("Ngày kiểm kê").CharacterFormat.FontSize = 14F;
            table[3, 2].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[3, 2].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;
            // The date uses the same culture-dependent dd/MM/yyyy format as the other exports; a
            // null date gives empty text.
            table[4, 2].AddParagraph().AppendText(stockInventories.VoucherDate?.ToString("dd/MM/yyyy") ?? string.Empty).CharacterFormat.FontSize = 14F;
            table[4, 2].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[4, 2].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            table.ApplyHorizontalMerge(3, 3, 4);
            table[3, 3].AddParagraph().AppendText("Người thực hiện").CharacterFormat.FontSize = 14F;
            table[3, 3].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[3, 3].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;
            table.ApplyHorizontalMerge(4, 3, 4);
            table[4, 3].AddParagraph().AppendText(stockInventories.AccoungtingObjectName ?? string.Empty).CharacterFormat.FontSize = 14F;
            table[4, 3].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[4, 3].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            table[3, 5].AddParagraph().AppendText("Trạng thái").CharacterFormat.FontSize = 14F;
            table[3, 5].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[3, 5].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;
            table[4, 5].AddParagraph().AppendText(stockInventories.StateObj == StockStateEnum.Confirmed ? "Đã duyệt" : "Nháp").CharacterFormat.FontSize = 14F;
            table[4, 5].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[4, 5].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            // This full-width caption row separates the plan header from the line table.
            table.ApplyHorizontalMerge(5, 0, 5);
            table[5, 0].AddParagraph().AppendText("Chi tiết kiểm kê").CharacterFormat.FontSize = 14F;
            table[5, 0].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
            table[5, 0].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Left;

            // The column headings follow the same order as the Excel detail columns A to F.
            table[6, 0].AddParagraph().AppendText("Tên sách").CharacterFormat.FontSize = 14F;
            table[6, 1].AddParagraph().AppendText("Địa điểm").CharacterFormat.FontSize = 14F;
            table[6, 2].AddParagraph().AppendText("Hộp").CharacterFormat.FontSize = 14F;
            table[6, 3].AddParagraph().AppendText("Đơn vị tính").CharacterFormat.FontSize = 14F;
            table[6, 4].AddParagraph().AppendText("SL lý thuyết").CharacterFormat.FontSize = 14F;
            table[6, 5].AddParagraph().AppendText("SL thực tế").CharacterFormat.FontSize = 14F;
            table.Rows[6].Height = 20;

            for (int j = 0; j < 5; j++)
            {
                table[6, j].CellFormat.VerticalAlignment = VerticalAlignment.Middle;
                table[6, j].Paragraphs[0].ParagraphFormat.HorizontalAlignment = HorizontalAlignment.Center;
            }

            // Lines start under the headings at row 7 and use 13-point text, one point below the
            // heading rows. Column 2 gets empty text for every line, as in the Excel detail.
            int rowIndex = 7;
            foreach (var items in stockInventories.StockInventoryLines)
            {
                table[rowIndex, 0].AddParagraph().AppendText(items.ObjectName ?? string.Empty).CharacterFormat.FontSize = 13F;
                table[rowIndex, 1].AddParagraph().AppendText(items.LocationDestName ?? string.Empty).CharacterFormat.FontSize = 13F;
                table[rowIndex, 2].AddParagraph().AppendText("").CharacterFormat.FontSize = 13F;
                table[rowIndex, 3].AddParagraph().AppendText(items.Unit ?? string.Empty).CharacterFormat.FontSize = 13F;
                // The int conversion drops fractions, so 2.9 appears as 2, matching the Excel
                // detail output.
                table[rowIndex, 4].AddParagraph().AppendText(((int)items.ProductUnitQuantity).ToString() ?? "0").CharacterFormat.FontSize = 13F;
                table[rowIndex, 5].AddParagraph().AppendText(((int)items.ProductQuantity).ToString() ?? "0").CharacterFormat.FontSize = 13F;
                rowIndex++;
            }
        }
        #endregion
    }
}
