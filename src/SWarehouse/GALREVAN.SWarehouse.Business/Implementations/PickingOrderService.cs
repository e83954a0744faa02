/*
 * Implements picking-order operations for the warehouse. Creating or editing a picking first
 * prepares its detail lines and then hands the model to the picking repository. For a new picking
 * it assigns a sequence name, makes sure a stock-on-hand record exists for each product, and
 * builds the move lines. Internal transfers also check source stock and pick concrete lots from
 * the source location. The Excel export loads a stored picking, fills a copy of a delivery
 * template, and returns the workbook as a memory stream. The remaining methods pass straight
 * through to the repository.
 */
using GALREVAN.Framework.Common.Settings;
using GALREVAN.SWarehouse.Business.Interfaces;
using GALREVAN.SWarehouse.Entities;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.BaseService.Business.Interfaces;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using GALREVAN.Framework.Common.ActionResult;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using NPOI.SS.Util;
using GALREVAN.SWarehouse.Business.Services;
using GALREVAN.PIM.Entities;
using GALREVAN.PIM.Business.Interfaces;
using GALREVAN.Framework.Common;

namespace GALREVAN.SWarehouse.Business.Implementations
{
    /// <summary>
    /// Holds no per-request state beyond the injected repositories and services, so each method
    /// works only from its arguments and the data those dependencies return.
    /// </summary>
    public class PickingOrderService : IPickingOrderService
    {
        /// <summary>
        /// Repository that persists and loads the picking header together with its detail lines;
        /// every create, edit and confirm path ends with a call to it.
        /// </summary>
        private  IPickingOrderRepository _pickingOrderRepository;
        /// <summary>
        /// Stock-on-hand records are keyed by application, product and location; both create paths
        /// look them up here and insert a blank one when none exists.
        /// </summary>
        private IStockOnHandRepository _stockOnHandRepository;
        private IStockLocationRepository _stockLocationRepository;
        private IProductProductService _productProductService;
        /// <summary>
        /// Used only by the transfer preprocessing to list the lots currently held in the source
        /// location.
        /// </summary>
        private IStockMoveLineRepository _stockMoveLineRepository;

