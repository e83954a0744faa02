/*
 * Integration tests for the warehouse stock-picking and picking-order services. Each test resolves
 * services through the inherited New<T>() helper and passes the inherited _app and _actor to every
 * call. It builds locations, moves and pickings with the small helpers below, then reads results
 * back through the same services, the move-line list, quants, on-hand rows or an exported
 * workbook. Stocked seeds a source location with one lot for the transfer tests. The delivery-note
 * tests parse the exported stream with NPOI and check fixed 0-based rows and columns, so any
 * layout change in the export moves those indexes.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Stock.PickingOrder;
using GALREVAN.SWarehouse.Business.Stock.StockLocation;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockOnHand;
using GALREVAN.SWarehouse.Business.Stock.StockPicking;
using GALREVAN.SWarehouse.Business.Stock.StockPicking.Models;
using GALREVAN.SWarehouse.Business.Stock.StockProductionLot;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;
using Xunit;

namespace GALREVAN.SWarehouse.Tests;

public class StockPickingsTests : WarehouseTest
{
    /// <summary>
    /// The product's id as a string, because move ObjectId fields are strings; quant and on-hand
    /// lookups pass the same string.
    /// </summary>
    private static readonly string Product = WarehouseFixture.ProductId.ToString();
    /// <summary>
    /// Static, so one unit id is shared by every test in this class; quant lookups must pass the
    /// same unit the moves were saved with.
    /// </summary>
    private static readonly Guid Unit = Guid.NewGuid();

    public StockPickingsTests(WarehouseFixture fixture) : base(fixture) { }

    /// <summary>
    /// Saves an active internal location whose name is "Kho " plus the code; callers use the
    /// returned entity's Id and Name on moves and pickings.
    /// </summary>
    private Task<StockLocation> NewLocation(string code) =>
        New<IStockLocationService>().SaveAsync(_app, new StockLocation { Code = code, Name = "Kho " + code, Type = "internal", IsActive = true }, _actor);

    /// <summary>
    /// Pairs consecutive strings as field name and value, e.g. Meta("SONo", "SO-10") gives one
    /// MetadataValue; an odd count leaves a one-element chunk, and x[1] then throws
    /// IndexOutOfRangeException.
    /// </summary>
    private static List<MetadataValue> Meta(params string[] pairs) =>
        pairs.Chunk(2).Select(x => new MetadataValue { FieldName = x[0], FieldValues = x[1] }).ToList();

    /// <summary>
    /// src may be null for receipts, which have no source, hence the null-conditional reads, but
    /// dest must be set. SONo is "SO-" plus the name, so name "Ao" gives "SO-Ao", which the export
    /// test reads back per line.
    /// </summary>
    private static StockMoveModel Move(StockLocation src, StockLocation dest, decimal qty, decimal? done = null, string name = "Ao so mi") => new()
    {
        ObjectId = Product, ObjectCode = "P-001", ObjectName = name, ObjectType = "product", UnitId = Unit, Unit = "Cai",
        LocationSrcId = src?.Id, LocationSrcName = src?.Name, LocationDestId = dest.Id, LocationDestName = dest.Name,
        ProductQty = qty, QtyDone = done, Color = "Xanh", MetadataContentObjs = Meta("SizeLot", "L", "SONo", "SO-" + name, "PONo", "PO-1")
    };

    /// <summary>
    /// Every picking starts in Draft; src is optional as on moves.
    /// </summary>
    private static StockPickingModel Picking(string voucherType, StockLocation src, StockLocation dest, string origin, params StockMoveModel[] moves) => new()
    {
        VoucherType = voucherType, Origin = origin, StateObj = StockStateEnum.Draft, StockMoves = moves.ToList(),
        LocationSrcId = src?.Id, LocationSrcName = src?.Name, LocationDestId = dest.Id, LocationDestName = dest.Name
    };

    /// <summary>
    /// Lists the move lines of one picking, which is where done quantities and lots show up after a
    /// state change.
    /// </summary>
    private async Task<List<StockMoveLine>> Lines(Guid pickingId) =>
        (await New<IStockMoveLineService>().ListAllAsync(_app, new StockMoveLineQueryModel { PickingId = pickingId })).ToList();

    // Source location holding one lot of the product (done lines and an on-hand row), and an empty destination.
    private async Task<(StockLocation Src, StockLocation Dest, StockProductionLot Lot)> Stocked(decimal qty)
    {
        // Done move lines need a saved lot and location, so these are created first.
        var src = await NewLocation("TRS");
        var dest = await NewLocation("TRD");
        var lot = await New<IStockProductionLotRepository>().SaveAsync(_app, new StockProductionLot { Name = "LO-1" }, _actor);
        // A done line of qty into src carrying the lot, plus the on-hand row saved below, give the
        // transfer code stock at the source both by lot and by quantity.
        await New<IStockMoveLineService>().PatchUpdateAsync(_app, new[] { new StockMoveLineRequestModel
        {
            Id = Guid.NewGuid(), ObjectId = Product, ObjectCode = "P-001", ObjectType = "product", LocationDestId = src.Id, LocationDestName = src.Name,
            LotId = lot.Id, UnitId = Unit, Unit = "Cai", ProductQty = qty, QtyDone = qty, StateObj = StockStateEnum.Done
        } }, _actor, false);
        await New<IStockOnHandRepository>().SaveAsync(_app, new StockOnHand { ObjectId = Product, LocationId = src.Id, UnitId = Unit, Quantity = qty }, _actor);
        return (src, dest, lot);
    }

    [Fact]
    public async Task Stock_pickings_are_saved_found_listed_patched_locked_posted_and_deleted()
    {
        var dest = await NewLocation("SPD");
        // Neither picking has a Name, so both get a generated one, and the two must differ.
        var a = await New<IStockPickingService>().SaveAsync(_app, new StockPickingRequestModel { VoucherType = "SALE", Origin = "SO-1", Description = "Giao khach A" }, _actor);
        var b = await New<IStockPickingService>().SaveAsync(_app, new StockPickingRequestModel { VoucherType = "SALE", Origin = "SO-2" }, _actor);
        Assert.NotEqual(a.Name, b.Name);
        // A receipt with no source and one move of 4 into dest, used below for lookup, posting and
        // deletion.
        var ordered = await New<IPickingOrderService>().CreatePickingOrder(_app, Picking("PURCHASE", null, dest, "PO-1", Move(null, dest, 4)), _actor);

        var service = New<IStockPickingService>();
        Assert.Equal(4, Assert.Single((await service.FindAsync(_app, ordered.StockPickingId)).StockMoves).ProductQty);
        // The string overload looks the picking up by origin, so "SO-1" finds a.
        Assert.Equal(a.Id, (await service.FindAsync(_app, "SO-1")).Id);
        Assert.Equal(b.Id, (await service.FindByNameAsync(_app, b.Name)).Id);
        // Only a and b are SALE. With page size 1, page 2 sorted ascending by name holds the
        // second of the two, so b's generated name must sort after a's.
        var page = await service.GetFilterAsync(_app, new StockPickingQueryModel { VoucherType = "SALE", PageSize = 1, CurrentPage = 2, Sort = "+Name" }, null);
        Assert.Equal((2, b.Id), (page.TotalRecords, Assert.Single(page.Content).Id));
        // The lowercase "po-1" must match exactly one picking, the receipt whose origin is "PO-1",
        // and its moves come back because GetStockMoves is set.
        var withMoves = await service.GetFilterAsync(_app, new StockPickingQueryModel { FullTextSearch = "po-1", GetStockMoves = true }, null);
        Assert.Single(Assert.Single(withMoves.Content).StockMoves);

        await New<IStockPickingService>().PatchUpdateAsync(_app, new StockPickingPatchRequestModel { Id = a.Id, Description = "Giao khach B" }, _actor);
        // Locking by origin must also move the picking to Posted, as the tuple below checks, and
        // keep the description patched just before.
        Assert.True(await New<IStockPickingService>().LockStockPicking(_app, "SO-1"));
        var locked = await New<IStockPickingService>().FindAsync(_app, a.Id, false);
        Assert.Equal(("Giao khach B", true, StockStateEnum.Posted), (locked.Description, locked.IsLocked, locked.StateObj));

        // Posting to Done must create a move line with QtyDone 4 from a move whose QtyDone was
        // null, and must put 4 on the quant at dest.
        await New<IStockPickingService>().UpdateState(_app, new[] { ordered.StockPickingId }, StockStateEnum.Done, true, _actor);
        var done = await New<IStockPickingService>().FindAsync(_app, ordered.StockPickingId);
        Assert.Equal((StockStateEnum.Done, StockStateEnum.Done), (done.StateObj, Assert.Single(done.StockMoves).StateObj));
        Assert.Equal(4, Assert.Single(await Lines(ordered.StockPickingId)).QtyDone);
        Assert.Equal(4, (await New<IStockQuantService>().FindAsync(_app, Product, dest.Id, null, null, Unit)).Quantity);
        Assert.Single((await New<IStockPickingService>().GetFilterAsync(_app, new StockPickingQueryModel { StateObj = StockStateEnum.Done }, null)).Content);

        // DeleteAsync returns the deleted picking; DeleteManyAsync returns each deleted picking
        // with its moves and also removes its move lines.
        Assert.Equal(b.Id, (await New<IStockPickingService>().DeleteAsync(_app, b.Id)).Id);
        var deleted = Assert.Single(await New<IStockPickingService>().DeleteManyAsync(_app, new DeleteStockPickingRequestModel { DeleteIds = new[] { ordered.StockPickingId } }));
        Assert.Single(deleted.StockMoves);
        Assert.Empty(await Lines(ordered.StockPickingId));
        // After both deletions only a is left of the three pickings.
        Assert.Equal(a.Id, Assert.Single((await New<IStockPickingService>().GetFilterAsync(_app, new StockPickingQueryModel(), null)).Content).Id);
    }

    [Fact]
    public async Task A_picking_name_is_unique_and_an_approved_picking_is_not_deleted()
    {
        var a = await New<IStockPickingService>().SaveAsync(_app, new StockPickingRequestModel { Name = "PX-01", Origin = "SO-7" }, _actor);
        // "px-01" clashes with "PX-01", so the name check ignores case.
        var error = await Assert.ThrowsAsync<ArgumentException>(() => New<IStockPickingService>().SaveAsync(_app, new StockPickingRequestModel { Name = "px-01" }, _actor));
        Assert.Equal(IStockPickingRepository.Message_StockPickingNameExist, error.Message);
        Guid? src = Guid.NewGuid();
        // Re-saving a's own Id with its own name updates rather than clashing. src is a random id
        // that is not a saved location, and it is stored as given, as the end of the test checks.
        await New<IStockPickingService>().SaveAsync(_app, new StockPickingRequestModel { Id = a.Id, Name = "PX-01", Origin = "SO-7", Description = "Sua", LocationSrcId = src, DateDone = new DateTime(2026, 5, 2) }, _actor);
        await New<IStockPickingService>().SaveAsync(_app, new StockPickingRequestModel { VoucherType = "PURCHASE" }, _actor);
        var sale = await New<IStockPickingService>().SaveAsync(_app, new StockPickingRequestModel { VoucherType = "SALE" }, _actor);
        // Re-saving a SALE picking with its current name still returns a name in the
        // sale.order.delivery pattern with five digits.
        Assert.Matches(@"^sale\.order\.delivery\d{5}$", (await New<IStockPickingService>().SaveAsync(_app, new StockPickingRequestModel { Id = sale.Id, Name = sale.Name, VoucherType = "SALE" }, _actor)).Name);

        await New<IStockPickingService>().UpdateState(_app, new[] { a.Id }, StockStateEnum.Approved, _actor);
        // Once Approved, deleting by id and deleting by origin both fail with Message_CantDelete,
        // and the picking is still found unchanged afterwards.
        var byId = await Assert.ThrowsAsync<Exception>(() => New<IStockPickingService>().DeleteManyAsync(_app, new DeleteStockPickingRequestModel { DeleteIds = new[] { a.Id } }));
        var byOrigin = await Assert.ThrowsAsync<Exception>(() => New<IStockPickingService>().DeleteManyAsync(_app, new DeleteStockPickingRequestModel { Origin = "SO-7" }));
        Assert.Equal((IStockPickingRepository.Message_CantDelete, IStockPickingRepository.Message_CantDelete), (byId.Message, byOrigin.Message));
        var found = await New<IStockPickingService>().FindAsync(_app, a.Id);
        Assert.Equal(("Sua", src, new DateTime(2026, 5, 2)), (found.Description, found.LocationSrcId, found.DateDone));
    }

    [Fact]
    public async Task Picking_orders_are_created_found_edited_and_confirmed_partially_then_done()
    {
        var dest = await NewLocation("POD");
        // IsAutoGenerateLine splits this move of 2 into two lines of 1, while the plain move of 5
        // keeps one line, giving 1, 1, 5 when sorted.
        var boxes = Move(null, dest, 2, null, "Thung");
        boxes.IsAutoGenerateLine = true;
        var created = await New<IPickingOrderService>().CreatePickingOrder(_app, Picking("PURCHASE", null, dest, "PO-100", Move(null, dest, 5), boxes), _actor);
        var last = await New<IPickingOrderService>().GetLastPickingOrder(_app, "PO-100");
        Assert.Equal((created.StockPickingId, created.StockPickingName), (last.Id.Value, last.Name));
        Assert.Equal(new decimal?[] { 1, 1, 5 }, (await Lines(last.Id.Value)).Select(x => x.ProductQty).Order());
        // Creating the order also adds an on-hand row at dest carrying the fixture's product
        // template id.
        Assert.Equal(WarehouseFixture.ProductTmplId, (await New<IStockOnHandRepository>().FindAsync(_app, Product, dest.Id)).ProductTmpId);

        var details = (await New<IPickingOrderService>().FindAsync(_app, last.Id.Value)).StockPickingDetails;
        details.ForEach(x => x.QtyDone = x.ProductQty == 5 ? 2 : x.ProductQty);
        await New<IPickingOrderService>().EditPickingOrder(_app, new EditPickingOrderModel { Id = last.Id.Value, Description = "Nhan mot phan", StockPickingDetails = details }, _actor);
        // A partial confirm reports not complete and creates a back order for the rest: 5 − 2 = 3,
        // in Draft with nothing done.
        Assert.False((await New<IPickingOrderService>().ConfirmPicking(_app, last.Id.Value, StockStateEnum.PartiallyDone, _actor)).isComplete);

        var pickings = (await New<IStockPickingService>().GetFilterAsync(_app, new StockPickingQueryModel { GetStockMoves = true }, null)).Content;
        var first = pickings.Single(x => x.Id == last.Id);
        Assert.Equal((StockStateEnum.PartiallyDone, "Nhan mot phan"), (first.StateObj, first.Description));
        var backOrder = pickings.Single(x => x.Id != last.Id);
        var left = Assert.Single(backOrder.StockMoves);
        Assert.Equal((StockStateEnum.Draft, 3m, 0m), (backOrder.StateObj, left.ProductQty, left.QtyDone ?? 0));
        // The back order becomes the last picking order for origin PO-100.
        Assert.Equal(backOrder.Id, (await New<IPickingOrderService>().GetLastPickingOrder(_app, "PO-100")).Id);

        var detail = Assert.Single((await New<IPickingOrderService>().FindAsync(_app, backOrder.Id)).StockPickingDetails);
        detail.QtyDone = 3;
        await New<IPickingOrderService>().EditPickingOrder(_app, new EditPickingOrderModel { Id = backOrder.Id, StockPickingDetails = new() { detail } }, _actor);
        // Completing the back order's 3 returns isComplete and leaves one done line of 3.
        Assert.True((await New<IPickingOrderService>().ConfirmPicking(_app, backOrder.Id, StockStateEnum.Done, _actor)).isComplete);
        Assert.Equal(StockStateEnum.Done, (await New<IPickingOrderService>().FindAsync(_app, backOrder.Id)).StateObj);
        var line = Assert.Single(await Lines(backOrder.Id));
        Assert.Equal((StockStateEnum.Done, 3m), (line.StateObj, line.QtyDone));
    }

    [Fact]
    public async Task Internal_transfers_are_created_from_the_source_lots_and_edited()
    {
        var (src, dest, lot) = await Stocked(10);
        var move = Move(src, dest, 10);
        // The move names the lot to take explicitly.
        move.Movelines = new() { new StockMoveLine { LotId = lot.Id } };
        var transfer = Picking("STOCK_TRANSFER", src, dest, "TR-1", move);
        // A hand-set name is not kept: the result still matches the stock.internal.transfer
        // pattern.
        transfer.Name = "TR tay";
        var created = await New<IPickingOrderService>().CreateStockTransfer(_app, transfer, _actor);
        Assert.Matches(@"^stock\.internal\.transfer\d{5}$", created.StockPickingName);

        // A created transfer is Approved at once. Its one line runs from src to dest for the lot
        // with 10 planned and 0 done, and dest gets an on-hand row.
        Assert.Equal(StockStateEnum.Approved, (await New<IPickingOrderService>().FindAsync(_app, created.StockPickingId)).StateObj);
        var line = Assert.Single(await Lines(created.StockPickingId));
        Assert.Equal((lot.Id, src.Id, dest.Id, 10m, 0m), (line.LotId.Value, line.LocationSrcId.Value, line.LocationDestId.Value, line.ProductQty.Value, line.QtyDone.Value));
        Assert.NotNull(await New<IStockOnHandRepository>().FindAsync(_app, Product, dest.Id));

        // No lot given: the first lot at the source, for the move's quantity.
        var edit = Picking("STOCK_TRANSFER", src, dest, "TR-1", Move(src, dest, 3));
        edit.Id = created.StockPickingId;
        edit.Description = "Chuyen 3";
        edit.EffectiveDate = new DateTime(2026, 6, 1);
        // EditStockTransfer is called on the concrete class, so the registered
        // IPickingOrderService must be PickingOrderService or the cast throws.
        await ((PickingOrderService)New<IPickingOrderService>()).EditStockTransfer(_app, edit, _actor);
        // The edit replaces the line: still one line, now 3 of the same lot.
        line = Assert.Single(await Lines(created.StockPickingId));
        Assert.Equal((lot.Id, 3m), (line.LotId.Value, line.ProductQty.Value));
        var edited = await New<IPickingOrderService>().FindAsync(_app, created.StockPickingId);
        Assert.Equal(("Chuyen 3", new DateTime(2026, 6, 1)), (edited.Description, edited.EffectiveDate));
    }

    [Fact]
    public async Task A_transfer_needs_enough_quantity_at_the_source()
    {
        var (src, dest, _) = await Stocked(5);
        // 6 is more than the 5 seeded at src, and the reverse transfer starts at dest, which holds
        // nothing; both fail with the same message.
        var error = await Assert.ThrowsAsync<Exception>(() => New<IPickingOrderService>().CreateStockTransfer(_app, Picking("STOCK_TRANSFER", src, dest, "TR-2", Move(src, dest, 6)), _actor));
        var none = await Assert.ThrowsAsync<Exception>(() => New<IPickingOrderService>().CreateStockTransfer(_app, Picking("STOCK_TRANSFER", dest, src, "TR-3", Move(dest, src, 2)), _actor));
        Assert.Equal(("ProductNotEnoughInStock", "ProductNotEnoughInStock"), (error.Message, none.Message));
        // Neither failed transfer leaves a picking behind.
        Assert.Empty((await New<IStockPickingService>().GetFilterAsync(_app, new StockPickingQueryModel(), null)).Content);
    }

    [Fact]
    public async Task A_delivery_note_holds_the_lines_and_totals()
    {
        var src = await NewLocation("DNS");
        var customer = await NewLocation("DNC");
        // Done quantities are 3, 4 and 0; the total row directly follows the Ao and Quan rows, so
        // the zero-done move has no row before it.
        var model = Picking("SALE", src, customer, "SO-9", Move(src, customer, 3, 3, "Ao"), Move(src, customer, 5, 4, "Quan"), Move(src, customer, 2, 0, "Mu"));
        model.CompanyName = "Cong ty An Binh";
        model.DateDone = new DateTime(2026, 3, 15);
        model.MetadataContentObjs = Meta("ContactName", "Nguyen Van A", "Address", "12 Le Loi");
        var created = await New<IPickingOrderService>().CreatePickingOrder(_app, model, _actor);

        // Row 4 is the date built from DateDone, and row 5 the recipient from the picking's
        // ContactName metadata.
        using var stream = await New<IPickingOrderService>().ExportFileGoodDelivery(_app, created.StockPickingId);
        var workbook = new XSSFWorkbook(new MemoryStream(stream.ToArray()));
        var sheet = workbook.GetSheetAt(0);
        Assert.Equal("Ngày 15 tháng 3 năm 2026", sheet.GetRow(4).GetCell(0).StringCellValue);
        Assert.Equal("Họ tên người nhận hàng: Nguyen Van A", sheet.GetRow(5).GetCell(0).StringCellValue);
        // Columns B, D, E and H hold name, planned, done and the move's SONo; rows are sorted by
        // name because their order is not checked.
        var lines = new[] { 11, 12 }.Select(r => sheet.GetRow(r)).Select(r => (r.GetCell(1).StringCellValue, r.GetCell(3).NumericCellValue, r.GetCell(4).NumericCellValue, r.GetCell(7).StringCellValue));
        Assert.Equal(new[] { ("Ao", 3.0, 3.0, "SO-Ao"), ("Quan", 5.0, 4.0, "SO-Quan") }, lines.OrderBy(x => x.Item1));

        // Row 13 is spreadsheet row 14, so SUM(D12:D13) covers 0-based rows 11 and 12: planned 3 +
        // 5 = 8 and done 3 + 4 = 7.
        var total = sheet.GetRow(13);
        Assert.Equal(("Tổng cộng", "SUM(D12:D13)"), (total.GetCell(0).StringCellValue, total.GetCell(3).CellFormula));
        var evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
        Assert.Equal((8.0, 7.0), (evaluator.Evaluate(total.GetCell(3)).NumberValue, evaluator.Evaluate(total.GetCell(4)).NumberValue));
    }

    [Fact]
    public async Task Picking_orders_take_consecutive_numbers_are_found_by_object_and_a_missing_one_is_not_found()
    {
        var src = await NewLocation("PNS");
        var dest = await NewLocation("PND");
        // Two orders created in sequence: the last five characters of their names parse as numbers
        // one apart.
        var first = await New<IPickingOrderService>().CreatePickingOrder(_app, Picking("SALE", src, dest, "SO-20", Move(src, dest, 1)), _actor);
        var other = Move(src, dest, 2);
        // A distinct object id lets the repository lookup by destination, source and object find
        // only the second order.
        other.ObjectId = Guid.NewGuid().ToString();
        var second = await New<IPickingOrderService>().CreatePickingOrder(_app, Picking("SALE", src, dest, "SO-21", other), _actor);
        Assert.Equal(int.Parse(first.StockPickingName[^5..]) + 1, int.Parse(second.StockPickingName[^5..]));

        // The three-argument FindAsync is called on the concrete repository, so the registration
        // must be PickingOrderRepository.
        var repository = (PickingOrderRepository)New<IPickingOrderRepository>();
        Assert.Equal(second.StockPickingId, (await repository.FindAsync(_app, dest.Id, src.Id, Guid.Parse(other.ObjectId))).Id);
        // An edit that carries only a description must still save it.
        await New<IPickingOrderService>().EditPickingOrder(_app, new EditPickingOrderModel { Id = second.StockPickingId, Description = "Huy" }, _actor);
        Assert.Equal("Huy", (await New<IPickingOrderService>().FindAsync(_app, second.StockPickingId)).Description);

        // An unknown origin, an unknown picking id and an unknown object each throw Exception with
        // the message "PickingNotFound".
        var missing = new Func<Task>[]
        {
            () => New<IPickingOrderService>().GetLastPickingOrder(_app, "SO-404"),
            () => New<IPickingOrderService>().FindAsync(_app, Guid.NewGuid()),
            () => repository.FindAsync(_app, dest.Id, src.Id, Guid.NewGuid())
        };
        foreach (var call in missing)
        {
            Assert.Equal("PickingNotFound", (await Assert.ThrowsAsync<Exception>(call)).Message);
        }
    }

    [Fact]
    public async Task A_failed_state_change_leaves_the_pickings_as_they_were()
    {
        var dest = await NewLocation("SFD");
        // The first receipt is created already Approved with 4 of 4 done.
        var approved = Picking("PURCHASE", null, dest, "PO-30", Move(null, dest, 4, 4));
        approved.StateObj = StockStateEnum.Approved;
        var first = await New<IPickingOrderService>().CreatePickingOrder(_app, approved, _actor);
        // The second has a null planned quantity, so posting it cannot succeed.
        var unquantified = Move(null, dest, 0);
        unquantified.ProductQty = null;
        var second = await New<IPickingOrderService>().CreatePickingOrder(_app, Picking("PURCHASE", null, dest, "PO-31", unquantified), _actor);

        // Posting both together throws ArgumentException. The first picking stays Approved and no
        // quant appears at dest, so the valid picking is not posted alone.
        await Assert.ThrowsAsync<ArgumentException>(() => New<IStockPickingService>().UpdateState(_app, new[] { first.StockPickingId, second.StockPickingId }, StockStateEnum.Done, true, _actor));
        Assert.Equal(StockStateEnum.Approved, (await New<IStockPickingService>().FindAsync(_app, first.StockPickingId)).StateObj);
        Assert.Null(await New<IStockQuantService>().FindAsync(_app, Product, dest.Id, null, null, Unit));
    }

    [Fact]
    public async Task Delivery_notes_are_exported_side_by_side_and_without_optional_metadata()
    {
        var src = await NewLocation("DMS");
        var customer = await NewLocation("DMC");
        var move = Move(src, customer, 2, 2);
        // The move carries only SONo and the picking only ContactName, with no Address entry.
        move.MetadataContentObjs = Meta("SONo", "SO-10");
        var model = Picking("SALE", src, customer, "SO-10", move);
        model.MetadataContentObjs = Meta("ContactName", "Tran Thi B");
        var created = await New<IPickingOrderService>().CreatePickingOrder(_app, model, _actor);

        // Eight separately resolved services export the same picking at once on the thread pool,
        // and every workbook must hold the same cells.
        var services = Enumerable.Range(0, 8).Select(_ => New<IPickingOrderService>()).ToList();
        var streams = await Task.WhenAll(services.Select(x => Task.Run(() => x.ExportFileGoodDelivery(_app, created.StockPickingId))));
        foreach (var stream in streams)
        {
            var sheet = new XSSFWorkbook(new MemoryStream(stream.ToArray())).GetSheetAt(0);
            // With no Address metadata the label in row 7 stands alone with its trailing spaces,
            // and row 11 column H still shows the move's SONo.
            Assert.Equal(("Địa chỉ giao:  ", "SO-10"), (sheet.GetRow(7).GetCell(0).StringCellValue, sheet.GetRow(11).GetCell(7).StringCellValue));
        }
    }
}
