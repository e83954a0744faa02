/*
 * Defines the stock warehouse service contract. It replaces the repository's single SaveAsync with
 * separate CreateAsync and UpdateAsync methods. Both finders are declared nullable here.
 * IsCodeAvailable takes a nullable id alongside the code.
 */
namespace GALREVAN.SWarehouse.Business.Interfaces
{
    using GALREVAN.Framework.Common;
    using GALREVAN.SWarehouse.Entities;

    public interface IStockWarehouseService
    {
        const string Message_NotFound = "StockWarehouseNotFound";
        Task<Pagination<StockWarehouse>> GetFilterAsync(Guid applicationId, StockWarehouseQueryModel model);
        Task<StockWarehouse> CreateAsync(Guid applicationId, StockWarehouse model, Guid actorId);
        Task<StockWarehouse> UpdateAsync(Guid applicationId, StockWarehouse model, Guid actorId);
        Task<StockWarehouse?> FindAsync(Guid applicationId, Guid Id);
        Task<StockWarehouse?> FindByCodeAsync(Guid applicationId, string code);
        Task<StockWarehouse> DeleteAsync(Guid applicationId, Guid id);
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
        Task<bool> IsCodeAvailable(Guid applicationId, string code, Guid? id);
    }
}