        /// <summary>
        /// Supplies the next number from a named sequence; GetNamePicking picks the sequence code
        /// from the voucher type.
        /// </summary>
        private readonly ISequenceService _iSequenceService;
        /// <summary>
        /// Gives the web root path under which the Excel template and the temporary export copies
        /// are stored.
        /// </summary>
        private readonly IHostingEnvironment _environment;
        /// <param name="pickingOrderRepository"></param>
        /// <param name="environment"></param>
        /// <param name="stockOnHandRepository"></param>
        /// <param name="stockLocationRepository"></param>
        /// <param name="productProductService"></param>
        /// <param name="stockMoveLineRepository"></param>
        /// <param name="sequenceService"></param>
        public PickingOrderService(IPickingOrderRepository pickingOrderRepository, IHostingEnvironment environment
            , IStockOnHandRepository stockOnHandRepository, IStockLocationRepository stockLocationRepository, IProductProductService productProductService, IStockMoveLineRepository stockMoveLineRepository, ISequenceService sequenceService)
        {
            this._pickingOrderRepository = pickingOrderRepository;
            this._environment = environment;
            this._stockOnHandRepository = stockOnHandRepository;
            this._stockLocationRepository = stockLocationRepository;
            this._productProductService = productProductService;
            this._stockMoveLineRepository = stockMoveLineRepository;
            this._iSequenceService = sequenceService;
        }
        #region Create
        /// <summary>
        /// Mutates the incoming model (Name, and each detail's MoveLineDetail) before persisting
        /// it, so callers see those values on their object afterwards. A null or empty
        /// PickingDetail skips the line building and still saves the header.
        /// </summary>
        public virtual async Task<CreateStockResponseModel> CreatePickingOrder(Guid applicationId, StockPickingModel model, Guid actorId)
        {
        
            // The name is taken from the sequence before any detail is processed, so a failure
            // later in this method can leave a sequence number consumed.
            model.Name = await GetNamePicking(model.VoucherType, applicationId);
            if (model.PickingDetail != null && model.PickingDetail.Count > 0)
            {
                foreach(var detail in model.PickingDetail)
                {
                    // The lookup uses the header's LocationDestId. The location fetched below and
                    // the record created both use the detail's LocationDestId, so the two must
                    // agree for the existence check to match the record it would create.
                    var stockoh = await _stockOnHandRepository.FindAsync(applicationId, detail.ObjectId, model.LocationDestId.Value);
                    if (stockoh == null)
                    {
                        var location = await _stockLocationRepository.FindAsync(applicationId, detail.LocationDestId.Value);
                        var p = await _productProductService.FindAsync(applicationId, detail.ObjectId);
                        // The new on-hand row carries no quantity of its own; it copies product,
                        // unit and location naming from the detail, the parent path from the
                        // stored location, the product template from the product service, and the
                        // header's metadata. UnitId, LocationDestId and ProductTmplId are read
                        // with .Value, so they must be set.
                        var onHand = new StockOnHand { ObjectId = detail.ObjectId, ObjectName = detail.ObjectName, ObjectType = detail.ObjectType, UnitId = detail.UnitId.Value, UnitName = detail.Unit, ParentLocationId = location.ParentId, ParentLocationName = location.ParentName, ParentPath = location.CompletePath, LocationId = detail.LocationDestId.Value, LocationName = detail.LocationDestName, ProductTmpId = p.ProductTmplId.Value , MetadataContentObjs = model.MetadataContentObjs };
                        await _stockOnHandRepository.SaveAsync(applicationId, onHand, actorId);
                        
                    }
                    
                    var stockmoveLineList = new List<StockMoveLine>();
                    // With auto-generation, one identical move line is mapped from the detail for
                    // each unit of ProductQty. For example, ProductQty 3 gives three lines, and
                    // 2.5 gives three because the loop runs while i < 2.5. Without it, a single
                    // line carries the whole quantity.
                    if (detail.IsAutoGenerateLine)
                    {
                        for (var i = 0; i < detail.ProductQty; i++)
                        {
                            var stockmoveLine = AutoMapperUtils.AutoMap<StockMoveViewModel, StockMoveLine>(detail);
                            stockmoveLineList.Add(stockmoveLine);
                        }
                    }
                    else
                    {
                        var stockmoveLine = AutoMapperUtils.AutoMap<StockMoveViewModel, StockMoveLine>(detail);
                        stockmoveLineList.Add(stockmoveLine);
                    }    
                    // The previous MoveLineDetail of the detail is replaced, not appended to.
                    detail.MoveLineDetail = stockmoveLineList;
                }
            }
           
            var result = await _pickingOrderRepository.CreatePickingOrder(applicationId, model, actorId);
            return result;
        }
        /// <summary>
        /// Maps the voucher type to a sequence code with a case-sensitive match, so
        /// "TREE_ADJUSTMENT" does not match the "Tree_ADJUSTMENT" case. A type with no case leaves
        /// the code empty, and the sequence service is still called with it. Only the Value of the
        /// result is returned.
        /// </summary>
        public virtual async Task<string> GetNamePicking(string voucherType,Guid applicationId)
        {
            string nameService = "";
            switch (voucherType)
            {
                case "SALE":
                    nameService = "sale.order.delivery";
                    break;
                case "PURCHASE":
                    nameService = "purchase.order.receive";
                    break;
                case "PURCHASE_REVERSE":
                    nameService = "purchase.order.reverse";
                    break;
                case "SALE_REVERSE":
                    nameService = "sale.order.reverse";
                    break;
                case "TREE_IMPORT":
                    nameService = "tree.import";
                    break;
                case "STOCK_TRANSFER":
                    nameService = "stock.internal.transfer";
                    break;
                case "TREE_TRANSFER":
                    nameService = "tree.internal.transfer";
                    break;
                    case "Tree_ADJUSTMENT":
                    nameService = "tree.adjustment";
                    break;
            }
            var result = await _iSequenceService.GetNextSequenceByCode(applicationId, nameService);
            return result.Value;
        }
        #endregion

