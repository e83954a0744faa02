using GALREVAN.SWarehouse.Business.Stock.StockOnHand;
using GALREVAN.SWarehouse.Entities;
using System;
using System.Threading.Tasks;

namespace GALREVAN.SWarehouse.Business
{
    public class StockOnHandService: IStockOnHandService
    {
        private IStockOnHandRepository _stockOnHandRepository;

        public StockOnHandService(IStockOnHandRepository stockOnHandRepository)
        {
            _stockOnHandRepository = stockOnHandRepository;
        }

        public Task< StockOnHand> EditOwner(Guid applicationId, Guid id, string owner, Guid actorId)
        {
            return null ;
        }

        public virtual async Task<StockOnHand> FindAsync(Guid applicationId, Guid itemId)
        {
            return null;
        }
    }
}
