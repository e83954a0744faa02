/*
 * Reads stock-on-hand rows through the repository and changes the owner recorded in a row's
 * metadata, then saves the row back through the same repository.
 */
using GALREVAN.Framework.Entities.Metadata;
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

        public async Task< StockOnHand> EditOwner(Guid applicationId, Guid id, string owner, Guid actorId)
        {
            var stockOnHand = await _stockOnHandRepository.FindAsync(applicationId, id);
            var metadata = stockOnHand.MetadataContentObjs ?? new List<MetadataValue>();
            // Any existing Owner entries are removed before one new entry is added, so the row
            // ends with exactly one Owner value. A row without metadata starts from an empty list.
            metadata.RemoveAll(x => x.FieldName == "Owner");
            metadata.Add(new MetadataValue { FieldName = "Owner", FieldValues = owner });
            stockOnHand.MetadataContentObjs = metadata;
            return await _stockOnHandRepository.SaveAsync(applicationId, stockOnHand, actorId);
        }

        public virtual async Task<StockOnHand> FindAsync(Guid applicationId, Guid itemId)
        {
            return await _stockOnHandRepository.FindAsync(applicationId, itemId);
        }
    }
}