        /// <summary>
        /// Exceptions from loading the picking, copying the template or opening the workbook happen
        /// before the try block and reach the caller. Failures while filling the sheet are caught,
        /// and null is returned instead.
        /// </summary>
        public virtual async Task<MemoryStream> ExportFileGoodDelivery(Guid applicationId, Guid id)
        {
            StockModel model = await _pickingOrderRepository.FindAsync(applicationId, id);
            // Only lines with a positive QtyDone are printed, so lines not yet delivered are left
            // out of both the table and the totals.
            List<StockPickingDetail> listDetail = model.StockPickingDetails.Where(s => s.QtyDone > 0).ToList();
            StockPickingViewModel model1 = AutoMapperUtils.AutoMap<StockModel, StockPickingViewModel>(model);
            MemoryStream outputStream = new MemoryStream();
            var rootPath = _environment.WebRootPath;
            // The template file must exist under the web root; File.Copy throws if it is absent.
            var pathExcelFile = Path.Combine(rootPath, "TeamplateFile", "QT12.BM13.xlsx");
            // A new GUID in the file name gives each export its own working copy, so concurrent
            // exports never open the same file.
            var tempExcelPath = Path.Combine(rootPath, "TeamplateFile", "Export_QT12_BM13_" + Guid.NewGuid() + ".xlsx");
            System.IO.File.Copy(pathExcelFile, tempExcelPath, true);
            #region Tạo file excel
            // Opens the copied workbook, not the template itself, so the template is never
            // modified.
            XSSFWorkbook wb = new XSSFWorkbook(tempExcelPath);

            IFont tahomaBold = wb.CreateFont();
            tahomaBold.FontName = "Times New Roman";
            tahomaBold.FontHeightInPoints = 12;
            tahomaBold.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            IFont tahomaNormal = wb.CreateFont();
            tahomaNormal.FontName = "Times New Roman";
            tahomaNormal.FontHeightInPoints = 12;

            IFont tahomaBold13 = wb.CreateFont();
            tahomaBold13.FontName = "Times New Roman";
            tahomaBold13.FontHeightInPoints = 13;
            tahomaBold13.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            IFont tahomaBoldItalic = wb.CreateFont();
            tahomaBoldItalic.FontName = "Times New Roman";
            tahomaBoldItalic.FontHeightInPoints = 12;
            tahomaBoldItalic.IsItalic = true;
            tahomaBoldItalic.Boldweight = (short)NPOI.SS.UserModel.FontBoldWeight.Bold;

            IFont tahomaNormalItalic = wb.CreateFont();
            tahomaNormalItalic.FontName = "Times New Roman";
            tahomaNormalItalic.FontHeightInPoints = 12;
            tahomaNormalItalic.IsItalic = true;

            ICellStyle cellStyleTitle = wb.CreateCellStyle();
            cellStyleTitle.SetFont(tahomaBold13);


            ICellStyle tableContentStyle = wb.CreateCellStyle();
            tableContentStyle.BorderBottom = BorderStyle.Thin;
            tableContentStyle.BorderLeft = BorderStyle.Thin;
            tableContentStyle.BorderRight = BorderStyle.Thin;
            tableContentStyle.BorderTop = BorderStyle.Thin;
            tableContentStyle.VerticalAlignment = VerticalAlignment.Center;
            tableContentStyle.WrapText = true;
            tableContentStyle.SetFont(tahomaNormal);
            // The format "#,#0.0" groups thousands and always shows one decimal, so a quantity of
            // 1200 is shown as 1,200.0.
            tableContentStyle.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");

            ICellStyle cellCountNotFormula = wb.CreateCellStyle();
            cellCountNotFormula.BorderBottom = BorderStyle.Thin;
            cellCountNotFormula.BorderLeft = BorderStyle.Thin;
            cellCountNotFormula.BorderRight = BorderStyle.Thin;
            cellCountNotFormula.BorderTop = BorderStyle.Thin;
            cellCountNotFormula.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Right;
            cellCountNotFormula.WrapText = true;
            cellCountNotFormula.SetFont(tahomaBold);
            // "#,###" shows whole numbers with grouping and no decimals.
            cellCountNotFormula.DataFormat = wb.CreateDataFormat().GetFormat("#,###");
            ICellStyle indexTextStyle = wb.CreateCellStyle();

            ICellStyle sumStyle = wb.CreateCellStyle();
            sumStyle.BorderBottom = BorderStyle.Thin;
            sumStyle.BorderLeft = BorderStyle.Thin;
            sumStyle.BorderRight = BorderStyle.Thin;
            sumStyle.BorderTop = BorderStyle.Thin;
            sumStyle.VerticalAlignment = VerticalAlignment.Center;
            sumStyle.WrapText = true;
            sumStyle.SetFont(tahomaBold);
            sumStyle.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");

            ICellStyle cellStyleBold = wb.CreateCellStyle();
            cellStyleBold.SetFont(tahomaNormal);

            ICellStyle cellStyleSub = wb.CreateCellStyle();
            cellStyleSub.BorderBottom = BorderStyle.Thin;
            cellStyleSub.BorderLeft = BorderStyle.Thin;
            cellStyleSub.BorderRight = BorderStyle.Thin;
            cellStyleSub.BorderTop = BorderStyle.Thin;
            cellStyleSub.VerticalAlignment = VerticalAlignment.Center;
            cellStyleSub.SetFont(tahomaBold);
            cellStyleSub.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");


            ICellStyle cellStyleTitleTable = wb.CreateCellStyle();
            cellStyleTitleTable.SetFont(tahomaBold13);
            cellStyleTitleTable.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cellStyleTitleTable.VerticalAlignment = VerticalAlignment.Center;

            ICellStyle sumLastStyle = wb.CreateCellStyle();
            sumLastStyle.BorderBottom = BorderStyle.Thin;
            sumLastStyle.BorderLeft = BorderStyle.Thin;
            sumLastStyle.BorderRight = BorderStyle.Thin;
            sumLastStyle.BorderTop = BorderStyle.Thin;
            sumLastStyle.VerticalAlignment = VerticalAlignment.Center;
            sumLastStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            sumLastStyle.WrapText = true;
            sumLastStyle.SetFont(tahomaBold);

            ICellStyle sumQuantityStyle = wb.CreateCellStyle();
            sumQuantityStyle.BorderBottom = BorderStyle.Thin;
            sumQuantityStyle.BorderLeft = BorderStyle.Thin;
            sumQuantityStyle.BorderRight = BorderStyle.Thin;
            sumQuantityStyle.BorderTop = BorderStyle.Thin;
            sumQuantityStyle.VerticalAlignment = VerticalAlignment.Center;
            sumQuantityStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            sumQuantityStyle.SetFont(tahomaBold);

            ICellStyle headerContentStyle = wb.CreateCellStyle();
            headerContentStyle.SetFont(tahomaBold);
            headerContentStyle.VerticalAlignment = VerticalAlignment.Center;
            headerContentStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;


            ICellStyle headerContentStyleItalic = wb.CreateCellStyle();
            headerContentStyleItalic.SetFont(tahomaNormalItalic);
            headerContentStyleItalic.VerticalAlignment = VerticalAlignment.Center;
            headerContentStyleItalic.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            // Column 0 is column A, so unitColumn + 3 and + 4 are columns D and E. Row index 11 is
            // zero-based, which makes the first data row Excel row 12 and explains the D12 and E12
            // starts of the SUM formulas below.
            int unitColumn = 0;
            int rowIndex = 11;
            // These defaults stay in place only when no line has a positive QtyDone, in which case
            // the totals become SUM(D12:D13) and SUM(E12:E13).
            string checkLast = "D13";
            string checkLast1 = "E13";
            try
            {
                
                    // Only the first sheet of the template is filled.
                    ISheet sheet = wb.GetSheetAt(0);
                    sheet.DisplayGridlines = false;
                    sheet.IsPrintGridlines = false;
                    // GetRow returns null for rows absent from the template, so the template must
                    // already contain rows 4 to 7 (Excel rows 5 to 8). CreateCell replaces
                    // whatever cell the template had in column A of those rows.
                    sheet.GetRow(4).CreateCell(0);
                    // When DateDone is set, the date line is built from its day, month and year
                    // numbers. Otherwise a blank form line is written so it can be filled by hand.
                    if(model1.DateDone != null)
                    {
                        sheet.GetRow(4).GetCell(0).SetCellValue("Ngày "+ model1.DateDone.Value.Day.ToString()+" tháng "+ model1.DateDone.Value.Month.ToString()+" năm "+ model1.DateDone.Value.Year.ToString());
                    }
                    else
                    {
                        sheet.GetRow(4).GetCell(0).SetCellValue("Ngày………tháng…….năm 20...….");

                    }    
                    
                    sheet.GetRow(5).CreateCell(0);
                    // The null-conditional means a missing ContactName field only leaves the label
                    // with nothing after it. MetadataContentObjs itself must not be null, or Find
                    // throws and the export returns null.
                    sheet.GetRow(5).GetCell(0).SetCellValue("Họ tên người nhận hàng: "+ model1.MetadataContentObjs.Find(s => s.FieldName == "ContactName")?.FieldValues);
                    sheet.GetRow(6).CreateCell(0);
                    // The company name is read straight from the mapped model; only the contact
                    // name and the address come from the metadata list.
                    sheet.GetRow(6).GetCell(0).SetCellValue("Tên công ty:  "+model1.CompanyName);
                    sheet.GetRow(7).CreateCell(0);
                    sheet.GetRow(7).GetCell(0).SetCellValue("Địa chỉ giao:  "+ model1.MetadataContentObjs.Find(s => s.FieldName == "Address")?.FieldValues);
                    // Styles are applied after all four header cells exist, because each GetCell
                    // call here needs the cell created above.
                    sheet.GetRow(4).GetCell(0).CellStyle = cellStyleTitleTable;
                    sheet.GetRow(5).GetCell(0).CellStyle = cellStyleTitle;
                    sheet.GetRow(6).GetCell(0).CellStyle = cellStyleTitle;
                    sheet.GetRow(7).GetCell(0).CellStyle = cellStyleTitle;

                    int stt = 1;
                    // Each kept line gets one freshly created row with ten cells, A to J. stt is
                    // the running index written in column A.
                    foreach (var item in listDetail)
                    {
                        // CreateRow discards any row the template already had at this index,
                        // including its formatting.
                        sheet.CreateRow(rowIndex);
                        sheet.GetRow(rowIndex).CreateCell(unitColumn);
                        sheet.GetRow(rowIndex).CreateCell(unitColumn +1 );
                        sheet.GetRow(rowIndex).CreateCell(unitColumn +2);
                        ICell cCell4 = sheet.GetRow(rowIndex).CreateCell(unitColumn + 3);
                        ICell cCell5 = sheet.GetRow(rowIndex).CreateCell(unitColumn + 4);
                        sheet.GetRow(rowIndex).CreateCell(unitColumn + 5);
                        sheet.GetRow(rowIndex).CreateCell(unitColumn + 6);
                        sheet.GetRow(rowIndex).CreateCell(unitColumn + 7);
                        sheet.GetRow(rowIndex).CreateCell(unitColumn + 8);
                        sheet.GetRow(rowIndex).CreateCell(unitColumn + 9);
                        sheet.GetRow(rowIndex).GetCell(unitColumn).SetCellValue(stt);
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 1).SetCellValue(item.ObjectName);
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 2).SetCellValue(item.Unit);
                        // The quantities are cast to double because cell values are numeric
                        // doubles. Column D holds the ordered quantity and column E the delivered
                        // quantity.
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 3).SetCellValue((double)item.ProductQty);
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 4).SetCellValue((double)item.QtyDone);
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 5).SetCellValue(item.Color);
                        // Size lot, sales order and purchase order numbers come from the line's
                        // own metadata by field name; a missing field leaves the cell empty.
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 6).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "SizeLot")?.FieldValues);
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 7).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "SONo")?.FieldValues);
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 8).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "PONo")?.FieldValues);
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 9).SetCellValue(item.Description);
                        // The index cell uses the centred, bordered style; the other nine cells
                        // share the bordered content style with the one-decimal number format.
                        sheet.GetRow(rowIndex).GetCell(unitColumn).CellStyle = sumLastStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 1).CellStyle = tableContentStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 2).CellStyle = tableContentStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 3).CellStyle = tableContentStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 4).CellStyle = tableContentStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 5).CellStyle = tableContentStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 6).CellStyle = tableContentStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 7).CellStyle = tableContentStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 8).CellStyle = tableContentStyle;
                        sheet.GetRow(rowIndex).GetCell(unitColumn + 9).CellStyle = tableContentStyle;
                        rowIndex++;
                        stt++;
                    // Records the A1-style address of columns D and E in the row just written, so
                    // after the loop they point at the last data row. For example, three lines
                    // fill rows 12 to 14, leaving "D14" and "E14".
                    checkLast = cCell4.Address.ToString();
                    checkLast1 = cCell5.Address.ToString();
                    }
                    // Row height is given in twentieths of a point, so 500 is 25 points. This
                    // total row sits directly below the last data row.
                    sheet.CreateRow(rowIndex).Height = 500;
                    sheet.GetRow(rowIndex).CreateCell(unitColumn);
                    sheet.GetRow(rowIndex).GetCell(unitColumn).SetCellValue("Tổng cộng");
                    sheet.GetRow(rowIndex).GetCell(unitColumn).CellStyle = sumQuantityStyle;
                    // Merges columns A and B of the total row so the label spans both.
                    var cra0 = new CellRangeAddress(rowIndex, rowIndex, 0, 1);
                    sheet.AddMergedRegion(cra0);
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 3);
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 3).CellStyle = sumQuantityStyle;
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 4);
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 4).CellStyle = sumQuantityStyle;
                    // After the loop stt equals the number of lines plus one, so 2 means exactly
                    // one line. In that case the single line's quantities are written as values,
                    // not as a formula.
                    if(stt == 2)
                {
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 3).SetCellValue((double)listDetail.FirstOrDefault().ProductQty);
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 4).SetCellValue((double)listDetail.FirstOrDefault().QtyDone);

                }    
                else
                {
                    // With three lines this produces SUM(D12:D14) and SUM(E12:E14). Excel
                    // evaluates the formulas when the file is opened; no cached value is computed
                    // here.
                    string formula = "SUM(D12:" + checkLast + ")";
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 3).SetCellFormula(formula);

                    string formula1 = "SUM(E12:" + checkLast1 + ")";
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 4).SetCellFormula(formula1);

                }    
                    // The remaining cells of the total row are created only to carry borders, so
                    // the bordered frame is unbroken across all ten columns.
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 1);
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 2);
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 5);
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 6);
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 7);
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 8);
                    sheet.GetRow(rowIndex).CreateCell(unitColumn + 9);
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 1).CellStyle = tableContentStyle;
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 2).CellStyle = cellCountNotFormula;
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 3).CellStyle = sumStyle;
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 4).CellStyle = sumStyle;
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 5).CellStyle = tableContentStyle;
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 6).CellStyle = tableContentStyle;
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 7).CellStyle = tableContentStyle;
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 8).CellStyle = tableContentStyle;
                    sheet.GetRow(rowIndex).GetCell(unitColumn + 9).CellStyle = tableContentStyle;

                    // The amount-in-words line is placed one row below the totals and left blank
                    // for hand writing. Its merge across A to J is registered later with the
                    // others.
                    sheet.CreateRow(rowIndex + 1).Height = 500;
                    sheet.GetRow(rowIndex + 1).CreateCell(unitColumn);
                    sheet.GetRow(rowIndex + 1).GetCell(unitColumn).SetCellValue("Bằng chữ:………………………………………………………………………………………………………………");
                    sheet.GetRow(rowIndex + 1).GetCell(unitColumn).CellStyle = headerContentStyle;
                    var cra1 = new CellRangeAddress(rowIndex + 1, rowIndex + 1, unitColumn, unitColumn + 9);
                    // Leaves one empty row, then writes the signature captions in four merged
                    // groups: A–B, C–E, F–H and I–J. The row below repeats the same grouping with
                    // the italic sign-and-name prompt.
                    sheet.CreateRow(rowIndex + 3);
                    sheet.GetRow(rowIndex + 3).CreateCell(unitColumn);
                    sheet.GetRow(rowIndex + 3).GetCell(unitColumn).SetCellValue("Người giao hàng");
                    sheet.GetRow(rowIndex + 3).GetCell(unitColumn).CellStyle = headerContentStyle;
                    var cra3 = new CellRangeAddress(rowIndex + 3, rowIndex + 3, unitColumn, unitColumn + 1);
                    sheet.GetRow(rowIndex + 3).CreateCell(unitColumn + 2);
                    sheet.GetRow(rowIndex + 3).GetCell(unitColumn + 2).SetCellValue("Người nhận hàng");
                    sheet.GetRow(rowIndex + 3).GetCell(unitColumn + 2).CellStyle = headerContentStyle;
                    var cra2 = new CellRangeAddress(rowIndex + 3, rowIndex + 3, unitColumn + 2, unitColumn + 4);
                    sheet.GetRow(rowIndex + 3).CreateCell(unitColumn + 5);
                    sheet.GetRow(rowIndex + 3).GetCell(unitColumn + 5).SetCellValue("Người lập phiếu");
                    sheet.GetRow(rowIndex + 3).GetCell(unitColumn + 5).CellStyle = headerContentStyle;
                    var cra4 = new CellRangeAddress(rowIndex + 3, rowIndex + 3, unitColumn + 5, unitColumn + 7);
                    sheet.GetRow(rowIndex + 3).CreateCell(unitColumn + 8);
                    sheet.GetRow(rowIndex + 3).GetCell(unitColumn + 8).SetCellValue("Thủ kho");
                    sheet.GetRow(rowIndex + 3).GetCell(unitColumn + 8).CellStyle = headerContentStyle;
                    var cra5 = new CellRangeAddress(rowIndex + 3, rowIndex + 3, unitColumn + 8, unitColumn + 9);
                    sheet.CreateRow(rowIndex + 4);
                    sheet.GetRow(rowIndex + 4).CreateCell(unitColumn);
                    sheet.GetRow(rowIndex + 4).GetCell(unitColumn).SetCellValue("(Ký, ghi rõ họ tên)");
                    sheet.GetRow(rowIndex + 4).GetCell(unitColumn).CellStyle = headerContentStyleItalic;
                    var cra6 = new CellRangeAddress(rowIndex + 4, rowIndex + 4, unitColumn , unitColumn + 1);
                    sheet.GetRow(rowIndex + 4).CreateCell(unitColumn + 2);
                    sheet.GetRow(rowIndex + 4).GetCell(unitColumn + 2).SetCellValue("(Ký, ghi rõ họ tên)");
                    sheet.GetRow(rowIndex + 4).GetCell(unitColumn + 2).CellStyle = headerContentStyleItalic;
                    var cra7 = new CellRangeAddress(rowIndex + 4, rowIndex + 4, unitColumn + 2, unitColumn + 4);
                    sheet.GetRow(rowIndex + 4).CreateCell(unitColumn + 5);
                    sheet.GetRow(rowIndex + 4).GetCell(unitColumn + 5).SetCellValue("(Ký, ghi rõ họ tên)");
                    sheet.GetRow(rowIndex + 4).GetCell(unitColumn + 5).CellStyle = headerContentStyleItalic;
                    var cra8 = new CellRangeAddress(rowIndex + 4, rowIndex + 4, unitColumn + 5, unitColumn + 7);
                    sheet.GetRow(rowIndex + 4).CreateCell(unitColumn + 8);
                    sheet.GetRow(rowIndex + 4).GetCell(unitColumn + 8).SetCellValue("(Ký, ghi rõ họ tên)");
                    sheet.GetRow(rowIndex + 4).GetCell(unitColumn + 8).CellStyle = headerContentStyleItalic;
                    var cra9 = new CellRangeAddress(rowIndex + 4, rowIndex + 4, unitColumn + 8, unitColumn + 9);

                    // Gán gộp các ô vào khung
                    sheet.AddMergedRegion(cra1);
                    // All footer merges are registered only after every cell in them has been
                    // created and styled. The merged area then shows the first cell's value and
                    // style.
                    sheet.AddMergedRegion(cra3);
                    sheet.AddMergedRegion(cra2);
                    sheet.AddMergedRegion(cra4);
                    sheet.AddMergedRegion(cra5);
                    sheet.AddMergedRegion(cra6);
                    sheet.AddMergedRegion(cra7);
                    sheet.AddMergedRegion(cra8);
                    sheet.AddMergedRegion(cra9);
                // The workbook is serialized into the memory stream before the temporary copy is
                // deleted; the returned stream is all the caller receives.
                wb.Write(outputStream);
                wb.Close();
                System.IO.File.Delete(tempExcelPath);
                return outputStream;
                   
            }
            catch (Exception ex)
            {
                // On a failure while filling, the workbook is closed and the temporary copy
                // removed, so no export file is left behind. The caller gets null, and the
                // exception is not passed on.
                wb.Close();
                System.IO.File.Delete(tempExcelPath);
                return null;
            }
        }
        #endregion
        #region GetsDetail
        public virtual async Task<StockModel> FindAsync(Guid applicationId, Guid id)
        {
            var r = await _pickingOrderRepository.FindAsync(applicationId, id);
            return r;
        }
        #endregion
        #region get last picking
        /// <summary>
        /// Looks up the most recent picking for the given origin reference; which picking counts as
        /// last is decided entirely by the repository.
        /// </summary>
        public virtual async Task<StockModel> GetLastPickingOrder(Guid applicationId, string origin)
        {
            var r = await _pickingOrderRepository.GetLastPickingOrder(applicationId, origin);
            return r;
        }
        #endregion
        #region Edit
        /// <summary>
        /// Forwards the edit unchanged. Unlike EditStockTransfer, no stock or lot preprocessing
        /// runs here.
        /// </summary>
        public virtual async Task<EditPickingOrderResponse> EditPickingOrder(Guid applicationId, EditPickingOrderModel model, Guid actorId)
        {
           
            var r = await _pickingOrderRepository.EditPickingOrder(applicationId, model, actorId);
            return r;
        }
        #endregion

        #region internal transfer
        /// <summary>
        /// Fixes the state to "assigned" before preprocessing. Preprocessing may throw on
        /// insufficient stock or lots, in which case nothing is saved.
        /// </summary>
        public virtual async Task<CreateStockResponseModel> CreateStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            model.State = "assigned";
            await PreProcessStockTransfer(applicationId, model, actorId);
            var r = await _pickingOrderRepository.CreatePickingOrder(applicationId, model, actorId);
            return r;
        }

        /// <summary>
        /// Rewrites every move's MoveLineDetail from the lots held in the source location and
        /// returns the same model instance. PickingDetail must not be null, and both header
        /// location ids must be set. Any check that fails throws, and the moves already rewritten
        /// stay changed on the model.
        /// </summary>
        public virtual async Task<StockPickingModel> PreProcessStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            // auto map detail line
            foreach (var move in model.PickingDetail)
            {
                // Both the destination and the source on-hand records are keyed by the header
                // locations. The source record is read without a null check, so it must exist.
                var stockOnhandDest = await _stockOnHandRepository.FindAsync(applicationId, move.ObjectId, model.LocationDestId.Value);
                var stockOnhandSrc = await _stockOnHandRepository.FindAsync(applicationId, move.ObjectId, model.LocationSrcId.Value);
                // Compares the whole move quantity against the source's on-hand quantity. For
                // example, moving 5 with 3 on hand throws "ProductNotEnoughInStock".
                if(stockOnhandSrc.Quantity < move.ProductQty)
                {
                    throw new Exception("ProductNotEnoughInStock");
                }    
                // As in CreatePickingOrder, a missing destination on-hand record is created empty,
                // using the move's own destination location for its location and parent path
                // fields.
                if (stockOnhandDest  == null)
                {
                    var location = await _stockLocationRepository.FindAsync(applicationId, move.LocationDestId.Value);
                    var p = await _productProductService.FindAsync(applicationId, move.ObjectId);
                    var onHand = new StockOnHand { ObjectId = move.ObjectId, ObjectName = move.ObjectName, ObjectType = move.ObjectType, UnitId = move.UnitId.Value, UnitName = move.Unit, ParentLocationId = location.ParentId, ParentLocationName = location.ParentName, ParentPath = location.CompletePath, LocationId = move.LocationDestId.Value, LocationName = move.LocationDestName, ProductTmpId = p.ProductTmplId.Value, MetadataContentObjs = model.MetadataContentObjs };
                    await _stockOnHandRepository.SaveAsync(applicationId, onHand, actorId);

                }             
                
                // The lots are queried by destination equal to the transfer's source location,
                // meaning lines whose last move ended in that location.
                var lotDetails = await _stockMoveLineRepository.GetListTreeInLocation(applicationId,  new StockMoveLineQueryModel { LocationDestId = model.LocationSrcId, ObjectId = move.ObjectId });
                var stockMoveLineList = new List<StockMoveLine>();
                if (move.MoveLineDetail != null && move.MoveLineDetail.Count > 0)
                {
                    // When the caller already chose lines, the stored lots are matched to them by
                    // LotId. The result keeps the stored lot data, not the caller's lines.
                    var lotInLocation = lotDetails.Join(move.MoveLineDetail, all => all.LotId, s => s.LotId, (all, s) => all).ToList();
                    // Any chosen lot not found in the source location makes the counts differ. For
                    // example, three chosen lots with only two found throws.
                    if (lotInLocation.Count != move.MoveLineDetail.Count) // some product lot in move > some lot in this location
                        throw new Exception("Some product are in other location");
                    foreach (var item in lotInLocation)
                    {
                        var moveLine = AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(item);
                        moveLine.LocationDestId = model.LocationDestId;
                        moveLine.LocationDestName = model.LocationDestName;
                        moveLine.LocationSrcId = model.LocationSrcId;
                        moveLine.LocationSrcName = model.LocationSrcName;
                        // Each new line starts with QtyDone 0 and is redirected from the
                        // transfer's source location to its destination location.
                        moveLine.QtyDone = 0;
                        stockMoveLineList.Add(moveLine);
                    }
                    move.MoveLineDetail = stockMoveLineList;

                }
                else
                {
                    // not yet select any detail line
                    if (!move.IsAutoGenerateLine)
                    {
                        // Without auto-generation, only the first lot found is used, and the whole
                        // move quantity is placed on that one line. No lots are found makes this
                        // map a null value.
                        var firstLotDetail = AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(lotDetails.FirstOrDefault());
                        firstLotDetail.ProductQty = move.ProductQty;
                        firstLotDetail.LocationDestId = model.LocationDestId;
                        firstLotDetail.LocationDestName = model.LocationDestName;
                        firstLotDetail.LocationSrcId = model.LocationSrcId;
                        firstLotDetail.LocationSrcName = model.LocationSrcName;
                        firstLotDetail.QtyDone = 0;
                        var tempList = new List<StockMoveLine>();
                        tempList.Add(firstLotDetail);
                        move.MoveLineDetail = tempList;
                    }
                    else
                    {
                        // is auto generate line 
                        var lotSelected = lotDetails.Where(s => s.IsMark == false).OrderBy(s => s.ObjectCode).Take((int)move.ProductQty).ToList();
                        // Take returns fewer lots than asked only when too few unmarked lots
                        // exist. For example, 4 requested with 3 available throws "Not enough
                        // product quantity!".
                        if(lotSelected.Count < move.ProductQty) // not enough product
                        {
                            throw new Exception("Not enough product quantity!");
                        }    
                        foreach (var lot in lotSelected)
                        {
                            var moveLine = AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(lot);
                            moveLine.LocationDestId = model.LocationDestId;
                            moveLine.LocationDestName = model.LocationDestName;
                            moveLine.LocationSrcId = model.LocationSrcId;
                            moveLine.LocationSrcName = model.LocationSrcName;
                            moveLine.QtyDone = 0;
                            moveLine.State = "assigned";
                            stockMoveLineList.Add(moveLine);
                            
                        }
                        move.MoveLineDetail = stockMoveLineList;
                        }
                }
            }
            return model;
        }
        /// <summary>
        /// Runs the same lot selection and stock checks as creation but does not reset the state to
        /// "assigned", then passes the rebuilt model to the repository's transfer edit.
        /// </summary>
        public virtual async Task<EditPickingOrderResponse> EditStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            await PreProcessStockTransfer(applicationId, model, actorId);
            var r = await _pickingOrderRepository.EditStockTransfer(applicationId, model, actorId);
            return r;
        }

        /// <summary>
        /// The repository method takes the state before the picking id, the reverse of this
        /// method's parameter order. What the state change does to stock is handled entirely in the
        /// repository.
        /// </summary>
        public virtual async Task<EditPickingOrderResponse> ConfirmPicking(Guid applicationId , Guid pickingId, string state, Guid actorId)
        {
            var r = await _pickingOrderRepository.ConfirmPicking(applicationId, state, pickingId, actorId);
            return r;
        }

        #endregion
    }
}
