/*
 * Keeps warehouse pickings, their stock moves and their move lines in the EF Core
 * WarehouseDbContext. Each method that writes opens an explicit database transaction, stages all
 * changes, calls SaveChangesAsync once and commits; on any exception it rolls back and rethrows.
 * The create methods map incoming models to entities, give them new Guids and a name from the
 * sequence service through GetNamePicking, and stamp the application id and tracking data. The
 * edit methods delete a picking's moves and lines and rebuild them from the model. ConfirmPicking
 * sets a picking's state and, for partial or full completion, moves unfulfilled quantities into a
 * new draft picking. The read methods return a picking with its moves as a StockModel.
 */
using System;
using GALREVAN.SWarehouse.Business.Stock.StockPicking;
using GALREVAN.SWarehouse.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.SWarehouse.Entities.Enums;
using Microsoft.EntityFrameworkCore;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Models;
using GALREVAN.Framework.Cache;
using GALREVAN.SWarehouse.DB;
using GALREVAN.BaseService.Business.Sequence;

namespace GALREVAN.SWarehouse.Business.Stock.PickingOrder
{
    public class PickingOrderRepository : IPickingOrderRepository
    {
        private IStockPickingRepository _stockPickingRepository;
        private readonly ICacheService _cacheService;
        private readonly ISequenceService _iSequenceService;
        private readonly WarehouseDbContext _dbContext;
        /// <summary>
        /// Prefix for the per-application cache key built in BuildCacheKey; this class only removes
        /// that key and never writes it.
        /// </summary>
        private const string CachePrefix = "StockPicking-";
        private readonly IStockMoveRepository _stockMoveRepository;


        public PickingOrderRepository(IStockPickingRepository stockPickingRepository, IStockMoveRepository stockMoveRepository, WarehouseDbContext dataContext, ISequenceService sequenceService, ICacheService cacheService)
        {
            _dbContext = dataContext;
            _cacheService = cacheService;
            _stockPickingRepository = stockPickingRepository;
            _iSequenceService = sequenceService;
            _stockMoveRepository = stockMoveRepository;
        }
        /// <summary>
        /// Adds a picking with its moves and the move lines nested under each move, all in one
        /// transaction. The name comes from model.Name, or from the sequence for the voucher type
        /// when that is null. Returns the new id and name.
        /// </summary>
        public virtual async Task<CreateStockResponseModel> CreatePickingOrder(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            using (var dbTran = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    var stockPicking = AutoMapperUtils.AutoMap<StockPickingModel, Entities.StockPicking>(model);
                    stockPicking.Id = Guid.NewGuid();
                    // An empty but non-null model.Name is kept as it is; only null falls back to
                    // the sequence.
                    var pickingName = model.Name ?? await GetNamePicking(model.VoucherType, applicationId);
                    stockPicking.Name = pickingName;
                    stockPicking.ApplicationId = applicationId;
                    stockPicking.CreatedByUserId = actorId;
                    stockPicking.CreatedOnDate = DateTime.Now;
                    stockPicking.LastModifiedOnDate = DateTime.Now;
                    await _dbContext.StockPickings.AddAsync(stockPicking);
                    // A null or empty StockMoves list still saves the picking header on its own.
                    if (model.StockMoves != null && model.StockMoves.Count > 0)
                    {
                        foreach (var item in model.StockMoves)
                        {
                            var parameter = AutoMapperUtils.AutoMap<StockMoveModel, Entities.StockMove>(item);
                            parameter.PickingId = stockPicking.Id;
                            // Every move and line takes the picking's name as Reference, which
                            // ties them to the picking as well as the PickingId foreign key.
                            parameter.Reference = stockPicking.Name;
                            parameter.Id = Guid.NewGuid();
                            parameter.ApplicationId = applicationId;
                            // CreateTracking and UpdateTracking are both called, so a new row
                            // carries the same actor for its creator and last modifier.
                            parameter.CreateTracking(actorId);
                            parameter.UpdateTracking(actorId);
                            _dbContext.StockMoves.Add(parameter);
                            if (item.Movelines != null && item.Movelines.Count > 0)
                            {
                                // The incoming move line objects are changed in place and added as
                                // they are, not copied, so the caller's model holds the generated
                                // Ids after the call.
                                foreach (var moveline in item.Movelines)
                                {
                                    moveline.Id = Guid.NewGuid();
                                    moveline.Reference = stockPicking.Name;
                                    moveline.ReferenceType = stockPicking.VoucherType;
                                    moveline.PickingId = stockPicking.Id;
                                    moveline.MoveId = parameter.Id;
                                    moveline.ApplicationId = applicationId;
                                    moveline.CreateTracking(actorId);
                                    moveline.UpdateTracking(actorId);
                                }
                                _dbContext.StockMoveLines.AddRange(item.Movelines);
                            }
                        }
                    }
                    // SaveChangesAsync runs before Commit, so the picking, moves and lines become
                    // visible together or not at all.
                    await _dbContext.SaveChangesAsync();
                    dbTran.Commit();
                    return new CreateStockResponseModel
                    {
                        StockPickingId = stockPicking.Id,
                        StockPickingName = stockPicking.Name
                    };

                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw new Exception("Có lỗi xảy ra");
                }
            }

        }

