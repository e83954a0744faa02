/*
 * Declares the asynchronous contract for listing, patching, changing the state of and deleting
 * StockMoveLine entities, with an application id first in each call. One StockMoveLineQueryModel
 * drives three read shapes: a plain sequence, a Pagination page and a LotDetailModel projection.
 * Patches take StockMoveLineRequestModel values plus an actor id, while state changes take entity
 * instances directly.
 */
using GALREVAN.Framework.Business;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockMoveLine;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business.Stock.StockMoveLine
{
    public interface IStockMoveLineRepository
    {
        #region List
        Task<IEnumerable<Entities.StockMoveLine>> ListAllAsync(Guid applicationId, StockMoveLineQueryModel model);
        Task<Pagination<Entities.StockMoveLine>> GetAllAsync(Guid applicationId, StockMoveLineQueryModel model);
        Task<IEnumerable<LotDetailModel>> GetListTreeInLocation(Guid applicationId, StockMoveLineQueryModel model);
        #endregion List

        #region Create - Update
        Task<Entities.StockMoveLine> FindAsync(Guid applicationId, Guid id);
        Task<Entities.StockMoveLine> PatchUpdateAsync(Guid applicationId, StockMoveLineRequestModel model, Guid actorId);
        Task<IEnumerable<Entities.StockMoveLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId);
        /// <summary>
        /// Same inputs as the batch overload above plus an ignoreIfNotExist flag, so the caller
        /// sets that choice explicitly.
        /// </summary>
        Task<IEnumerable<Entities.StockMoveLine>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockMoveLineRequestModel> models, Guid actorId, bool ignoreIfNotExist);
        Task<IEnumerable<Entities.StockMoveLine>> UpdateState(Guid applicationId, IEnumerable<Entities.StockMoveLine> models, Entities.Enums.StockStateEnum stateObj, Guid actorId);
        #endregion Create - Update

        #region Delete
        Task<IEnumerable<Entities.StockMoveLine>> DeleteManyAsync(Guid applicationId, List<Guid> ids);
        Task<IEnumerable<Entities.StockMoveLine>> DeleteManyAsync(Guid applicationId, StockMoveLineQueryModel queryModel);
        #endregion Delete
    }
}
