/*
 * Converts request models to stock quant entities and entities to response models, one at a time
 * or as sequences, and hands each result back as an already completed task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;

namespace GALREVAN.SWarehouse.Business.ModelFactories
{
    /// <summary>
    /// Entity ↔ model copies of stock quants (members copied by name).
    /// </summary>
    public class StockQuantModelFactory : IStockQuantModelFactory
    {
        public virtual Task<StockQuant> ConvertModelToEntity(StockQuantRequestModel stockQuant)
        {
            // Nothing is awaited: the copy runs on the caller's thread, and Task.FromResult wraps
            // the finished entity.
            return Task.FromResult(stockQuant.AutoMap<StockQuantRequestModel, StockQuant>());
        }

        public virtual Task<IEnumerable<StockQuant>> ConvertModelToEntity(IEnumerable<StockQuantRequestModel> stockQuants)
        {
            // ToList enumerates the input once before mapping. The explicit IEnumerable type
            // argument is needed because Task<T> is not covariant.
            return Task.FromResult<IEnumerable<StockQuant>>(stockQuants.ToList().AutoMap<StockQuantRequestModel, StockQuant>());
        }

        public virtual Task<StockQuantResponseModel> ConvertEntityToModel(StockQuant stockQuant)
        {
            return Task.FromResult(stockQuant.AutoMap<StockQuant, StockQuantResponseModel>());
        }

        public virtual Task<IEnumerable<StockQuantResponseModel>> ConvertEntityToModel(IEnumerable<StockQuant> stockQuants)
        {
            // StockQuantResponseModel extends StockQuantRequestModel with the four audit members,
            // so this direction can carry created and modified stamps.
            return Task.FromResult<IEnumerable<StockQuantResponseModel>>(stockQuants.ToList().AutoMap<StockQuant, StockQuantResponseModel>());
        }
    }
}
