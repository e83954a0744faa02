/*
 * Wraps the inventory line repository and converts its entities into
 * StockInventoryLineResponseModel objects, one item at a time, with AutoMapperUtils.AutoMap. The
 * query, list, save and batch-patch methods return one mapped model for each entity the repository
 * returns. The single find and single patch return null when the repository does, and map
 * otherwise. Paged results keep the repository's paging counts and replace only the content list.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Business.Models.StockInventoryLine;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Stock.StockInventoryLine
{
    public class StockInventoryLineService : IStockInventoryLineService
    {
        private readonly IStockInventoryLineRepository _stockInventoryLineRepository;

        public StockInventoryLineService(IStockInventoryLineRepository stockInventoryLineRepository)
        {
            _stockInventoryLineRepository = stockInventoryLineRepository;
        }

        public virtual async Task<Pagination<StockInventoryLineResponseModel>> GetFilterAsync(Guid applicationId, StockInventoryLineQueryModel queryModel)
        {
            var result = await _stockInventoryLineRepository.GetFilterAsync(applicationId, queryModel);
            // The paging numbers are copied field by field because the content changes type and
            // cannot be reused as it is.
            var pagination = new Pagination<StockInventoryLineResponseModel>
            {
                TotalPages = result.TotalPages,
                TotalRecords = result.TotalRecords,
                CurrentPage = result.CurrentPage,
                PageSize = result.PageSize,
                NumberOfRecords = result.NumberOfRecords
            };

            var items = new List<StockInventoryLineResponseModel>();
            // Mapping keeps the repository's order, so the page's sort order holds in the returned
            // content.
            foreach (var item in result.Content)
            {
                items.Add(AutoMapperUtils.AutoMap<Entities.StockInventoryLine, StockInventoryLineResponseModel>(item));
            }

            pagination.Content = items;

            return pagination;
        }

        public virtual async Task<IEnumerable<StockInventoryLineResponseModel>> ListByInventoryIdAsync(Guid applicationId, Guid inventoryId)
        {
            var stockInventoryLines = await _stockInventoryLineRepository.ListByInventoryIdAsync(applicationId, inventoryId);
            var result = new List<StockInventoryLineResponseModel>();
            foreach (var item in stockInventoryLines)
            {
                result.Add(AutoMapperUtils.AutoMap<Entities.StockInventoryLine, StockInventoryLineResponseModel>(item));
            }
            return result;
        }

        public async Task<StockInventoryLineResponseModel> FindAsync(Guid applicationId, Guid id)
        {
            var model = await _stockInventoryLineRepository.FindAsync(applicationId, id);
            // The null is returned early because it is not passed to the mapper.
            if (model is null)
            {
                return null;
            }

            return AutoMapperUtils.AutoMap<Entities.StockInventoryLine, StockInventoryLineResponseModel>(model);
        }

        /// <summary>
        /// The parent inventory goes to the repository along with the lines; the result maps
        /// whatever lines the repository reports as saved.
        /// </summary>
        public async Task<IEnumerable<StockInventoryLineResponseModel>> SaveAsync(Guid applicationId, StockInventory stockInventory, IEnumerable<Entities.StockInventoryLine> stockInventoryLines, Guid actorId)
        {
            var updated = await _stockInventoryLineRepository.SaveAsync(applicationId, stockInventory, stockInventoryLines, actorId);
            var result = new List<StockInventoryLineResponseModel>();
            foreach (var item in updated)
            {
                result.Add(AutoMapperUtils.AutoMap<Entities.StockInventoryLine, StockInventoryLineResponseModel>(item));
            }
            return result;
        }

        public async Task<StockInventoryLineResponseModel> PatchUpdateAsync(Guid applicationId, StockInventoryLinePatchUpdateModel stockInventoryLine, Guid actorId)
        {
            var model = await _stockInventoryLineRepository.PatchUpdateAsync(applicationId, stockInventoryLine, actorId);
            // A null from the repository is passed on as null.
            if(model == null)
            {
                return null;
            }

            return AutoMapperUtils.AutoMap<Entities.StockInventoryLine, StockInventoryLineResponseModel>(model);
        }
        /// <summary>
        /// Returns one mapped model for each entity the repository returns from the batch patch, in
        /// the same order.
        /// </summary>
        public async Task<IEnumerable<StockInventoryLineResponseModel>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockInventoryLinePatchUpdateModel> stockInventoryLines, Guid actorId)
        {
            var updated = await _stockInventoryLineRepository.PatchUpdateAsync(applicationId, stockInventoryLines, actorId);
            var result = new List<StockInventoryLineResponseModel>();
            foreach (var item in updated)
            {
                result.Add(AutoMapperUtils.AutoMap<Entities.StockInventoryLine, StockInventoryLineResponseModel>(item));
            }
            return result;
        }
    }
}
