/*
 * Exercises the stock services and repositories end to end against the shared host: product
 * packagings, production lots, quant packages, quants, stock movements, stock statistics and stock
 * on hand. Each test runs under the fresh application and actor ids it inherits from
 * WarehouseTest, so records made by other tests stay out of its lists and totals. The helpers
 * build locations and quants. They also post quantity movements for one fixed object T1 under the
 * package, lot and unit ids held in _held, and OnHand reads that quant back per location. Refusals
 * are checked through the ArgumentException message, which carries the service's error code.
 */
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.Business.Stock.ProductPackaging;
using GALREVAN.SWarehouse.Business.Stock.StockLocation;
using GALREVAN.SWarehouse.Business.Stock.StockOnHand;
using GALREVAN.SWarehouse.Business.Stock.StockProductionLot;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Business.Stock.StockQuantPackage;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;
using GALREVAN.SWarehouse.Models.Stock.StockQuantPackage;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.SWarehouse.Tests;

public class StockQuantsTests : WarehouseTest
{
    /// <summary>
    /// Package, lot and unit ids shared by Post and OnHand, so every movement a test posts and
    /// every read of it hit the same quant key; new ids are drawn for each test instance.
    /// </summary>
    private readonly (Guid Package, Guid Lot, Guid Unit) _held = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());

    public StockQuantsTests(WarehouseFixture fixture) : base(fixture) { }

    /// <summary>
    /// Requires the call to throw ArgumentException and returns its message for comparison with an
    /// error code.
    /// </summary>
    private static async Task<string> Refused(Func<Task> call) => (await Assert.ThrowsAsync<ArgumentException>(call)).Message;

    /// <summary>
    /// Saves an active location whose name is built from its code; the type defaults to internal,
    /// and the statistics test passes transit to filter on it.
    /// </summary>
    private Task<StockLocation> NewLocation(string code, string type = "internal") =>
        New<IStockLocationService>().SaveAsync(_app, new StockLocation { Code = code, Name = "Ke " + code, Type = type, IsActive = true }, _actor);

    /// <summary>
    /// Builds an active product quant whose code and name come from objectId, e.g. P1 gives C-P1
    /// and Cay P1; the full-text search for "cay p2" later matches on that name.
    /// </summary>
    private static StockQuant Quant(string name, string objectId, Guid? locationId, decimal quantity, Guid? packageId = null) =>
        new() { Name = name, ObjectId = objectId, ObjectCode = "C-" + objectId, ObjectName = "Cay " + objectId, ObjectType = "product", LocationId = locationId, Quantity = quantity, PackageId = packageId, IsActive = true };

    /// <summary>
    /// Posts one movement of T1: a null source with a destination adds stock there, a source with a
    /// null destination takes stock out, and both set moves it, as the movement test below traces;
    /// intoDest goes to the service's last argument.
    /// </summary>
    private Task Post(decimal qty, Guid? src, Guid? dest, string type = null, Guid? picking = null, bool intoDest = false) =>
        New<IStockQuantService>().SaveQuantityStockQuant(_app, new[] { new SaveQuantityStockQuantRequestModel
        {
            ObjectId = "T1", ObjectCode = "C-T1", ObjectName = "Cay T1", ObjectType = "product", PackageId = _held.Package, LotId = _held.Lot, UnitId = _held.Unit,
            LocationSrcId = src, LocationDestId = dest, Quantity = qty, ReferenceType = type, PickingId = picking
        } }, _actor, intoDest);

    /// <summary>
    /// Quantity of the T1 quant at a location under the _held key, or null when FindAsync finds no
    /// quant, as after the location has been emptied.
    /// </summary>
    private async Task<decimal?> OnHand(Guid locationId) =>
        (await New<IStockQuantService>().FindAsync(_app, "T1", locationId, _held.Package, _held.Lot, _held.Unit))?.Quantity;

    [Fact]
    public async Task Packagings_are_saved_found_and_deleted()
    {
        // The box keeps its Id after the first save, so saving it again with a new name is
        // expected to update that record rather than add one.
        var service = New<IProductPackagingService>();
        var box = await service.SaveAsync(_app, new ProductPackaging { Name = "Thung 10", Barcode = "893001", Qty = 10 }, _actor);
        var many = (await service.SaveAsync(_app, new ProductPackaging[] { new() { Name = "Hop 2", Barcode = "893002" }, new() { Name = "Goi" } }, _actor)).ToList();
        await New<IProductPackagingService>().SaveAsync(_app, new ProductPackaging { Name = "Tui" }, _actor);
        box.Name = "Thung 12";
        await New<IProductPackagingService>().SaveAsync(_app, box, _actor);

        Assert.Equal("Thung 12", (await New<IProductPackagingService>().FindAsync(_app, box.Id)).Name);
        // FindByCodeAsync is reached by casting to the concrete repository; it looks up by
        // barcode, here the barcode of Hop 2.
        Assert.Equal(many[0].Id, (await ((ProductPackagingRepository)New<IProductPackagingRepository>()).FindByCodeAsync(_app, "893002")).Id);
        // Deleting two of the four packagings leaves Goi and Tui, which the list returns in that
        // order.
        Assert.Equal(2, (await service.DeleteManyAsync(_app, new[] { box.Id, many[0].Id })).Count());
        Assert.Equal(new[] { "Goi", "Tui" }, (await service.GetAllAsync(_app, new ProductPackagingQueryModel())).Content.Select(x => x.Name));
    }

    [Fact]
    public async Task Packagings_are_listed_with_filter_and_paging_and_a_barcode_is_unique()
    {
        var service = New<IProductPackagingService>();
        await service.SaveAsync(_app, new ProductPackaging[] { new() { Name = "Thung lon", Barcode = "1" }, new() { Name = "Thung nho", Barcode = "2" }, new() { Name = "Hop", Barcode = "3" } }, _actor);
        // Of three packagings with page size 2, page 2 holds only the third in list order,
        // expected to be Thung nho, while TotalRecords still counts all 3.
        var page = await service.GetAllAsync(_app, new ProductPackagingQueryModel { PageSize = 2, CurrentPage = 2 });
        Assert.Equal((3, "Thung nho"), (page.TotalRecords, Assert.Single(page.Content).Name));
        // The search is case-insensitive: "thung" matches both Thung names but not Hop.
        Assert.Equal(2, (await service.GetAllAsync(_app, new ProductPackagingQueryModel { FullTextSearch = "thung" })).TotalRecords);
        Assert.Equal("Hop", Assert.Single((await service.GetAllAsync(_app, new ProductPackagingQueryModel { ListTextSearch = new() { "HOP" } })).Content).Name);
        // Barcode 2 already belongs to Thung nho in this application, so the save is refused.
        Assert.Equal("ProductPackagingBarCodeExist", await Refused(() => service.SaveAsync(_app, new ProductPackaging { Name = "Trung", Barcode = "2" }, _actor)));
    }

    [Fact]
    public async Task Production_lots_are_saved_found_listed_and_deleted()
    {
        var lots = new List<StockProductionLot>();
        foreach (var name in new[] { "LOT1", "LOT2", "LOT3" })
        {
            // Each lot is saved through a fresh scope; saving lots[0] again with its Id updates
            // its description.
            lots.Add(await New<IStockProductionLotRepository>().SaveAsync(_app, new StockProductionLot { Name = name }, _actor));
        }
        lots[0].Description = "Lo dau";
        await New<IStockProductionLotRepository>().SaveAsync(_app, lots[0], _actor);

        var repository = New<IStockProductionLotRepository>();
        var found = await repository.FindAsync(_app, lots[0].Id);
        Assert.Equal(("LOT1", "Lo dau"), (found.Name, found.Description));
        // An empty query returns all three lots of this application.
        Assert.Equal(3, (await repository.GetFilterAsync(_app, new())).Count());
        Assert.Equal(lots[0].Id, (await repository.DeleteAsync(_app, lots[0].Id)).Id);
        Assert.Equal(2, (await repository.DeleteManyAsync(_app, new[] { lots[1].Id, lots[2].Id })).Count());
        Assert.Empty(await repository.GetFilterAsync(_app, new()));
        // Deleting a lot that is already deleted is refused.
        Assert.Equal("StockProductionLotNotFound", await Refused(() => repository.DeleteAsync(_app, lots[0].Id)));
    }

    [Fact]
    public async Task Quant_packages_are_saved_found_with_details_listed_and_deleted()
    {
        var location = await NewLocation("P1");
        var service = New<IStockQuantPackageService>();
        // Only BOX1 is given a location; the quant saved into it has no location of its own, yet
        // the test expects the quant to report the package's location and name.
        var box = await service.SaveAsync(_app, new StockQuantPackage { Code = "BOX1", Name = "Thung 1", LocationId = location.Id }, _actor);
        await service.SaveAsync(_app, new StockQuantPackage[] { new() { Code = "BOX2", Name = "Thung 2" }, new() { Code = "BAG1", Name = "Bao 1" } }, _actor);
        // This overload takes the package id first and puts the quant into BOX1.
        await New<IStockQuantService>().SaveAsync(_app, box.Id, Quant("Q1", "P-1", null, 5), _actor);

        // Passing true loads the package's quants; the plain find below leaves StockQuants null.
        var found = await New<IStockQuantPackageService>().FindAsync(_app, box.Id, true);
        var quant = Assert.Single(found.StockQuants);
        Assert.Equal(("Thung 1", "P1", 5m, "Thung 1", (Guid?)location.Id), (found.Name, found.StockLocation?.Code, quant.Quantity, quant.PackageName, quant.LocationId));
        Assert.Null((await service.FindAsync(_app, box.Id)).StockQuants);
        // Code ascending, page 1 of size 2: BAG1 then BOX1, out of 3 packages in total.
        var page = await service.GetAllAsync(_app, new StockQuantPackageQueryModel { PageSize = 2, CurrentPage = 1, Sort = "+Code" });
        Assert.Equal((3, "BAG1,BOX1"), (page.TotalRecords, string.Join(",", page.Content.Select(x => x.Code))));
        // "thung" matches the names Thung 1 and Thung 2 but not Bao 1.
        Assert.Equal(2, (await service.GetAllAsync(_app, new StockQuantPackageQueryModel { FullTextSearch = "thung" })).TotalRecords);
        Assert.Equal("BOX1", Assert.Single((await service.GetAllAsync(_app, new StockQuantPackageQueryModel { LocationId = location.Id })).Content).Code);

        // Code BOX2 is already taken, so the save is refused.
        Assert.Equal("StockQuantPackageCodeExist", await Refused(() => service.SaveAsync(_app, new StockQuantPackage { Code = "BOX2", Name = "Trung" }, _actor)));
        Assert.Single(await service.DeleteManyAsync(_app, new[] { box.Id }));
        Assert.Equal(2, (await service.GetAllAsync(_app, new StockQuantPackageQueryModel())).TotalRecords);
    }

    [Fact]
    public async Task Quants_are_saved_patched_found_listed_counted_and_deleted()
    {
        var a = await NewLocation("QA");
        var b = await NewLocation("QB");
        var package = Guid.NewGuid();
        var service = New<IStockQuantService>();
        // Setup: Q1 is P1 at QA with 5, Q2 is P1 at QB with 2, and Q3 is P2 at QA with 7 inside a
        // package.
        var q1 = await service.SaveAsync(_app, Quant("Q1", "P1", a.Id, 5), _actor);
        await service.SaveAsync(_app, new[] { Quant("Q2", "P1", b.Id, 2), Quant("Q3", "P2", a.Id, 7, package) }, _actor);
        // The patch sets quantity and location name only; the name Q1 is expected to survive it.
        await New<IStockQuantService>().PatchUpdateAsync(_app, new StockQuantPatchUpdateRequestModel { Id = q1.Id, Quantity = 8, LocationName = "Ke QA" }, _actor);

        var found = await service.FindAsync(_app, q1.Id);
        Assert.Equal((8m, "Ke QA", "Q1"), (found.Quantity, found.LocationName, found.Name));
        // The lookup by object and location with null package, lot and unit finds q1.
        Assert.Equal(q1.Id, (await service.FindAsync(_app, "P1", a.Id, null, null, null)).Id);
        // P1 has two quants; sorted by name with page size 1, page 2 holds Q2.
        var page = await service.GetAllAsync(_app, new StockQuantQueryModel { ObjectId = "P1", PageSize = 1, CurrentPage = 2, Sort = "+Name" });
        Assert.Equal((2, "Q2"), (page.TotalRecords, Assert.Single(page.Content).Name));
        // QA holds Q1 and Q3.
        Assert.Equal(2, (await service.GetAllAsync(_app, new StockQuantQueryModel { LocationId = a.Id })).TotalRecords);
        Assert.Equal("Q3", Assert.Single((await service.GetAllAsync(_app, new StockQuantQueryModel { FullTextSearch = "cay p2" })).Content).Name);

        // Counts are summed per object: P1 is 8 after the patch plus 2, giving 10, and P2 is 7;
        // the result order is not relied on, hence the OrderBy.
        var counts = (await service.CountByObjectIdAsync(_app, new List<string> { "P1", "P2" })).OrderBy(x => x.ObjectId).ToList();
        Assert.Equal(new[] { ("P1", 10m), ("P2", 7m) }, counts.Select(x => (x.ObjectId, x.Quantity)));
        Assert.Equal("Cay P1", counts[0].ObjectName);

        // A quant name containing a slash is refused.
        Assert.Equal("StockQuantNameContainSlashCharacter", await Refused(() => service.SaveAsync(_app, Quant("Q/4", "P3", a.Id, 1), _actor)));
        // Deleting by package removes and returns Q3 only.
        Assert.Equal("Q3", Assert.Single(await service.DeleteManyByPackageAsync(_app, package)).Name);
        Assert.Single(await service.DeleteManyAsync(_app, new[] { q1.Id }));
        Assert.Equal("Q2", Assert.Single(await service.ListAllAsync(_app, new StockQuantQueryModel())).Name);
    }

    [Fact]
    public async Task Stock_is_received_issued_and_transferred()
    {
        var a = (await NewLocation("SA")).Id;
        var b = (await NewLocation("SB")).Id;
        // Trace at SA: +10, +5, -3 gives 12.
        await Post(10, null, a, "import");
        await Post(5, null, a, "import");
        await Post(3, a, null, "export");
        Assert.Equal(12m, await OnHand(a));

        // Each transfer with a picking id moves stock from SA to SB: 4 gives 8 and 4, then 2 more
        // gives 6 and 6.
        await Post(4, a, b, picking: Guid.NewGuid());
        Assert.Equal((8m, 4m), (await OnHand(a), await OnHand(b)));
        await Post(2, a, b, picking: Guid.NewGuid());
        Assert.Equal((6m, 6m), (await OnHand(a), await OnHand(b)));

        // Issuing more than the 6 on hand is refused and leaves the stock unchanged, so issuing
        // exactly 6 then succeeds.
        Assert.Equal("StockQuantExportGreaterThanStockQuantInWarehouse", await Refused(() => Post(100, a, null, "export")));
        await Post(6, a, null, "export");
        // Once SA reaches zero no quant is found there, and only SB's 6 remains listed.
        Assert.Null(await OnHand(a));
        Assert.Equal(6m, Assert.Single(await New<IStockQuantService>().ListAllAsync(_app, new StockQuantQueryModel())).Quantity);
        // With intoDest and no source, postings of 1 and 2 are added at SA from nothing to 3.
        await Post(1, null, a, picking: Guid.NewGuid(), intoDest: true);
        await Post(2, null, a, picking: Guid.NewGuid(), intoDest: true);
        Assert.Equal(3m, await OnHand(a));
    }

    [Fact]
    public async Task Stock_statistics_are_given_by_object_objects_and_locations()
    {
        var a = await NewLocation("TA");
        var b = await NewLocation("TB", "transit");
        // P1 has 3 at TA and 4 at TB, a transit location; P2 has 5 at TA.
        await New<IStockQuantService>().SaveAsync(_app, new[] { Quant("S1", "P1", a.Id, 3), Quant("S2", "P1", b.Id, 4), Quant("S3", "P2", a.Id, 5) }, _actor);
        var service = New<IStockQuantService>();

        // Without a filter P1 totals 3 + 4 = 7; with LocationType transit only S2 remains.
        Assert.Equal(7m, (await service.GetStockQuantByObject(_app, "P1", new StockQuantQueryModel())).Sum(x => x.Quantity));
        Assert.Equal("S2", Assert.Single(await service.GetStockQuantByObject(_app, "P1", new StockQuantQueryModel { LocationType = "transit" })).Name);
        var byObject = await service.GetStockQuantOfListObject(_app, new StockQuantQueryModel { ObjectIds = new() { "P1", "P2" } });
        // Grouped per object, P1 totals 7 and P2 totals 5.
        Assert.Equal(new[] { ("P1", 7m), ("P2", 5m) }, byObject.Content.OrderBy(x => x.ObjectId).Select(x => (x.ObjectId, x.StockQuantStatisticsDetails.Sum(d => d.Quantity))));
        // TA holds 3 of P1 and 5 of P2, so its single group totals 8.
        var byLocation = Assert.Single((await service.GetStockQuantOfListLocation(_app, new StockQuantQueryModel { LocationIds = new() { a.Id } })).Content);
        Assert.Equal((a.Id, 8m), (byLocation.LocationId.Value, byLocation.StockQuantStatisticsDetails.Sum(x => x.Quantity)));
    }

    [Fact]
    public async Task Stock_on_hand_is_saved_found_filtered_and_its_owner_changed()
    {
        var location = await NewLocation("OH");
        var saved = await New<IStockOnHandRepository>().SaveAsync(_app, new StockOnHand { ObjectId = "P1", ObjectName = "Cay sao", LocationId = location.Id, LocationName = "Ke OH", Quantity = 3 }, _actor);
        saved.Quantity = 4;
        // Saving again with the returned Id updates the quantity from 3 to 4.
        await New<IStockOnHandRepository>().SaveAsync(_app, saved, _actor);

        var repository = New<IStockOnHandRepository>();
        Assert.Equal(4m, (await repository.FindAsync(_app, "P1", location.Id)).Quantity);
        // The location filter and a case-insensitive name search together still find the record.
        Assert.Single(await repository.GetFilterAsync(_app, new StockOnHandQueryModel { LocationId = location.Id, ListTextSearch = new() { "cay SAO" } }));
        // Filtering by object P2 finds nothing.
        Assert.Empty(await repository.GetFilterAsync(_app, new StockOnHandQueryModel { ObjecId = "P2" }));

        Assert.Equal("P1", (await New<IStockOnHandService>().FindAsync(_app, saved.Id)).ObjectId);
        // The owner set here is expected in the record's metadata field values, and the Owner
        // filter matches it in lower case.
        await New<IStockOnHandService>().EditOwner(_app, saved.Id, "Nguyen Van A", _actor);
        var owned = await New<IStockOnHandRepository>().GetFilterAsync(_app, new StockOnHandQueryModel { Owner = "nguyen van a" });
        Assert.Equal("Nguyen Van A", Assert.Single(Assert.Single(owned).MetadataContentObjs).FieldValues);
    }

    [Fact]
    public async Task A_transfer_from_a_location_without_stock_books_its_destination()
    {
        // SE holds no stock, yet the transfer of 4 is expected to book 4 at SF and leave a single
        // quant, which lies at SF.
        var empty = (await NewLocation("SE")).Id;
        var b = (await NewLocation("SF")).Id;
        await Post(4, empty, b, picking: Guid.NewGuid());
        Assert.Equal(b, Assert.Single(await New<IStockQuantService>().ListAllAsync(_app, new StockQuantQueryModel())).LocationId);
        Assert.Equal(4m, await OnHand(b));
    }

    [Fact]
    public async Task Quants_without_object_names_are_counted()
    {
        // Code, name and type are cleared below so the count is checked for a quant with null
        // object fields.
        var quant = Quant("Q5", "P5", null, 3);
        (quant.ObjectCode, quant.ObjectName, quant.ObjectType) = (null, null, null);
        await New<IStockQuantService>().SaveAsync(_app, quant, _actor);
        Assert.Equal(3m, Assert.Single(await New<IStockQuantService>().CountByObjectIdAsync(_app, new List<string> { "P5" })).Quantity);
    }
}
