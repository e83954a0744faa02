/*
 * Declares asynchronous conversion of StockQuantPackage entities into response models. The single
 * form takes an includeDetails flag; the collection form takes none.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock.StockQuantPackage;

namespace GALREVAN.SWarehouse.Business.ModelFactories
{
    public interface IStockQuantPackageModelFactory
    {
        Task<StockQuantPackageResponseModel> ConvertEntityToModel(StockQuantPackage stockQuantPackage, bool includeDetails);

        Task<IEnumerable<StockQuantPackageResponseModel>> ConvertEntityToModel(IEnumerable<StockQuantPackage> stockQuants);
    }
}
