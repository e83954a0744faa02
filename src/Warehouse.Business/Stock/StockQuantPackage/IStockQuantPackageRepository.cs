/*
 * Declares the storage contract for StockQuantPackage entities: paged and unpaged listing from one
 * StockQuantPackageQueryModel, lookup by id, single and batch saves, and deletion by an array of
 * ids. The message constants are keys shared through the interface name.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Models.Stock.StockQuantPackage;

namespace GALREVAN.SWarehouse.Business.Stock.StockQuantPackage
{
    public interface IStockQuantPackageRepository
    {
        #region Properties
        public const string Message_NotFound = "StockQuantPackageNotFound";
        /// <summary>
        /// No method declared here looks packages up by code, though this key names a code clash.
        /// </summary>
        public const string Message_StockQuantPackageCodeExist = "StockQuantPackageCodeExist";
        #endregion Properties
        #region List
        Task<Pagination<Entities.StockQuantPackage>> GetAllAsync(Guid applicationId, StockQuantPackageQueryModel queryModel);
        Task<IEnumerable<Entities.StockQuantPackage>> ListAllAsync(Guid applicationId, StockQuantPackageQueryModel model);
        #endregion List

        #region Find
        Task<Entities.StockQuantPackage> FindAsync(Guid applicationId, Guid id);
        #endregion Find

        #region Save
        Task<Entities.StockQuantPackage> SaveAsync(Guid applicationId, Entities.StockQuantPackage model, Guid actorId);
        Task<IEnumerable<Entities.StockQuantPackage>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockQuantPackage> stockQuantPackages, Guid actorId);
        #endregion

        #region Delete
        Task<IEnumerable<Entities.StockQuantPackage>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        #endregion Delete
    }
}
