/*
 * Prepares picking orders and stock transfers, then hands them to IPickingOrderRepository for
 * storage, confirmation and editing. The model passed in is changed in place before that call.
 * Each move gets a destination stock-on-hand record if none exists yet. Its Movelines list is then
 * rebuilt, either as copies of the move itself or, for transfers, from lines that already sit at
 * the source location. New picking orders take their name from a sequence chosen by voucher type.
 * A separate export uses NPOI to fill a copy of an Excel template with a delivery note for the
 * lines that have a done quantity, and returns it as a MemoryStream.
 */
using AutoMapper;
using Microsoft.AspNetCore.Hosting;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.PIM.Business;
using GALREVAN.PIM.Entities;
using GALREVAN.MitaLio.Business.ExportPrintSettingMapObj;
using GALREVAN.MitaLio.Business.Models;
using GALREVAN.MitaLio.Business.Models.PickingOrder;
using GALREVAN.MitaLio.Business.Models.Product;
using GALREVAN.MitaLio.Business.Models.StockMove;
using GALREVAN.MitaLio.Business.Models.StockMoveLine;
using GALREVAN.MitaLio.Business.Models.UnitOfMeasure;
using GALREVAN.MitaLio.Business.Stock.Product;
using GALREVAN.MitaLio.Business.Stock.StockLocation;
using GALREVAN.MitaLio.Business.Stock.StockMove;
using GALREVAN.MitaLio.Business.Stock.StockMoveLine;
using GALREVAN.MitaLio.Business.Stock.StockOnHand;
using GALREVAN.MitaLio.DB;
using GALREVAN.MitaLio.Entities;
using GALREVAN.MitaLio.Entities.Enums;

