using GALREVAN.SWarehouse.Business.Stock.StockLocation;
using GALREVAN.SWarehouse.Business.Stock.StockWarehouse;
using GALREVAN.SWarehouse.Business.Stock.StockWarehouse.Models;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockLocation;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.SWarehouse.Tests;

/// <summary>
/// Tests for stock locations and warehouses, run through the services against the shared fixture.
/// Each test builds its own locations, and the codes differ between tests.
/// </summary>
public class StockLocationsTests : WarehouseTest
{

    public StockLocationsTests(WarehouseFixture fixture) : base(fixture) { }

    /// <summary>
    /// Builds an active location. A null parentId makes it a root, and the type is "internal"
    /// unless given.
    /// </summary>
    private static StockLocation Loc(string code, string name, Guid? parentId = null, string type = "internal") =>
        new() { Code = code, Name = name, ParentId = parentId, Type = type, IsActive = true };

    /// <summary>
    /// Saves several locations in one call. The result keeps the order of the request, which the
    /// CompleteCode checks rely on.
    /// </summary>
    private async Task<List<StockLocation>> Save(params StockLocation[] locations) =>
        (await New<IStockLocationService>().SaveAsync(_app, locations, _actor)).ToList();

    /// <summary>
    /// Returns null for an unknown code instead of throwing.
    /// </summary>
    private Task<StockLocation> ByCode(string code) => New<IStockLocationService>().FindByCodeAsync(_app, code);

    // Polls until the queued Hangfire jobs have brought the value about.
    private async Task<StockLocation> Eventually(Guid id, Func<StockLocation, bool> done)
    {
        var location = await New<IStockLocationRepository>().FindAsync(_app, id);
        // Polls at most 100 times, 100 ms apart, so about ten seconds. A null read keeps polling
        // because the row may not exist yet. The last read is returned even if the condition never
        // held, so the caller's assertion fails with the real value.
        for (var i = 0; i < 100 && (location == null || !done(location)); i++)
        {
            await Task.Delay(100);
            location = await New<IStockLocationRepository>().FindAsync(_app, id);
        }
        return location;
    }

    /// <summary>
    /// Builds three locations: root WH1 with child A1 (internal) and child A2 (view). The paging
    /// and count checks below depend on exactly these three.
    /// </summary>
    private async Task<StockLocation> Tree()
    {
        // The root is saved first because the children need its generated Id.
        var root = (await Save(Loc("WH1", "Kho tong")))[0];
        await Save(Loc("A1", "Ke A1", root.Id), Loc("A2", "Ke A2", root.Id, "view"));
        return root;
    }

    /// <summary>
    /// Returns the exception message, which the service sets to a key such as
    /// "StockLocationCodeExist".
    /// </summary>
    private static async Task<string> Refused(Func<Task> call) => (await Assert.ThrowsAsync<ArgumentException>(call)).Message;

    [Fact]
    public async Task Locations_are_created_and_updated_one_and_many()
    {
        var root = await New<IStockLocationService>().SaveAsync(_app, Loc("R1", "Kho"), _actor);
        var many = await Save(Loc("C1", "Ke 1", root.Id), Loc("C2", "Ke 2", root.Id));
        // CompleteCode joins codes from the root down with "/". CompletePath joins the Ids in the
        // same way.
        Assert.Equal(new[] { "R1/C1", "R1/C2" }, many.Select(x => x.CompleteCode));
        Assert.Equal($"{root.Id}/{many[0].Id}", many[0].CompletePath);

        var update = Loc("C1", "Ke 1 moi", root.Id);
        update.Id = many[0].Id;
        await New<IStockLocationService>().SaveAsync(_app, update, _actor);
        var saved = await New<IStockLocationService>().FindAsync(_app, update.Id);
        // On a direct save the CompleteName is rebuilt at once, so no polling is needed.
        Assert.Equal(("Ke 1 moi", "Kho/Ke 1 moi"), (saved.Name, saved.CompleteName));
        // The update request carried a default CreatedOnDate, yet the stored value is recent.
        Assert.InRange(saved.CreatedOnDate, DateTime.Now.AddHours(-1), DateTime.Now);
        // A null code is accepted.
        Assert.Equal("Khu", (await New<IStockLocationService>().SaveAsync(_app, Loc(null, "Khu"), _actor)).Name);
    }

