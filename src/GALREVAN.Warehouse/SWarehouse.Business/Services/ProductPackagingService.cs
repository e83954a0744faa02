/*
 * Passes each packaging call straight to the injected repository with the same arguments and
 * returns its result, adding no logic of its own. Reads therefore come from the repository's
 * cached list, and both save overloads refresh that cache after writing.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using GALREVAN.SWarehouse.DB;

namespace GALREVAN.SWarehouse.Business
{
    public class ProductPackagingService : IProductPackagingService
    {
        private IProductPackagingRepository _productPackagingRepository;

        public ProductPackagingService(IProductPackagingRepository ProductPackagingRepository)
        {
            _productPackagingRepository = ProductPackagingRepository;
        }


        public virtual async Task<ProductPackaging> FindAsync(Guid applicationId, Guid id)
        {
            return await _productPackagingRepository.FindAsync(applicationId, id);
        }

        /// <summary>
        /// The repository writes default paging values into the passed model before filtering.
        /// </summary>
        public virtual async Task<Pagination<ProductPackaging>> GetAllAsync(Guid applicationId, ProductPackagingQueryModel model)
        {
            return await _productPackagingRepository.GetAllAsync(applicationId, model);
        }

        public virtual async Task<ProductPackaging> SaveAsync(Guid applicationId, ProductPackaging productPackaging, Guid actorId)
        {
            return await _productPackagingRepository.SaveAsync(applicationId, productPackaging, actorId);
        }

        public virtual async Task<IEnumerable<ProductPackaging>> SaveAsync(Guid applicationId, IEnumerable<ProductPackaging> productPackagings, Guid actorId)
        {
            return await _productPackagingRepository.SaveAsync(applicationId, productPackagings, actorId);
        }
        /// <summary>
        /// Deletes by id within the application. Unknown ids are ignored, and the removed rows are
        /// returned.
        /// </summary>
        public virtual async Task<IEnumerable<ProductPackaging>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _productPackagingRepository.DeleteManyAsync(applicationId, deleteIds);
        }

    }
}
