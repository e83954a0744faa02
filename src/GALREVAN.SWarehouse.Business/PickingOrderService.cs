/*
 * Prepares warehouse picking documents before the picking order repository saves them, and renders
 * one as a filled delivery-voucher spreadsheet. Creating a picking or a stock transfer first asks
 * the sequence service for a voucher name chosen by voucher type. For each stock move it then
 * makes sure an on-hand record exists for the object at the destination location, and attaches
 * move lines. Plain pickings split a move into one-unit lines when requested. Transfers check
 * stock at the source and build lines from the lots already held there. The export copies a
 * workbook template, fills the header, the rows with delivered quantity and a totals row, then
 * returns the bytes in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using GALREVAN.Framework.Common;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Microsoft.AspNetCore.Hosting;
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Business.Stock.PickingOrder;
using GALREVAN.SWarehouse.Business.Stock.StockOnHand;
using GALREVAN.SWarehouse.Business.Stock.StockLocation;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Models;
using GALREVAN.PIM.Business;
using GALREVAN.Framework.Entities.Metadata;
namespace GALREVAN.SWarehouse.Business
{
    /// <summary>
    /// Only the create, transfer and export paths do any work of their own; find, last-picking,
    /// edit and confirm hand their arguments to the picking order repository and return its result
    /// unchanged.
    /// </summary>
    public class PickingOrderService : IPickingOrderService
    {
        /// <summary>
        /// Holds picking documents; every create, edit and confirm call ends here after the model
        /// has been prepared.
        /// </summary>
        private IPickingOrderRepository _pickingOrderRepository;
        /// <summary>
        /// Looked up by object id and location to decide whether an on-hand record must be created,
        /// and used to read the quantity available at a transfer's source.
        /// </summary>
        private IStockOnHandRepository  _stockOnHandRepository;
        /// <summary>
        /// Supplies the parent id, parent name and complete path copied onto newly created on-hand
        /// records.
        /// </summary>
        private IStockLocationRepository _stockLocationRepository;
        /// <summary>
        /// Resolves an object id that parses as a GUID to a product, whose template id is stored on
        /// new on-hand records.
        /// </summary>
        private IProductProductService _productProductService;
        /// <summary>
        /// Lists the lots currently recorded at a location; transfer move lines are built from
        /// these.
        /// </summary>
        private IStockMoveLineRepository _stockMoveLineRepository;
        /// <summary>
        /// Issues the next voucher number for a sequence code picked in GetNamePicking.
        /// </summary>
        private readonly BaseService.Business.Sequence.ISequenceService _iSequenceService;
        /// <summary>
        /// All collaborators come from the caller and are stored as given; the hosting environment
        /// is only used to find the web root that holds the export template.
        /// </summary>
        public PickingOrderService(IPickingOrderRepository pickingOrderRepository, IHostingEnvironment environment
            ,IStockOnHandRepository stockOnHandRepository, IStockLocationRepository stockLocationRepository, 
                    IProductProductService productProductService, IStockMoveLineRepository stockMoveLineRepository
                    , BaseService.Business.Sequence.ISequenceService sequenceService)
        {
            _pickingOrderRepository = pickingOrderRepository;
            _environment = environment;
            _stockOnHandRepository = stockOnHandRepository;
            _stockLocationRepository = stockLocationRepository;
            _productProductService = productProductService;
            _stockMoveLineRepository = stockMoveLineRepository;
            _iSequenceService = sequenceService;
        }
        /// <summary>
        /// Its WebRootPath is the base folder for both the template workbook and the temporary copy
        /// written during export.
        /// </summary>
        private readonly IHostingEnvironment _environment;

        /// <summary>
        /// Mutates the incoming model: it overwrites Name, may create on-hand records, and replaces
        /// each move's Movelines before the repository call.
        /// </summary>
        public virtual async Task<CreateStockResponseModel> CreatePickingOrder(System.Guid applicationId, StockPickingModel model, System.Guid actorId)
        {
            //lấy tên phiếu dưa vào picking type
            model.Name = await GetNamePicking(model.VoucherType, applicationId);

            // A null or empty move list skips all preparation, and the model goes to the
            // repository with only its new name.
            if (model.StockMoves != null && model.StockMoves.Count > 0)
            {
                foreach (StockMoveModel detail in model.StockMoves)
                {
                    //find if not exist -> create onhand in destination location for add stock -> using for stock inventory report
                    if (await _stockOnHandRepository.FindAsync(applicationId, detail.ObjectId,model.LocationDestId.Value) == null)
                    {
                        // The location here is the move's own destination and must exist, since
                        // its parent fields are read without a null check.
                        var location = await _stockLocationRepository.FindAsync(applicationId, detail.LocationDestId.Value);
                        System.Guid objectIdConvert = System.Guid.Empty;
                        // ObjectId is a string; when it is not a GUID no product lookup is made
                        // and ProductTmpId ends up as Guid.Empty.
                        if (!Guid.TryParse(detail.ObjectId, out objectIdConvert))
                        {
                            objectIdConvert = Guid.Empty;
                        }
                        //add new onhand object
                        ProductProduct productProduct = null;
                        if (objectIdConvert != Guid.Empty)
                        {
                            productProduct = await _productProductService.FindAsync(applicationId, objectIdConvert);
                        }
                        // The new record carries identity, unit and location fields only; no
                        // quantity is set here. UnitId.Value requires the move to carry a unit.
                        StockOnHand add = new StockOnHand()
                        {
                            ObjectId = detail.ObjectId,
                            ObjectName = detail.ObjectName,
                            ObjectType = detail.ObjectType,
                            UnitId = detail.UnitId.Value,
                            UnitName = detail.Unit,
                            ParentLocationId = location.ParentId,
                            ParentLocationName = location.ParentName,
                            ParentPath = location.CompletePath,
                            LocationId = detail.LocationDestId.Value,
                            LocationName = detail.LocationDestName,

                            ProductTmpId = productProduct?.ProductTmplId is null ? Guid.Empty : productProduct.ProductTmplId.GetValueOrDefault(),
                            MetadataContentObjs = model.MetadataContentObjs
                        };
                        // Saved straight away, so records created for earlier moves stay even if a
                        // later move or the repository call fails.
                        await _stockOnHandRepository.SaveAsync(applicationId, add, actorId);
                    }
                    // 1 dòng tách thành số lượng tương ứng. VD: 3 thùng xếp thành 3 dòng 1 thùng
                    var movelines = new List<StockMoveLine>();
                    // With auto-generation a move becomes one line per unit. For example,
                    // ProductQty 3 gives three lines of quantity 1. A fractional 2.5 gives three
                    // lines because the loop runs while i is below it, and a null quantity gives
                    // none.
                    if (detail.IsAutoGenerateLine)
                    {
                        for (var i = 0; i < detail.ProductQty; i++)
                        {
                            // A fresh mapped copy per iteration, so every line is a separate
                            // object that can be changed without affecting the others.
                            var item = AutoMapperUtils.AutoMap<StockMoveModel, StockMoveLine>(detail);
                            item.ProductQty = 1;
                            movelines.Add(item);
                        }
                    }
                    else
                    {
                        // Without auto-generation the move maps to a single line that keeps the
                        // move's full quantity.
                        var item = AutoMapperUtils.AutoMap<StockMoveModel, StockMoveLine>(detail);
                        movelines.Add(item);
                    }
                    // Any move lines the caller supplied are replaced by the ones built here.
                    detail.Movelines = movelines;
                }
            }
            // The same repository call is used by CreateStockTransfer, which builds its lines
            // through PreProcessStockTransfer instead.
            return await _pickingOrderRepository.CreatePickingOrder(applicationId, model, actorId);
        }
        /// <summary>
        /// xuất file phiếu xuất dựa template
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<MemoryStream> ExportFileGoodDelivery(Guid applicationId, Guid id)
        {
            // Detail rows are filtered so that only lines with some delivered quantity appear. For
            // example, of three details with QtyDone 0, 2 and 5, two rows are written.
            var data = await _pickingOrderRepository.FindAsync(applicationId, id);
            var details = data.StockPickingDetails.Where(s => s.QtyDone > 0).ToList();
            // The header fields (DateDone, CompanyName, metadata) are read from this mapped view
            // model, while the rows come from the unmapped details.
            var model = AutoMapperUtils.AutoMap<StockModel, StockPickingViewModel>(data);
            var stream = new MemoryStream();
            var webRootPath = _environment.WebRootPath;
            // The template is copied to a uniquely named file so the original stays unmodified and
            // simultaneous exports do not write to the same file.
            var sourcePath = Path.Combine(webRootPath, "TeamplateFile", "QT12.BM13.xlsx");
            var filename = System.IO.Path.Combine(webRootPath, "TeamplateFile", "Export_QT12_BM13_" + Guid.NewGuid() + ".xlsx");
            // A failure in the copy or in opening the workbook happens before the try block, so it
            // is thrown to the caller rather than turned into a null result.
            System.IO.File.Copy(sourcePath, filename, true);
            XSSFWorkbook workbook = new XSSFWorkbook(filename);
            //khai báo các style
            IFont normalFont = workbook.CreateFont();
            normalFont.FontName = "Times New Roman";
            normalFont.FontHeightInPoints = 12;
            normalFont.Boldweight = (short)FontBoldWeight.Bold;
            IFont timeNormalFont = workbook.CreateFont();
            timeNormalFont.FontName = "Times New Roman";
            timeNormalFont.FontHeightInPoints = 12;
            // 13-point bold, used by timeNormalStyle for the header lines and by the centred title
            // style for the date line.
            IFont timesNewRomanFont = workbook.CreateFont();
            timesNewRomanFont.FontName = "Times New Roman";
            timesNewRomanFont.FontHeightInPoints = 13;
            timesNewRomanFont.Boldweight = (short)FontBoldWeight.Bold;
            IFont timesBoldItalicFont = workbook.CreateFont();
            timesBoldItalicFont.FontName = "Times New Roman";
            timesBoldItalicFont.FontHeightInPoints = 12;
            timesBoldItalicFont.IsItalic = true;
            timesBoldItalicFont.Boldweight = (short)FontBoldWeight.Bold;
            IFont timesItalicFont = workbook.CreateFont();
            timesItalicFont.FontName = "Times New Roman";
            timesItalicFont.FontHeightInPoints = 12;
            timesItalicFont.IsItalic = true;
            ICellStyle timeNormalStyle = workbook.CreateCellStyle();
            timeNormalStyle.SetFont(timesNewRomanFont);
            ICellStyle styleConfig = workbook.CreateCellStyle();
            styleConfig.BorderBottom = BorderStyle.Thin;
            styleConfig.BorderLeft = BorderStyle.Thin;
            styleConfig.BorderRight = BorderStyle.Thin;
            styleConfig.BorderTop = BorderStyle.Thin;
            styleConfig.VerticalAlignment = VerticalAlignment.Center;
            styleConfig.WrapText = true;
            styleConfig.SetFont(timeNormalFont);
            // One decimal with thousands grouping, shared by the row cells and the totals row.
            styleConfig.DataFormat = workbook.CreateDataFormat().GetFormat("#,#0.0");
            ICellStyle styleConfigNumber = workbook.CreateCellStyle();
            styleConfigNumber.BorderBottom = BorderStyle.Thin;
            styleConfigNumber.BorderLeft = BorderStyle.Thin;
            styleConfigNumber.BorderRight = BorderStyle.Thin;
            styleConfigNumber.BorderTop = BorderStyle.Thin;
            styleConfigNumber.Alignment = HorizontalAlignment.Right;
            styleConfigNumber.WrapText = true;
            styleConfigNumber.SetFont(normalFont);
            // Integer format with grouping, used only on the unit column of the totals row.
            styleConfigNumber.DataFormat = workbook.CreateDataFormat().GetFormat("#,###");
            var cellStyleFormatNumber = workbook.CreateCellStyle();
            styleConfig.BorderBottom = BorderStyle.Thin;
            styleConfig.BorderLeft = BorderStyle.Thin;
            styleConfig.BorderRight = BorderStyle.Thin;
            styleConfig.BorderTop = BorderStyle.Thin;
            styleConfig.VerticalAlignment = VerticalAlignment.Center;
            styleConfig.WrapText = true;
            styleConfig.SetFont(timeNormalFont);
            styleConfig.DataFormat = workbook.CreateDataFormat().GetFormat("#,#0.0");
            ICellStyle styleConfigNewRow = workbook.CreateCellStyle();
            styleConfigNewRow.BorderBottom = BorderStyle.Thin;
            styleConfigNewRow.BorderLeft = BorderStyle.Thin;
            styleConfigNewRow.BorderRight = BorderStyle.Thin;
            styleConfigNewRow.BorderTop = BorderStyle.Thin;
            styleConfigNewRow.VerticalAlignment = VerticalAlignment.Center;
            styleConfigNewRow.SetFont(normalFont);
            styleConfigNewRow.DataFormat = workbook.CreateDataFormat().GetFormat("#,#0.0");
            ICellStyle stKhongKhung = workbook.CreateCellStyle();
            stKhongKhung.SetFont(timeNormalFont);
            ICellStyle styleConfigTitle = workbook.CreateCellStyle();
            styleConfigTitle.SetFont(timesNewRomanFont);
            styleConfigTitle.Alignment = HorizontalAlignment.Center;
            styleConfigTitle.VerticalAlignment = VerticalAlignment.Center;
            ICellStyle styleShowRow2 = workbook.CreateCellStyle();
            styleShowRow2.BorderBottom = BorderStyle.Thin;
            styleShowRow2.BorderLeft = BorderStyle.Thin;
            styleShowRow2.BorderRight = BorderStyle.Thin;
            styleShowRow2.BorderTop = BorderStyle.Thin;
            styleShowRow2.VerticalAlignment = VerticalAlignment.Center;
            styleShowRow2.Alignment = HorizontalAlignment.Center;
            styleShowRow2.WrapText = true;
            styleShowRow2.SetFont(normalFont);
            ICellStyle styleShowRow2NewRow = workbook.CreateCellStyle();
            styleShowRow2NewRow.BorderBottom = BorderStyle.Thin;
            styleShowRow2NewRow.BorderLeft = BorderStyle.Thin;
            styleShowRow2NewRow.BorderRight = BorderStyle.Thin;
            styleShowRow2NewRow.BorderTop = BorderStyle.Thin;
            styleShowRow2NewRow.VerticalAlignment = VerticalAlignment.Center;
            styleShowRow2NewRow.Alignment = HorizontalAlignment.Center;
            styleShowRow2NewRow.SetFont(normalFont);
            ICellStyle styleShowRow3 = workbook.CreateCellStyle();
            styleShowRow3.SetFont(normalFont);
            styleShowRow3.VerticalAlignment = VerticalAlignment.Center;
            styleShowRow3.Alignment = HorizontalAlignment.Center;
            ICellStyle styleShowRow4 = workbook.CreateCellStyle();
            styleShowRow4.SetFont(timesItalicFont);
            styleShowRow4.VerticalAlignment = VerticalAlignment.Center;
            styleShowRow4.Alignment = HorizontalAlignment.Center;
            // Column offset for the whole table; every column below is written as index plus a
            // fixed step, so with 0 the ten columns are A to J.
            int index = 0;
            // Zero-based row index, so the first detail row is spreadsheet row 12. The SUM
            // formulas below hard-code D12 and E12 to match.
            int dong = 11;
            // Start values for the last quantity cells; each written row overwrites them with its
            // own D and E addresses.
            string lastProductQtyAddress = "D13";
            string lastQtyDoneAddress = "E13";
            try
            {
                ISheet sheet = workbook.GetSheetAt(0);
                sheet.DisplayGridlines = false;
                sheet.IsPrintGridlines = false;
                // Header rows 4 to 7 (spreadsheet rows 5 to 8) must already exist in the template,
                // as GetRow is used without creating them. CreateCell replaces the first cell, so
                // the styles are set again below.
                sheet.GetRow(4).CreateCell(0);
                if (model.DateDone.HasValue)
                {
                    // Day and month are written without zero padding. Without a done date a blank
                    // date line is printed instead.
                    sheet.GetRow(4).GetCell(0).SetCellValue("Ngày " + model.DateDone.Value.Day + " tháng " + model.DateDone.Value.Month + " năm " + model.DateDone.Value.Year);
                }
                else
                {
                    sheet.GetRow(4).GetCell(0).SetCellValue("Ngày………tháng…….năm 20...….");
                }
                sheet.GetRow(5).CreateCell(0);
                // MetadataContentObjs must not be null. A missing ContactName field gives null
                // through ?. and only the label is printed; the address line works the same way.
                sheet.GetRow(5).GetCell(0).SetCellValue("Họ tên người nhận hàng: " + model.MetadataContentObjs.Find(s => s.FieldName == "ContactName")?.FieldValues);
                sheet.GetRow(6).CreateCell(0);
                sheet.GetRow(6).GetCell(0).SetCellValue("Tên công ty:  " + model.CompanyName);
                sheet.GetRow(7).CreateCell(0);
                sheet.GetRow(7).GetCell(0).SetCellValue("Địa chỉ giao:  " + model.MetadataContentObjs.Find(s => s.FieldName == "Address")?.FieldValues);
                sheet.GetRow(4).GetCell(0).CellStyle = styleConfigTitle;
                sheet.GetRow(5).GetCell(0).CellStyle = timeNormalStyle;
                sheet.GetRow(6).GetCell(0).CellStyle = timeNormalStyle;
                sheet.GetRow(7).GetCell(0).CellStyle = timeNormalStyle;
                var i = 1;
                // Each detail fills columns A to J: serial number, name, unit, ordered quantity,
                // delivered quantity, colour, then the SizeLot, SONo and PONo metadata values, and
                // description.
                foreach (var item in details)
                {
                    // CreateRow replaces whatever the template had at this index, so template rows
                    // from 12 down are overwritten as details are written.
                    sheet.CreateRow(dong);
                    sheet.GetRow(dong).CreateCell(index);
                    sheet.GetRow(dong).CreateCell(index + 1);
                    sheet.GetRow(dong).CreateCell(index + 2);
                    var productQtyCell = sheet.GetRow(dong).CreateCell(index + 3);
                    var qtyDoneCell = sheet.GetRow(dong).CreateCell(index + 4);
                    sheet.GetRow(dong).CreateCell(index + 5);
                    sheet.GetRow(dong).CreateCell(index + 6);
                    sheet.GetRow(dong).CreateCell(index + 7);
                    sheet.GetRow(dong).CreateCell(index + 8);
                    sheet.GetRow(dong).CreateCell(index + 9);
                    sheet.GetRow(dong).GetCell(index).SetCellValue(i);
                    sheet.GetRow(dong).GetCell(index + 1).SetCellValue(item.ObjectName);
                    sheet.GetRow(dong).GetCell(index + 2).SetCellValue(item.Unit);
                    // Quantities are cast to decimal and written as doubles, so the cells hold
                    // numbers that the total formulas can add.
                    sheet.GetRow(dong).GetCell(index + 3).SetCellValue(decimal.ToDouble((decimal)item.ProductQty));
                    sheet.GetRow(dong).GetCell(index + 4).SetCellValue(decimal.ToDouble((decimal)item.QtyDone));
                    sheet.GetRow(dong).GetCell(index + 5).SetCellValue(item.Color);
                    sheet.GetRow(dong).GetCell(index + 6).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "SizeLot")?.FieldValues);
                    sheet.GetRow(dong).GetCell(index + 7).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "SONo")?.FieldValues);
                    sheet.GetRow(dong).GetCell(index + 8).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "PONo")?.FieldValues);
                    sheet.GetRow(dong).GetCell(index + 9).SetCellValue(item.Description);
                    sheet.GetRow(dong).GetCell(index).CellStyle = styleShowRow2;
                    sheet.GetRow(dong).GetCell(index + 1).CellStyle = styleConfig;
                    sheet.GetRow(dong).GetCell(index + 2).CellStyle = styleConfig;
                    sheet.GetRow(dong).GetCell(index + 3).CellStyle = styleConfig;
                    sheet.GetRow(dong).GetCell(index + 4).CellStyle = styleConfig;
                    sheet.GetRow(dong).GetCell(index + 5).CellStyle = styleConfig;
                    sheet.GetRow(dong).GetCell(index + 6).CellStyle = styleConfig;
                    sheet.GetRow(dong).GetCell(index + 7).CellStyle = styleConfig;
                    sheet.GetRow(dong).GetCell(index + 8).CellStyle = styleConfig;
                    sheet.GetRow(dong).GetCell(index + 9).CellStyle = styleConfig;
                    // The row index and serial number move together. After n details the row index
                    // is 11 + n and i is n + 1.
                    dong++;
                    i++;
                    // A1-style text such as "D14", used as the end of the SUM range.
                    lastProductQtyAddress = productQtyCell.Address.ToString();
                    lastQtyDoneAddress = qtyDoneCell.Address.ToString();
                }
                // Height is in twentieths of a point, so 500 gives a 25-point totals row directly
                // under the last detail.
                sheet.CreateRow(dong).Height = 500;
                sheet.GetRow(dong).CreateCell(index);
                sheet.GetRow(dong).GetCell(index).SetCellValue("Tổng cộng");
                sheet.GetRow(dong).GetCell(index).CellStyle = styleShowRow2NewRow;
                // The "Tổng cộng" label spans columns A and B of the totals row.
                NPOI.SS.Util.CellRangeAddress tongcong = new NPOI.SS.Util.CellRangeAddress(dong, dong, 0, 1);
                sheet.AddMergedRegion(tongcong);
                // Thêm các cột vào dòng tổng cộng
                sheet.GetRow(dong).CreateCell(index + 3);
                sheet.GetRow(dong).GetCell(index + 3).CellStyle = styleShowRow2NewRow;
                sheet.GetRow(dong).CreateCell(index + 4);
                sheet.GetRow(dong).GetCell(index + 4).CellStyle = styleShowRow2NewRow;
                // Nếu mảng details có một phần tử
                if (i == 2)
                {
                    sheet.GetRow(dong).GetCell(index + 3).SetCellValue(decimal.ToDouble(((decimal)details.FirstOrDefault().ProductQty)));
                    sheet.GetRow(dong).GetCell(index + 4).SetCellValue(decimal.ToDouble(((decimal)details.FirstOrDefault().QtyDone)));
                }
                // Nếu mảng details có nhiều hơn một phần tử
                else
                {
                    // With three details, rows 12 to 14 hold data and the formula becomes
                    // SUM(D12:D14) in row 15; column E gets the matching SUM on delivered
                    // quantity.
                    var caculateFunction1 = "SUM(D12:" + lastProductQtyAddress + ")";
                    sheet.GetRow(dong).GetCell(index + 3).SetCellFormula(caculateFunction1);

                    var caculateFunction2 = "SUM(E12:" + lastQtyDoneAddress + ")";
                    sheet.GetRow(dong).GetCell(index + 4).SetCellFormula(caculateFunction2);
                }
                // Tiếp tục thêm các cột
                sheet.GetRow(dong).CreateCell(index + 1);
                sheet.GetRow(dong).CreateCell(index + 2);
                sheet.GetRow(dong).CreateCell(index + 5);
                sheet.GetRow(dong).CreateCell(index + 6);
                sheet.GetRow(dong).CreateCell(index + 7);
                sheet.GetRow(dong).CreateCell(index + 8);
                sheet.GetRow(dong).CreateCell(index + 9);
                // Đặt kiểu cho các ô trong dòng tổng cộng
                sheet.GetRow(dong).GetCell(index + 1).CellStyle = styleConfig;
                sheet.GetRow(dong).GetCell(index + 2).CellStyle = styleConfigNumber;
                sheet.GetRow(dong).GetCell(index + 3).CellStyle = styleConfigNewRow;
                sheet.GetRow(dong).GetCell(index + 4).CellStyle = styleConfigNewRow;
                sheet.GetRow(dong).GetCell(index + 5).CellStyle = styleConfig;
                sheet.GetRow(dong).GetCell(index + 6).CellStyle = styleConfig;
                sheet.GetRow(dong).GetCell(index + 7).CellStyle = styleConfig;
                sheet.GetRow(dong).GetCell(index + 8).CellStyle = styleConfig;
                sheet.GetRow(dong).GetCell(index + 9).CellStyle = styleConfig;
                // Tạo dòng mới và thực hiện các thao tác tương tự
                sheet.CreateRow(dong + 1).Height = 500;
                sheet.GetRow(dong + 1).CreateCell(index);
                sheet.GetRow(dong + 1).GetCell(index).SetCellValue("Bằng chữ:………………………………………………………………………………………………………………");
                sheet.GetRow(dong + 1).GetCell(index).CellStyle = styleShowRow3;
                NPOI.SS.Util.CellRangeAddress ghiTheoSoTien = new NPOI.SS.Util.CellRangeAddress(dong + 1, dong + 1, index, index + 9);
                // Signature captions sit three rows below the totals. Their merges split the ten
                // columns into A–B, C–E, F–H and I–J.
                sheet.CreateRow(dong + 3);
                sheet.GetRow(dong + 3).CreateCell(index);
                sheet.GetRow(dong + 3).GetCell(index).SetCellValue("Người giao hàng");
                sheet.GetRow(dong + 3).GetCell(index).CellStyle = styleShowRow3;
                NPOI.SS.Util.CellRangeAddress nguoigiaohang = new NPOI.SS.Util.CellRangeAddress(dong + 3, dong + 3, index, index + 1);
                sheet.GetRow(dong + 3).CreateCell(index + 2);
                sheet.GetRow(dong + 3).GetCell(index + 2).SetCellValue("Người nhận hàng");
                sheet.GetRow(dong + 3).GetCell(index + 2).CellStyle = styleShowRow3;
                NPOI.SS.Util.CellRangeAddress nguoinhanhang = new NPOI.SS.Util.CellRangeAddress(dong + 3, dong + 3, index + 2, index + 4);
                sheet.GetRow(dong + 3).CreateCell(index + 5);
                sheet.GetRow(dong + 3).GetCell(index + 5).SetCellValue("Người lập phiếu");
                sheet.GetRow(dong + 3).GetCell(index + 5).CellStyle = styleShowRow3;
                NPOI.SS.Util.CellRangeAddress nguoilapphieu = new NPOI.SS.Util.CellRangeAddress(dong + 3, dong + 3, index + 5, index + 7);
                sheet.GetRow(dong + 3).CreateCell(index + 8);
                sheet.GetRow(dong + 3).GetCell(index + 8).SetCellValue("Thủ kho");
                sheet.GetRow(dong + 3).GetCell(index + 8).CellStyle = styleShowRow3;
                NPOI.SS.Util.CellRangeAddress thuKho = new NPOI.SS.Util.CellRangeAddress(dong + 3, dong + 3, index + 8, index + 9);
                // The "(Ký, ghi rõ họ tên)" hints repeat the same four column spans one row lower,
                // in italics.
                sheet.CreateRow(dong + 4);
                sheet.GetRow(dong + 4).CreateCell(index);
                sheet.GetRow(dong + 4).GetCell(index).SetCellValue("(Ký, ghi rõ họ tên)");
                sheet.GetRow(dong + 4).GetCell(index).CellStyle = styleShowRow4;
                NPOI.SS.Util.CellRangeAddress nguoigiaohangchuThich = new NPOI.SS.Util.CellRangeAddress(dong + 4, dong + 4, index, index + 1);
                sheet.GetRow(dong + 4).CreateCell(index + 2);
                sheet.GetRow(dong + 4).GetCell(index + 2).SetCellValue("(Ký, ghi rõ họ tên)");
                sheet.GetRow(dong + 4).GetCell(index + 2).CellStyle = styleShowRow4;
                NPOI.SS.Util.CellRangeAddress nguoinhanhangchuThich = new NPOI.SS.Util.CellRangeAddress(dong + 4, dong + 4, index + 2, index + 4);
                sheet.GetRow(dong + 4).CreateCell(index + 5);
                sheet.GetRow(dong + 4).GetCell(index + 5).SetCellValue("(Ký, ghi rõ họ tên)");
                sheet.GetRow(dong + 4).GetCell(index + 5).CellStyle = styleShowRow4;
                NPOI.SS.Util.CellRangeAddress nguoilapphieuchuThich = new NPOI.SS.Util.CellRangeAddress(dong + 4, dong + 4, index + 5, index + 7);
                sheet.GetRow(dong + 4).CreateCell(index + 8);
                sheet.GetRow(dong + 4).GetCell(index + 8).SetCellValue("(Ký, ghi rõ họ tên)");
                sheet.GetRow(dong + 4).GetCell(index + 8).CellStyle = styleShowRow4;
                NPOI.SS.Util.CellRangeAddress thuKhochuThich = new NPOI.SS.Util.CellRangeAddress(dong + 4, dong + 4, index + 8, index + 9);
                // The merged regions are registered only after all their cells have been created
                // and styled.
                sheet.AddMergedRegion(ghiTheoSoTien);
                sheet.AddMergedRegion(nguoigiaohang);
                sheet.AddMergedRegion(nguoinhanhang);
                sheet.AddMergedRegion(nguoilapphieu);
                sheet.AddMergedRegion(thuKho);
                sheet.AddMergedRegion(nguoigiaohangchuThich);
                sheet.AddMergedRegion(nguoinhanhangchuThich);
                sheet.AddMergedRegion(nguoilapphieuchuThich);
                sheet.AddMergedRegion(thuKhochuThich);
                // The workbook is written to the in-memory stream before the temporary copy is
                // deleted, so the returned bytes do not depend on that file.
                workbook.Write(stream);
                workbook.Close();
                System.IO.File.Delete(filename);
                return stream;
            }
            catch (Exception)
            {
                // Any exception while filling or writing the sheet closes the workbook, removes
                // the temporary copy and returns null instead of throwing.
                workbook.Close();
                System.IO.File.Delete(filename);
                return null;
            }

        }

        public virtual async Task<StockModel> FindAsync(System.Guid applicationId, System.Guid id)
        {
            return await _pickingOrderRepository.FindAsync(applicationId, id);
        }
        public virtual async Task<StockModel> GetLastPickingOrder(System.Guid applicationId, string origin)
        {
            return await _pickingOrderRepository.GetLastPickingOrder(applicationId, origin);
        }

        public virtual async Task<EditPickingOrderResponse> EditPickingOrder(System.Guid applicationId, EditPickingOrderModel model, System.Guid actorId)
        {
            return await _pickingOrderRepository.EditPickingOrder(applicationId, model, actorId);
        }
        /// <summary>
        /// tạo taoj picking chuyển kho. 
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        public virtual async Task<CreateStockResponseModel> CreateStockTransfer(System.Guid applicationId, StockPickingModel model, System.Guid actorId)
        {
            // Transfers are always created already Approved, whatever state the caller sent.
            model.StateObj = StockStateEnum.Approved;
            model.Name = await GetNamePicking(model.VoucherType, applicationId);
            // Throws before anything reaches the repository when stock or lots at the source are
            // insufficient, though on-hand records saved for earlier moves remain.
            await PreProcessStockTransfer(applicationId, model, actorId);
            return await _pickingOrderRepository.CreatePickingOrder(applicationId, model, actorId);
        }
        /// <summary>
        /// tiền xử lý chuyển kho
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
        public virtual async Task<StockPickingModel> PreProcessStockTransfer(System.Guid applicationId, StockPickingModel model, System.Guid actorId)
        {
            foreach (var move in model.StockMoves)
            {
                //add if not exists
                var stockOnhandDest = await _stockOnHandRepository.FindAsync(applicationId, move.ObjectId, model.LocationDestId.Value);
                // A missing source on-hand record, or a null quantity, counts as 0. For example, 4
                // on hand against a request of 6 throws "ProductNotEnoughInStock".
                if (((await _stockOnHandRepository.FindAsync(applicationId, move.ObjectId, model.LocationSrcId.Value))?.Quantity ?? 0) < move.ProductQty)
                    throw new System.Exception("ProductNotEnoughInStock");
                // The destination record is created only after the source check has passed, so a
                // move that fails the check creates nothing.
                if (stockOnhandDest == null)
                {
                    var location = await _stockLocationRepository.FindAsync(applicationId, move.LocationDestId.Value);
                    System.Guid objectIdConvert = System.Guid.Empty;
                    if (!Guid.TryParse(move.ObjectId, out objectIdConvert))
                    {
                        objectIdConvert = Guid.Empty;
                    }
                    ProductProduct productProduct = null;
                    if (objectIdConvert != Guid.Empty)
                    {
                        productProduct = await _productProductService.FindAsync(applicationId, objectIdConvert);
                    }

                    StockOnHand add = new StockOnHand()
                    {
                        ObjectId = move.ObjectId,
                        ObjectName = move.ObjectName,
                        ObjectType = move.ObjectType,
                        UnitId = move.UnitId.Value,
                        UnitName = move.Unit,
                        ParentLocationId = location.ParentId,
                        ParentLocationName = location.ParentName,
                        ParentPath = location.CompletePath,
                        LocationId = move.LocationDestId.Value,
                        LocationName = move.LocationDestName,
                        ProductTmpId = productProduct?.ProductTmplId is null ? Guid.Empty : productProduct.ProductTmplId.GetValueOrDefault(),
                        MetadataContentObjs = model.MetadataContentObjs
                    };
                    await _stockOnHandRepository.SaveAsync(applicationId, add, actorId);
                }
                // The lot list is queried with the source location as its destination filter and
                // limited to this move's object id.
                var lots = await _stockMoveLineRepository.GetListTreeInLocation(applicationId, new StockMoveLineQueryModel()
                {
                    LocationDestId = model.LocationSrcId,
                    ObjectId = move.ObjectId
                });
                //VD: cùng ProductID nhưng khác lô và sản phẩm thì hiển thị ở bước thông tin 
                //phiếu chuyển kho chung + tạo phiếu nhưng hành động confirm thì không làm gì.
                //vậy nên phải tạo dòng chi tiết để confirm
                var movelines = new List<StockMoveLine>();
                if (move.Movelines != null && move.Movelines.Count > 0)
                {
                    // An inner join on LotId keeps the stored lot entries that match a requested
                    // line. For example, three requested lines of which only two lots are found
                    // give 2 ≠ 3 and throw; repeated LotIds also change the count.
                    var zippingMove = lots.Join(move.Movelines, all => all.LotId, s => s.LotId, (all, s) => all).ToList();
                    if (zippingMove.Count != move.Movelines.Count)
                        throw new Exception("Some product are in other location");
                    foreach (var item in zippingMove)
                    {
                        // Lines take their values from the stored lots rather than from the lines
                        // the caller sent; only locations and a zero done quantity are set here.
                        StockMoveLine line = AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(item);
                        line.LocationDestId = model.LocationDestId;
                        line.LocationDestName = model.LocationDestName;
                        line.LocationSrcId = model.LocationSrcId;
                        line.LocationSrcName = model.LocationSrcName;
                        line.QtyDone = 0;
                        movelines.Add(line);
                    }
                    move.Movelines = movelines;
                }
                //khong co, chuyen kho nhu sau la duoc tat ca so luong
                else if (!move.IsAutoGenerateLine)
                {
                    // Without given lines or auto-generation a single line is built from the first
                    // lot found, with the move's whole quantity put on it.
                    StockMoveLine line = AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(lots.FirstOrDefault());
                    line.ProductQty = move.ProductQty;
                    line.LocationDestId = model.LocationDestId;
                    line.LocationDestName = model.LocationDestName;
                    line.LocationSrcId = model.LocationSrcId;
                    line.LocationSrcName = model.LocationSrcName;
                    line.QtyDone = 0;
                    List<StockMoveLine> moveLines = new List<StockMoveLine>();
                    moveLines.Add(line);
                    move.Movelines = moveLines;
                }
                //auto chuyen kho co ten san pham giong nhau
                else
                {
                    // Auto-generation picks unmarked lots in ObjectCode order, one lot per unit.
                    // The quantity is cast to int, so 2.7 takes two lots and then fails the check
                    // because 2 is below 2.7.
                    List<LotDetailModel> selectedLots = lots.Where(s => !s.IsMark).OrderBy(s => s.ObjectCode).Take((int)move.ProductQty.Value).ToList();
                    // For example, ProductQty 5 with only 3 unmarked lots throws "Not enough
                    // product quantity!".
                    if (selectedLots.Count < move.ProductQty.GetValueOrDefault() && move.ProductQty.HasValue)
                        throw new Exception("Not enough product quantity!");

                    foreach (var lineData in selectedLots)
                    {
                        StockMoveLine line = AutoMapperUtils.AutoMap<LotDetailModel, StockMoveLine>(lineData);
                        line.LocationDestId = model.LocationDestId;
                        line.LocationDestName = model.LocationDestName;
                        line.LocationSrcId = model.LocationSrcId;
                        line.LocationSrcName = model.LocationSrcName;
                        line.QtyDone = 0;
                        // Only lines from this branch are marked Approved; the other two branches
                        // leave the mapped state as it is.
                        line.StateObj = StockStateEnum.Approved;
                        movelines.Add(line);
                    }
                    move.Movelines = movelines;
                }

            }
            return model;
        }
        /// <summary>
        /// Runs the same preparation as creation, so source stock is checked again and move lines
        /// are rebuilt, but the voucher name is not reassigned.
        /// </summary>
        public virtual async Task<EditPickingOrderResponse> EditStockTransfer(System.Guid applicationId, StockPickingModel model, System.Guid actorId)
        {
            await PreProcessStockTransfer(applicationId, model, actorId);
            return await _pickingOrderRepository.EditStockTransfer(applicationId, model, actorId);
        }
        /// <summary>
        /// xác nhận picking
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="pickingId"></param>
        /// <param name="stateObj"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        public virtual async Task<EditPickingOrderResponse> ConfirmPicking(System.Guid applicationId, System.Guid pickingId, StockStateEnum stateObj, System.Guid actorId)
        {
            // The repository receives the state before the picking id, in that order.
            return await _pickingOrderRepository.ConfirmPicking(applicationId, stateObj, pickingId, actorId);
        }
        /// <summary>
        /// hàm lấy mã phiếu dựa vào loại Picking
        /// </summary>
        /// <param name="voucherType"></param>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public virtual async Task<string> GetNamePicking(string voucherType, System.Guid applicationId)
        {
            string code = "";
            // The match is exact and case-sensitive, so "Tree_ADJUSTMENT" must arrive in that
            // mixed case. Any unmatched value, including null, leaves code empty.
            switch (voucherType)
            {
                case "SALE":
                    code = "sale.order.delivery";
                    break;
                case "PURCHASE":
                    code = "purchase.order.receive";
                    break;
                case "PURCHASE_REVERSE":
                    code = "purchase.order.reverse";
                    break;
                case "SALE_REVERSE":
                    code = "sale.order.reverse";
                    break;
                case "TREE_IMPORT":
                    code = "tree.import";
                    break;
                case "STOCK_TRANSFER":
                    code = "stock.internal.transfer";
                    break;
                case "TREE_TRANSFER":
                    code = "tree.internal.transfer";
                    break;
                case "Tree_ADJUSTMENT":
                    code = "tree.adjustment";
                    break;
            }
            // Each call asks the sequence service for the next value of the chosen code, and only
            // its Value string is returned as the voucher name.
            var result = await _iSequenceService.GetNextSequenceByCode(applicationId, code);
            return result.Value;
        }
    }
}