    [Fact]
    public async Task A_location_is_patch_updated()
    {
        var root = await Tree();
        // Fields not given in the patch are kept, so Code stays WH1. A root's CompleteName is just
        // its own name.
        var patched = await New<IStockLocationService>().PatchUpdateAsync(_app, new StockLocationPatchUpdateRequest { Id = root.Id, Name = "Kho moi", Comment = "note" }, _actor);
        Assert.Equal(("WH1", "Kho moi", "note", "Kho moi"), (patched.Code, patched.Name, patched.Comment, patched.CompleteName));
    }

    [Fact]
    public async Task A_location_is_found_by_id_and_by_code()
    {
        var root = await Tree();
        Assert.Equal("WH1", (await New<IStockLocationService>().FindAsync(_app, root.Id)).Code);
        Assert.Equal("WH1/A1", (await ByCode("A1")).CompleteCode);
        Assert.Null(await ByCode("NONE"));
    }

    [Fact]
    public async Task Locations_are_listed_with_filter_and_paging()
    {
        var root = await Tree();
        var service = New<IStockLocationService>();
        // With 3 records, page 2 of size 2 holds one record, and the ordering puts WH1/A2 there.
        var page = await service.GetAllAsync(_app, new StockLocationQueryModel { PageSize = 2, CurrentPage = 2 });
        Assert.Equal((3, "WH1/A2"), (page.TotalRecords, Assert.Single(page.Content).CompleteCode));
        Assert.Equal(2, (await service.GetAllAsync(_app, new StockLocationQueryModel { ParentId = root.Id })).TotalRecords);
        Assert.Equal("A2", Assert.Single((await service.GetAllAsync(_app, new StockLocationQueryModel { Type = "view" })).Content).Code);
        // The lower-case search text still matches "Ke A1".
        Assert.Equal("A1", Assert.Single((await service.GetAllAsync(_app, new StockLocationQueryModel { ListTextSearch = new() { "ke a1" } })).Content).Code);
        // The trailing "/" prefix matches the two children but not WH1 itself. ParentName works
        // the same way.
        Assert.Equal(2, (await service.GetAllAsync(_app, new StockLocationQueryModel { ParentCode = "WH1/" })).TotalRecords);
        Assert.Equal(2, (await service.GetAllAsync(_app, new StockLocationQueryModel { ParentName = "Kho tong/" })).TotalRecords);
    }

    [Fact]
    public async Task Children_of_a_parent_and_descendants_by_path_are_listed()
    {
        var root = await Tree();
        var a1 = await ByCode("A1");
        var b1 = Loc("B1", "O B1", a1.Id);
        b1.LabelsObjs = new() { "lanh" };
        var c1 = Loc("C1", "O C1", (await Save(b1))[0].Id);
        c1.LabelsObjs = new() { "lanh" };
        await Save(c1);
        var repository = New<IStockLocationRepository>();
        // Only direct children are returned, and their order is not fixed, hence the OrderBy.
        Assert.Equal(new[] { "A1", "A2" }, (await repository.ListByParentAsync(_app, root.Id)).Select(x => x.Code).OrderBy(x => x));
        // False leaves A1 out. True counts the start node, giving 5: WH1, A1, A2, B1 and C1.
        Assert.Equal(new[] { "WH1/A1/B1", "WH1/A1/B1/C1" }, (await repository.GetDescendents(_app, a1.Id, false)).Select(x => x.CompleteCode));
        Assert.Equal(5, (await repository.GetDescendents(_app, root.Id, true)).Count());
        // The label filter reaches below direct children: B1 and C1 both sit under A1.
        Assert.Equal(new[] { "B1", "C1" }, (await New<IStockLocationService>().FindByParentId(_app, root.Id, "lanh")).Select(x => x.Code).OrderBy(x => x));
    }

    [Fact]
    public async Task Code_availability_is_reported()
    {
        var root = await Tree();
        var service = New<IStockLocationService>();
        // The cast selects the Guid? overload, because a bare null would be ambiguous with the
        // string overload. Passing the location's own Id excludes it from the clash check.
        Assert.False(await service.IsCodeAvailable(_app, "WH1", (Guid?)null));
        Assert.True(await service.IsCodeAvailable(_app, "WH1", root.Id));
        Assert.True(await service.IsCodeAvailable(_app, "NEW", (Guid?)null));
        // A2 was saved with type "view".
        Assert.False(await service.IsCodeAvailable(_app, "view", "A2"));
        Assert.True(await service.IsCodeAvailable(_app, "internal", "A2"));
    }

