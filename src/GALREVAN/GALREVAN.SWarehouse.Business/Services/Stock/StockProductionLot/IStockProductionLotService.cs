/*
 * Declares stock production lot management: filtered listing, save, lookup by id, and single or
 * batch delete.
 */
using GALREVAN.SWarehouse.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public interface IStockProductionLotService
    {
        /// <summary>
        /// Unlike the paged GetFilterAsync methods elsewhere here, returns a plain sequence with no
        /// paging information.
        /// </summary>
        Task<IEnumerable<StockProductionLot>> GetFilterAsync(Guid applicationId, StockProductionLotQueryModel model);
        Task<StockProductionLot> SaveAsync(Guid applicationId, StockProductionLot model, Guid actorId);
        Task<StockProductionLot> FindAsync(Guid applicationId, Guid Id);
        Task<StockProductionLot> DeleteAsync(Guid applicationId, Guid id);
        Task<IEnumerable<StockProductionLot>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
    }
}
