/*
 * Exercises the stock move and move-line services: saving moves with their lines, refusing
 * duplicates, state updates, inventory adjustments, deletes and line patches. It also covers
 * posting done lines to stock quants, tracing by object, and lot totals per location. Each test
 * opens its own scope with _fixture.Scope() and resolves services from it. Moves built by Move
 * carry one line from Line, and every Line call draws a new UnitId. So tests that read quants or
 * lot totals copy one UnitId onto each line that must land in the same quant.
 */
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockProductionLot;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using Xunit;

namespace GALREVAN.SWarehouse.Tests
{
    public class StockMovesTests : WarehouseTest
    {
        /// <summary>
        /// Two locations, fresh for each test instance; moves built by Move arrive in _stockA.
        /// </summary>
        private readonly Guid _stockA = Guid.NewGuid();
        private readonly Guid _stockB = Guid.NewGuid();

        public StockMovesTests(WarehouseFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// A receipt of the object into _stockA with one matching line whose Reference is left
        /// null. The code defaults to C1, which the duplicate test varies.
        /// </summary>
        private StockMoveRequestModel Move(Guid objectId, string name, decimal qty, string reference, string code = "C1") => new()
        {
            ObjectId = objectId, ObjectCode = code, ObjectName = name, Name = name, Reference = reference, ReferenceType = "import",
            LocationDestId = _stockA, LocationDestName = "Kho A", ProductQty = qty, Unit = "cái",
            Movelines = new List<StockMoveLineRequestModel> { Line(objectId.ToString(), name, qty, null, _stockA) }
        };

        /// <summary>
        /// Each call draws a new UnitId, so two lines share a quant or lot total only when the test
        /// copies the UnitId across.
        /// </summary>
        private StockMoveLineRequestModel Line(string objectId, string name, decimal qty, Guid? src, Guid? dest, string reference = null) => new()
        {
            ObjectId = objectId, ObjectName = name, ObjectCode = "C1", ProductQty = qty, LocationSrcId = src, LocationDestId = dest,
            LocationDestName = "Kho", Reference = reference, ReferenceType = "import", UnitId = Guid.NewGuid(), Unit = "cái"
        };

        /// <summary>
        /// Saves all items as one batch in a scope of its own, each with a fresh object id, and
        /// returns the moves in the given order, which later indexes rely on.
        /// </summary>
        private async Task<List<StockMoveModel>> SaveMoves(string reference, params (string Name, decimal Qty)[] items)
        {
            using var scope = _fixture.Scope();
            var moves = items.Select(i => Move(Guid.NewGuid(), i.Name, i.Qty, reference)).ToList();
            return (await _fixture.Get<IStockMoveService>(scope).SaveAsync(_app, moves, _actor)).ToList();
        }

        [Fact]
        public async Task Moves_are_saved_with_lines_listed_found_and_filtered()
        {
            var saved = await SaveMoves("PN01", ("Bàn gỗ", 5), ("Ghế sắt", 3));
            // Every saved line points back to its move and takes the move's Reference, although
            // Line left it null.
            Assert.All(saved, m => Assert.Equal(m.Id, Assert.Single(m.Movelines).MoveId));
            Assert.Equal("PN01", saved[0].Movelines[0].Reference);

            using var scope = _fixture.Scope();
            var service = _fixture.Get<IStockMoveService>(scope);
            var listed = (await service.ListAllAsync(_app, new StockMoveQueryModel { Reference = "PN01", IsGetAllDetails = true })).ToList();
            Assert.Equal(2, listed.Count);
            Assert.All(listed, m => Assert.Single(m.Movelines));
            Assert.Equal(saved[0].ObjectId, listed.Single(m => m.Id == saved[0].Id).ObjectId);

            var found = await service.FindAsync(_app, saved[1].Id);
            Assert.Equal("Ghế sắt", found.ObjectName);
            Assert.Equal(3, Assert.Single(found.Movelines).ProductQty);
            // Passing false to the concrete FindAsync skips the lines, so Movelines comes back
            // null.
            Assert.Null((await ((StockMoveService)service).FindAsync(_app, saved[1].Id, false)).Movelines);

            // Full-text search ignores case and diacritics: "ban GO" finds Bàn gỗ but not Ghế sắt.
            var byText = await service.GetFilterAsync(_app, new StockMoveQueryModel { FullTextSearch = "ban GO" });
            Assert.Equal(saved[0].Id, Assert.Single(byText.Content).Id);
            // Two moves at PageSize 1 make two pages, and page 2 holds one move.
            var page = await service.GetFilterAsync(_app, new StockMoveQueryModel { Reference = "PN01", PageSize = 1, CurrentPage = 2 });
            Assert.Equal(2, page.TotalRecords);
            Assert.Equal(2, page.TotalPages);
            Assert.Single(page.Content);

            // A move with null Movelines still saves.
            var bare = Move(Guid.NewGuid(), "Tủ", 1, "PN01B");
            bare.Movelines = null;
            Assert.Equal("Tủ", (await service.SaveAsync(_app, bare, _actor)).ObjectName);
        }

        [Fact]
        public async Task A_duplicate_object_in_one_voucher_is_refused()
        {
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IStockMoveService>(scope);
            var item = Guid.NewGuid();
            // Two moves of the same object in one voucher are refused as a whole batch. The same
            // object under PN02 is later refused again, while another reference (PN03) or another
            // code (C2) is accepted.
            var error = await Assert.ThrowsAsync<ArgumentException>(() => service.SaveAsync(_app, new[] { Move(item, "Bàn", 1, "PN02"), Move(item, "Bàn", 2, "PN02") }, _actor));
            Assert.Equal(IStockMoveRepository.Message_DuplicateObjectStockMove, error.Message);

            await service.SaveAsync(_app, Move(item, "Bàn", 1, "PN02"), _actor);
            await Assert.ThrowsAsync<ArgumentException>(() => service.SaveAsync(_app, Move(item, "Bàn", 2, "PN02"), _actor));
            Assert.NotNull(await service.SaveAsync(_app, Move(item, "Bàn", 2, "PN03"), _actor));
            Assert.NotNull(await service.SaveAsync(_app, Move(item, "Bàn", 2, "PN02", "C2"), _actor));
        }

        [Fact]
        public async Task Move_state_update_marks_moves_and_their_lines_done()
        {
            var saved = await SaveMoves("PN04", ("Bàn", 5), ("Ghế", 3));
            await SaveMoves("PN05", ("Tủ", 1));
            using var scope = _fixture.Scope();
            // Updating by Reference and ReferenceType touches PN04 only, so PN05's move and line
            // stay out of the Done results.
            var moves = await _fixture.Get<IStockMoveService>(scope).UpdateState(_app, new StockMoveUpdateStateRequestModel { Reference = "PN04", ReferenceType = "import" }, StockStateEnum.Done, _actor);

            Assert.Equal(saved.Select(m => m.Id).OrderBy(x => x), moves.Select(m => m.Id).OrderBy(x => x));
            Assert.All(moves, m => Assert.True(m.IsDone && m.StateObj == StockStateEnum.Done && m.QtyDone == m.ProductQty));
            var lines = await _fixture.Get<IStockMoveLineService>(scope).ListAllAsync(_app, new StockMoveLineQueryModel { StateObj = StockStateEnum.Done });
            Assert.Equal(2, lines.Count());
            // Each done line gets QtyDone equal to its ProductQty.
            Assert.All(lines, l => Assert.True(l.IsDone && l.QtyDone == l.ProductQty && l.Reference == "PN04"));
        }

        [Fact]
        public async Task An_inventory_adjustment_saves_done_moves_for_its_objects()
        {
            var plain = Move(Guid.NewGuid(), "Bàn", 7, "KK01");
            plain.Movelines = null;
            var withLines = Move(Guid.NewGuid(), "Ghế", 2, "KK01");
            using var scope = _fixture.Scope();
            // The adjustment sets each move Done, with Origin taken from its Reference. A move
            // without lines gets one built from its own object, destination, quantity and unit; a
            // move with lines keeps its own.
            var result = (await _fixture.Get<IStockMoveService>(scope).CreateInventoryAdjustment(_app, new CreateInventoryAdjustmentModel { StockMoves = new() { plain, withLines } }, _actor)).ToList();

            Assert.Equal(2, result.Count);
            Assert.All(result, m => Assert.True(m.StateObj == StockStateEnum.Done && m.Origin == "KK01" && m.LocationDestId == _stockA));
            Assert.Equal(new[] { plain.ObjectId.ToString(), withLines.ObjectId.ToString() }, result.Select(m => m.ObjectId));
            var line = Assert.Single(result[0].Movelines);
            Assert.Equal((StockStateEnum.Done, plain.ObjectId.ToString(), plain.LocationDestId, plain.ProductQty, plain.Unit), (line.StateObj, line.ObjectId, line.LocationDestId, line.ProductQty, line.Unit));
            Assert.Equal(2, Assert.Single(result[1].Movelines).ProductQty);
        }

        [Fact]
        public async Task Moves_are_deleted_with_their_lines_and_a_missing_move_reported()
        {
            var saved = await SaveMoves("PN06", ("Bàn", 1), ("Ghế", 2), ("Tủ", 3));
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IStockMoveService>(scope);
            var lines = _fixture.Get<IStockMoveLineService>(scope);

            // Delete returns the removed move with its line, and DeleteMany by Reference removes
            // the other two, leaving no moves or lines. Deleting an unknown id then throws with
            // Message_NotFound.
            var one = await service.DeleteAsync(_app, saved[0].Id);
            Assert.Equal(saved[0].Movelines[0].Id, Assert.Single(one.Movelines).Id);
            var many = await service.DeleteManyAsync(_app, new DeleteStockMoveRequestModel { Reference = "PN06" });
            Assert.Equal(2, many.Count());
            Assert.All(many, m => Assert.Single(m.Movelines));
            Assert.Empty(await service.ListAllAsync(_app, new StockMoveQueryModel()));
            Assert.Empty(await lines.ListAllAsync(_app, new StockMoveLineQueryModel()));

            var error = await Assert.ThrowsAsync<ArgumentException>(() => service.DeleteAsync(_app, Guid.NewGuid()));
            Assert.Equal(IStockMoveRepository.Message_NotFound, error.Message);
        }

        [Fact]
        public async Task Move_lines_are_listed_and_patched_one_and_many()
        {
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IStockMoveLineService>(scope);
            var item = Guid.NewGuid().ToString();
            var first = await service.PatchUpdateAsync(_app, Line(item, "Bàn gỗ", 4, null, _stockA, "PN07"), _actor);
            // A patch by Id changes only QtyDone and Note; ProductQty 4 and the name stay.
            var patched = await service.PatchUpdateAsync(_app, new StockMoveLineRequestModel { Id = first.Id, QtyDone = 2, Note = "kiểm" }, _actor);
            Assert.Equal((4m, 2m, "kiểm", "Bàn gỗ"), (patched.ProductQty.Value, patched.QtyDone.Value, patched.Note, patched.ObjectName));

            var created = await service.PatchUpdateAsync(_app, new[] { Line(item, "Ghế", 1, null, _stockA, "PN07") }, _actor, false);
            Assert.Single(created);
            var unknown = new StockMoveLineRequestModel { Id = Guid.NewGuid(), ProductQty = 9 };
            // With the last argument true, an unknown Id is skipped and nothing is returned; with
            // false, the same request adds a line.
            Assert.Empty(await service.PatchUpdateAsync(_app, new[] { unknown }, _actor, true));
            Assert.Single(await service.PatchUpdateAsync(_app, new[] { unknown }, _actor, false));
            // One batch can mix an update of first (quantity now 5) with a new line; both come
            // back.
            Assert.Equal(2, (await service.PatchUpdateAsync(_app, new[] { new StockMoveLineRequestModel { Id = first.Id, ProductQty = 5 }, Line(item, "Tủ", 1, null, _stockA) }, _actor)).Count());

            // Only first and the Ghế line carry PN07; the Tủ and unknown lines have no Reference.
            Assert.Equal(2, (await service.ListAllAsync(_app, new StockMoveLineQueryModel { Reference = "PN07" })).Count());
            // The search ignores case and diacritics and finds only first, now with quantity 5.
            var byText = await service.ListAllAsync(_app, new StockMoveLineQueryModel { FullTextSearch = "BAN GO" });
            Assert.Equal(5, Assert.Single(byText).ProductQty);
        }

        [Fact]
        public async Task Done_lines_post_their_quantities_to_stock_quants()
        {
            var item = Guid.NewGuid().ToString();
            using var scope = _fixture.Scope();
            var service = _fixture.Get<IStockMoveLineService>(scope);
            // The receipt brings 10 into _stockA under a lot. The export delivery takes 4 out with
            // the same unit and lot, so both lines hit one quant.
            var receipt = Line(item, "Bàn", 10, null, _stockA, "PN08");
            var delivery = Line(item, "Bàn", 4, _stockA, null, "PN08");
            (receipt.LotId, receipt.LotName) = (Guid.NewGuid(), "LOT-8");
            delivery.ReferenceType = "export";
            (delivery.UnitId, delivery.LotId) = (receipt.UnitId, receipt.LotId);
            await service.PatchUpdateAsync(_app, new[] { receipt, delivery }, _actor);

            // Completing only the import line creates the quant: 10, carrying the lot's name.
            var done = await service.UpdateState(_app, new StockMoveLineUpdateStateRequestModel { Reference = "PN08", ReferenceType = "import" }, StockStateEnum.Done, _actor);
            Assert.True(Assert.Single(done).IsDone);
            var quants = _fixture.Get<IStockQuantService>(scope);
            var quant = await quants.FindAsync(_app, item, _stockA, null, receipt.LotId, receipt.UnitId);
            Assert.Equal((10m, "LOT-8"), (quant.Quantity, quant.LotName));

            // Completing the export line with true subtracts its 4, leaving 10 − 4 = 6. Every line
            // then shows Done in both StateObj and State.
            await service.UpdateState(_app, new StockMoveLineUpdateStateRequestModel { Reference = "PN08", ReferenceType = "export" }, StockStateEnum.Done, true, _actor);
            Assert.Equal(6, (await quants.FindAsync(_app, item, _stockA, null, receipt.LotId, receipt.UnitId)).Quantity);
            Assert.All(await service.ListAllAsync(_app, new StockMoveLineQueryModel()), l => Assert.Equal((StockStateEnum.Done, "Done"), (l.StateObj, l.State)));
        }

        [Fact]
        public async Task Tracing_gives_each_objects_movements_with_their_dates()
        {
            var (table, chair) = (Guid.NewGuid(), Guid.NewGuid().ToString());
            // The picking and the inventory are written straight to the context so that lines can
            // point at them by PickingId.
            var picking = new StockPicking { Id = Guid.NewGuid(), ApplicationId = _app, Name = "PN09", DateDone = new DateTime(2024, 3, 2) };
            var inventory = new StockInventory { Id = Guid.NewGuid(), ApplicationId = _app, Name = "KK09", VoucherDate = new DateTime(2024, 1, 5) };
            using var scope = _fixture.Scope();
            var db = _fixture.Get<WarehouseDbContext>(scope);
            db.AddRange(picking, inventory);
            await db.SaveChangesAsync();

            var service = _fixture.Get<IStockMoveLineService>(scope);
            // The table's two lines point at the picking and at the inventory, and the first chair
            // line at the picking. The second chair line has no document and is not set Done.
            var lines = new[] { Line(table.ToString(), "Bàn", 3, null, _stockA), Line(table.ToString(), "Bàn", 1, null, _stockB), Line(chair, "Ghế", 2, null, _stockA), Line(chair, "Ghế", 9, null, _stockA) };
            (lines[0].PickingId, lines[1].PickingId, lines[2].PickingId) = (picking.Id, inventory.Id, picking.Id);
            foreach (var l in lines.Take(3)) l.StateObj = StockStateEnum.Done;
            await service.PatchUpdateAsync(_app, lines, _actor);

            var one = (await service.GetTracingQuantByObject(_app, table)).ToList();
            // Tracing the table gives each movement with its document's date. The line of 1 takes
            // the inventory's VoucherDate and the line of 3 the picking's DateDone, in that order.
            Assert.Equal(new DateTime?[] { inventory.VoucherDate, picking.DateDone }, one.Select(x => x.DateDone));
            Assert.Equal(new decimal?[] { 1, 3 }, one.Select(x => x.ProductQty));

            // Tracing a list of objects returns both objects. The chair's second line, undone and
            // without a document, adds no detail.
            var several = await service.GetTracingQuantOfListObject(_app, new StockMoveLineQueryModel { PageSize = 10 });
            Assert.Equal(new[] { "Bàn", "Ghế" }, several.Content.Select(x => x.ObjectName).OrderBy(x => x));
            Assert.Equal(2, several.Content.Single(x => x.ObjectId == table.ToString()).TracingQuantByObjectDetails.Count);
            Assert.Equal(picking.DateDone, Assert.Single(several.Content.Single(x => x.ObjectId == chair).TracingQuantByObjectDetails).DateDone);
        }

        [Fact]
        public async Task Lots_held_in_a_location_are_listed_with_their_net_quantity()
        {
            using var scope = _fixture.Scope();
            var lot = await _fixture.Get<IStockProductionLotRepository>(scope).SaveAsync(_app, new StockProductionLot { Name = "LOT-1", Description = "Lô 1" }, _actor);
            var item = Guid.NewGuid().ToString();
            var lines = new[] { Line(item, "Bàn", 10, null, _stockA), Line(item, "Bàn", 4, _stockA, _stockB) };
            // Both lot lines share the lot, unit and Done state, with QtyDone equal to their
            // quantity: 10 in to _stockA, then 4 from _stockA to _stockB.
            foreach (var l in lines) (l.LotId, l.UnitId, l.StateObj, l.QtyDone) = (lot.Id, lines[0].UnitId, StockStateEnum.Done, l.ProductQty);
            // The loose line is done but has no lot and, once UnitId is cleared, no unit.
            var loose = Line(Guid.NewGuid().ToString(), "Ghế", 2, null, _stockB);
            (loose.UnitId, loose.StateObj, loose.QtyDone) = (null, StockStateEnum.Done, 2);
            await _fixture.Get<IStockMoveLineService>(scope).PatchUpdateAsync(_app, lines.Append(loose), _actor);

            var repository = _fixture.Get<IStockMoveLineRepository>(scope);
            // _stockA nets 10 in minus 4 out, giving one entry of 6 under LOT-1.
            var inA = Assert.Single(await repository.GetListTreeInLocation(_app, new StockMoveLineQueryModel { LocationDestId = _stockA }));
            Assert.Equal((6m, "LOT-1", lot.Id), (inA.ProductQty.Value, inA.LotName, inA.LotId.Value));
            var inB = Assert.Single(await repository.GetListTreeInLocation(_app, new StockMoveLineQueryModel { LocationDestId = _stockB, ObjectId = item }));
            Assert.Equal(4, inB.ProductQty);
            // The loose line is listed with its 2 and with no lot name or unit.
            var noLot = Assert.Single(await repository.GetListTreeInLocation(_app, new StockMoveLineQueryModel { LocationDestId = _stockB, ObjectId = loose.ObjectId }));
            Assert.Equal((2m, (string)null, (Guid?)null), (noLot.ProductQty.Value, noLot.LotName, noLot.UnitId));
        }
    }
}
