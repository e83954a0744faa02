/*
 * Reads stock quant packages through the repository and turns the entities into response models
 * with the injected model factory. Saves and deletes pass straight to the repository and return
 * entities rather than response models. GetAllAsync copies the paging counters from the
 * repository's page and converts only its content list.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockQuantPackage;
using GALREVAN.SWarehouse.Business.ModelFactories;

#endregion

namespace GALREVAN.SWarehouse.Business.Stock.StockQuantPackage
{

    public class StockQuantPackageService : IStockQuantPackageService
    {

        private readonly IStockQuantPackageRepository _stockQuantPackageRepository;
        private readonly IStockQuantPackageModelFactory _stockQuantPackageModelFactory;

        public StockQuantPackageService(IStockQuantPackageRepository stockQuantPackageRepository,
        IStockQuantPackageModelFactory stockQuantPackageModelFactory)
        {
            _stockQuantPackageRepository = stockQuantPackageRepository;
            _stockQuantPackageModelFactory = stockQuantPackageModelFactory;
        }

        public virtual Task<StockQuantPackageResponseModel> FindAsync(Guid applicationId, Guid id)
        {
            // The overload without a flag asks the factory for a model without details.
            return this.FindAsync(applicationId, id, false);
        }

        public virtual async Task<StockQuantPackageResponseModel> FindAsync(Guid applicationId, Guid id, bool includeDetails)
        {
            // A missing id yields a null entity, which is still handed to the factory; the result
            // then depends on the factory.
            var entity = await _stockQuantPackageRepository.FindAsync(applicationId, id);
            return await _stockQuantPackageModelFactory.ConvertEntityToModel(entity, includeDetails);
        }

        public virtual async Task<Pagination<StockQuantPackageResponseModel>> GetAllAsync(Guid applicationId, StockQuantPackageQueryModel model)
        {
            var entities = await _stockQuantPackageRepository.GetAllAsync(applicationId, model);
            
            // With StockQuantPackageRepository behind the interface, the page values already
            // include its defaults of 20 rows and page 1.
            var viewModels = new Pagination<StockQuantPackageResponseModel>
            {
                PageSize = entities.PageSize,
                CurrentPage = entities.CurrentPage,
                TotalPages = entities.TotalPages,
                NumberOfRecords = entities.NumberOfRecords,
                TotalRecords = entities.TotalRecords,
                Content = await _stockQuantPackageModelFactory.ConvertEntityToModel(entities.Content)
            };
            return viewModels;
        }

        public virtual async Task<Entities.StockQuantPackage> SaveAsync(Guid applicationId, Entities.StockQuantPackage stockQuantPackage, Guid actorId)
        {
            return await _stockQuantPackageRepository.SaveAsync(applicationId, stockQuantPackage, actorId);
        }

        /// <summary>
        /// With StockQuantPackageRepository behind the interface, this overload always clears the
        /// cache after the commit.
        /// </summary>
        public virtual async Task<IEnumerable<Entities.StockQuantPackage>> SaveAsync(Guid applicationId, IEnumerable<Entities.StockQuantPackage> stockQuantPackages, Guid actorId)
        {
            return await _stockQuantPackageRepository.SaveAsync(applicationId, stockQuantPackages, actorId);
        }
        public virtual async Task<IEnumerable<Entities.StockQuantPackage>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // Ids not found for this application are skipped rather than reported.
            return await _stockQuantPackageRepository.DeleteManyAsync(applicationId, deleteIds);
        }
    }

}
