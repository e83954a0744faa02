/*
 * Declares asynchronous conversions between StockQuant entities and their models, each in single
 * and collection forms. Request models become entities, and entities become response models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;

namespace GALREVAN.SWarehouse.Business.ModelFactories
{
    public interface IStockQuantModelFactory
    {
        Task<StockQuant> ConvertModelToEntity(StockQuantRequestModel stockQuant);

        Task<IEnumerable<StockQuant>> ConvertModelToEntity(IEnumerable<StockQuantRequestModel> stockQuants);

        Task<StockQuantResponseModel> ConvertEntityToModel(StockQuant stockQuant);

        Task<IEnumerable<StockQuantResponseModel>> ConvertEntityToModel(IEnumerable<StockQuant> stockQuants);
    }
}