    [Fact]
    public async Task A_code_must_be_letters_and_digits_and_unique()
    {
        await Tree();
        var service = New<IStockLocationService>();
        // "/" is also the separator in CompleteCode.
        Assert.Equal("StockLocationCodeContainSpecialCharacter", await Refused(() => service.SaveAsync(_app, Loc("A-1", "x"), _actor)));
        Assert.Equal("StockLocationCodeContainSpecialCharacter", await Refused(() => service.SaveAsync(_app, Loc("A/1", "x"), _actor)));
        Assert.Equal("StockLocationCodeExist", await Refused(() => service.SaveAsync(_app, Loc("A1", "x"), _actor)));
        // A patch whose Id is not stored acts as a create, so the code clash is reported rather
        // than a missing row.
        Assert.Equal("StockLocationCodeExist", await Refused(() => service.PatchUpdateAsync(_app, new StockLocationPatchUpdateRequest { Id = Guid.NewGuid(), Code = "A2" }, _actor)));
    }

    [Fact]
    public async Task Locations_are_deleted_but_not_one_with_children()
    {
        var root = await Tree();
        var children = await New<IStockLocationRepository>().ListByParentAsync(_app, root.Id);
        var service = New<IStockLocationService>();
        // A parent with children is refused. It can be deleted only after the children, which the
        // next two calls show.
        Assert.Equal("StockLocationContainsChildren", await Refused(() => service.DeleteManyAsync(_app, new[] { root.Id })));
        Assert.Equal(2, (await service.DeleteManyAsync(_app, children.Select(x => x.Id).ToArray())).Count());
        Assert.Single(await service.DeleteManyAsync(_app, new[] { root.Id }));
        Assert.Equal(0, (await service.GetAllAsync(_app, new StockLocationQueryModel())).TotalRecords);
    }

    [Fact]
    public async Task Paths_of_children_follow_a_changed_parent()
    {
        var root = await Tree();
        var a1 = await ByCode("A1");
        var b1 = (await Save(Loc("B1", "O B1", a1.Id)))[0];
        await New<IStockLocationService>().PatchUpdateAsync(_app, new StockLocationPatchUpdateRequest { Id = root.Id, Code = "WH9", Name = "Kho chinh" }, _actor);
        // A parent's code or name change reaches grandchildren through queued jobs, so this waits
        // for the path to settle.
        var moved = await Eventually(b1.Id, x => x.CompleteCode == "WH9/A1/B1");
        Assert.Equal(("WH9/A1/B1", "Kho chinh/Ke A1/O B1", $"{root.Id}/{a1.Id}/{b1.Id}"), (moved.CompleteCode, moved.CompleteName, moved.CompletePath));

        var p1 = Guid.NewGuid();
        // P1 is created by this patch and B1 moved under it in the same batch. P1 has no parent,
        // so WH9/A1 drops out of B1's paths.
        var created = await New<IStockLocationService>().PatchUpdateAsync(_app, new[] { new StockLocationPatchUpdateRequest { Id = p1, Code = "P1", Name = "Ke P1" }, new StockLocationPatchUpdateRequest { Id = b1.Id, ParentId = p1 } }, _actor);
        Assert.InRange(created.First().CreatedOnDate, DateTime.Now.AddHours(-1), DateTime.Now);
        moved = await Eventually(b1.Id, x => x.CompleteCode == "P1/B1");
        Assert.Equal(("P1/B1", "Ke P1/O B1", $"{p1}/{b1.Id}"), (moved.CompleteCode, moved.CompleteName, moved.CompletePath));
    }

    private Task<StockWarehouse> NewWarehouse(string code, string name, string address = null) =>
        New<IStockWarehouseService>().CreateAsync(_app, new StockWarehouse { Code = code, Name = name, Address = address, Type = "main", IsActive = true }, _actor);

    [Fact]
    public async Task A_warehouse_is_created_with_its_view_and_internal_locations()
    {
        var warehouse = await NewWarehouse("KHO1", "Kho1");
        // The condition true only waits for the view location row to appear.
        var view = await Eventually(warehouse.ViewLocationId.Value, x => true);
        var stock = await Eventually(warehouse.LotStockId.Value, x => x.CompleteCode == "ViewLocations-Kho1/Kho1-Internal");
        // The view location's code is built from the warehouse name and its name from the
        // warehouse code. KHO1/Kho1 gives the code ViewLocations-Kho1 and the name KHO1-view, with
        // the internal child Kho1-Internal / KHO1-Internal.
        Assert.Equal(("ViewLocations-Kho1", "KHO1-view", "View"), (view.Code, view.Name, view.Usage));
        Assert.Equal((view.Id, "Kho1-Internal", "KHO1-view/KHO1-Internal", "Internal"), (stock.ParentId.Value, stock.Code, stock.CompleteName, stock.Usage));
        Assert.Equal("ViewLocations-Kho1/Kho1-Internal", stock.CompleteCode);
    }

