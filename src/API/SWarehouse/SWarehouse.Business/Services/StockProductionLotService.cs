/*
 * Thin service over IStockProductionLotRepository: each method awaits the matching repository call
 * with the same arguments and returns its result unchanged, adding no checks of its own.
 */
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Business.Interfaces;

namespace GALREVAN.SWarehouse.Business
{
    public class StockProductionLotService
    {
        /// <summary>
        /// Set once in the constructor and used by every method, so a null repository fails on the
        /// first call rather than at construction.
        /// </summary>
        readonly IStockProductionLotRepository _stockProductionLotRepository;

        public StockProductionLotService(IStockProductionLotRepository stockProductionLotRepository)
        {
            _stockProductionLotRepository = stockProductionLotRepository;
        }

        /// <summary>
        /// Every method is virtual, so a subclass can override any of them; exceptions from the
        /// repository pass straight through the await.
        /// </summary>
        public virtual async Task<IEnumerable<StockProductionLot>> GetFilterAsync(Guid applicationId, StockProductionLotQueryModel model)
        {
            return await _stockProductionLotRepository.GetFilterAsync(applicationId, model);
        }

        public virtual async Task<StockProductionLot> FindAsync(Guid applicationId, Guid id)
        {
            return await _stockProductionLotRepository.FindAsync(applicationId, id);
        }

        /// <summary>
        /// actorId is only forwarded; this layer does not use it.
        /// </summary>
        public virtual async Task<StockProductionLot> SaveAsync(Guid applicationId, StockProductionLot model, Guid actorId)
        {
            return await _stockProductionLotRepository.SaveAsync(applicationId, model, actorId);
        }

        public virtual async Task<StockProductionLot> DeleteAsync(Guid applicationId, Guid id)
        {
            return await _stockProductionLotRepository.DeleteAsync(applicationId, id);
        }

        public virtual async Task<IEnumerable<StockProductionLot>> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            return await _stockProductionLotRepository.DeleteManyAsync(applicationId, deleteIds);
        }
    }
}
