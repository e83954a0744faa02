/*
 * Declares the storage contract for StockQuant entities: sequence and paged listing, counts per
 * object id, three kinds of lookup, single and batch saves and patches, and deletes by ids or by
 * package. The comments above the string message keys split them into a listing group and a
 * validation group.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Business.Models.StockQuant;

namespace GALREVAN.SWarehouse.Business.Stock.StockQuant
{
    public interface IStockQuantRepository
    {
        #region Properties
        // list
        public const string Message_NotFound = "StockQuantNotFound";
        // validate
        public const string Message_NameContainSlashCharacter = "StockQuantNameContainSlashCharacter";
        public const string Message_StockQuantUsed = "StockQuantUsed";
        public const string Message_StockQuantExportGreaterThanStockQuantInWarehouse = "StockQuantExportGreaterThanStockQuantInWarehouse";

        #endregion Properties

        #region List
        Task<IEnumerable<Entities.StockQuant>> ListAllAsync(Guid applicationId, GALREVAN.SWarehouse.Models.Stock.StockQuantQueryModel model);
        Task<Pagination<Entities.StockQuant>> GetAllAsync(Guid applicationId, GALREVAN.SWarehouse.Models.Stock.StockQuantQueryModel model);
        /// <summary>
        /// Takes a list of string object ids and yields one sequence of
        /// StockQuantCountByObjectIdModel rows for the whole list.
        /// </summary>
        Task<IEnumerable<StockQuantCountByObjectIdModel>> CountByObjectIdAsync(Guid applicationId, List<string> objectIds);
        #endregion List

        #region Find
        Task<Entities.StockQuant> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Finds a quant by a string object id combined with four nullable ids for location,
        /// package, lot and unit, so the caller may leave any of the four null.
        /// </summary>
        Task<Entities.StockQuant> FindAsync(Guid applicationId, string objectId, Guid? locationId, Guid? packageId, Guid? lotId, Guid? unitId);
        /// <summary>
        /// Takes a lot id and returns a single StockQuant rather than a sequence, so at most one
        /// entity comes back.
        /// </summary>
        Task<Entities.StockQuant> FindAsyncByLotId(Guid applicationId, Guid id);
        #endregion Find

        #region Create - Update
        Task<Entities.StockQuant> SaveAsync(Guid applicationId, Entities.StockQuant stockQuant, Guid actorId);
        Task<IEnumerable<Entities.StockQuant>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockQuant> stockQuants, Guid actorId);
        Task<Entities.StockQuant> PatchUpdateAsync(Guid applicationId, GALREVAN.SWarehouse.Models.Stock.StockQuantPatchUpdateRequestModel model, Guid actorId);
        Task<IEnumerable<Entities.StockQuant>> PatchUpdateAsync(Guid applicationId, IEnumerable<GALREVAN.SWarehouse.Models.Stock.StockQuantPatchUpdateRequestModel> models, Guid actorId);
        #endregion Create - Update

        #region Delete
        Task<IEnumerable<Entities.StockQuant>> DeleteManyAsync(Guid applicationId, IEnumerable<Guid> deleteIds);
        Task<IEnumerable<Entities.StockQuant>> DeleteManyByPackageAsync(Guid applicationId, Guid packageId);
        #endregion Delete
    }
}