    [Fact]
    public async Task A_warehouse_update_repaths_its_locations()
    {
        var warehouse = await NewWarehouse("KHO2", "Kho2");
        warehouse.Name = "Kho Moi";
        await New<IStockWarehouseService>().UpdateAsync(_app, warehouse, _actor);
        Assert.Equal("Kho Moi", (await New<IStockWarehouseService>().FindAsync(_app, warehouse.Id)).Name);
        // After the rename only the view code changes. The internal location keeps its code
        // Kho2-Internal from the old name.
        var stock = await Eventually(warehouse.LotStockId.Value, x => x.CompleteCode == "ViewLocations-Kho Moi/Kho2-Internal");
        Assert.Equal("ViewLocations-Kho Moi/Kho2-Internal", stock.CompleteCode);
    }

    [Fact]
    public async Task Warehouses_are_found_listed_and_their_codes_checked()
    {
        var a = await NewWarehouse("HN", "Kho Ha Noi", "Ha Noi");
        await NewWarehouse("HCM", "Kho Sai Gon");
        var service = New<IStockWarehouseService>();
        Assert.Equal("HN", (await service.FindAsync(_app, a.Id)).Code);
        Assert.Equal(a.Id, (await service.FindByCodeAsync(_app, "HN")).Id);
        // Ascending by code gives HCM then HN, so page 2 of size 1 holds HN.
        var page = await service.GetFilterAsync(_app, new StockWarehouseQueryModel { PageSize = 1, CurrentPage = 2, Sort = "+Code" });
        Assert.Equal((2, "HN"), (page.TotalRecords, Assert.Single(page.Content).Code));
        // The search ignores case. "ha noi" matches HN through its name or its address.
        Assert.Equal("HN", Assert.Single((await service.GetFilterAsync(_app, new StockWarehouseQueryModel { ListTextSearch = new() { "ha noi" } })).Content).Code);
        Assert.Equal("HCM", Assert.Single((await service.GetFilterAsync(_app, new StockWarehouseQueryModel { FullTextSearch = "sai gon" })).Content).Code);
        Assert.Equal("HN", Assert.Single((await service.GetFilterAsync(_app, new StockWarehouseQueryModel { FullTextSearch = "ha noi" })).Content).Code);
        Assert.False(await service.IsCodeAvailable(_app, "HN", null));
        Assert.True(await service.IsCodeAvailable(_app, "HN", a.Id));
        Assert.True(await service.IsCodeAvailable(_app, "DN", null));
        // No Id is sent, so the existing warehouse is found by the code HN.
        Assert.Equal(a.Id, (await service.UpdateAsync(_app, new StockWarehouse { Code = "HN", Name = "Kho Ha Noi 2" }, _actor)).Id);
        // A warehouse with a null name must not stop either search from returning HN alone.
        await NewWarehouse("DN", null);
        foreach (var q in new[] { new StockWarehouseQueryModel { FullTextSearch = "ha noi" }, new StockWarehouseQueryModel { ListTextSearch = new() { "ha noi" } } })
            Assert.Equal("HN", Assert.Single((await service.GetFilterAsync(_app, q)).Content).Code);
    }

    [Fact]
    public async Task Warehouses_are_deleted_one_and_many()
    {
        var a = await NewWarehouse("D1", "Kho D1");
        var b = await NewWarehouse("D2", "Kho D2");
        var c = await NewWarehouse("D3", "Kho D3");
        var service = New<IStockWarehouseService>();
        Assert.Equal(a.Id, (await service.DeleteAsync(_app, a.Id)).Id);
        Assert.True(await service.DeleteManyAsync(_app, new[] { b.Id, c.Id }));
        Assert.Equal(0, (await service.GetFilterAsync(_app, new StockWarehouseQueryModel())).TotalRecords);
        // An Id that was already deleted is reported as not found.
        Assert.Equal("StockWarehouseNotFound", await Refused(() => service.DeleteManyAsync(_app, new[] { a.Id })));
    }
}
