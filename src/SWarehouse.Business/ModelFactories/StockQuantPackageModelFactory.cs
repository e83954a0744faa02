/*
 * Turns stock quant package entities into StockQuantPackageResponseModel objects. The
 * single-entity conversion always copies fields with AutoMap. When details are asked for, it also
 * lists the stock quants whose PackageId matches the package within its ApplicationId and converts
 * them through the injected quant model factory. It then attaches the mapped stock location if
 * LocationId is set and the location is found. The list conversion maps each package without
 * details, so it makes no repository calls.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Models.Stock;
using GALREVAN.SWarehouse.Models.Stock.StockQuantPackage;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.SWarehouse.Business.Stock.StockLocation;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Business.Stock.StockQuantPackage;

namespace GALREVAN.SWarehouse.Business.ModelFactories
{
    public class StockQuantPackageModelFactory : IStockQuantPackageModelFactory
    {
        private readonly IStockQuantModelFactory _stockQuantModelFactory;
        private readonly IStockQuantPackageRepository _stockQuantPackageRepository;
        private readonly IStockQuantRepository _stockQuantRepository;
        private readonly IStockLocationRepository _stockLocationRepository;
        public StockQuantPackageModelFactory(IStockLocationRepository stockLocationRepository, IStockQuantPackageRepository stockQuantPackageRepository, IStockQuantRepository stockQuantRepository, IStockQuantModelFactory stockQuantModelFactory)
        {
            _stockQuantPackageRepository = stockQuantPackageRepository;
            _stockQuantModelFactory = stockQuantModelFactory;
            _stockLocationRepository = stockLocationRepository;
            _stockQuantRepository = stockQuantRepository;
        }

        /// <summary>
        /// With includeDetails false the result carries only the AutoMap copy, and StockQuants and
        /// StockLocation stay as the mapping set them.
        /// </summary>
        public virtual async Task<StockQuantPackageResponseModel> ConvertEntityToModel(StockQuantPackage stockQuantPackage, bool includeDetails)
        {
            if (!includeDetails)
            {
                return stockQuantPackage.AutoMap<StockQuantPackage, StockQuantPackageResponseModel>();
            }

            var res = stockQuantPackage.AutoMap<StockQuantPackage, StockQuantPackageResponseModel>();
            //Get stock quant
            var item = new StockQuantQueryModel()
            {
                PackageId = stockQuantPackage.Id
            };
            // The query sets only PackageId, and the package's ApplicationId scopes the lookup.
            var stockQuants = await _stockQuantRepository.ListAllAsync(stockQuantPackage.ApplicationId, item);
            res.StockQuants = await _stockQuantModelFactory.ConvertEntityToModel(stockQuants);
            if (res.LocationId.HasValue)
            {
                // Uses the mapped LocationId; a location that is not found leaves StockLocation
                // unset instead of raising an error.
                var getLocation= await _stockLocationRepository.FindAsync(stockQuantPackage.ApplicationId, res.LocationId.Value);
                if (getLocation!=null)
                {
                    res.StockLocation = getLocation.AutoMap<StockLocation, GALREVAN.SWarehouse.Models.Stock.StockLocation.StockLocationResponseModel>();
                }    
            }   
            return res;
        }

        public async Task<IEnumerable<StockQuantPackageResponseModel>> ConvertEntityToModel(
            IEnumerable<StockQuantPackage> stockQuants)
        {
            // Every package goes through the path without details (false), so a list conversion
            // never reaches the repositories.
            return await stockQuants.SelectAsync(async x =>
            {
                return await ConvertEntityToModel(x, false);
            });
        }
    }
}
