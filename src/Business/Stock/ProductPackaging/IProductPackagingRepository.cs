using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;

namespace GALREVAN.SWarehouse.Business.Stock.ProductPackaging
{
    /// <summary>
    /// The two SaveAsync overloads differ only by single entity versus IEnumerable. A List or array
    /// of packagings therefore binds to the many-item overload. DeleteManyAsync takes an array of
    /// ids and returns entities rather than a count.
    /// </summary>
    public interface IProductPackagingRepository
    {
        /// <summary>
        /// Interface constants are compiled into callers as literals, so a changed value only
        /// reaches other assemblies once they are rebuilt.
        /// </summary>
        public const string Message_NotFound = "ProductPackagingNotFound";
        public const string Message_ProductPackagingBarCodeExist = "ProductPackagingBarCodeExist";

        /// <summary>
        /// Get all productPackaging
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<Entities.ProductPackaging>> GetAllAsync(
            Guid applicationId,
            ProductPackagingQueryModel model);

        /// <summary>
        /// Find product packaging by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        Task<Entities.ProductPackaging> FindAsync(Guid applicationId, Guid Id);

        /// <summary>
        /// Save one
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Entities.ProductPackaging> SaveAsync(Guid applicationId, Entities.ProductPackaging model, Guid actorId);
        /// <summary>
        /// Save many
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="productPackagings"></param>
        /// <param name="actorId"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.ProductPackaging>> SaveAsync(Guid applicationId, IEnumerable<Entities.ProductPackaging> productPackagings, Guid actorId);

        /// <summary>
        /// Delete productPackaging list by id list
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.ProductPackaging>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
