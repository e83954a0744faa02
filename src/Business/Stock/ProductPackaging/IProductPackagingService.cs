using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;


namespace GALREVAN.SWarehouse.Business.Stock.ProductPackaging
{
    /// <summary>
    /// Signatures match IProductPackagingRepository, except that FindAsync names its id parameter
    /// id here and Id there. A call using a named argument must use the spelling of whichever
    /// interface it is made through.
    /// </summary>
    public interface IProductPackagingService
    {
        /// <summary>
        /// Find product packaging by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        Task<Entities.ProductPackaging> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Get all product packaing
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        Task<Pagination<Entities.ProductPackaging>> GetAllAsync(Guid applicationId, ProductPackagingQueryModel model);

        /// <summary>
        /// Save productPackaging
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="model"></param>
        /// <param name="actorId"></param>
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
        /// Delete many by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="deleteIds"></param>
        /// <returns></returns>
        Task<IEnumerable<Entities.ProductPackaging>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
