using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Licensing;
// pending using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.Framework.Cache.Integrations;
using GALREVAN.Framework.Common.Configs;
// pending using GALREVAN.SWarehouse.Business.ModelFactories;
// pending using GALREVAN.SWarehouse.Business.Export;
// pending using GALREVAN.SWarehouse.Business.Stock.PickingOrder;
// pending using GALREVAN.SWarehouse.Business.Stock.ProductPackaging;
// pending using GALREVAN.SWarehouse.Business.Stock.StockInventory;
// pending using GALREVAN.SWarehouse.Business.Stock.StockInventoryLine;
// pending using GALREVAN.SWarehouse.Business.Stock.StockLocation;
// pending using GALREVAN.SWarehouse.Business.Stock.StockMove;
// pending using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
// pending using GALREVAN.SWarehouse.Business.Stock.StockOnHand;
// pending using GALREVAN.SWarehouse.Business.Stock.StockPicking;
// pending using GALREVAN.SWarehouse.Business.Stock.StockProductionLot;
// pending using GALREVAN.SWarehouse.Business.Stock.StockQuant;
// pending using GALREVAN.SWarehouse.Business.Stock.StockQuantPackage;
// pending using GALREVAN.SWarehouse.Business.Stock.StockWarehouse;
using GALREVAN.SWarehouse.Business.Warehouses;
using GALREVAN.SWarehouse.Business.WarehouseMapBranch;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.DB.Configs;

namespace GALREVAN.SWarehouse.Business
{
    public static class WarehouseServiceCollectionExtensions
    {
        /// <summary>
        /// Add service implementation to container and configs
        /// </summary>
        /// <param name="services">Collection service</param>
        /// <param name="configuration">Configuration</param>
        /// <returns></returns>
        public static IServiceCollection RegisterWarehouseComponents(this IServiceCollection services,
            IConfiguration configuration)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // implement Cache
            services.RegisterCacheComponents(configuration);
            //config database
            var dbSettings = configuration.GetSection("WarehouseDBSettings").Get<WarehouseDBSettings>();

            if (dbSettings == null || string.IsNullOrWhiteSpace(dbSettings.ConnectionString))
            {
                // For migration schema
                dbSettings = configuration.GetSection("DbSettings").Get<WarehouseDBSettings>();
            }

            services.AddDbContextPool<WarehouseDbContext>(x => x.UseNpgsql(dbSettings.ConnectionString), 1024);
            services.AddScoped<IWarehouseRepository, WarehouseRepository>();
            services.AddScoped<IWarehouseService, WarehouseService>();
            services.AddScoped<IPackageTypeService, PackageTypeService>();
            services.AddScoped<IWarehouseRackService, WarehouseRackService>();
            services.AddScoped<IPackageService, PackageService>();
            services.AddScoped<IPackageRackService, PackageRackService>();

            services.AddScoped<IWarehouseMapBranchService, WarehouseMapBranchService>();

            // stock
            // pending services.AddScoped<IProductPackagingRepository, ProductPackagingRepository>();
            // pending services.AddScoped<IProductPackagingService, ProductPackagingService>();
            // pending services.AddScoped<IStockQuantRepository, StockQuantRepository>();
            // pending services.AddScoped<IStockQuantService, StockQuantService>();
            // pending services.AddScoped<IStockQuantPackageRepository, StockQuantPackageRepository>();
            // pending services.AddScoped<IStockQuantPackageService, StockQuantPackageService>();
            // pending services.AddScoped<IStockPickingRepository, StockPickingRepository>();
            // pending services.AddScoped<IStockPickingService, StockPickingService>();
            // pending services.AddScoped<IStockLocationRepository, StockLocationRepository>();
            // pending services.AddScoped<IStockLocationService, StockLocationService>();
            // pending services.AddScoped<IStockWarehouseRepository, StockWarehouseRepository>();
            // pending services.AddScoped<IStockWarehouseService, StockWarehouseService>();
            // pending services.AddScoped<IStockMoveRepository, StockMoveRepository>();
            // pending services.AddScoped<IStockMoveService, StockMoveService>();
            // pending services.AddScoped<IPickingOrderRepository, PickingOrderRepository>();
            // pending services.AddScoped<IPickingOrderService, PickingOrderService>();
            // pending services.AddScoped<IStockOnHandRepository, StockOnHandRepository>();
            // pending services.AddScoped<IStockOnHandService, StockOnHandService>();
            // pending services.AddScoped<IStockMoveLineRepository, StockMoveLineRepository>();
            // pending services.AddScoped<IStockMoveLineService, StockMoveLineService>();
            // pending services.AddScoped<IStockProductionLotRepository, StockProductionLotRepository>();
            // pending services.AddScoped<IStockInventoryRepository, StockInventoryRepository>();
            // pending services.AddScoped<IStockInventoryService, StockInventoryService>();
            // pending services.AddScoped<IStockInventoryLineRepository, StockInventoryLineRepository>();
            // pending services.AddScoped<IStockInventoryLineService, StockInventoryLineService>();
            // pending services.AddScoped<ISequenceService, SequenceService>();
            // pending services.AddScoped<IStockInventoryServiceV2, StockInventoryServiceV2>();
            
            // pending services.AddScoped<IStockQuantModelFactory, StockQuantModelFactory>();
            // pending services.AddScoped<IStockQuantPackageModelFactory, StockQuantPackageModelFactory>();
            // pending services.AddScoped<IStockExportService, StockExportService>();

            return services;
        }
    }
}