namespace GALREVAN.MitaLio.Business.Stock.PickingOrder
{
    /// <summary>
    /// PickingOrder service
    /// </summary>
    public class PickingOrderService : IPickingOrderService
    {
        /// <summary>
        /// Does the final create, edit and confirm calls; every public write path in this class
        /// ends in one of its methods.
        /// </summary>
        private IPickingOrderRepository _pickingOrderRepository;
        /// <summary>
        /// Used both to look up stock-on-hand rows by object and location and to save new rows for
        /// destinations that have none yet.
        /// </summary>
        private IStockOnHandRepository _stockOnHandRepository;
        private IStockLocationRepository _stockLocationRepository;
        /// <summary>
        /// Used only to fetch the product, so that its ProductTmplId can be copied onto a newly
        /// created stock-on-hand row.
        /// </summary>
        private IProductProductService _productProductService;
        /// <summary>
        /// Supplies the lines already held at a transfer's source location, from which transfer
        /// move lines are selected.
        /// </summary>
        private IStockMoveLineRepository _stockMoveLineRepository;
        /// <summary>
        /// Gives out the next value of a named sequence, which becomes a new picking order's Name.
        /// </summary>
        private readonly ISequenceService _iSequenceService;
        /// <summary>
        /// Provides WebRootPath, under which the export's Excel template and its temporary working
        /// copies are kept.
        /// </summary>
        private readonly IHostingEnvironment _environment;
        /// <summary>
        /// PickingOrder service construction function
        /// </summary>
        /// <param name="pickingOrderRepository"></param>
        /// <param name="stockOnHandRepository"></param>
        /// <param name="stockLocationRepository"></param>
        /// <param name="productProductService"></param>
        /// <param name="stockMoveLineRepository"></param>
        public PickingOrderService(IPickingOrderRepository pickingOrderRepository, IHostingEnvironment environment,
            IStockOnHandRepository stockOnHandRepository,
            IStockLocationRepository stockLocationRepository,
            IProductProductService productProductService,
            IStockMoveLineRepository stockMoveLineRepository,
            ISequenceService sequenceService)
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
        /// Create PickingOrder
        /// </summary>
        /// <param name="applicationId">applicationId</param>
        /// <param name="model">StockPickingModel</param>
        /// <returns></returns>
        /// 
        public virtual async Task<CreateStockResponseModel> CreatePickingOrder(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            // The name is fetched first, so a sequence value is used even if later steps throw
            // before the repository saves anything.
            model.Name = await GetNamePicking(model.VoucherType, applicationId);

            // A null or empty StockMoves list skips all preparation, and the model goes to the
            // repository with only its name set.
            if (model.StockMoves != null && model.StockMoves.Count > 0)
            {
                foreach (var detail in model.StockMoves)
                {
                    // The lookup uses the order-level LocationDestId, but the record created below
                    // is placed at the move's own LocationDestId. Both casts throw if the value is
                    // null.
                    var stockOnhandDest = await _stockOnHandRepository.FindAsync(applicationId, detail.ObjectId, (Guid)model.LocationDestId);
                    if (stockOnhandDest == null)
                    {
                        // The destination location's parent id, parent name and complete path are
                        // copied onto the new stock-on-hand row, so that the row carries its place
                        // in the location tree.
                        var location = await _stockLocationRepository.FindAsync(applicationId, (Guid)detail.LocationDestId);
                        var objectId = Guid.Empty;
                        // An ObjectId that is not a GUID is mapped to Guid.Empty, which skips the
                        // product lookup and leaves ProductTmpId as Guid.Empty.
                        if (!Guid.TryParse(detail.ObjectId, out objectId))
                        {
                            objectId = Guid.Empty;
                        }
                        ProductProduct product = null;
                        if (objectId != Guid.Empty)
                        {
                            product = await _productProductService.FindAsync(applicationId, objectId);
                        }
                        // The new row has no quantity set here. It only ensures that a
                        // stock-on-hand entry exists at the destination before the repository
                        // records the moves.
                        var stockOnhand = new GALREVAN.MitaLio.Entities.StockOnHand
                        {
                            ObjectId = detail.ObjectId,
                            ObjectName = detail.ObjectName,
                            ObjectType = detail.ObjectType,
                            UnitId = (Guid)detail.UnitId,
                            UnitName = detail.Unit,
                            ParentLocationId = location.ParentId,
                            ParentLocationName = location.ParentName,
                            ParentPath = location.CompletePath,
                            LocationId = (Guid)detail.LocationDestId,
                            LocationName = detail.LocationDestName,
                            ProductTmpId = product?.ProductTmplId ?? Guid.Empty,
                            MetadataContentObjs = model.MetadataContentObjs,
                        };
                        // Each new stock-on-hand row is saved at once, inside the loop, so a
                        // failure on a later move leaves the rows saved for earlier moves in
                        // place.
                        await _stockOnHandRepository.SaveAsync(applicationId, stockOnhand, actorId);
                    }

                    var lstMove = new List<GALREVAN.MitaLio.Entities.StockMoveLine>();

                    // In auto-generate mode, one line is produced per unit instead of one line for
                    // the whole quantity.
                    if (detail.IsAutoGenerateLine)
                    {
                        // The loop runs while i is below ProductQty, so a quantity of 3 gives
                        // three identical lines and 2.5 also gives three (i = 0, 1, 2). A null or
                        // zero quantity gives no lines.
                        for (int i = 0; i < (detail.ProductQty ?? 0); i++)
                        {
                            var item = AutoMapperUtils.AutoMap<StockMoveModel, GALREVAN.MitaLio.Entities.StockMoveLine>(detail);
                            lstMove.Add(item);
                        }
                    }
                    else
                    {
                        // In the normal case, the single line is a straight mapping of the move,
                        // so it carries the move's full quantity.
                        var item = AutoMapperUtils.AutoMap<StockMoveModel, GALREVAN.MitaLio.Entities.StockMoveLine>(detail);
                        lstMove.Add(item);
                    }

                    // Any Movelines the caller sent are replaced by the list built here.
                    detail.Movelines = lstMove;
                }
            }
            // The repository receives the prepared model, including the generated name and the
            // rebuilt Movelines, and does the actual persistence.
            return await _pickingOrderRepository.CreatePickingOrder(applicationId, model, actorId);
        }
        /// <summary>
        /// Export File
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual async Task<MemoryStream> ExportFileGoodDelivery(Guid applicationId, Guid id)
        {
            // Runs outside the try block, so a failed lookup, or a missing StockPickingDetails
            // list, throws to the caller instead of producing a null result.
            var data = await _pickingOrderRepository.FindAsync(applicationId, id);
            // Only lines with a done quantity above zero go on the delivery note; lines with
            // nothing delivered are left out.
            var details = data.StockPickingDetails.Where(s => s.QtyDone > 0).ToList();
            var model = AutoMapperUtils.AutoMap<StockModel, Stock.StockPicking.Models.StockPickingViewModel>(data);


            MemoryStream memoryStream = new MemoryStream();

            var path = _environment.WebRootPath;
            // Opening the XSSFWorkbook by path works on this file, so the template is first copied
            // under a unique GUID name. The shared template is never written, and parallel exports
            // do not clash. A missing template makes File.Copy throw before the try block.
            var templateExcel = Path.Combine(path, "TeamplateFile", "QT12.BM13.xlsx");
            var templateExcelNew = Path.Combine(path, "TeamplateFile", "Export_QT12_BM13_" + Guid.NewGuid() + ".xlsx");
            File.Copy(templateExcel, templateExcelNew, true);
            XSSFWorkbook wb = new XSSFWorkbook(templateExcelNew, false);

            // Bold 12-point font, used for the row ordinal, the totals and the signature titles.
            IFont iFontRow = wb.CreateFont();
            iFontRow.FontName = "Times New Roman";
            iFontRow.FontHeightInPoints = 12;
            iFontRow.Boldweight = (short)FontBoldWeight.Bold;

            // Regular 12-point font, used for the body of the detail rows.
            IFont iFontRow2 = wb.CreateFont();
            iFontRow2.FontName = "Times New Roman";
            iFontRow2.FontHeightInPoints = 12;

            // Bold 13-point font, used for the date line and the three heading lines under it.
            IFont iFont = wb.CreateFont();
            iFont.FontName = "Times New Roman";
            iFont.FontHeightInPoints = 13;
            iFont.Boldweight = (short)FontBoldWeight.Bold;

            IFont iItalic = wb.CreateFont();
            iItalic.FontName = "Times New Roman";
            iItalic.FontHeightInPoints = 12;
            iItalic.IsItalic = true;
            iItalic.Boldweight = (short)FontBoldWeight.Bold;

            // Italic 12-point font, used for the signing hints under the signature titles.
            IFont iFont2 = wb.CreateFont();
            iFont2.FontName = "Times New Roman";
            iFont2.FontHeightInPoints = 12;
            iFont2.IsItalic = true;

            ICellStyle styleName = wb.CreateCellStyle();
            styleName.SetFont(iFont);

            // Bordered, wrapping style for the detail cells. The "#,#0.0" format shows numbers
            // with thousands grouping and one decimal place, for example 1234.5 as 1,234.5.
            ICellStyle styleRow = wb.CreateCellStyle();
            styleRow.BorderBottom = BorderStyle.Thin;
            styleRow.BorderLeft = BorderStyle.Thin;
            styleRow.BorderRight = BorderStyle.Thin;
            styleRow.BorderTop = BorderStyle.Thin;
            styleRow.VerticalAlignment = VerticalAlignment.Center;
            styleRow.WrapText = true;
            styleRow.SetFont(iFontRow2);
            styleRow.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");

            // Right-aligned bold style with the "#,###" format, applied to the unit column of the
            // totals row.
            ICellStyle styleRow1 = wb.CreateCellStyle();
            styleRow1.BorderBottom = BorderStyle.Thin;
            styleRow1.BorderLeft = BorderStyle.Thin;
            styleRow1.BorderRight = BorderStyle.Thin;
            styleRow1.BorderTop = BorderStyle.Thin;
            styleRow1.Alignment = HorizontalAlignment.Right;
            styleRow1.WrapText = true;
            styleRow1.SetFont(iFontRow);
            styleRow1.DataFormat = wb.CreateDataFormat().GetFormat("#,###");
            ICellStyle styleRow11 = wb.CreateCellStyle();

            styleRow.BorderBottom = BorderStyle.Thin;
            styleRow.BorderLeft = BorderStyle.Thin;
            styleRow.BorderRight = BorderStyle.Thin;
            styleRow.BorderTop = BorderStyle.Thin;
            styleRow.VerticalAlignment = VerticalAlignment.Center;
            styleRow.WrapText = true;
            styleRow.SetFont(iFontRow2);
            styleRow.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");

            // Bold, bordered number style, applied to the two quantity totals.
            ICellStyle styleRow2 = wb.CreateCellStyle();
            styleRow2.BorderBottom = BorderStyle.Thin;
            styleRow2.BorderLeft = BorderStyle.Thin;
            styleRow2.BorderRight = BorderStyle.Thin;
            styleRow2.BorderTop = BorderStyle.Thin;
            styleRow2.VerticalAlignment = VerticalAlignment.Center;
            styleRow2.SetFont(iFontRow);
            styleRow2.DataFormat = wb.CreateDataFormat().GetFormat("#,#0.0");


            ICellStyle styleRow21 = wb.CreateCellStyle();
            styleRow21.SetFont(iFontRow2);

            // Centred bold style for the date cell.
            ICellStyle styleHeard = wb.CreateCellStyle();
            styleHeard.SetFont(iFont);
            styleHeard.Alignment = HorizontalAlignment.Center;
            styleHeard.VerticalAlignment = VerticalAlignment.Center;

            // Centred, bordered, bold, wrapping style for the ordinal column of each detail row.
            ICellStyle style1 = wb.CreateCellStyle();
            style1.BorderBottom = BorderStyle.Thin;
            style1.BorderLeft = BorderStyle.Thin;
            style1.BorderRight = BorderStyle.Thin;
            style1.BorderTop = BorderStyle.Thin;
            style1.VerticalAlignment = VerticalAlignment.Center;
            style1.Alignment = HorizontalAlignment.Center;
            style1.WrapText = true;
            style1.SetFont(iFontRow);

            ICellStyle style2 = wb.CreateCellStyle();
            style2.BorderBottom = BorderStyle.Thin;
            style2.BorderLeft = BorderStyle.Thin;
            style2.BorderRight = BorderStyle.Thin;
            style2.BorderTop = BorderStyle.Thin;
            style2.VerticalAlignment = VerticalAlignment.Center;
            style2.Alignment = HorizontalAlignment.Center;
            style2.SetFont(iFontRow);

            // Borderless, centred bold style for the amount-in-words line and the signature
            // titles.
            ICellStyle style3 = wb.CreateCellStyle();
            style3.SetFont(iFontRow);
            style3.VerticalAlignment = VerticalAlignment.Center;
            style3.Alignment = HorizontalAlignment.Center;

            ICellStyle style4 = wb.CreateCellStyle();

            style4.SetFont(iFont2);
            style4.VerticalAlignment = VerticalAlignment.Center;
            style4.Alignment = HorizontalAlignment.Center;

            int stt = 0;
            // Row indexes are zero-based, so row 11 is spreadsheet row 12, the first detail row.
            // The SUM formulas below therefore start at D12 and E12.
            int currentRow = 11;
            // These hold the addresses of the last detail row's quantity cells, and each detail
            // row overwrites them. If there are no detail rows they keep these initial values, and
            // the totals become SUM(D12:D13) and SUM(E12:E13).
            var addressRow1 = "D13";
            var addressRow2 = "E13";

            try
            {
                var sheet = wb.GetSheetAt(0);
                sheet.DisplayGridlines = false;
                sheet.IsPrintGridlines = false;

                // Rows 4 to 7 (spreadsheet rows 5 to 8) must already exist in the template. GetRow
                // returns null for a missing row, which would throw here and send control to the
                // catch.
                sheet.GetRow(4).CreateCell(0);
                // When DateDone is missing, a blank date line is written for filling in by hand.
                if (model.DateDone != null)
                {
                    sheet.GetRow(4).GetCell(0).SetCellValue("Ngày " + model.DateDone.Value.Day.ToString() + " tháng " + model.DateDone.Value.Month.ToString() + " năm " + model.DateDone.Value.Year.ToString());
                }
                else
                {
                    sheet.GetRow(4).GetCell(0).SetCellValue("Ngày………tháng…….năm 20...….");
                }
                sheet.GetRow(5).CreateCell(0);
                // The contact name and address come from metadata entries named ContactName and
                // Address. If an entry is missing, the ?. operator gives null and only the label
                // is written. A null MetadataContentObjs list throws.
                sheet.GetRow(5).GetCell(0).SetCellValue("Họ tên người nhận hàng: " + model.MetadataContentObjs.Find(s => s.FieldName == "ContactName")?.FieldValues);
                sheet.GetRow(6).CreateCell(0);
                sheet.GetRow(6).GetCell(0).SetCellValue("Tên công ty:  " + model.CompanyName);
                sheet.GetRow(7).CreateCell(0);
                sheet.GetRow(7).GetCell(0).SetCellValue("Địa chỉ giao:  " + model.MetadataContentObjs.Find(s => s.FieldName == "Address")?.FieldValues);

                sheet.GetRow(4).GetCell(0).CellStyle = styleHeard;
                sheet.GetRow(5).GetCell(0).CellStyle = styleName;
                sheet.GetRow(6).GetCell(0).CellStyle = styleName;
                sheet.GetRow(7).GetCell(0).CellStyle = styleName;

                //Detail
                var rowIndex = 1;
                // Each detail fills columns A to J: ordinal, name, unit, ordered quantity, done
                // quantity, colour, then the SizeLot, SONo and PONo metadata, then the
                // description. stt is a column offset and stays 0.
                foreach (var item in details)
                {
                    // CreateRow replaces whatever the template held at this index, so the
                    // template's rows from 12 downward are overwritten.
                    sheet.CreateRow(currentRow);
                    sheet.GetRow(currentRow).CreateCell(stt);
                    sheet.GetRow(currentRow).CreateCell(stt + 1);
                    sheet.GetRow(currentRow).CreateCell(stt + 2);
                    ICell cell1 = sheet.GetRow(currentRow).CreateCell(stt + 3);
                    ICell cell2 = sheet.GetRow(currentRow).CreateCell(stt + 4);
                    sheet.GetRow(currentRow).CreateCell(stt + 5);
                    sheet.GetRow(currentRow).CreateCell(stt + 6);
                    sheet.GetRow(currentRow).CreateCell(stt + 7);
                    sheet.GetRow(currentRow).CreateCell(stt + 8);
                    sheet.GetRow(currentRow).CreateCell(stt + 9);
                    sheet.GetRow(currentRow).GetCell(stt).SetCellValue(rowIndex);
                    sheet.GetRow(currentRow).GetCell(stt + 1).SetCellValue(item.ObjectName);
                    sheet.GetRow(currentRow).GetCell(stt + 2).SetCellValue(item.Unit);
                    // Value throws when ProductQty or QtyDone is null. The catch below turns that
                    // into a null result for the whole export.
                    sheet.GetRow(currentRow).GetCell(stt + 3).SetCellValue(System.Convert.ToDouble(item.ProductQty.Value));
                    sheet.GetRow(currentRow).GetCell(stt + 4).SetCellValue(System.Convert.ToDouble(item.QtyDone.Value));
                    sheet.GetRow(currentRow).GetCell(stt + 5).SetCellValue(item.Color);
                    sheet.GetRow(currentRow).GetCell(stt + 6).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "SizeLot")?.FieldValues);
                    sheet.GetRow(currentRow).GetCell(stt + 7).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "SONo")?.FieldValues);
                    sheet.GetRow(currentRow).GetCell(stt + 8).SetCellValue(item.MetadataContentObjs.Find(s => s.FieldName == "PONo")?.FieldValues);
                    sheet.GetRow(currentRow).GetCell(stt + 9).SetCellValue(item.Description);
                    sheet.GetRow(currentRow).GetCell(stt).CellStyle = style1;
                    sheet.GetRow(currentRow).GetCell(stt + 1).CellStyle = styleRow;
                    sheet.GetRow(currentRow).GetCell(stt + 2).CellStyle = styleRow;
                    sheet.GetRow(currentRow).GetCell(stt + 3).CellStyle = styleRow;
                    sheet.GetRow(currentRow).GetCell(stt + 4).CellStyle = styleRow;
                    sheet.GetRow(currentRow).GetCell(stt + 5).CellStyle = styleRow;
                    sheet.GetRow(currentRow).GetCell(stt + 6).CellStyle = styleRow;
                    sheet.GetRow(currentRow).GetCell(stt + 7).CellStyle = styleRow;
                    sheet.GetRow(currentRow).GetCell(stt + 8).CellStyle = styleRow;
                    sheet.GetRow(currentRow).GetCell(stt + 9).CellStyle = styleRow;
                    currentRow = currentRow + 1;
                    rowIndex = rowIndex + 1;
                    // These record the addresses of this row's ordered and done quantity cells,
                    // for example D13 and E13 after the second detail row. The SUM formulas use
                    // them as their end cells.
                    addressRow1 = cell1.Address.ToString();
                    addressRow2 = cell2.Address.ToString();
                }
                // Height is set in twentieths of a point, so 500 gives a 25-point totals row.
                sheet.CreateRow(currentRow).Height = 500;
                // tong cong
                sheet.GetRow(currentRow).CreateCell(stt);
                sheet.GetRow(currentRow).GetCell(stt).SetCellValue("Tổng cộng");
                sheet.GetRow(currentRow).GetCell(stt).CellStyle = style2;
                // Merges the totals label across columns A and B.
                CellRangeAddress region = new CellRangeAddress(currentRow, currentRow, 0, 1);
                sheet.AddMergedRegion(region);
                sheet.GetRow(currentRow).CreateCell(stt + 3);
                sheet.GetRow(currentRow).GetCell(stt + 3).CellStyle = style2;
                sheet.GetRow(currentRow).CreateCell(stt + 4);
                sheet.GetRow(currentRow).GetCell(stt + 4).CellStyle = style2;
                // rowIndex starts at 1 and grows by one per detail, so 2 means there was exactly
                // one detail row. In that case its values are copied in directly instead of being
                // summed.
                if (rowIndex == 2)
                {
                    sheet.GetRow(currentRow).GetCell(stt + 3).SetCellValue(System.Convert.ToDouble(details.FirstOrDefault().ProductQty.Value));
                    sheet.GetRow(currentRow).GetCell(stt + 4).SetCellValue(System.Convert.ToDouble(details.FirstOrDefault().QtyDone.Value));
                }
                else
                {
                    // With two details in rows 12 and 13, this gives SUM(D12:D13) and
                    // SUM(E12:E13), placed in row 14.
                    string formulaSum = "SUM(D12:" + addressRow1 + ")";
                    sheet.GetRow(currentRow).GetCell(stt + 3).SetCellFormula(formulaSum);
                    string formulaSum1 = "SUM(E12:" + addressRow2 + ")";
                    sheet.GetRow(currentRow).GetCell(stt + 4).SetCellFormula(formulaSum1);
                }

                // Empty cells are still created across the totals row so that every column gets
                // its border style.
                sheet.GetRow(currentRow).CreateCell(stt + 1);
                sheet.GetRow(currentRow).CreateCell(stt + 2);
                sheet.GetRow(currentRow).CreateCell(stt + 5);
                sheet.GetRow(currentRow).CreateCell(stt + 6);
                sheet.GetRow(currentRow).CreateCell(stt + 7);
                sheet.GetRow(currentRow).CreateCell(stt + 8);
                sheet.GetRow(currentRow).CreateCell(stt + 9);
                sheet.GetRow(currentRow).GetCell(stt + 1).CellStyle = styleRow;
                sheet.GetRow(currentRow).GetCell(stt + 2).CellStyle = styleRow1;
                sheet.GetRow(currentRow).GetCell(stt + 3).CellStyle = styleRow2;
                sheet.GetRow(currentRow).GetCell(stt + 4).CellStyle = styleRow2;
                sheet.GetRow(currentRow).GetCell(stt + 5).CellStyle = styleRow;
                sheet.GetRow(currentRow).GetCell(stt + 6).CellStyle = styleRow;
                sheet.GetRow(currentRow).GetCell(stt + 7).CellStyle = styleRow;
                sheet.GetRow(currentRow).GetCell(stt + 8).CellStyle = styleRow;
                sheet.GetRow(currentRow).GetCell(stt + 9).CellStyle = styleRow;

                // The row after the totals holds the amount-in-words line, which is left as dots
                // and merged across A to J.
                sheet.CreateRow(currentRow + 1).Height = 500;

                sheet.GetRow(currentRow + 1).CreateCell(stt);
                sheet.GetRow(currentRow + 1).GetCell(stt).SetCellValue("Bằng chữ:………………………………………………………………………………………………………………");
                sheet.GetRow(currentRow + 1).GetCell(stt).CellStyle = style3;
                CellRangeAddress region3 = new CellRangeAddress(currentRow + 1, currentRow + 1, stt, stt + 9);


                //Người nhận hàng
                sheet.CreateRow(currentRow + 3);
                sheet.GetRow(currentRow + 3).CreateCell(stt);
                sheet.GetRow(currentRow + 3).GetCell(stt).SetCellValue("Người giao hàng");
                sheet.GetRow(currentRow + 3).GetCell(stt).CellStyle = style3;
                CellRangeAddress region4 = new CellRangeAddress(currentRow + 3, currentRow + 3, stt, stt + 1);

                sheet.GetRow(currentRow + 3).CreateCell(stt + 2);
                sheet.GetRow(currentRow + 3).GetCell(stt + 2).SetCellValue("Người nhận hàng");
                sheet.GetRow(currentRow + 3).GetCell(stt + 2).CellStyle = style3;
                CellRangeAddress region5 = new CellRangeAddress(currentRow + 3, currentRow + 3, stt + 2, stt + 4);

                sheet.GetRow(currentRow + 3).CreateCell(stt + 5);
                sheet.GetRow(currentRow + 3).GetCell(stt + 5).SetCellValue("Người lập phiếu");
                sheet.GetRow(currentRow + 3).GetCell(stt + 5).CellStyle = style3;
                CellRangeAddress region6 = new CellRangeAddress(currentRow + 3, currentRow + 3, stt + 5, stt + 7);

                sheet.GetRow(currentRow + 3).CreateCell(stt + 8);
                sheet.GetRow(currentRow + 3).GetCell(stt + 8).SetCellValue("Thủ kho");
                sheet.GetRow(currentRow + 3).GetCell(stt + 8).CellStyle = style3;
                CellRangeAddress region7 = new CellRangeAddress(currentRow + 3, currentRow + 3, stt + 8, stt + 9);

                // The row below the titles repeats the same four merges and holds the italic
                // signing hint for each block.
                sheet.CreateRow(currentRow + 4);
                sheet.GetRow(currentRow + 4).CreateCell(stt);
                sheet.GetRow(currentRow + 4).GetCell(stt).SetCellValue("(Ký, ghi rõ họ tên)");
                sheet.GetRow(currentRow + 4).GetCell(stt).CellStyle = style4;
                CellRangeAddress region9 = new CellRangeAddress(currentRow + 4, currentRow + 4, stt, stt + 1);

                sheet.GetRow(currentRow + 4).CreateCell(stt + 2);
                sheet.GetRow(currentRow + 4).GetCell(stt + 2).SetCellValue("(Ký, ghi rõ họ tên)");
                sheet.GetRow(currentRow + 4).GetCell(stt + 2).CellStyle = style4;
                CellRangeAddress region10 = new CellRangeAddress(currentRow + 4, currentRow + 4, stt + 2, stt + 4);

                sheet.GetRow(currentRow + 4).CreateCell(stt + 5);
                sheet.GetRow(currentRow + 4).GetCell(stt + 5).SetCellValue("(Ký, ghi rõ họ tên)");
                sheet.GetRow(currentRow + 4).GetCell(stt + 5).CellStyle = style4;
                CellRangeAddress region11 = new CellRangeAddress(currentRow + 4, currentRow + 4, stt + 5, stt + 7);

                sheet.GetRow(currentRow + 4).CreateCell(stt + 8);
                sheet.GetRow(currentRow + 4).GetCell(stt + 8).SetCellValue("(Ký, ghi rõ họ tên)");
                sheet.GetRow(currentRow + 4).GetCell(stt + 8).CellStyle = style4;
                CellRangeAddress region12 = new CellRangeAddress(currentRow + 4, currentRow + 4, stt + 8, stt + 9);

                // All merges are added only after every cell in their rows exists. Each merge
                // keeps the value and style of its top-left cell.
                sheet.AddMergedRegion(region3);
                sheet.AddMergedRegion(region4);
                sheet.AddMergedRegion(region5);
                sheet.AddMergedRegion(region6);
                sheet.AddMergedRegion(region7);
                sheet.AddMergedRegion(region9);
                sheet.AddMergedRegion(region10);
                sheet.AddMergedRegion(region11);
                sheet.AddMergedRegion(region12);


                // The workbook is written into the stream, then the temporary copy is closed and
                // deleted, so only the in-memory result remains.
                wb.Write(memoryStream, false);
                wb.Close();
                File.Delete(templateExcelNew);
                return memoryStream;

            }
            catch (Exception)
            {
                // Any failure while filling the sheet is swallowed. The temporary copy is still
                // removed, and callers must expect null instead of an exception.
                wb.Close();
                File.Delete(templateExcelNew);
                return null;
            }
        }
        /// <summary>
        /// Get StockModel
        /// </summary>
        /// <param name="applicationId">applicationId</param>
        /// <param name="id">Id</param>
        /// <returns></returns>
        public virtual async Task<StockModel> FindAsync(Guid applicationId, Guid id)
        {
            // Returns the repository's StockModel as is. The export above uses the same lookup.
            return await _pickingOrderRepository.FindAsync(applicationId, id);
        }
        /// <summary>
        /// GetLastPickingOrder
        /// </summary>
        /// <param name="applicationId">applicationId</param>
        /// <param name="origin">origin</param>
        /// <returns></returns>
        public virtual async Task<StockModel> GetLastPickingOrder(Guid applicationId, string origin)
        {
            // Looks up by origin through the repository alone; this service adds no logic of its
            // own.
            return await _pickingOrderRepository.GetLastPickingOrder(applicationId, origin);
        }
        /// <summary>
        /// Update PickingOrder
        /// </summary>
        /// <param name="applicationId">applicationId</param>
        /// <param name="model">EditPickingOrderModel</param>
        /// <returns>EditPickingOrderResponse</returns>
        public virtual async Task<EditPickingOrderResponse> EditPickingOrder(Guid applicationId, EditPickingOrderModel model, Guid actorId)
        {
            // Editing a picking order passes straight to the repository, without the stock-on-hand
            // and move-line preparation that transfers get.
            return await _pickingOrderRepository.EditPickingOrder(applicationId, model, actorId);
        }
        /// <summary>
        /// The transfer is marked Confirmed before preparation. Preparation then checks stock and
        /// picks source lines, and only then does the repository create the transfer.
        /// </summary>
        public virtual async Task<Models.CreateStockResponseModel> CreateStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            model.StateObj = StockStateEnum.Confirmed;
            await PreProcessStockTransfer(applicationId, model, actorId);
            var createStockTransfer = await _pickingOrderRepository.CreatePickingOrder(applicationId, model, actorId);
            return createStockTransfer;
        }
        /// <summary>
        /// Requires a non-null StockMoves list and both LocationSrcId and LocationDestId on the
        /// model. Any of the three exceptions below stops the whole transfer, but stock-on-hand
        /// rows already saved for earlier moves stay saved. The same model is changed in place and
        /// returned.
        /// </summary>
        public virtual async Task<StockPickingModel> PreProcessStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            foreach (var move in model.StockMoves)
            {
                var stockOnhandDest = await _stockOnHandRepository.FindAsync(applicationId, move.ObjectId, (Guid)model.LocationDestId);
                // Stock is checked against the on-hand quantity at the source. For example, 4 on
                // hand and ProductQty 5 throws "ProductNotEnoughInStock". A missing source row
                // throws on reading Quantity.
                var productQtyOnhandOrigin = (await _stockOnHandRepository.FindAsync(applicationId, move.ObjectId, (Guid)model.LocationSrcId)).Quantity;
                if (productQtyOnhandOrigin < move.ProductQty)
                {
                    throw new Exception("ProductNotEnoughInStock");
                }
                // The destination stock-on-hand row is created just as in CreatePickingOrder, so
                // the move has a record to land in.
                if (stockOnhandDest == null)
                {
                    var location = await _stockLocationRepository.FindAsync(applicationId, (Guid)move.LocationDestId);
                    var objectId = Guid.Empty;
                    if (!Guid.TryParse(move.ObjectId, out objectId))
                    {
                        objectId = Guid.Empty;
                    }
                    ProductProduct product = null;
                    if (objectId != Guid.Empty)
                    {
                        product = await _productProductService.FindAsync(applicationId, objectId);
                    }
                    var stockOnhand = new GALREVAN.MitaLio.Entities.StockOnHand
                    {
                        ObjectId = move.ObjectId,
                        ObjectName = move.ObjectName,
                        ObjectType = move.ObjectType,
                        UnitId = (Guid)move.UnitId,
                        UnitName = move.Unit,
                        ParentLocationId = location.ParentId,
                        ParentLocationName = location.ParentName,
                        ParentPath = location.CompletePath,
                        LocationId = (Guid)move.LocationDestId,
                        LocationName = move.LocationDestName,
                        ProductTmpId = product?.ProductTmplId ?? Guid.Empty,
                        MetadataContentObjs = model.MetadataContentObjs,
                    };
                    await _stockOnHandRepository.SaveAsync(applicationId, stockOnhand, actorId);



                }
                // Loads the lines whose destination was this transfer's source, which are the
                // candidates that can be moved out of it.
                var stockMovelineOlds = await _stockMoveLineRepository.GetListTreeInLocation(applicationId, new StockMoveLineQueryModel { LocationDestId = model.LocationSrcId, ObjectId = move.ObjectId });
                var movelines = new List<GALREVAN.MitaLio.Entities.StockMoveLine>();
                if (move.Movelines != null && move.Movelines.Count > 0)
                {
                    // Caller-chosen lines are matched by LotId against the lines at the source,
                    // and the source entries are kept. For example, three requested lots of which
                    // only two are found gives 2 against 3, and the transfer throws.
                    var Movelines = stockMovelineOlds.Join(move.Movelines, all => all.LotId, s => s.LotId, (all, s) => all).ToList();
                    if (Movelines.Count != move.Movelines.Count)
                    {
                        throw new Exception("Some product are in other location");
                    }
                    else
                    {
                        foreach (var item in Movelines)
                        {
                            // Each chosen line is copied with its locations redirected from source
                            // to destination and QtyDone reset to 0, so nothing counts as moved
                            // until the picking is processed.
                            var moveItem = AutoMapperUtils.AutoMap<LotDetailModel, GALREVAN.MitaLio.Entities.StockMoveLine>(item);
                            moveItem.LocationDestId = model.LocationDestId;
                            moveItem.LocationDestName = model.LocationDestName;
                            moveItem.LocationSrcId = model.LocationSrcId;
                            moveItem.LocationSrcName = model.LocationSrcName;
                            moveItem.QtyDone = 0;
                            movelines.Add(moveItem);
                        }
                        move.Movelines = movelines;
                    }
                }
                else
                {
                    // Without explicit lines and without auto-generate, one line is built from the
                    // first line at the source, carrying the move's full quantity.
                    if (!move.IsAutoGenerateLine)
                    {
                        var moveItem = AutoMapperUtils.AutoMap<LotDetailModel, GALREVAN.MitaLio.Entities.StockMoveLine>(stockMovelineOlds.FirstOrDefault());
                        moveItem.ProductQty = move.ProductQty;
                        moveItem.LocationDestId = model.LocationDestId;
                        moveItem.LocationDestName = model.LocationDestName;
                        moveItem.LocationSrcId = model.LocationSrcId;
                        moveItem.LocationSrcName = model.LocationSrcName;
                        moveItem.QtyDone = 0;
                        var lst = new List<GALREVAN.MitaLio.Entities.StockMoveLine>();
                        lst.Add(moveItem);
                        move.Movelines = lst;
                    }
                    else
                    {
                        // In auto-generate mode, one unmarked source line is taken per unit, in
                        // ObjectCode order. The cast to int truncates, so 3.7 asks for 3 lines. If
                        // there are fewer candidates than ProductQty, the transfer throws.
                        var movelineIdentifiers = stockMovelineOlds.Where(s => !s.IsMark).OrderBy(s => s.ObjectCode).Take((int)move.ProductQty).ToList();
                        if (movelineIdentifiers.Count < move.ProductQty)
                        {
                            throw new Exception("Not enough product quantity!");
                        }
                        foreach (var identifier in movelineIdentifiers)
                        {
                            var moveItem = AutoMapperUtils.AutoMap<LotDetailModel, GALREVAN.MitaLio.Entities.StockMoveLine>(identifier);
                            moveItem.LocationDestId = model.LocationDestId;
                            moveItem.LocationDestName = model.LocationDestName;
                            moveItem.LocationSrcId = model.LocationSrcId;
                            moveItem.LocationSrcName = model.LocationSrcName;
                            moveItem.QtyDone = 0;
                            // Only the lines picked in auto-generate mode are set to Confirmed
                            // here; the other branches keep whatever state the mapping gives them.
                            moveItem.StateObj = StockStateEnum.Confirmed;
                            movelines.Add(moveItem);
                        }
                        move.Movelines = movelines;
                    }
                }
            }
            return model;
        }
        /// <summary>
        /// Edits run the same preparation as creation, so stock is checked again and Movelines are
        /// rebuilt from the source before the repository update.
        /// </summary>
        public virtual async Task<EditPickingOrderResponse> EditStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            await PreProcessStockTransfer(applicationId, model, actorId);
            return await _pickingOrderRepository.EditStockTransfer(applicationId, model, actorId);
        }
        public virtual async Task<EditPickingOrderResponse> ConfirmPicking(Guid applicationId, Guid pickingId, StockStateEnum stateObj, Guid actorId)
        {
            // The repository takes the state before the picking id, the reverse of this method's
            // parameter order.
            return await _pickingOrderRepository.ConfirmPicking(applicationId, stateObj, pickingId, actorId);
        }
        /// <summary>
        /// Maps a voucher type to a sequence code, and the next value of that sequence becomes the
        /// picking name, for example "SALE" to "sale.order.delivery". The match is exact and
        /// case-sensitive, so "Tree_ADJUSTMENT" must be passed in that casing.
        /// </summary>
        public virtual async Task<string> GetNamePicking(string voucherType, Guid applicationId)
        {
            var name = "";
            switch (voucherType)
            {
                case "SALE":
                    name = "sale.order.delivery";
                    break;
                case "PURCHASE":
                    name = "purchase.order.receive";
                    break;
                case "PURCHASE_REVERSE":
                    name = "purchase.order.reverse";
                    break;
                case "SALE_REVERSE":
                    name = "sale.order.reverse";
                    break;
                case "TREE_IMPORT":
                    name = "tree.import";
                    break;
                case "STOCK_TRANSFER":
                    name = "stock.internal.transfer";
                    break;
                case "TREE_TRANSFER":
                    name = "tree.internal.transfer";
                    break;
                case "Tree_ADJUSTMENT":
                    name = "tree.adjustment";
                    break;
            };
            // Takes the generated value from the sequence result; the name is whatever the
            // sequence returns.
            var data = await _iSequenceService.GetNextSequenceByCode(applicationId, name, true);
            return data.Value;
        }

    }
}
