/*
 * Declares the business contract for stock locations: lookup by id, code or parent, paging, code
 * availability checks, single and bulk save, patches and batch delete. It exposes a subset of
 * IStockLocationRepository without the path and descendant methods, plus IsCodeAvailable.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business.Interfaces
{
    public interface IStockLocationService
    {
        Task<StockLocation> FindAsync(Guid applicationId, Guid Id);
        Task<StockLocation> FindByCodeAsync(Guid applicationId, string code);
        Task<Pagination<StockLocation>> GetAllAsync(Guid applicationId, StockLocationQueryModel model);
        /// <summary>
        /// The nullable id lets a caller check a code without naming an existing location.
        /// </summary>
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id);
        /// <summary>
        /// Overload that also takes a location type, in the same parameter order as the
        /// repository's FindByCodeAsync(applicationId, type, code).
        /// </summary>
        Task<bool> IsCodeAvailable(Guid applicationId, string type, string code);
        Task<IEnumerable<StockLocation>> FindByParentId(Guid applicationId, Guid parentId, string code);
        Task<StockLocation> SaveAsync(Guid applicationId, StockLocation model, Guid actorId);
        Task<IEnumerable<StockLocation>> SaveAsync(Guid applicationId, IEnumerable<StockLocation> models, Guid actorId);
        Task<StockLocation> PatchUpdateAsync(Guid applicationId, StockLocationPatchUpdateRequest patchRequestModel, Guid actorId);
        Task<IEnumerable<StockLocation>> PatchUpdateAsync(Guid applicationId, IEnumerable<StockLocationPatchUpdateRequest> patchRequestModels, Guid actorId);
        Task<IEnumerable<StockLocation>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
