/*
 * Manages stock move lines and ties them to pickings, inventories and quants. It reads lines
 * through the repository and builds per-object tracing histories, dating each line from the
 * picking or inventory whose Id equals its PickingId. Patch updates go straight to the repository.
 * It also changes line states, and when lines become Done their done quantities are sent to the
 * quant service; if that call throws, the lines are set back to Draft and an ArgumentException is
 * raised. Both tracing methods load every picking and inventory of the application and match them
 * in memory.
 */
using AutoMapper;
using AutoMapper.Internal;
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using System;
using System.Threading.Tasks;
using GALREVAN.SWarehouse.Models.Stock;
using GALREVAN.SWarehouse.Entities;
using System.Linq;
using System.Collections.Generic;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Business.Stock.StockPicking;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using System.ComponentModel.DataAnnotations;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Business.Models.StockInventory;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.SWarehouse.Business.Stock.StockMoveLine
{
	/// <summary>
	/// Service for Stock StockMoveLine
	/// </summary>
	public class StockMoveLineService : IStockMoveLineService
	{
		/// <summary>
		/// Set once by the constructor. The tracing methods use all three repositories, while
		/// UpdateState uses the move line repository and the quant service.
		/// </summary>
		private IStockMoveLineRepository _stockMoveLineRepository;
        private IStockPickingRepository _stockPickingRepository;
        private IStockInventoryRepository _stockInventoryRepository;
		private readonly IStockQuantService _stockQuantService;

        /// <summary>
        /// .ctor
        /// </summary>
        public StockMoveLineService(IStockMoveLineRepository stockMoveLineRepository
            ,IStockPickingRepository stockPickingRepository
            ,IStockInventoryRepository stockInventoryRepository
            , IStockQuantService stockQuantService)
        {
			_stockMoveLineRepository = stockMoveLineRepository;
            _stockPickingRepository = stockPickingRepository;
            _stockInventoryRepository = stockInventoryRepository;
            _stockQuantService = stockQuantService;
        }

        /// <summary>
		/// Returns collection for StockMoveLine
		/// </summary>
		public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockMoveLine>> ListAllAsync(Guid applicationId, StockMoveLineQueryModel queryModel)
        {
            // Passes the query model to the repository unchanged, so all filtering and sorting
            // happen there.
            return await _stockMoveLineRepository.ListAllAsync(applicationId, queryModel);
		}

        /// <summary>
        /// Builds the Done history of one object, with each line dated by its picking or inventory
        /// and ordered by that date.
        /// </summary>
        public virtual async Task<IEnumerable<TracingQuantByObjectDetailsModel>> GetTracingQuantByObject(Guid applicationId, Guid objectId)
        {
            var result = new List<TracingQuantByObjectDetailsModel>();
            // All pickings and inventories of the application are loaded up front, so each line is
            // matched by a linear in-memory search; the cost grows with the total number of
            // documents, not with the number of lines.
            var stockPickings = await _stockPickingRepository.ListAllAsync(applicationId);
            var stockInventories = await _stockInventoryRepository.ListAllAsync(applicationId, new StockInventoryQueryModel());
            // Lines come sorted ascending by CreatedOnDate. The final OrderBy is stable, so lines
            // with equal DateDone keep this creation order.
            var listData = await _stockMoveLineRepository.ListAllAsync(applicationId, new StockMoveLineQueryModel()
            {
                ObjectId = objectId.ToString(),
                StateObj = StockStateEnum.Done,
                Sort = "+CreatedOnDate"
            });

            if (listData != null)
            {
                foreach (var x in listData)
                {
                    var mapping = AutoMapperUtils.AutoMap<GALREVAN.SWarehouse.Entities.StockMoveLine, TracingQuantByObjectDetailsModel>(x);
                    var stockPicking = stockPickings.FirstOrDefault(x => x.Id == mapping.PickingId);
                    // PickingId is checked against both picking and inventory ids. If both match,
                    // the inventory VoucherDate wins because it is assigned second. If neither
                    // matches, DateDone keeps the mapped value.
                    var stockInventory = stockInventories.FirstOrDefault(x => x.Id == mapping.PickingId);
                    if(stockPicking != null)
                    {
                        mapping.DateDone = stockPicking.DateDone;
                    }
                    if(stockInventory != null)
                    {
                        mapping.DateDone = stockInventory.VoucherDate;
                    }
                    result.Add(mapping);
                }
            }
            // A null listData yields an empty sequence rather than null.
            return result.OrderBy(x => x.DateDone);
        }

        /// <summary>
        /// Returns collection for tracing with query model
        /// </summary>
        public virtual async Task<Pagination<TracingQuantByObjectModel>> GetTracingQuantOfListObject(Guid applicationId, StockMoveLineQueryModel model)
        {
            // Works in two passes. The first query returns one page of distinct objects, and its
            // paging counters are copied to the result. The second query fetches every Done line
            // of those objects, which are then grouped per object.
            var result = new Pagination<TracingQuantByObjectModel>();
            // This writes into the caller's model, so the caller sees IsDistinctObject and
            // StateObj changed after the call.
            model.IsDistinctObject = true;
            model.StateObj = StockStateEnum.Done;
            var sml = await _stockMoveLineRepository.GetAllAsync(applicationId, model);
            // When nothing matches, the result keeps its default paging values and Content is
            // never assigned.
            if (sml != null && sml.TotalRecords > 0) 
            { 
                result.TotalRecords = sml.TotalRecords;
                result.NumberOfRecords = sml.NumberOfRecords;
                result.TotalPages = sml.TotalPages;
                result.CurrentPage = sml.CurrentPage;
                result.PageSize = sml.PageSize;
                // PageSize int.MaxValue with CurrentPage 1 returns all lines of the page's objects
                // in one call. The text filters and ListId are copied so the detail lines obey the
                // same filter as the first pass.
                var queryModel = new StockMoveLineQueryModel()
                {
                    ListTextSearch = model.ListTextSearch,
                    FullTextSearch = model.FullTextSearch,
                    ListId = model.ListId,
                    PageSize = int.MaxValue,
                    CurrentPage = 1,
                    ListObjectId = sml.Content.Select(s => s.ObjectId).ToList(),
                    StateObj = StockStateEnum.Done
                };
                var smlAll = await _stockMoveLineRepository.GetAllAsync(applicationId, queryModel);
                if (smlAll != null && smlAll.TotalRecords > 0)
                {
                    var data = smlAll.Content.ToList();
                    var stockPickings = await _stockPickingRepository.ListAllAsync(applicationId);
                    var stockInventories = await _stockInventoryRepository.ListAllAsync(applicationId, new StockInventoryQueryModel());

                    // Groups appear in the order each ObjectId first occurs in smlAll. ObjectName
                    // is taken from the group's first line.
                    var mapping = data.GroupBy(sq => sq.ObjectId)
                        .Select(g => new TracingQuantByObjectModel
                        {
                            ObjectId = g.Key,
                            ObjectName = g.FirstOrDefault() != null ? g.FirstOrDefault().ObjectName : "",
                            TracingQuantByObjectDetails = AutoMapperUtils.AutoMap<GALREVAN.SWarehouse.Entities.StockMoveLine, TracingQuantByObjectDetailsModel>(g.ToList())
                        }).ToList();
                    mapping.ForEach(x =>
                    {
                        if(x.TracingQuantByObjectDetails != null && x.TracingQuantByObjectDetails.Any())
                        {
                            x.TracingQuantByObjectDetails.ForEach(z =>
                            {
                                var stockPicking = stockPickings.FirstOrDefault(c => c.Id == z.PickingId);
                                // Uses the same precedence as the single-object method: a matching
                                // inventory's VoucherDate overrides a matching picking's DateDone.
                                var stockInventory = stockInventories.FirstOrDefault(s => s.Id == z.PickingId);
                                if (stockPicking != null)
                                {
                                    z.DateDone = stockPicking.DateDone;
                                }
                                if (stockInventory != null)
                                {
                                    z.DateDone = stockInventory.VoucherDate;
                                }
                            });
                            // Sorts only the details inside each object; the order of the objects
                            // themselves is left as grouped.
                            x.TracingQuantByObjectDetails = x.TracingQuantByObjectDetails.OrderBy(y => y.DateDone).ToList();
                        }
                    });
                    result.Content = mapping;
                }
            }
            return result;
        }


        /// <summary>
        /// Patch update for List
        /// </summary>
        public virtual async Task<GALREVAN.SWarehouse.Entities.StockMoveLine> PatchUpdateAsync(Guid applicationId, StockMoveLineRequestModel model, Guid actorId)
        {
            // Wraps the single model in an array and returns the first result, or null if the
            // repository returns nothing for it.
            return (await PatchUpdateAsync(applicationId, new StockMoveLineRequestModel[] { model }, actorId)).FirstOrDefault();
        }

        /// <summary>
        /// Patch update for List
        /// </summary>
        public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockMoveLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId)
        {
            // ignoreIfNotExist defaults to true here, so the repository receives true for models
            // with no existing record.
            return await PatchUpdateAsync(applicationId, models, actorId, true);
        }

        /// <summary>
        /// Patch update for List
        /// </summary>
        public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockMoveLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId, bool ignoreIfNotExist)
        {
            // Passes the models to the repository unchanged.
            return await _stockMoveLineRepository.PatchUpdateAsync(applicationId, models, actorId, ignoreIfNotExist);
        }


        public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockMoveLine>> UpdateState(Guid applicationId, StockMoveLineUpdateStateRequestModel model, StockStateEnum stateObj, Guid actorId)
        {
            // By default no stock quant is requested in the destination location.
            return await UpdateState(applicationId, model, stateObj, false, actorId);
        }

        public virtual async Task<IEnumerable<GALREVAN.SWarehouse.Entities.StockMoveLine>> UpdateState(Guid applicationId, StockMoveLineUpdateStateRequestModel model, StockStateEnum stateObj, bool isCreateStockQuantInDestLocation, Guid actorId)
        {
            // Selects lines by picking, move, reference and reference type. IsDistinctObject is
            // set only when the target state is Done.
            var stockMoveLines = await ListAllAsync(applicationId, new StockMoveLineQueryModel()
            {
                PickingId = model.PickingId,
                MoveId = model.MoveId,
                Reference = model.Reference,
                ReferenceType = model.ReferenceType,
                IsDistinctObject = stateObj == StockStateEnum.Done
            });
            
            // The new state is saved before quants are touched, which is why the catch block must
            // write the lines back.
            var updatedStockMoveLines = await _stockMoveLineRepository.UpdateState(applicationId, stockMoveLines, stateObj, actorId);
            try
            {
                if (stateObj == StockStateEnum.Done)
                {
                    // Builds one quant request per updated line, with Quantity taken from QtyDone.
                    // Select is lazy, so the sequence is enumerated inside SaveQuantityStockQuant,
                    // and any exception raised while projecting also lands in the catch.
                    var saveQuantityStockQuantRequestModel = updatedStockMoveLines.Select(x => new SaveQuantityStockQuantRequestModel
                    {
                        ObjectId = x.ObjectId,
                        ObjectName = x.ObjectName,
                        ObjectCode = x.ObjectCode,
                        ObjectType = x.ObjectType,
                        LocationSrcId = x.LocationSrcId,
                        LocationSrcName = x.LocationSrcName,
                        LocationDestId = x.LocationDestId,
                        LocationDestName = x.LocationDestName,
                        Quantity = x.QtyDone,
                        PackageId = x.PackageId,
                        PackageName = x.PackageName,
                        LotId = x.LotId,
                        LotName = x.LotName,
                        Unit = x.Unit,
                        UnitId = x.UnitId,
                        PickingId = x.PickingId,
                        ReferenceType = x.ReferenceType
                    });
                    // Forwards the flag that decides whether a stock quant is created in the
                    // destination location.
                    await _stockQuantService.SaveQuantityStockQuant(applicationId, saveQuantityStockQuantRequestModel, actorId, isCreateStockQuantInDestLocation);
                }
            }
            catch (Exception ex)
            {
                // Sets the same lines to Draft whatever state they had before the call. Only the
                // message is rethrown, so the original exception type and stack trace are not
                // carried along.
                updatedStockMoveLines = await _stockMoveLineRepository.UpdateState(applicationId, stockMoveLines, StockStateEnum.Draft, actorId);
                throw new ArgumentException(ex.Message);
            }
            // For any state other than Done, the repository result is returned without touching
            // quants.
            return updatedStockMoveLines;
        }
    }
}