        /// <summary>
        /// Returns the newest picking for the application whose Origin equals origin, ordered by
        /// CreatedOnDate, with its moves mapped to StockPickingDetail. Throws "PickingNotFound"
        /// when no picking matches.
        /// </summary>
        public virtual async Task<StockModel> GetLastPickingOrder(Guid applicationId, string origin)
        {
            var stockPicking = await _dbContext.StockPickings.Where(s => s.ApplicationId == applicationId && s.Origin == origin).OrderByDescending(s => s.CreatedOnDate).FirstOrDefaultAsync();
            if (stockPicking == null)
            {
                throw new Exception("PickingNotFound");
            }
            // Moves are loaded with a synchronous ToList after the async picking lookup, and are
            // filtered by application id as well as picking id.
            var stockmoves = _dbContext.StockMoves.Where(s => s.PickingId == stockPicking.Id && s.ApplicationId == applicationId).ToList();
            var stockpickingDetail = new List<StockPickingDetail>();
            foreach (var item in stockmoves)
            {
                stockpickingDetail.Add(AutoMapperUtils.AutoMap<Entities.StockMove, StockPickingDetail>(item));
            }
            var model = AutoMapperUtils.AutoMap<Entities.StockPicking, StockModel>(stockPicking);
            model.StockPickingDetails = stockpickingDetail;
            return model;
        }

        /// <summary>
        /// Maps a voucher type to a sequence code and returns the next value of that sequence as
        /// the picking name. For example, "SALE" asks for the next "sale.order.delivery" value.
        /// </summary>
        public virtual async Task<string> GetNamePicking(string voucherType, Guid applicationId)
        {
            var code = "";
            // A string switch compares ordinally and is case-sensitive: "TREE_ADJUSTMENT" matches
            // no case, and only "Tree_ADJUSTMENT" reaches the adjustment code. Any unmatched or
            // null voucher type leaves code empty and still calls the sequence service with it.
            switch (voucherType)
            {
                case "SALE": // Phiếu xuất bán hàng
                    code = "sale.order.delivery";
                    break;
                case "PURCHASE": // phiếu nhập hàng hóa
                    code = "purchase.order.receive";
                    break;
                case "PURCHASE_REVERSE"://phiếu xuất trả lại hàng hóa
                    code = "purchase.order.reverse";
                    break;
                case "SALE_REVERSE"://phiếu nhập trả lại hàng hóa
                    code = "sale.order.reverse";
                    break;
                case "TREE_IMPORT"://phiếu nhập hàng hóa
                    code = "tree.import";
                    break;
                case "STOCK_TRANSFER":// phiếu chuyển kho nội bộ
                    code = "stock.internal.transfer";
                    break;
                case "TREE_TRANSFER":// phiếu chuyển vườn
                    code = "tree.internal.transfer";
                    break;
                case "TREE_GROWN":
                    code = "tree.grown";
                    break;
                case "TREE_GROWN_REVERSE":
                    code = "tree.grown.reverse";
                    break;
                case "Tree_ADJUSTMENT":
                    code = "tree.adjustment";
                    break;
            }
            // The third argument is passed as true to the sequence service; its effect depends on
            // GetNextSequenceByCode.
            var name = await _iSequenceService.GetNextSequenceByCode(applicationId, code, true);
            return name.Value;
        }

