/*
 * Handles warehouse operations for one application id by passing them to the warehouse repository,
 * and does extra work only when listing. Listing fills in paging defaults, rewrites the sort
 * string, reads one page of warehouses, then asks the rack service for each warehouse's racks and
 * attaches their names and ids. Lookups, saves, deletes and code checks return the repository's
 * result unchanged.
 */
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Framework.Services;
using SWarehouse.Business.Enums;
using SWarehouse.Business.Interfaces;
using SWarehouse.Business.ViewModels;
using SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SWarehouse.Business.Implementations
{
    public class WarehouseService : IWarehouseService
    {
        private readonly IWarehouseRepository _warehouseRepository;
        private readonly IWarehouseRackService _warehouseRackService;
        private readonly ICacheService _cacheService;
        private const string CachePrefix = "warehouse-";
        public WarehouseService(
            IWarehouseRepository warehouseRepository,
            IWarehouseRackService warehouseRackService,
            ICacheService cacheService)
        {
            this._warehouseRepository = warehouseRepository;
            this._warehouseRackService = warehouseRackService;
            _cacheService = cacheService;
        }

        public async Task<Pagination<WarehouseViewModel>> GetFilterAsync(Guid applicationId, WarehouseQueryModel queryModel)
        {
            // A missing page size becomes 20 and a missing page becomes 1. The caller's query
            // model is changed in place, so the repository receives these values.
            queryModel.PageSize = queryModel.PageSize.HasValue ? queryModel.PageSize.Value : 20;
            queryModel.CurrentPage = queryModel.CurrentPage.HasValue ? queryModel.CurrentPage.Value : 1;
            // The sort string is only rewritten when it is non-empty, because FormatSortInput
            // reads its second character.
            if (!string.IsNullOrEmpty(queryModel.Sort))
            {
                queryModel.Sort = FormatSortInput(queryModel.Sort);
            }
            var models = await _warehouseRepository.GetFilterAsync(applicationId, queryModel);
            // Paging figures are copied from the repository's page, and only the content is
            // rebuilt as view models.
            var viewModels = new Pagination<WarehouseViewModel>();
            viewModels.PageSize = models.PageSize;
            viewModels.CurrentPage = models.CurrentPage;
            viewModels.TotalPages = models.TotalPages;
            viewModels.NumberOfRecords = models.NumberOfRecords;
            viewModels.TotalRecords = models.TotalRecords;
            var list = new List<WarehouseViewModel>();


            foreach (var model in models.Content)
            {
                var viewModel = AutoMapperUtils.AutoMap<Warehouse, WarehouseViewModel>(model);

                // This is one rack query per warehouse on the page, filtered only by warehouse id,
                // so a page of 20 warehouses means 20 more awaited calls, run one after another.
                var RackModel = new WarehouseRackQueryModel
                {
                    WarehouseId = model.WarehouseId
                };
                var infoRack = await _warehouseRackService.GetFilterAsync(applicationId, RackModel);
                // Only name and rack id are kept from each rack in the Content that the rack
                // service returns.
                viewModel.WarehouseRacks = infoRack.Content.Select(q => new WarehouseRackModel
                {
                    Name = q.Name,
                    RackId = q.RackId
                }).ToList();
                list.Add(viewModel);
            }
            viewModels.Content = list;
            return viewModels;
        }

        /// <summary>
        /// The lookups, saves and deletes below hand the same application id to the repository and
        /// return its result as is.
        /// </summary>
        public async Task<Warehouse> GetAsync(Guid applicationId, Guid id)
        {
            return await _warehouseRepository.GetAsync(applicationId, id);
        }
        public async Task<Warehouse> GetAsync(Guid applicationId, string code)
        {
            return await _warehouseRepository.GetAsync(applicationId, code);
        }
        /// <summary>
        /// Check warehouse code exist
        /// </summary>
        /// <param name="warehouseCode"></param>
        /// <returns></returns>
        public Task<bool> CheckCodeExist(Guid applicationId, string warehouseCode)
        {
            return _warehouseRepository.CheckCodeExist(applicationId, warehouseCode);
        }
        public async Task<Warehouse> SaveAsync(Guid applicationId, Warehouse warehouse, Guid actorId)
        {
            return await _warehouseRepository.SaveAsync(applicationId, warehouse, actorId);
        }

        public async Task<Warehouse> DeleteAsync(Guid applicationId, Guid id)
        {
            return await _warehouseRepository.DeleteAsync(applicationId, id);
        }

        public async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _warehouseRepository.DeleteManyAsync(applicationId, deleteIds);
        }

        /// <summary>
        /// If the first character is a space, every space becomes '+'; then the second character is
        /// upper-cased. For example, " name desc" becomes "+name+desc" and then "+Name+desc", and
        /// "-code" becomes "-Code". A one-character sort throws at sort[1].
        /// </summary>
        private string FormatSortInput(string sort)
        {
            sort = sort.IndexOf(" ") == 0 ? sort.Replace(" ", "+") : sort;
            var firstUpper = sort[1].ToString().ToUpper();
            sort = sort.Remove(1, 1);
            sort = sort.Insert(1, firstUpper);
            return sort;
        }
    }
}
