/*
 * Exercises the warehouse services against the shared host: warehouses, user access to them,
 * package types, racks and their cells, packages with their records and rack mounting, and
 * warehouse-to-branch mappings. NewWarehouse and NewRack save through a scope of their own and
 * return the stored warehouse or created rack, so each test starts from records made under its own
 * application id. The tests then take services from one scope disposed at the end and check
 * refusals through ArgumentException and, where given, its message.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Business.WarehouseMapBranch;
using GALREVAN.SWarehouse.Business.WarehouseMapBranch.Models;
using GALREVAN.SWarehouse.Business.Warehouses;
using GALREVAN.SWarehouse.Entities.Models;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using GALREVAN.SWarehouse.Models.OldWarehouse;
using Xunit;

namespace GALREVAN.SWarehouse.Tests
{
    public class WarehousesTests : WarehouseTest
    {

        public WarehousesTests(WarehouseFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Reads the warehouse back by code in the same scope and returns the stored record, which
        /// carries its WarehouseId.
        /// </summary>
        private async Task<Warehouse> NewWarehouse(string code, string name = "Kho")
        {
            using var scope = _fixture.Scope();
            await _fixture.Get<IWarehouseService>(scope).SaveAsync(_app, new Warehouse { Code = code, Name = name, IsActive = true }, _actor);
            return await _fixture.Get<IWarehouseRepository>(scope).FindAsync(_app, code);
        }

        private async Task<WarehouseRack> NewRack(Guid warehouseId, string name, int levels, int numbers)
        {
            using var scope = _fixture.Scope();
            // One cell for every level and number pair: 2 levels by 3 numbers gives six cells, 1-1
            // through 2-3.
            var cells = Enumerable.Range(1, levels).SelectMany(l => Enumerable.Range(1, numbers).Select(n => new WarehouseRackAttribute { Level = l, Number = n })).ToList();
            return await _fixture.Get<IWarehouseRackService>(scope).CreateAsync(_actor, _app, new WarehouseRack { WarehouseId = warehouseId, Name = name }, cells);
        }

        [Fact]
        public async Task Warehouses_are_saved_found_listed_and_deleted()
        {
            var a = await NewWarehouse("HN01", "Kho Ha Noi");
            var b = await NewWarehouse("HCM01", "Kho Sai Gon");
            // Twenty-one one-cell racks named Rack A; the listed warehouse is expected to carry
            // all 21 of them.
            foreach (var i in Enumerable.Range(0, 21)) await NewRack(a.WarehouseId, "Rack A", 1, 1);

            using var scope = _fixture.Scope();
            var service = _fixture.Get<IWarehouseService>(scope);
            a.Name = "Kho Ha Noi 2";
            a.ManagerName = "Nguyen Van An";
            // Saving with the existing WarehouseId updates the name and manager.
            await service.SaveAsync(_app, a, _actor);
            Assert.Equal("Kho Ha Noi 2", (await service.GetAsync(_app, a.WarehouseId)).Name);
            // GetAsync also looks a warehouse up by its code.
            Assert.Equal(b.WarehouseId, (await service.GetAsync(_app, "HCM01")).WarehouseId);

            // "ha noi" matches only the renamed HN01 warehouse.
            var page = await service.GetAllAsync(_app, new WarehouseQueryModel { FullTextSearch = "ha noi", PageSize = 10 });
            var found = Assert.Single(page.Content);
            Assert.Equal(21, found.WarehouseRacks.Count(x => x.Name == "Rack A"));
            // Code ascending puts HCM01 before HN01, so page 2 of size 1 holds HN01, with 2
            // records in total.
            var sorted = await service.GetAllAsync(_app, new WarehouseQueryModel { Sort = "+code", PageSize = 1, CurrentPage = 2 });
            Assert.Equal(2, sorted.TotalRecords);
            Assert.Equal("HN01", Assert.Single(sorted.Content).Code);
            Assert.Equal(2, (await service.GetAllAsync(_app, new WarehouseQueryModel { Sort = null })).TotalRecords);
            // The manager filter matches on part of the manager name.
            Assert.Equal("HN01", Assert.Single((await service.GetAllAsync(_app, new WarehouseQueryModel { ManagerName = "An" })).Content).Code);

            Assert.Equal(a.WarehouseId, (await service.DeleteAsync(_app, a.WarehouseId)).WarehouseId);
            Assert.True(await service.DeleteManyAsync(_app, new[] { b.WarehouseId }));
            Assert.Equal(0, (await service.GetAllAsync(_app, new WarehouseQueryModel())).TotalRecords);
        }

        [Fact]
        public async Task A_taken_code_is_reported_and_a_missing_warehouse_refused()
        {
            var a = await NewWarehouse("DUP");
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IWarehouseService>(scope);
            // IsCodeExist leaves out the warehouse whose id is passed: with the owner's id DUP
            // counts as free, and with null or any other id it counts as taken.
            Assert.True(await service.IsCodeExist(_app, "DUP", null));
            Assert.True(await service.IsCodeExist(_app, "DUP", Guid.NewGuid()));
            Assert.False(await service.IsCodeExist(_app, "DUP", a.WarehouseId));
            Assert.False(await service.IsCodeExist(_app, "OTHER", null));
            var error = await Assert.ThrowsAsync<ArgumentException>(() => service.DeleteAsync(_app, Guid.NewGuid()));
            Assert.Equal("WarehouseNotFound", error.Message);
            // One unknown id in the list makes DeleteManyAsync throw.
            await Assert.ThrowsAsync<ArgumentException>(() => service.DeleteManyAsync(_app, new[] { a.WarehouseId, Guid.NewGuid() }));
        }

        [Fact]
        public async Task A_users_warehouses_are_added_updated_and_listed()
        {
            var a = await NewWarehouse("U1");
            var b = await NewWarehouse("U2");
            var user = Guid.NewGuid();
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IWarehouseService>(scope);
            // c and d are saved with an access list holding null items, to check that adding users
            // copes with it.
            var c = await service.SaveAsync(_app, new Warehouse { Code = "U3", Name = "Kho", ACLObject = new ACLObject { ACLItems = null } }, _actor);
            var d = await service.SaveAsync(_app, new Warehouse { Code = "U4", Name = "Kho", ACLObject = new ACLObject { ACLItems = null } }, _actor);

            await service.AddWarehousesToAnUser(_app, user, new List<Guid> { a.WarehouseId, b.WarehouseId, d.WarehouseId }, _actor);
            // Adding a again is expected to leave a single access item on it, not a duplicate.
            await service.AddWarehousesToAnUser(_app, user, new List<Guid> { a.WarehouseId }, _actor);
            Assert.Single((await _fixture.Get<IWarehouseRepository>(scope).FindAsync(_app, a.WarehouseId)).ACLObject.ACLItems);
            var mine = await service.GetAllWarehouseByAnUser(_app, user);
            // c was never added, so the user sees U1, U2 and U4.
            Assert.Equal(new[] { "U1", "U2", "U4" }, mine.Content.Select(x => x.Code).OrderBy(x => x));

            // Updating replaces the user's set: U1 and U4 drop out and U3 is added, leaving U2 and
            // U3.
            await service.UpdateWarehousesOfAnUser(_app, user, new List<Guid> { b.WarehouseId, c.WarehouseId }, _actor);
            mine = await service.GetAllWarehouseByAnUser(_app, user);
            Assert.Equal(new[] { "U2", "U3" }, mine.Content.Select(x => x.Code).OrderBy(x => x));
            // A user never added sees no warehouses.
            Assert.Empty((await service.GetAllWarehouseByAnUser(_app, Guid.NewGuid())).Content);
        }

        [Fact]
        public async Task Package_types_are_saved_searched_counted_and_deleted()
        {
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IPackageTypeService>(scope);
            var box = await service.SaveAsync(_actor, _app, new PackageType { Code = "BOX", Name = "Thung", Length = "40", Width = "30", Height = "20" });
            var bag = await service.SaveAsync(_actor, _app, new PackageType { Code = "BAG", Name = "Tui", Length = "1", Width = "1", Height = "1" });
            await _fixture.Get<IPackageService>(scope).SaveAsync(_actor, _app, new Package { Code = "P1", Name = "Pkg", PackageTypeId = box.PackageTypeId });

            // Package_Sum counts the packages of the type: the single package P1 uses BOX.
            var page = await service.GetFilterAsync(_app, new PackageTypeQueryModel { ListTextSearch = new List<string> { "Thung" } });
            Assert.Equal(1, Assert.Single(page.Content).Package_Sum);
            Assert.Equal("Tui", (await service.GetAsync(_app, bag.PackageTypeId)).Name);
            // Looking the type up under another application id returns null rather than throwing.
            Assert.Null(await service.GetAsync(Guid.NewGuid(), bag.PackageTypeId));
            Assert.True(service.CheckCodeExist(_app, "BAG"));
            Assert.False(service.CheckCodeExist(_app, "NONE"));

            Assert.Equal(bag.PackageTypeId, (await service.DeleteAsync(_app, bag.PackageTypeId)).PackageTypeId);
            // A deleted type is no longer found.
            Assert.Null(await service.GetAsync(_app, bag.PackageTypeId));
            Assert.True(await service.DeleteManyAsync(_app, new[] { box.PackageTypeId }));
            Assert.Equal(0, (await service.GetFilterAsync(_app, new PackageTypeQueryModel())).TotalRecords);
        }

        [Fact]
        public async Task Racks_are_created_with_cells_and_codes_updated_listed_and_deleted()
        {
            var warehouse = await NewWarehouse("WR");
            // Rack codes are the warehouse code, a dot and a three-digit sequence within the
            // warehouse: WR.001, then WR.002.
            var first = await NewRack(warehouse.WarehouseId, "Rack 1", 2, 3);
            var second = await NewRack(warehouse.WarehouseId, "Rack 2", 1, 1);
            Assert.Equal("WR.001", first.Code);
            Assert.Equal("WR.002", second.Code);

            using var scope = _fixture.Scope();
            var service = _fixture.Get<IWarehouseRackService>(scope);
            var cells = await service.GetListAttributesByRackIdAsync(_app, first.RackId);
            Assert.Equal(6, cells.Count);
            // A cell code appends level-number to the rack code: level 2, number 3 of WR.001 is
            // WR.001.2-3.
            Assert.Equal("WR.001.2-3", (await service.GetAttributeByRackIdAsync(_app, first.RackId, 2, 3)).Code);

            first.Name = "Rack 1b";
            // The cell list given to UpdateAsync replaces the old one, so six cells become one.
            await service.UpdateAsync(_actor, _app, first.RackId, warehouse.WarehouseId, first, new List<WarehouseRackAttribute> { new() { Level = 1, Number = 1 } });
            Assert.Single(await service.GetListAttributesByRackIdAsync(_app, first.RackId));
            Assert.Equal("Rack 1b", (await service.GetAsync(_app, first.RackId)).Name);
            Assert.Null(await service.GetAsync(Guid.NewGuid(), first.RackId));

            // The code filter WR.00 matches both racks; code ascending puts Rack 1b first.
            var page = await service.GetFilterAsync(_app, new WarehouseRackQueryModel { WarehouseId = warehouse.WarehouseId, Code = "WR.00", Sort = "+code" });
            Assert.Equal(new[] { "Rack 1b", "Rack 2" }, page.Content.Select(x => x.Name));
            Assert.Equal("WR", page.Content.First().WarehouseCode);
            Assert.Equal(2, (await service.GetFilterAsync(_app, new WarehouseRackQueryModel { WarehouseId = warehouse.WarehouseId, Sort = null })).TotalRecords);
            var search = await service.GetFilterAsync(_app, new WarehouseRackQueryModel { ListTextSearch = new List<string> { "Rack 2" } });
            Assert.Equal(second.RackId, Assert.Single(search.Content).RackId);

            // After deletion the rack and its cells are gone, and deleting or updating it again is
            // refused.
            Assert.True(await service.DeleteManyAsync(_app, new[] { first.RackId, second.RackId }));
            Assert.Null(await service.GetAsync(_app, first.RackId));
            Assert.Empty(await service.GetListAttributesByRackIdAsync(_app, first.RackId));
            var error = await Assert.ThrowsAsync<ArgumentException>(() => service.DeleteManyAsync(_app, new[] { first.RackId }));
            Assert.Equal("WarehouseRackNotFound", error.Message);
            await Assert.ThrowsAsync<ArgumentException>(() => service.UpdateAsync(_actor, _app, first.RackId, warehouse.WarehouseId, first, new List<WarehouseRackAttribute>()));
        }

        [Fact]
        public async Task Packages_hold_records_move_them_mount_and_are_listed()
        {
            var warehouse = await NewWarehouse("WP");
            var rack = await NewRack(warehouse.WarehouseId, "Rack P", 1, 2);
            var record1 = Guid.NewGuid();
            var record2 = Guid.NewGuid();
            var record3 = Guid.NewGuid();
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IPackageService>(scope);
            var cell = await _fixture.Get<IWarehouseRackService>(scope).GetAttributeByRackIdAsync(_app, rack.RackId, 1, 2);

            // record2 and record3 go into PK1 and then into PK2; saving PK2 is expected to move
            // them, leaving PK1 with record1 only.
            var p1 = await service.SaveAsync(_actor, _app, new Package { Code = "PK1", Name = "One", ItemObjects = new List<ItemObject> { new() { RecordId = record1 }, new() { RecordId = record2 }, new() { RecordId = record3 } } });
            var p2 = await service.SaveAsync(_actor, _app, new Package { Code = "PK2", Name = "Two", ItemObjects = new List<ItemObject> { new() { RecordId = record2 }, new() { RecordId = record3 } } });
            Assert.Equal(p2.PackageId, (await service.CheckItemExistAsync(_app, record2)).PackageId);
            Assert.Equal(p1.PackageId, (await service.CheckItemExistAsync(_app, record1)).PackageId);
            Assert.Equal(new[] { record1 }, (await service.GetAsync(_app, p1.PackageId)).ItemObjects.Select(x => x.RecordId));
            Assert.True(service.CheckCodeExist(_app, "PK1"));
            Assert.False(service.CheckCodeExist(_app, "PK9"));

            // The test expects one location per record, in the order the ids are passed.
            var locations = await service.GetRecordLocationAsync(_app, new[] { record1, record2, record3 });
            Assert.Equal(new[] { "PK1", "PK2", "PK2" }, locations.Select(x => x.PackageCode));
            Assert.Equal(new[] { record1, record2, record3 }, locations.Select(x => x.RecordId));
            // A package not yet mounted on a rack has no rack cell.
            Assert.Null((await service.GetLocationAsync(_app, p1.PackageId)).RackAttributeId);

            var rackService = _fixture.Get<IPackageRackService>(scope);
            // Mounts p1 on cell 1-2 of the rack; the mounted view then reports that cell's code,
            // warehouse WP and number 2.
            await rackService.SaveAsync(_actor, _app, new List<Guid> { p1.PackageId }, new PackageRack { RackId = rack.RackId, RackAttributeId = cell.RackAttributeId });
            Assert.Equal(p1.PackageId, (await rackService.GetByRackAttributeIdAsync(_app, cell.RackAttributeId)).PackageId);
            var mounted = await service.GetLocationAsync(_app, p1.PackageId);
            Assert.Equal((cell.Code, "WP", 2), (mounted.RackAttributeName, mounted.WarehouseCode, mounted.Number));

            var page = await service.GetFilterAsync(_app, new PackageQueryModel { RackId = rack.RackId });
            Assert.Equal("PK1", Assert.Single(page.Content).Code);
            // PK1 is now mounted, so only PK2 is unmounted.
            Assert.Equal("PK2", Assert.Single((await service.GetFilterAsync(_app, new PackageQueryModel { IsMounted = false, Sort = null })).Content).Code);

            // Unmounting p1 leaves the cell with no package.
            await rackService.DeleteManyAsync(_app, cell.RackAttributeId, new[] { p1.PackageId });
            Assert.Null(await rackService.GetByRackAttributeIdAsync(_app, cell.RackAttributeId));

            // A package with no items can be saved and read back.
            var empty = await service.SaveAsync(_actor, _app, new Package { Code = "PK3", Name = "Empty" });
            Assert.Equal("Empty", (await service.GetAsync(_app, empty.PackageId)).Name);
            Assert.True(await service.DeleteManyAsync(_app, new[] { empty.PackageId, p2.PackageId }));
            Assert.Null(await service.GetAsync(_app, empty.PackageId));
            Assert.Equal(new[] { "PK1", "PK2" }, (await service.GetFilterAsync(_app, new PackageQueryModel { Sort = "+code" })).Content.Select(x => x.Code));
            // Deleting an unknown package is refused.
            await Assert.ThrowsAsync<ArgumentException>(() => service.DeleteManyAsync(_app, new[] { Guid.NewGuid() }));
        }

        [Fact]
        public async Task Warehouse_branch_mappings_are_saved_listed_and_mapped()
        {
            var warehouse = await NewWarehouse("WM");
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IWarehouseMapBranchService>(scope);
            // Two mappings of warehouse WM, for branches CN1 and CN2, both under accounting code
            // K01.
            var saved = await service.SaveAsync(_app, warehouse.WarehouseId, new[]
            {
                new WarehouseMapBranchModel { BranchCode = "CN1", WarehouseAccountingCode = "K01", WarehouseAccountingName = "Kho ke toan 1" },
                new WarehouseMapBranchModel { BranchCode = "CN2", WarehouseAccountingCode = "K01" },
            }, _actor);
            Assert.Equal(2, saved.Count());
            Assert.All(await service.GetListMappingByWarehouseAsync(_app, warehouse.WarehouseId), x => Assert.Equal("WM", x.WarehouseCode));
            // MapStoreWarehouse returns the warehouse code mapped to an accounting code and
            // branch: K01 with CN2 gives WM, and K02, which has no mapping, comes back unchanged.
            Assert.Equal("WM", await service.MapStoreWarehouse(_app, "K01", "CN2"));
            Assert.Equal("K02", await service.MapStoreWarehouse(_app, "K02", "CN2"));
            // A second warehouse's mapping shows that the WarehouseId filter below leaves it out.
            await service.SaveAsync(_app, (await NewWarehouse("WM2")).WarehouseId, new[] { new WarehouseMapBranchModel { BranchCode = "CN3" } }, _actor);
            var mapped = await ((WarehouseMapBranchService)service).GetAllAsync(_app, new WarehouseMapBranchQueryModel { WarehouseId = warehouse.WarehouseId });
            // GetAllAsync is reached by casting to the concrete service, and the test expects CN2
            // before CN1.
            Assert.Equal(new[] { "CN2", "CN1" }, mapped.Content.Select(x => x.BranchCode));
            // Saving mappings for an unknown warehouse throws, and any exception type is accepted.
            await Assert.ThrowsAnyAsync<Exception>(() => service.SaveAsync(_app, Guid.NewGuid(), new WarehouseMapBranchModel[0], _actor));
        }
    }
}