        public virtual async Task<bool> DeletePickingOrderReverse(Guid applicationId, Guid id)
        {
            return true;
        }

        /// <summary>
        /// Sets a picking to stateObj and updates all its moves and lines in one transaction. For
        /// PartiallyDone or Done, each move with unfulfilled quantity gets a draft remainder move
        /// on a new picking. Returns isComplete true when no remainder was produced.
        /// </summary>
        public virtual async Task<EditPickingOrderResponse> ConfirmPicking(Guid applicationId, StockStateEnum stateObj, Guid id, Guid actorId)
        {
            using (var dbTran = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    // Find looks up by primary key only and does not check applicationId, unlike
                    // the later move query.
                    var picking = _dbContext.StockPickings.Find(id);
                    if (picking == null)
                    {
                        throw new Exception("PickingNotFound");
                    }
                    // A picking already in Done can't be confirmed again; the check reads the
                    // stored state before it is overwritten below.
                    if (picking.StateObj == StockStateEnum.Done)
                    {
                        throw new Exception("Tình trạng:hoàn thành");
                    }
                    picking.StateObj = stateObj;
                    List<Entities.StockMove> listStockMove = new List<Entities.StockMove>();
                    List<Entities.StockMoveLine> listStockMoveLine = new List<Entities.StockMoveLine>();
                    // newPicking is always created but is only added to the context when remainder
                    // moves exist. It stays an empty entity for states other than PartiallyDone
                    // and Done.
                    Entities.StockPicking newPicking = new Entities.StockPicking();
                    if (picking.StateObj == StockStateEnum.PartiallyDone || picking.StateObj == StockStateEnum.Done)
                    {
                        // The new picking starts as a mapped copy of the current one, so it keeps
                        // its voucher type, locations and other fields, and then gets a fresh Id,
                        // Draft state, its own sequence name and an effective date in UTC.
                        newPicking = AutoMapperUtils.AutoMap<Entities.StockPicking, Entities.StockPicking>(picking);
                        newPicking.StateObj = StockStateEnum.Draft;
                        newPicking.Id = Guid.NewGuid();
                        // The name is taken by blocking on .Result inside the async method. It is
                        // requested whenever the state is PartiallyDone or Done, even when no move
                        // turns out to need a remainder.
                        var pickingName = GetNamePicking(newPicking.VoucherType, applicationId);
                        newPicking.Name = pickingName.Result;
                        newPicking.EffectiveDate = DateTime.UtcNow;
                        newPicking.CreateTracking(actorId);
                    }
                    var listDetail = _dbContext.StockMoves.Where(s => s.PickingId == id && s.ApplicationId == applicationId).ToList();
                    listDetail.ForEach(item =>
                    {
                        // Throwing inside the ForEach lambda leaves the loop and reaches the
                        // catch, which rolls back every change made so far, including the
                        // picking's new state.
                        if (item.QtyDone > item.ProductQty)
                        {
                            throw new Exception("Số lượng hoàn thành không được lớn hơn nhu cầu!");
                        }
                        // Moves and lines take picking.State, a different property from the
                        // StateObj that was just assigned.
                        item.State = picking.State;
                        item.UpdateTracking(actorId);
                        var listbyzone = _dbContext.StockMoveLines.Where(s => s.MoveId == item.Id).ToList();
                        foreach (var itemZone in listbyzone)
                        {
                            //Nếu hoàn thành thì mặc định toàn bộ hàng hóa
                            if (picking.StateObj == StockStateEnum.Done)
                            {
                                itemZone.QtyDone = itemZone.ProductQty;
                            }
                            itemZone.State = picking.State;
                            itemZone.UpdateTracking(actorId);
                        }
                        _dbContext.StockMoveLines.UpdateRange(listbyzone);
                        // Switches on the requested stateObj; any other state only updates the
                        // existing moves and lines and never creates a new picking.
                        switch (stateObj)
                        {
                            case StockStateEnum.PartiallyDone:
                                // A null QtyDone counts as zero here. For example, ProductQty 10
                                // and QtyDone 4 give a remainder move of 6 with QtyDone 0 on the
                                // new picking.
                                if (item.QtyDone.GetValueOrDefault() < item.ProductQty)
                                {
                                    var stockMoveNew = AutoMapperUtils.AutoMap<Entities.StockMove, Entities.StockMove>(item);
                                    stockMoveNew.Id = Guid.NewGuid();
                                    stockMoveNew.ProductQty = item.ProductQty - item.QtyDone.GetValueOrDefault();
                                    stockMoveNew.QtyDone = 0;
                                    // The destination comes from newPicking, which is a copy of
                                    // the current picking, so the remainder keeps the same
                                    // destination.
                                    stockMoveNew.LocationDestId = newPicking.LocationDestId;
                                    stockMoveNew.LocationDestName = newPicking.LocationDestName;
                                    stockMoveNew.StateObj = StockStateEnum.Draft;
                                    stockMoveNew.Reference = newPicking.Name;
                                    stockMoveNew.PickingId = newPicking.Id;
                                    stockMoveNew.CreateTracking(actorId);
                                    stockMoveNew.UpdateTracking(actorId);
                                    listStockMove.Add(stockMoveNew);

                                    //Items
                                    var stocKMoveToZone = AutoMapperUtils.AutoMap<Entities.StockMove, Entities.StockMoveLine>(stockMoveNew);
                                    stocKMoveToZone.MoveId = stockMoveNew.Id;
                                    stocKMoveToZone.Id = Guid.NewGuid();
                                    listStockMoveLine.Add(stocKMoveToZone);
                                }
                                break;
                            case StockStateEnum.Done:
                                // This uses the lifted comparison on the nullable QtyDone, so a
                                // move whose QtyDone is null produces no remainder in the Done
                                // case, unlike the PartiallyDone case, which treats null as zero.
                                if (item.QtyDone < item.ProductQty)
                                {
                                    var stockMoveNew = AutoMapperUtils.AutoMap<Entities.StockMove, Entities.StockMove>(item);
                                    stockMoveNew.Id = Guid.NewGuid();
                                    // The remainder is ProductQty minus QtyDone. QuantityConvert
                                    // scales it by UnitFactor when one is set: remainder 6 with
                                    // UnitFactor 12 gives 72, and with no factor it stays 6.
                                    stockMoveNew.ProductQty = item.ProductQty - item.QtyDone;
                                    stockMoveNew.QuantityConvert = stockMoveNew.UnitFactor.HasValue ? stockMoveNew.ProductQty * stockMoveNew.UnitFactor.Value : stockMoveNew.ProductQty;
                                    stockMoveNew.StateObj = StockStateEnum.Draft;
                                    stockMoveNew.QtyDone = 0;
                                    // The source location is copied from the current picking, and
                                    // only CreateTracking is called for this remainder move.
                                    stockMoveNew.LocationSrcId = picking.LocationSrcId;
                                    stockMoveNew.LocationSrcName = picking.LocationSrcName;
                                    stockMoveNew.PickingId = newPicking.Id;
                                    stockMoveNew.Reference = newPicking.Name;
                                    stockMoveNew.CreateTracking(actorId);
                                    listStockMove.Add(stockMoveNew);

                                    //Items
                                    var stocKMoveToZone = AutoMapperUtils.AutoMap<Entities.StockMove, Entities.StockMoveLine>(stockMoveNew);
                                    stocKMoveToZone.MoveId = stockMoveNew.Id;
                                    stocKMoveToZone.Id = Guid.NewGuid();
                                    listStockMoveLine.Add(stocKMoveToZone);

                                }
                                break;
                            default:
                                break;
                        }
                    });
                    // The existing moves are updated after the loop has changed them; their lines
                    // were already passed to UpdateRange inside the loop.
                    _dbContext.StockMoves.UpdateRange(listDetail);
                    //Add repo chuyển tiếp nếu cần
                    if (listStockMove.Count > 0)
                    {
                        // The new picking is added only together with at least one remainder move,
                        // so a confirmation that fulfils every quantity creates no extra picking.
                        _dbContext.StockPickings.Add(newPicking);

                        _dbContext.StockMoves.AddRange(listStockMove);
                        _dbContext.StockMoveLines.AddRange(listStockMoveLine);
                    }
                    await _dbContext.SaveChangesAsync();
                    dbTran.Commit();// Chốt phiếu, xác nhận 
                    EditPickingOrderResponse response = new EditPickingOrderResponse();
                    // isComplete is left at its default unless no remainder moves were created.
                    if (listStockMove.Count == 0) response.isComplete = true;
                    return response;

                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    // The caught exception is rethrown after the rollback, so callers see the
                    // original message, such as "PickingNotFound" or the quantity check.
                    throw ex;
                }
            }

        }
        /// <summary>
        /// Loads one picking by id within the application, with its moves mapped to
        /// StockPickingDetail, and throws "PickingNotFound" when none matches. The queries run
        /// synchronously despite the async signature.
        /// </summary>
        public virtual async Task<StockModel> FindAsync(Guid applicationId, Guid id)
        {
            var stockPicking = _dbContext.StockPickings.FirstOrDefault(s => s.Id == id && s.ApplicationId == applicationId);
            if (stockPicking == null)
            {
                throw new Exception("PickingNotFound");
            }
            var stockmoves = _dbContext.StockMoves.Where(s => s.PickingId == stockPicking.Id && s.ApplicationId == applicationId).ToList();
            var stockpickingDetail = new List<StockPickingDetail>();
            foreach (var item in stockmoves)
            {
                stockpickingDetail.Add(AutoMapperUtils.AutoMap<Entities.StockMove, StockPickingDetail>(item));
            }
            var model = AutoMapperUtils.AutoMap<Entities.StockPicking, StockModel>(stockPicking);
            model.StockPickingDetails = stockpickingDetail;
            return model;
        }
        /// <summary>
        /// Finds a picking with the given source and destination locations that has at least one
        /// move whose ObjectId equals objectId in Guid string form. Returns it with all its moves.
        /// </summary>
        public virtual async Task<StockModel> FindAsync(Guid applicationId, Guid locationDestId, Guid locationSrcId, Guid objectId)
        {
            // FirstOrDefault has no ordering, so when several pickings match, which one is
            // returned is not fixed by this query. The Any subquery runs inside the same database
            // query.
            var stockPicking = _dbContext.StockPickings.FirstOrDefault(s => s.LocationDestId == locationDestId && s.LocationSrcId == locationSrcId && s.ApplicationId == applicationId && _dbContext.StockMoves.Any(m => m.PickingId == s.Id && m.ObjectId == objectId.ToString()));
            if (stockPicking == null)
            {
                throw new Exception("PickingNotFound");
            }
            var stockmoves = _dbContext.StockMoves.Where(s => s.PickingId == stockPicking.Id && s.ApplicationId == applicationId).ToList();
            var stockpickingDetail = new List<StockPickingDetail>();
            foreach (var item in stockmoves)
            {
                stockpickingDetail.Add(AutoMapperUtils.AutoMap<Entities.StockMove, StockPickingDetail>(item));
            }
            var model = AutoMapperUtils.AutoMap<Entities.StockPicking, StockModel>(stockPicking);
            model.StockPickingDetails = stockpickingDetail;
            return model;
        }
        /// <summary>
        /// Creates a locked draft picking whose name always comes from the voucher type's sequence,
        /// with model.Name ignored. Moves are numbered 5, 10, 15 and so on in input order. The
        /// response returns the id but a null name.
        /// </summary>
        public virtual async Task<CreateStockResponseModel> CreateStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            using (var dbTran = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    var stockPicking = AutoMapperUtils.AutoMap<StockPickingModel, Entities.StockPicking>(model);
                    stockPicking.Id = Guid.NewGuid();
                    var pickingName = GetNamePicking(stockPicking.VoucherType, applicationId);
                    stockPicking.Name = pickingName.Result;
                    stockPicking.StateObj = StockStateEnum.Draft;
                    // The picking is stored as locked and in Draft, and its moves and lines
                    // inherit that Draft state.
                    stockPicking.IsLocked = true;
                    stockPicking.ApplicationId = applicationId;
                    stockPicking.CreateTracking(actorId);
                    stockPicking.UpdateTracking(actorId);
                    await _dbContext.StockPickings.AddAsync(stockPicking);

                    // Only null is checked; an empty list simply adds no moves.
                    if (model.StockMoves != null)
                    {
                        // Sequence starts at 5 and increases by 5 per move, so three moves get 5,
                        // 10 and 15.
                        int squ = 5;
                        foreach (var item in model.StockMoves)
                        {

                            var parameter = AutoMapperUtils.AutoMap<StockMoveModel, Entities.StockMove>(item);
                            parameter.PickingId = stockPicking.Id;
                            parameter.Reference = stockPicking.Name;
                            parameter.Sequence = squ;
                            parameter.StateObj = stockPicking.StateObj;
                            parameter.Id = Guid.NewGuid();
                            parameter.ApplicationId = applicationId;
                            parameter.CreateTracking(actorId);
                            parameter.UpdateTracking(actorId);
                            _dbContext.StockMoves.Add(parameter);

                            if (item.Movelines != null && item.Movelines.Count > 0)
                            {
                                foreach (var y in item.Movelines)
                                {
                                    // As in CreatePickingOrder, the caller's move line objects are
                                    // changed and added directly rather than copied.
                                    y.Id = Guid.NewGuid();
                                    y.Reference = stockPicking.Name;
                                    y.ReferenceType = stockPicking.VoucherType;
                                    y.PickingId = stockPicking.Id;
                                    y.StateObj = stockPicking.StateObj;
                                    y.MoveId = parameter.Id;
                                    y.ApplicationId = applicationId;
                                    y.CreateTracking(actorId);
                                    y.UpdateTracking(actorId);
                                }
                                _dbContext.StockMoveLines.AddRange(item.Movelines);
                            }
                            squ = squ + 5;
                        }

                    }

                    await _dbContext.SaveChangesAsync();
                    dbTran.Commit();
                    return new CreateStockResponseModel
                    {
                        StockPickingId = stockPicking.Id,
                        StockPickingName = null
                    };

                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw new Exception("Có lỗi xảy ra");
                }
            }
        }
        /// <summary>
        /// Rewrites an editable picking: updates its header fields, deletes every move and line
        /// tied to it, and recreates them from model.StockPickingDetails. It returns isComplete
        /// false whenever it succeeds.
        /// </summary>
        public virtual async Task<EditPickingOrderResponse> EditPickingOrder(Guid applicationId, EditPickingOrderModel model, Guid actorId)
        {
            int cpt = 1;
            using (var dbTran = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    var picking = _dbContext.StockPickings.Find(model.Id);
                    if (picking == null)
                    {
                        throw new Exception("PickingNotFound");
                    }
                    // Pickings in Done can't be edited; the same check appears in ConfirmPicking
                    // and EditStockTransfer.
                    if (picking != null && picking.StateObj == StockStateEnum.Done)
                    {
                        throw new Exception("Tình trạng:hoàn thành");
                    }
                    // The effective date falls back to local DateTime.Now here, while
                    // EditStockTransfer falls back to DateTime.UtcNow.
                    picking.EffectiveDate = model.EffectiveDate ?? DateTime.Now;
                    // The source location changes only when a new one is supplied; the description
                    // is always overwritten, even with null.
                    if (model.LocationSrcId != null)
                    {
                        picking.LocationSrcId = model.LocationSrcId;
                        picking.LocationSrcName = model.LocationSrcName;
                    }
                    picking.Description = model.Description;
                    // TotalAmount is the sum of the details' amounts, or 0 when the detail list is
                    // null.
                    picking.TotalAmount = model.StockPickingDetails?.Sum(s => s.TotalAmount) ?? 0;
                    // The queries select moves and lines by PickingId; they are enumerated when
                    // RemoveRange is called and deleted at SaveChangesAsync, before the new rows
                    // are inserted in the same save.
                    var stockmoveForDelete = _dbContext.StockMoves.Where(s => s.PickingId == picking.Id);
                    var stockmoveLineForDelete = _dbContext.StockMoveLines.Where(s => s.PickingId == picking.Id);
                    _dbContext.StockMoves.RemoveRange(stockmoveForDelete);
                    _dbContext.StockMoveLines.RemoveRange(stockmoveLineForDelete);
                    if (model.StockPickingDetails != null && model.StockPickingDetails.Count > 0)
                    {
                        foreach (var item in model.StockPickingDetails)
                        {
                            var parameter = AutoMapperUtils.AutoMap<StockPickingDetail, Entities.StockMove>(item);
                            parameter.PickingId = picking.Id;
                            parameter.Reference = picking.Name;
                            parameter.Id = Guid.NewGuid();
                            parameter.ApplicationId = applicationId;
                            parameter.CreateTracking(actorId);
                            parameter.UpdateTracking(actorId);
                            _dbContext.StockMoves.Add(parameter);
                            // With auto-generation, one line of quantity 1 is added per unit of
                            // the move's ProductQty: ProductQty 3 gives three lines. A non-whole
                            // quantity such as 2.5 also gives three, and zero or less gives none.
                            if (item.IsAutoGenerateLine)
                            {
                                int lineCount = 0;
                                while (lineCount < parameter.ProductQty)
                                {
                                    var autozonemove = AutoMapperUtils.AutoMap<Entities.StockMove, Entities.StockMoveLine>(parameter);
                                    autozonemove.Id = Guid.NewGuid();
                                    autozonemove.Reference = picking.Name;
                                    autozonemove.ReferenceType = picking.VoucherType;
                                    autozonemove.PickingId = picking.Id;
                                    autozonemove.MoveId = parameter.Id;
                                    autozonemove.ProductQty = cpt;
                                    autozonemove.ApplicationId = applicationId;
                                    autozonemove.CreateTracking(actorId);
                                    autozonemove.UpdateTracking(actorId);
                                    _dbContext.StockMoveLines.Add(autozonemove);
                                    lineCount++;
                                }
                            }
                            else
                            {
                                var stockMoveZone = AutoMapperUtils.AutoMap<Entities.StockMove, Entities.StockMoveLine>(parameter);
                                stockMoveZone.Id = Guid.NewGuid();
                                stockMoveZone.Reference = picking.Name;
                                stockMoveZone.ReferenceType = picking.VoucherType;
                                stockMoveZone.PickingId = picking.Id;
                                stockMoveZone.MoveId = parameter.Id;
                                stockMoveZone.ApplicationId = applicationId;
                                stockMoveZone.CreateTracking(actorId);
                                stockMoveZone.UpdateTracking(actorId);
                                _dbContext.StockMoveLines.Add(stockMoveZone);
                            }
                        }
                    }
                    await _dbContext.SaveChangesAsync();
                    dbTran.Commit();
                    return new EditPickingOrderResponse
                    {
                        isComplete = false,
                    };

                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Rewrites a stock transfer. It updates the source and destination locations, the
        /// description and the effective date, then replaces all moves and lines. Incoming move
        /// lines are copied, and a move with no lines gets one line mapped from the move itself.
        /// </summary>
        public virtual async Task<EditPickingOrderResponse> EditStockTransfer(Guid applicationId, StockPickingModel model, Guid actorId)
        {
            using (var dbTran = _dbContext.Database.BeginTransaction())
            {
                try
                {
                    var picking = _dbContext.StockPickings.Find(model.Id);
                    if (picking == null)
                    {
                        throw new Exception("PickingNotFound");
                    }
                    if (picking != null && picking.StateObj == StockStateEnum.Done)
                    {
                        throw new Exception("Tình trạng:hoàn thành");
                    }
                    // When the model gives no effective date, the current UTC time is used.
                    picking.EffectiveDate = model?.EffectiveDate == null ? DateTime.UtcNow : model?.EffectiveDate;
                    if (model.LocationSrcId != null)
                    {
                        picking.LocationSrcId = model.LocationSrcId;
                        picking.LocationSrcName = model.LocationSrcName;
                    }
                    if (model.LocationSrcId != null)
                    {
                        picking.LocationSrcId = model.LocationSrcId;
                        picking.LocationSrcName = model.LocationSrcName;
                    }
                    // The destination is overwritten unconditionally, so a model without a
                    // destination clears it.
                    picking.LocationDestId = model.LocationDestId;
                    picking.LocationDestName = model.LocationDestName;
                    picking.Description = model.Description;
                    var stockmoveForDelete = _dbContext.StockMoves.Where(s => s.PickingId == picking.Id);
                    var stockmoveLineForDelete = _dbContext.StockMoveLines.Where(s => s.PickingId == picking.Id);
                    _dbContext.StockMoves.RemoveRange(stockmoveForDelete);
                    _dbContext.StockMoveLines.RemoveRange(stockmoveLineForDelete);
                    if (model.StockMoves != null)
                    {
                        // Moves are renumbered from 5 in steps of 5, as in CreateStockTransfer.
                        int squ = 5;
                        foreach (var item in model.StockMoves)
                        {
                            var parameter = AutoMapperUtils.AutoMap<Models.StockMove.StockMoveModel, Entities.StockMove>(item);
                            parameter.Id = Guid.NewGuid();
                            parameter.PickingId = picking.Id;
                            parameter.Reference = picking.Name;
                            parameter.Sequence = squ;
                            // Moves and copied lines take the picking's current StateObj, which
                            // can't be Done at this point because of the check above.
                            parameter.StateObj = picking.StateObj;
                            parameter.ApplicationId = applicationId;
                            parameter.CreateTracking(actorId);
                            parameter.UpdateTracking(actorId);
                            _dbContext.StockMoves.Add(parameter);
                            if (item.Movelines != null && item.Movelines.Count > 0)
                            {
                                foreach (var y in item.Movelines)
                                {
                                    // Each incoming line is mapped into a new entity instead of
                                    // being added directly, so the caller's objects are not
                                    // tracked or changed.
                                    var zone = AutoMapperUtils.AutoMap<Entities.StockMoveLine, Entities.StockMoveLine>(y);
                                    zone.Id = Guid.NewGuid();
                                    zone.Reference = picking.Name;
                                    zone.ReferenceType = picking.VoucherType;
                                    zone.PickingId = picking.Id;
                                    zone.StateObj = picking.StateObj;
                                    zone.MoveId = parameter.Id;
                                    zone.ApplicationId = applicationId;
                                    zone.CreateTracking(actorId);
                                    zone.UpdateTracking(actorId);
                                    _dbContext.StockMoveLines.Add(zone);
                                }
                            }
                            else
                            {
                                // The fallback line carries the whole move quantity and does not
                                // set StateObj explicitly.
                                var zone = AutoMapperUtils.AutoMap<Entities.StockMove, Entities.StockMoveLine>(parameter);
                                zone.Id = Guid.NewGuid();
                                zone.Reference = picking.Name;
                                zone.ReferenceType = picking.VoucherType;
                                zone.PickingId = picking.Id;
                                zone.MoveId = parameter.Id;
                                zone.ApplicationId = applicationId;
                                zone.CreateTracking(actorId);
                                zone.UpdateTracking(actorId);
                                _dbContext.StockMoveLines.Add(zone);
                            }
                            squ = squ + 5;
                        }

                    }

                    await _dbContext.SaveChangesAsync();
                    dbTran.Commit();
                    return new EditPickingOrderResponse
                    {
                        isComplete = false
                    };

                }
                catch (Exception ex)
                {
                    dbTran.Rollback();
                    throw ex;
                }
            }
        }
        #region Cache
        /// <summary>
        /// Removes the application's cached picking entry under the key from BuildCacheKey.
        /// </summary>
        public void InvalidCache(Guid applicationId)
        {
            var cacheKey = BuildCacheKey(applicationId);
            _cacheService.Remove(cacheKey);
        }

        /// <summary>
        /// The key has the form "StockPicking-all-" followed by the application Guid.
        /// </summary>
        private string BuildCacheKey(Guid applicationId)
        {
            return $"{CachePrefix}all-{applicationId}";
        }
        #endregion
    }
}
