/*
 * Passes each packaging operation straight to the repository injected in the constructor, adding
 * no checks or mapping of its own. Results, nulls and exceptions, such as the duplicate-barcode
 * error, reach the caller unchanged.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;

namespace GALREVAN.SWarehouse.Business.Stock.ProductPackaging
{
    public class ProductPackagingService : IProductPackagingService
    {
        private IProductPackagingRepository _productPackagingRepository;

        public ProductPackagingService(IProductPackagingRepository ProductPackagingRepository)
        {
            _productPackagingRepository = ProductPackagingRepository;            
        }

        public virtual async Task<Entities.ProductPackaging> FindAsync(Guid applicationId, Guid id)
        {
            return await _productPackagingRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<Pagination<Entities.ProductPackaging>> GetAllAsync(Guid applicationId, ProductPackagingQueryModel model)
        {
            return await _productPackagingRepository.GetAllAsync(applicationId, model);
        }

        /// <summary>
        /// The repository handles this as a one-item batch and removes the cached list after
        /// saving.
        /// </summary>
        public virtual async Task<Entities.ProductPackaging> SaveAsync(Guid applicationId, Entities.ProductPackaging productPackaging, Guid actorId)
        {
            return await _productPackagingRepository.SaveAsync(applicationId, productPackaging, actorId);
        }

        /// <summary>
        /// Calls the overload without refreshCache, which the repository treats as true, so the
        /// cache is always refreshed here.
        /// </summary>
        public virtual async Task<IEnumerable<Entities.ProductPackaging>> SaveAsync(Guid applicationId, IEnumerable<Entities.ProductPackaging> productPackagings, Guid actorId)
        {
            return await _productPackagingRepository.SaveAsync(applicationId, productPackagings, actorId);
        }

        /// <summary>
        /// Rows are removed from the database and the application's cached list is dropped.
        /// </summary>
        public virtual async Task<IEnumerable<Entities.ProductPackaging>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _productPackagingRepository.DeleteManyAsync(applicationId, deleteIds);
        }
    }
}
