/*
 * Coordinates stock moves and their move lines through two repositories. Each move is stored or
 * read through the move repository and mapped to a StockMoveModel. Its lines are then read,
 * patched or deleted through the line repository, with the move's Id as the MoveId link. Saves
 * write all moves first and then the lines supplied with each input move, while state changes and
 * deletions run on moves before their lines. Inventory adjustments become done move requests that
 * go through the same save path.
 */
using AutoMapper;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockMove
{
	using StockMove = global::GALREVAN.SWarehouse.Entities.StockMove;
	using StockMoveLine = global::GALREVAN.SWarehouse.Entities.StockMoveLine;

	public class StockMoveService : IStockMoveService
	{
		/// <summary>
		/// The move repository holds the move records, and the line repository holds lines tied to
		/// a move by MoveId.
		/// </summary>
		private IStockMoveRepository _stockMoveRepository;
		private readonly IStockMoveLineRepository _stockMoveLineRepository;


		public StockMoveService(IStockMoveRepository StockMoveRepository, IStockMoveLineRepository stockMoveLineRepository)
		{
			_stockMoveRepository = StockMoveRepository;
			_stockMoveLineRepository = stockMoveLineRepository;
		}

		/// <summary>
		/// When IsGetAllDetails is true, each returned move costs one extra line query, so five
		/// moves mean five line queries; when it is null or false, Movelines keeps whatever the
		/// mapping produced.
		/// </summary>
		public virtual async Task<IEnumerable<StockMoveModel>> ListAllAsync(Guid applicationId, StockMoveQueryModel queryModel)
		{
			List<StockMoveModel> result = new List<StockMoveModel>();
			var stockMove = await _stockMoveRepository.ListAllAsync(applicationId, queryModel);
			foreach (var item in stockMove)
			{
				var stockMoveModel = item.AutoMap<StockMove, StockMoveModel>();
				if (queryModel.IsGetAllDetails.HasValue)
				{
					if (queryModel.IsGetAllDetails.Value)
					{
						stockMoveModel.Movelines = (await _stockMoveLineRepository.ListAllAsync(applicationId, new StockMoveLineQueryModel { MoveId = stockMoveModel.Id })).ToList();
					}
				}
				result.Add(stockMoveModel);
			}
			return result;
		}

		/// <summary>
		/// Paging counters are copied unchanged from the repository page and only Content is
		/// mapped; move lines are never loaded here.
		/// </summary>
		public virtual async Task<Pagination<StockMoveModel>> GetFilterAsync(Guid applicationId, StockMoveQueryModel queryModel)
		{
			var stockMove = await _stockMoveRepository.GetFilterAsync(applicationId, queryModel);
			List<StockMoveModel> lstRes = new List<StockMoveModel>();
			Pagination<StockMoveModel> res = new Pagination<StockMoveModel>
			{
				TotalPages = stockMove.TotalPages,
				TotalRecords = stockMove.TotalRecords,
				CurrentPage = stockMove.CurrentPage,
				PageSize = stockMove.PageSize,
				NumberOfRecords = stockMove.NumberOfRecords
			};

			foreach (var item in stockMove.Content)
			{
				lstRes.Add(item.AutoMap<StockMove, StockMoveModel>());
			}
			res.Content = lstRes;
			return res;
		}

		public virtual async Task<StockMoveModel> FindAsync(Guid applicationId, Guid Id)
		{
			// This overload always attaches the move's lines.
			return (await FindAsync(applicationId, Id, true));
		}
		public virtual async Task<StockMoveModel> FindAsync(Guid applicationId, Guid Id, bool isGetStockMoveLine)
		{
			var Item = (await _stockMoveRepository.FindAsync(applicationId, Id));
			var stockMove = Item.AutoMap<StockMove, StockMoveModel>();
			if (isGetStockMoveLine)
			{
				// Lines are selected by MoveId, taken from the mapped move's Id.
				stockMove.Movelines = (await _stockMoveLineRepository.ListAllAsync(applicationId, new StockMoveLineQueryModel { MoveId = stockMove.Id })).ToList();
			}
			return stockMove;
		}

		public virtual async Task<StockMoveModel> SaveAsync(Guid applicationId, StockMoveRequestModel model, Guid actorId)
		{
			// The single request is wrapped in a one-element array, and the first saved move is
			// returned, or null if the repository returns none.
			return (await SaveAsync(applicationId, new[] { model }, true, actorId)).FirstOrDefault();
		}

		public virtual async Task<IEnumerable<StockMoveModel>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> model, Guid actorId)
		{
			return await SaveAsync(applicationId, model, true, actorId);
		}

		public virtual async Task<IEnumerable<StockMoveModel>> SaveAsync(Guid applicationId, IEnumerable<StockMoveRequestModel> model, bool isRecreateStockMoveLine, Guid actorId)
		{
			List<StockMoveModel> result = new List<StockMoveModel>();
			// All moves are written in one repository call before any line is touched, so the
			// moves are stored even if a later line patch throws.
			var rs = await _stockMoveRepository.SaveAsync(applicationId, model, actorId);
			foreach (var updated in rs)
			{
				var stockMove = updated.AutoMap<StockMove, StockMoveModel>();
				// Each saved move is matched to the input with the same Id. A saved move with no
				// matching input, or whose input has null Movelines, gets no line write and keeps
				// Movelines as mapped.
				var modelIput = model.FirstOrDefault(x => x.Id == updated.Id);
				if (modelIput != null && modelIput.Movelines != null)
				{
					// Every submitted line is stamped with the parent's Id, Reference and
					// ReferenceType before patching, overwriting those fields from the caller.
					foreach (var item in modelIput.Movelines)
					{
						item.MoveId = modelIput.Id;
						item.Reference = modelIput.Reference;
						item.ReferenceType = modelIput.ReferenceType;
					}
					stockMove.Movelines = (await _stockMoveLineRepository.PatchUpdateAsync(applicationId, modelIput.Movelines, actorId)).ToList();
				}

				result.Add(stockMove);
			}

			return result;
		}

		public virtual async Task<IEnumerable<StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj, Guid actorId)
		{
			// This overload always cascades the new state to the lines.
			return await UpdateState(applicationId, model, stateObj, true, actorId);
		}
		public virtual async Task<IEnumerable<StockMove>> UpdateState(Guid applicationId, StockMoveUpdateStateRequestModel model, StockStateEnum stateObj, bool isUpdateStateStockMoveLine, Guid actorId)
		{
			// Moves are updated first so that the Ids of the moves the repository returns can
			// select the lines to update.
			var res = await _stockMoveRepository.UpdateState(applicationId, model, stateObj, actorId);
			if (isUpdateStateStockMoveLine)
			{
				// Lines are chosen by the request's picking and reference together with those move
				// Ids; IsDistinctObject is true only when the target state is Done.
				var resSML = await _stockMoveLineRepository.ListAllAsync(applicationId, new StockMoveLineQueryModel
				{
					PickingId = model.PickingId,
					MoveIds = res.Select(x => (Guid?)x.Id).ToList(),
					Reference = model.Reference,
					ReferenceType = model.ReferenceType,
					IsDistinctObject = stateObj == StockStateEnum.Done,
				});
				await _stockMoveLineRepository.UpdateState(applicationId, resSML, stateObj, actorId);
			}
			// Only the moves come back to the caller; the updated lines are not returned.
			return res;
		}

		public virtual async Task<IEnumerable<StockMoveModel>> CreateInventoryAdjustment(Guid applicationId,
			CreateInventoryAdjustmentModel model, Guid actorId)
		{
			List<StockMoveRequestModel> lstRes = new List<StockMoveRequestModel>();
			// Order records the input position, giving 0 for the first move, 1 for the second and
			// so on, while Sequence is 1 for every move.
			int order = 0;
			foreach (var item in model.StockMoves)
			{
				var itemResult = new StockMoveRequestModel
				{
					Sequence = 1,
					Name = item.Name,
					Origin = item.Reference,
					ObjectId = item.ObjectId,
					ObjectCode = item.ObjectCode,
					ObjectName = item.ObjectName,
					ObjectType = item.ObjectType,
					LocationSrcId = item.LocationSrcId,
					LocationSrcName = item.LocationSrcName,
					LocationDestId = item.LocationDestId,
					LocationDestName = item.LocationDestName,
					ProductQty = item.ProductQty,
					QtyDone = item.QtyDone,
					UnitId = item.UnitId,
					Unit = item.Unit,
					Movelines = item.Movelines,
					IsDone = true,
					ToRefund = false,
					StateObj = StockStateEnum.Done,
					Scrapped = false,
					Additional = false,
					Date = DateTime.Now,
					Order = order,
					ProcureMethod = "Make to stock",
				};
				// When a move arrives without lines, one Done line is built from the move itself,
				// with LotProducedQty equal to QtyDone. For example, ProductQty 10 and QtyDone 8
				// yield a single line with ProductQty 10, QtyDone 8 and LotProducedQty 8. ObjectId
				// is stored in its string form, or null when the move has none.
				if (item.Movelines == null || item.Movelines.Count == 0)
				{
					var itemDetails = new StockMoveLineRequestModel
					{
						ObjectId = item.ObjectId?.ToString(),
						ObjectCode = item.ObjectCode,
						ObjectName = item.ObjectName,
						ObjectType = item.ObjectType,
						LocationSrcId = item.LocationSrcId,
						LocationSrcName = item.LocationSrcName,
						LocationDestId = item.LocationDestId,
						LocationDestName = item.LocationDestName,
						ProductQty = item.ProductQty,
						QtyDone = item.QtyDone,
						UnitId = item.UnitId,
						Unit = item.Unit,
						StateObj = StockStateEnum.Done,
						LotProducedQty = item.QtyDone,
					};
					itemResult.Movelines = new List<StockMoveLineRequestModel> { itemDetails };
				}
				order++;
				lstRes.Add(itemResult);
			}
			// Goes through the public save overload, so each generated or supplied line set is
			// patched against its saved move.
			return await SaveAsync(applicationId, lstRes, actorId);
		}

		public virtual async Task<StockMoveModel> DeleteAsync(Guid applicationId, Guid id)
		{
			// The move is removed first; every line whose MoveId equals its Id is then deleted,
			// and the deleted lines are attached to the returned model.
			var rs = await _stockMoveRepository.DeleteAsync(applicationId, id);
			var result = rs.AutoMap<StockMove, StockMoveModel>();
			result.Movelines = (await _stockMoveLineRepository.DeleteManyAsync(applicationId, new StockMoveLineQueryModel { MoveId = result.Id })).ToList();
			return result;
		}

		public virtual async Task<IEnumerable<StockMoveModel>> DeleteManyAsync(Guid applicationId, DeleteStockMoveRequestModel request)
		{
			var rs = await _stockMoveRepository.DeleteManyAsync(applicationId, request);
			IList<StockMoveModel> result = new List<StockMoveModel>();
			// Each removed move triggers its own line deletion call, so deleting three moves makes
			// three line deletion calls.
			foreach (var item in rs)
			{
				var itemResult = item.AutoMap<StockMove, StockMoveModel>();
				itemResult.Movelines = (await _stockMoveLineRepository.DeleteManyAsync(applicationId, new StockMoveLineQueryModel { MoveId = itemResult.Id })).ToList();
				result.Add(itemResult);
			}
			return result;
		}

		private async Task<IEnumerable<StockMoveLine>> CreateStockMoveLine(Guid applicationId, StockMoveRequestModel stockMove, Guid actorId)
		{
			// Each supplied line is copied field by field, but MoveId is forced to the parent's Id
			// whatever the line carried.
			var movelines = stockMove.Movelines.Select(x => new StockMoveLineRequestModel
			{
				Id = x.Id,
				PickingId = x.PickingId,
				MoveId = stockMove.Id,
				ObjectId = x.ObjectId,
				ObjectCode = x.ObjectCode,
				ObjectName = x.ObjectName,
				ObjectType = x.ObjectType,
				LocationSrcId = x.LocationSrcId,
				LocationSrcName = x.LocationSrcName,
				LocationDestId = x.LocationDestId,
				LocationDestName = x.LocationDestName,
				Reference = x.Reference,
				ReferenceType = x.ReferenceType,
				StateObj = x.StateObj,
				ProductQty = x.ProductQty,
				QtyDone = x.QtyDone,
				IsDone = x.IsDone,
				IsMark = x.IsMark,
				LotProducedQty = x.LotProducedQty,
				QuantityConvert = x.QuantityConvert,
				Note = x.Note,
				MetadataContentObjs = x.MetadataContentObjs,
				PackageId = x.PackageId,
				PackageLevelId = x.PackageLevelId,
				Unit = x.Unit,
				UnitId = x.UnitId,
			});
			// Unlike the save path, this passes false as an extra argument to the line
			// repository's patch.
			return await _stockMoveLineRepository.PatchUpdateAsync(applicationId, movelines, actorId, false);
		}
	}
}
