/*
 * Exercises the stock inventory services end to end: V1 saves inventories with lines, V2 also
 * saves one stock move per object, and completing either posts quantities that OnHand reads back
 * from the stock quant at _shelf. Each test builds requests through the Line, Request and
 * RequestV2 helpers, which share this instance's _shelf, _book and _pen ids. It then checks the
 * results through finds, paged filters, deletes, and Excel and Word exports read back with NPOI.
 * Rows and Table turn an exported stream into lists of cell texts, so assertions compare whole
 * rows.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.Business.Export;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using Microsoft.Extensions.DependencyInjection;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using Xunit;

namespace GALREVAN.SWarehouse.Tests;

public class StockInventoriesTests : WarehouseTest
{
    /// <summary>
    /// Fresh ids for each test class instance, so this test's location and two objects differ from
    /// those of any other test. _book and _pen are Guid texts because RequestV2 parses object ids
    /// with Guid.Parse, and completion throws FormatException on a non-Guid id.
    /// </summary>
    private readonly Guid _shelf = Guid.NewGuid();
    private readonly string _book = Guid.NewGuid().ToString();
    private readonly string _pen = Guid.NewGuid().ToString();

    public StockInventoriesTests(WarehouseFixture fixture) : base(fixture) { }

    /// <summary>
    /// ProductUnitQuantity is always one below ProductQuantity, so a line of 5 appears in exports
    /// as the pair 4, 5. A null color leaves MetadataContentObjs null; otherwise the line carries
    /// one Color metadata value for the metadata filter tests.
    /// </summary>
    private StockInventoryLine Line(string objectId, string name, decimal qty, string color = null) => new()
    {
        ObjectId = objectId, ObjectCode = "C-" + name, ObjectName = name, Unit = "Cuon",
        ProductQuantity = qty, ProductUnitQuantity = qty - 1,
        MetadataContentObjs = color == null ? null : new List<MetadataValue> { new() { FieldName = "Color", FieldValues = color } }
    };

    /// <summary>
    /// Every request targets _shelf with the same voucher date, location name and accounting-object
    /// name, which the export tests expect back as cell text. The type defaults to Inventory, and a
    /// name must be unique within its type.
    /// </summary>
    private StockInventoryRequestModel Request(string name, string type = "Inventory", params StockInventoryLine[] lines) => new()
    {
        Name = name, VoucherType = type, VoucherDate = new DateTime(2024, 5, 31),
        LocationDestId = _shelf, LocationDestName = "Ke A", AccoungtingObjectName = "Nguyen Van A",
        StockInventoryLines = lines.ToList()
    };

    /// <summary>
    /// Saves as the Inventory type on behalf of _actor, which is the creator the first test checks.
    /// </summary>
    private Task<StockInventoryResponseModel> SaveV1(string name, params StockInventoryLine[] lines) =>
        V1.SaveAsync(_app, Request(name, "Inventory", lines), _actor);

    /// <summary>
    /// Builds, for each object id, one inventory line of quantity 4 and a matching stock move with
    /// one move line, all at _shelf. Each id must parse as a Guid for ObjectId and be at least four
    /// characters long for the o[..4] slice in the line name.
    /// </summary>
    private StockInventoryRequestModelV2 RequestV2(string name, params string[] objectIds) => new()
    {
        Name = name, VoucherType = "InventoryV2", VoucherDate = new DateTime(2024, 6, 1), LocationDestId = _shelf, LocationDestName = "Ke A",
        StockInventoryLines = objectIds.Select(o => Line(o, "Obj " + o[..4], 4)).ToList(),
        StockMoves = objectIds.Select(o => new StockMoveRequestModel
        {
            Name = o, ObjectId = Guid.Parse(o), ObjectCode = o, ObjectName = o, LocationDestId = _shelf, ProductQty = 4,
            Movelines = new() { new() { ObjectId = o, ObjectCode = o, ObjectName = o, LocationDestId = _shelf, ProductQty = 4 } }
        }).ToList()
    };

    /// <summary>
    /// Each property calls New&lt;T&gt;() again on every read instead of holding one instance, so
    /// the parallel exports each go through their own New call.
    /// </summary>
    private IStockExportService Export => New<IStockExportService>();
    private IStockInventoryLineRepository Lines => New<IStockInventoryLineRepository>();
    private IStockInventoryService V1 => New<IStockInventoryService>();
    private IStockInventoryServiceV2 V2 => New<IStockInventoryServiceV2>();

    /// <summary>
    /// Null when no quant exists for the object at _shelf, which tests use to show that nothing was
    /// posted. The three nulls pass no further key, lot or unit.
    /// </summary>
    private async Task<decimal?> OnHand(string objectId) =>
        (await New<IStockQuantService>().FindAsync(_app, objectId, _shelf, null, null, null))?.Quantity;

    [Fact]
    public async Task Inventories_v1_are_saved_found_listed_completed_and_deleted()
    {
        // The update keeps the id but sends new lines as a different user. The later
        // CreatedByUserId check shows the creator is kept, and the missing Sach Ly line shows the
        // old lines were replaced.
        var saved = await SaveV1("KK-01", Line(_book, "Sach Ly", 1));
        var update = Request("KK-01", "Inventory", Line(_book, "Sach Toan", 5), Line(_pen, "But bi", 3));
        update.Id = saved.Id;
        await V1.SaveAsync(_app, update, Guid.NewGuid());
        var second = await SaveV1("KK-02", Line(_pen, "But bi", 1));
        var third = await SaveV1("KK-03", Line(_pen, "But bi", 1));
        var service = V1;

        var found = await service.FindAsync(_app, saved.Id);
        Assert.Equal(("KK-01", StockStateEnum.Created, _actor), (found.Name, found.StateObj, found.CreatedByUserId));
        Assert.Equal(new[] { "But bi", "Sach Toan" }, found.StockInventoryLines.Select(x => x.ObjectName).OrderBy(x => x));
        // Saved lines take the inventory's name as Reference and its destination location.
        Assert.All(found.StockInventoryLines, x => Assert.Equal(("KK-01", _shelf), (x.Reference, x.LocationDestId)));

        // The search ignores case ("kk-0" matches all three names). Sorted ascending by name at
        // two per page, page 2 holds only KK-03, while TotalRecords still counts 3.
        var page = await service.GetFilterAsync(_app, new StockInventoryQueryModel { FullTextSearch = "kk-0", Sort = "+Name", PageSize = 2, CurrentPage = 2 });
        Assert.Equal(3, page.TotalRecords);
        Assert.Equal("KK-03", Assert.Single(page.Content).Name);

        // Completing with Done posts each line: one move with one move line per line under the
        // inventory's name, and on-hand quantities equal to the line quantities (5 books, 3 pens).
        Assert.Single(await service.UpdateState(_app, new[] { saved.Id }, StockStateEnum.Done, true, _actor));
        Assert.Equal(StockStateEnum.Done, (await New<IStockInventoryRepository>().FindAsync(_app, saved.Id)).StateObj);
        Assert.All((await V1.FindAsync(_app, saved.Id)).StockInventoryLines, x => Assert.Equal((true, x.ProductQuantity), (x.IsDone, x.QuantityDone)));
        var moves = await New<IStockMoveService>().ListAllAsync(_app, new StockMoveQueryModel { Reference = "KK-01", IsGetAllDetails = true });
        Assert.Equal(2, moves.Count());
        Assert.All(moves, m => Assert.Single(m.Movelines));
        Assert.Equal(5, await OnHand(_book));
        Assert.Equal(3, await OnHand(_pen));

        // Both delete calls return what they removed. Afterwards only KK-01 is left, and the
        // deleted inventories' lines are gone too.
        Assert.Equal("KK-02", (await service.DeleteAsync(_app, second.Id)).Name);
        Assert.Equal(third.Id, Assert.Single(await service.DeleteManyAsync(_app, new DeleteStockInventoryRequestModel { DeleteIds = new[] { third.Id } })).Id);
        Assert.Equal(1, (await service.GetFilterAsync(_app, new StockInventoryQueryModel())).TotalRecords);
        Assert.Empty((await New<IStockInventoryLineService>().GetFilterAsync(_app, new StockInventoryLineQueryModel { ReferenceId = new[] { second.Id, third.Id } })).Content);
    }

    [Fact]
    public async Task Inventories_v2_are_saved_with_moves_found_listed_completed_and_deleted()
    {
        // 21 objects (the two named ones plus 19 new ones) give 21 stock moves on the first save.
        var many = new[] { _book, _pen }.Concat(Enumerable.Range(0, 19).Select(_ => Guid.NewGuid().ToString())).ToArray();
        var saved = await V2.SaveAsync(_app, RequestV2("KK2-01", many), _actor);
        Assert.Equal(21, saved.StockMoves.Count);
        // Resaving the same id with only the book replaces both lines and moves, so the 20 other
        // moves are dropped.
        var again = RequestV2("KK2-01", _book);
        again.Id = saved.Id;
        await V2.SaveAsync(_app, again, _actor);
        var other = await V2.SaveAsync(_app, RequestV2("KK2-02", _pen), _actor);

        var found = await V2.FindAsync(_app, saved.Id);
        Assert.Equal(_book, Assert.Single(found.StockInventoryLines).ObjectId);
        var move = Assert.Single(found.StockMoves);
        Assert.Equal(("KK2-01", "InventoryV2", _book), (move.Reference, move.ReferenceType, Assert.Single(move.Movelines).ObjectId));

        // GetStockInventoryLines makes the filter fill each inventory's lines; each inventory has
        // one.
        var page = await V2.GetFilterAsync(_app, new StockInventoryQueryModel { GetStockInventoryLines = true, Sort = "+Name" }, new RequestUser());
        Assert.Equal(new[] { "KK2-01", "KK2-02" }, page.Content.Select(x => x.Name));
        Assert.All(page.Content, x => Assert.Single(x.StockInventoryLines));

        // Completing with false still marks the move Done and posts the 4 books that RequestV2
        // puts on each line. KK2-02 is not completed, so no pen quant exists.
        await V2.UpdateState(_app, new[] { saved.Id }, StockStateEnum.Done, false, _actor);
        found = await V2.FindAsync(_app, saved.Id);
        Assert.Equal((StockStateEnum.Done, StockStateEnum.Done), (found.StateObj, Assert.Single(found.StockMoves).StateObj));
        Assert.Equal(4, await OnHand(_book));
        Assert.Null(await OnHand(_pen));

        // Three delete paths are checked: by id list, singly by id, and by Origin. Each is
        // followed by Gone to confirm the lines and moves went with the inventory.
        Assert.Equal("KK2-02", Assert.Single(await V2.DeleteManyAsync(_app, new DeleteStockInventoryRequestModel { DeleteIds = new[] { other.Id } })).Name);
        await Gone(other);
        var single = await V2.SaveAsync(_app, RequestV2("KK2-03", _pen), _actor);
        Assert.Equal(single.Id, (await V2.DeleteAsync(_app, single.Id)).Id);
        await Gone(single);
        var byOrigin = RequestV2("KK2-04", _pen);
        byOrigin.Origin = "PO-7";
        var fourth = await V2.SaveAsync(_app, byOrigin, _actor);
        Assert.Equal(fourth.Id, Assert.Single(await V2.DeleteManyAsync(_app, new DeleteStockInventoryRequestModel { Origin = "PO-7" })).Id);
        await Gone(fourth);
    }

    /// <summary>
    /// Checks that the inventory, its lines and every stock move whose Reference is its name have
    /// all been removed.
    /// </summary>
    private async Task Gone(StockInventory inventory)
    {
        Assert.Null(await New<IStockInventoryRepository>().FindAsync(_app, inventory.Id));
        Assert.Empty(await Lines.ListByInventoryIdAsync(_app, inventory.Id));
        Assert.Empty(await New<IStockMoveService>().ListAllAsync(_app, new StockMoveQueryModel { Reference = inventory.Name }));
    }

    [Fact]
    public async Task Inventory_lines_are_listed_filtered_patched_and_deleted()
    {
        // KK-L has three lines and KK-M has one. Three of the four are Red, so the metadata filter
        // can be told apart with and without an inventory filter.
        var inventory = await SaveV1("KK-L", Line(_book, "Sach Toan", 5, "Red"), Line(_pen, "But bi", 3, "Blue"), Line(Guid.NewGuid().ToString(), "Sach Van", 2, "Red"));
        var other = await SaveV1("KK-M", Line(_book, "Sach Ly", 1, "Red"));
        var service = New<IStockInventoryLineService>();

        Assert.Equal(3, (await Lines.ListAllAsync(_app, new StockInventoryLineQueryModel { ReferenceId = new[] { inventory.Id } })).Count);
        // Full-text "sach" matches Sach Toan, Sach Van and Sach Ly across both inventories. That
        // gives 3 records in two pages of 2, and the first page sorted by name holds Sach Ly and
        // Sach Toan.
        var page = await service.GetFilterAsync(_app, new StockInventoryLineQueryModel { FullTextSearch = "sach", Sort = "+ObjectName", PageSize = 2, CurrentPage = 1 });
        Assert.Equal((3, 2), (page.TotalRecords, page.TotalPages));
        Assert.Equal(new[] { "Sach Ly", "Sach Toan" }, page.Content.Select(x => x.ObjectName));

        // The field name "color" and value "red" are lower case while the lines store Color and
        // Red, so the match ignores case in both.
        var red = new MetadataFilterQuery { LinkCombineOperators = "AND", Filters = new() { new() { FieldName = "color", Compare = new() { new() { FieldOperator = "EQ", DataType = "TEXT", FieldValues = "red" } } } } };
        var byMetadata = await service.GetFilterAsync(_app, new StockInventoryLineQueryModel { MetaDataQueries = new() { red }, Sort = "+ObjectName" });
        Assert.Equal(new[] { "Sach Ly", "Sach Toan", "Sach Van" }, byMetadata.Content.Select(x => x.ObjectName));
        // Adding ReferenceId narrows the Red lines to KK-L, which drops Sach Ly.
        byMetadata = await service.GetFilterAsync(_app, new StockInventoryLineQueryModel { MetaDataQueries = new() { red }, ReferenceId = new[] { inventory.Id }, Sort = "+ObjectName" });
        Assert.Equal(new[] { "Sach Toan", "Sach Van" }, byMetadata.Content.Select(x => x.ObjectName));

        var lines = (await service.ListByInventoryIdAsync(_app, inventory.Id)).ToList();
        Assert.Equal(3, lines.Count);
        var pen = lines.Single(x => x.ObjectName == "But bi");
        // Only the fields set in the patch change; ObjectName comes back unchanged.
        var patched = await service.PatchUpdateAsync(_app, new StockInventoryLinePatchUpdateModel { Id = pen.Id, ProductQuantity = 7, Description = "Dem lai" }, _actor);
        Assert.Equal((7m, "Dem lai", "But bi"), (patched.ProductQuantity, patched.Description, patched.ObjectName));
        Assert.Equal(7m, (await service.FindAsync(_app, pen.Id)).ProductQuantity);

        // Deleting by inventory returns the three removed lines and leaves KK-M's line in place.
        Assert.Equal(3, (await Lines.DeleteByStockInventoryAsync(_app, inventory.Id)).Count());
        Assert.Empty(await Lines.ListByInventoryIdAsync(_app, inventory.Id));
        Assert.Single(await Lines.ListByInventoryIdAsync(_app, other.Id));
    }

    /// <summary>
    /// Reads the first sheet into rows of cell texts, so list indexes match sheet positions. A
    /// missing row falls back to a LastCellNum of 0 and gives an empty list, and Math.Max keeps a
    /// row without cells from a negative count. A missing cell gives an empty string.
    /// </summary>
    private static List<List<string>> Rows(MemoryStream stream)
    {
        using var book = new XSSFWorkbook(stream);
        var sheet = book.GetSheetAt(0);
        return Enumerable.Range(0, sheet.LastRowNum + 1).Select(r => sheet.GetRow(r))
            .Select(row => Enumerable.Range(0, Math.Max(0, (int)(row?.LastCellNum ?? 0))).Select(c => row.GetCell(c)?.ToString() ?? "").ToList()).ToList();
    }

    /// <summary>
    /// The Word export must contain exactly one table; each of its rows becomes the list of its
    /// cells' texts.
    /// </summary>
    private static List<List<string>> Table(MemoryStream stream)
    {
        using var doc = new XWPFDocument(stream);
        return Assert.Single(doc.Tables).Rows.Select(r => r.GetTableCells().Select(c => c.GetText()).ToList()).ToList();
    }

    [Fact]
    public async Task The_inventory_plan_list_is_exported_to_excel()
    {
        // Inventories without lines are enough for the plan list. rows[2] holds the first
        // inventory by name: name, date, location, accounting object and the state text of a new
        // inventory.
        await SaveV1("KK-X1");
        await SaveV1("KK-X2");
        var rows = Rows(await Export.GetStockInventoryPlanExcel(_app, new StockInventoryQueryModel { Sort = "+Name" }, new RequestUser()));
        Assert.Equal(new[] { "KK-X1", "31/05/2024", "Ke A", "Nguyen Van A", "Nháp" }, rows[2]);
        Assert.Equal("KK-X2", rows[3][0]);
    }

    [Fact]
    public async Task The_inventory_plan_list_is_exported_to_word()
    {
        await SaveV1("KK-W1");
        // Exactly three rows: the single-cell title row, one more row, and the one data row for
        // KK-W1.
        var rows = Table(await Export.GetStockInventoryPlanWord(_app, new StockInventoryQueryModel(), new RequestUser()));
        Assert.Equal(3, rows.Count);
        Assert.Equal("Kế hoạch kiểm kê", Assert.Single(rows[0]));
        Assert.Equal(new[] { "KK-W1", "31/05/2024", "Ke A", "Nguyen Van A", "Nháp" }, rows[2]);
    }

    [Fact]
    public async Task One_inventory_is_exported_to_excel()
    {
        // rows[7] holds the inventory's first line: name, location, an empty cell, unit, then
        // ProductUnitQuantity 4 and ProductQuantity 5 from Line.
        var saved = await SaveV1("KK-E1", Line(_book, "Sach Toan", 5));
        var rows = Rows(await Export.GetStockInventoriesPlanExcel(_app, saved.Id, new RequestUser()));
        Assert.Equal(("KK-E1", "Ke A"), (rows[2][0], rows[2][2]));
        Assert.Equal(new[] { "Tất cả các tài liệu", "", "31/05/2024", "Nguyen Van A", "", "Nháp" }, rows[4]);
        Assert.Equal(new[] { "Sach Toan", "Ke A", "", "Cuon", "4", "5" }, rows[7]);
    }

    [Fact]
    public async Task One_inventory_is_exported_to_word()
    {
        var saved = await SaveV1("KK-D1", Line(_book, "Sach Toan", 5), Line(_pen, "But bi", 3));
        var rows = Table(await Export.GetStockInventoriesPlanWord(_app, saved.Id, new RequestUser()));
        Assert.Equal(new[] { "KK-D1", "Ke A" }, rows[2]);
        Assert.Equal(new[] { "Tất cả các loại", "31/05/2024", "Nguyen Van A", "Nháp" }, rows[4]);
        // Line order in the table is not fixed, so names are sorted before comparing and the pen
        // row may match anywhere. Its quantity 3 gives the pair 2, 3.
        Assert.Equal(new[] { "Sach Toan", "But bi" }, rows.Skip(7).Select(r => r[0]).OrderByDescending(x => x));
        Assert.Contains(rows.Skip(7), r => r.SequenceEqual(new[] { "But bi", "Ke A", "", "Cuon", "2", "3" }));
    }

    [Fact]
    public async Task An_inventory_name_is_unique_per_voucher_type()
    {
        var first = await SaveV1("KK-U");
        // A second KK-U of the same type is refused with ArgumentException, while the same name
        // under Adjustment is accepted. Renaming the first inventory by id succeeds, and
        // IsNameExist then finds the new name.
        Assert.Equal("InventoryNameExist", (await Assert.ThrowsAsync<ArgumentException>(() => V1.SaveAsync(_app, Request("KK-U"), _actor))).Message);
        await V1.SaveAsync(_app, Request("KK-U", "Adjustment"), _actor);
        var renamed = Request("KK-U 2");
        renamed.Id = first.Id;
        Assert.Equal("KK-U 2", (await V1.SaveAsync(_app, renamed, _actor)).Name);
        Assert.True(await New<IStockInventoryRepository>().IsNameExist(_app, "KK-U 2", "Inventory", null));
    }

    [Fact]
    public async Task A_confirmed_inventory_is_not_deleted()
    {
        var saved = await SaveV1("KK-C", Line(_book, "Sach Toan", 5));
        // Once an inventory is Confirmed, both the V1 bulk delete and the V2 single delete throw,
        // and the inventory stays.
        await V1.UpdateState(_app, new[] { saved.Id }, StockStateEnum.Confirmed, false, _actor);
        Assert.Equal("StockPickingApproved", (await Assert.ThrowsAsync<Exception>(() => V1.DeleteManyAsync(_app, new DeleteStockInventoryRequestModel { DeleteIds = new[] { saved.Id } }))).Message);
        await Assert.ThrowsAsync<Exception>(() => V2.DeleteAsync(_app, saved.Id));
        Assert.NotNull(await New<IStockInventoryRepository>().FindAsync(_app, saved.Id));
    }

    [Fact]
    public async Task V2_refuses_a_duplicate_object_in_one_inventory()
    {
        // The same object twice in one V2 request is refused, and no moves are left under its
        // name. Resaving an existing inventory with a duplicate is refused too, and that inventory
        // keeps its one move.
        var error = await Assert.ThrowsAsync<ArgumentException>(() => V2.SaveAsync(_app, RequestV2("KK2-D", _book, _book), _actor));
        Assert.Equal("DuplicateObjectStockMove", error.Message);
        Assert.Empty(await New<IStockMoveService>().ListAllAsync(_app, new StockMoveQueryModel { Reference = "KK2-D" }));
        var again = RequestV2("KK2-D", _book, _book);
        again.Id = (await V2.SaveAsync(_app, RequestV2("KK2-D", _book), _actor)).Id;
        await Assert.ThrowsAsync<ArgumentException>(() => V2.SaveAsync(_app, again, _actor));
        Assert.Single(await New<IStockMoveService>().ListAllAsync(_app, new StockMoveQueryModel { Reference = "KK2-D" }));
    }

    [Fact]
    public async Task Inventory_lines_are_filtered_by_a_decimal_metadata_number()
    {
        StockInventoryLine Weighed(string objectId, string name, string weight)
        {
            var line = Line(objectId, name, 1);
            line.MetadataContentObjs = new() { new() { FieldName = "Weight", FieldValues = weight } };
            return line;
        }
        // 2.5 is above 1.5 and 0.75 is below it, so the GT NUMBER filter keeps only Sach nang. The
        // values use '.' as the decimal separator.
        await SaveV1("KK-N", Weighed(_book, "Sach nang", "2.5"), Weighed(_pen, "Sach nhe", "0.75"));
        var query = new MetadataFilterQuery { LinkCombineOperators = "AND", Filters = new() { new() { FieldName = "Weight", Compare = new() { new() { FieldOperator = "GT", DataType = "NUMBER", FieldValues = "1.5" } } } } };
        Assert.Equal("Sach nang", Assert.Single(await Lines.ListAllAsync(_app, new StockInventoryLineQueryModel { MetaDataQueries = new() { query } })).ObjectName);
    }

    [Fact]
    public async Task Inventory_plans_are_exported_at_the_same_time()
    {
        var saved = await SaveV1("KK-T", Line(_book, "Sach Toan", 5));
        // Eight rounds of the four exports run at once. Task.WhenAll keeps the input order, so
        // index i % 4 == 0 is always the plan-list Excel and i % 4 == 3 the single-inventory Word.
        var exports = await Task.WhenAll(Enumerable.Range(0, 8).SelectMany(_ => new[]
        {
            Task.Run(() => Export.GetStockInventoryPlanExcel(_app, new StockInventoryQueryModel(), new RequestUser())),
            Task.Run(() => Export.GetStockInventoryPlanWord(_app, new StockInventoryQueryModel(), new RequestUser())),
            Task.Run(() => Export.GetStockInventoriesPlanExcel(_app, saved.Id, new RequestUser())),
            Task.Run(() => Export.GetStockInventoriesPlanWord(_app, saved.Id, new RequestUser()))
        }));
        Assert.All(exports.Where((_, i) => i % 4 == 0), x => Assert.Equal("KK-T", Rows(x)[2][0]));
        Assert.All(exports.Where((_, i) => i % 4 == 3), x => Assert.Equal(new[] { "KK-T", "Ke A" }, Table(x)[2]));
    }

    [Fact]
    public async Task A_patch_of_an_unknown_id_creates_the_inventory_in_the_application()
    {
        // The id matches no record, yet the patch creates one, which FindAsync in the same
        // application returns with the patched name.
        var created = await New<IStockInventoryRepository>().PatchUpdateAsync(_app, new StockInventoryPatchUpdateModel { Id = Guid.NewGuid(), Name = "KK-P" }, _actor);
        Assert.Equal("KK-P", (await New<IStockInventoryRepository>().FindAsync(_app, created.Id))?.Name);
    }

    [Fact]
    public async Task A_failed_completion_is_reported_and_the_inventory_goes_back_to_draft()
    {
        var first = await SaveV1("KK-G", Line(_book, "Sach Van", 3));
        var saved = await SaveV1("KK-F", Line("not-a-guid", "Sach Su", 2));
        // KK-F's object id is not a Guid, so completing both inventories throws FormatException.
        // KK-F then reads as Draft, and KK-G, listed first, keeps its line undone with no book
        // quant, so none of the batch's completion remains.
        await Assert.ThrowsAsync<FormatException>(() => V1.UpdateState(_app, new[] { first.Id, saved.Id }, StockStateEnum.Done, true, _actor));
        Assert.Equal(StockStateEnum.Draft, (await New<IStockInventoryRepository>().FindAsync(_app, saved.Id)).StateObj);
        Assert.False(Assert.Single((await V1.FindAsync(_app, first.Id)).StockInventoryLines).IsDone);
        Assert.Null(await OnHand(_book));
    }

    [Fact]
    public async Task Deleting_an_inventory_keeps_the_moves_of_other_documents_of_its_name()
    {
        var first = await V2.SaveAsync(_app, RequestV2("KK2-R", _book), _actor);
        var second = await V2.SaveAsync(_app, RequestV2("KK2-S", _book), _actor);
        // Each name also gets an import move with the same Reference. Deleting the inventories
        // must remove only their own moves and leave the two import moves.
        foreach (var name in new[] { "KK2-R", "KK2-S" })
            await New<IStockMoveService>().SaveAsync(_app, new StockMoveRequestModel { Name = name, Reference = name, ReferenceType = "import", ObjectId = Guid.Parse(_pen), ObjectCode = _pen, ObjectName = "But bi", LocationDestId = _shelf, ProductQty = 1, Movelines = new() }, _actor);
        await V2.DeleteAsync(_app, first.Id);
        await V2.DeleteManyAsync(_app, new DeleteStockInventoryRequestModel { DeleteIds = new[] { second.Id } });
        Assert.Equal(new[] { "import", "import" }, (await New<IStockMoveService>().ListAllAsync(_app, new StockMoveQueryModel { ListTextSearch = new() { "KK2-" } })).Select(x => x.ReferenceType));
    }
}
