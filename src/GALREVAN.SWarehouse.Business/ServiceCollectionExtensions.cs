/*
 * Wires the warehouse module into the dependency injection container: cache components first, then
 * a pooled PostgreSQL WarehouseDbContext, then scoped repositories, services and model factories
 * that resolve against that context. The connection string comes from the WarehouseDBSettings
 * section, or from DbSettings when the first one yields no usable string. Callers invoke
 * RegisterWarehouseComponents once at startup with the application configuration, and every type
 * registered here is then available per scope.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Syncfusion.Licensing;
using GALREVAN.BaseService.Business.Sequence;
using GALREVAN.Framework.Cache.Integrations;
using GALREVAN.Framework.Common.Configs;
using GALREVAN.SWarehouse.Business.ModelFactories;
using GALREVAN.SWarehouse.Business.Export;
using GALREVAN.SWarehouse.Business.Stock.PickingOrder;
using GALREVAN.SWarehouse.Business.Stock.ProductPackaging;
using GALREVAN.SWarehouse.Business.Stock.StockInventory;
using GALREVAN.SWarehouse.Business.Stock.StockInventoryLine;
using GALREVAN.SWarehouse.Business.Stock.StockLocation;
using GALREVAN.SWarehouse.Business.Stock.StockMove;
using GALREVAN.SWarehouse.Business.Stock.StockMoveLine;
using GALREVAN.SWarehouse.Business.Stock.StockOnHand;
using GALREVAN.SWarehouse.Business.Stock.StockPicking;
using GALREVAN.SWarehouse.Business.Stock.StockProductionLot;
using GALREVAN.SWarehouse.Business.Stock.StockQuant;
using GALREVAN.SWarehouse.Business.Stock.StockQuantPackage;
using GALREVAN.SWarehouse.Business.Stock.StockWarehouse;
using GALREVAN.SWarehouse.Business.Warehouses;
using GALREVAN.SWarehouse.Business.WarehouseMapBranch;
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.DB.Configs;

namespace GALREVAN.SWarehouse.Business
{
    /// <summary>
    /// Holds one extension method so hosts can register the whole warehouse module in a single call
    /// on their IServiceCollection.
    /// </summary>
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
            // The Syncfusion license is registered as part of container setup, before any service
            // registration runs.
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // implement Cache
            services.RegisterCacheComponents(configuration);
            //config database
            var dbSettings = configuration.GetSection("WarehouseDBSettings").Get<WarehouseDBSettings>();

            // A missing section and a section whose ConnectionString is null, empty or whitespace
            // are both treated as unusable, so either case falls back to the DbSettings section.
            if (dbSettings == null || string.IsNullOrWhiteSpace(dbSettings.ConnectionString))
            {
                // For migration schema
                dbSettings = configuration.GetSection("DbSettings").Get<WarehouseDBSettings>();
            }

            // Contexts come from a pool that keeps up to 1024 instances for reuse, and each scope
            // receives its own instance. The lambda reads dbSettings when the options are built,
            // so the chosen connection string is captured from this call.
            services.AddDbContextPool<WarehouseDbContext>(x => x.UseNpgsql(dbSettings.ConnectionString), 1024);
            // Scoped lifetime gives one instance per scope, so repositories and services resolved
            // in the same scope share the same WarehouseDbContext and its change tracking.
            services.AddScoped<IWarehouseRepository, WarehouseRepository>();
            services.AddScoped<IWarehouseService, WarehouseService>();
            services.AddScoped<IPackageTypeService, PackageTypeService>();
            services.AddScoped<IWarehouseRackService, WarehouseRackService>();
            services.AddScoped<IPackageService, PackageService>();
            services.AddScoped<IPackageRackService, PackageRackService>();

            services.AddScoped<IWarehouseMapBranchService, WarehouseMapBranchService>();

            // stock
            services.AddScoped<IProductPackagingRepository, ProductPackagingRepository>();
            services.AddScoped<IProductPackagingService, ProductPackagingService>();
            services.AddScoped<IStockQuantRepository, StockQuantRepository>();
            services.AddScoped<IStockQuantService, StockQuantService>();
            services.AddScoped<IStockQuantPackageRepository, StockQuantPackageRepository>();
            services.AddScoped<IStockQuantPackageService, StockQuantPackageService>();
            services.AddScoped<IStockPickingRepository, StockPickingRepository>();
            services.AddScoped<IStockPickingService, StockPickingService>();
            services.AddScoped<IStockLocationRepository, StockLocationRepository>();
            services.AddScoped<IStockLocationService, StockLocationService>();
            services.AddScoped<IStockWarehouseRepository, StockWarehouseRepository>();
            services.AddScoped<IStockWarehouseService, StockWarehouseService>();
            services.AddScoped<IStockMoveRepository, StockMoveRepository>();
            services.AddScoped<IStockMoveService, StockMoveService>();
            services.AddScoped<IPickingOrderRepository, PickingOrderRepository>();
            services.AddScoped<IPickingOrderService, PickingOrderService>();
            services.AddScoped<IStockOnHandRepository, StockOnHandRepository>();
            services.AddScoped<IStockOnHandService, StockOnHandService>();
            services.AddScoped<IStockMoveLineRepository, StockMoveLineRepository>();
            services.AddScoped<IStockMoveLineService, StockMoveLineService>();
            services.AddScoped<IStockProductionLotRepository, StockProductionLotRepository>();
            services.AddScoped<IStockInventoryRepository, StockInventoryRepository>();
            services.AddScoped<IStockInventoryService, StockInventoryService>();
            services.AddScoped<IStockInventoryLineRepository, StockInventoryLineRepository>();
            services.AddScoped<IStockInventoryLineService, StockInventoryLineService>();
            // The sequence service from the base service library is registered here with the same
            // scoped lifetime, so stock services can resolve it inside this module.
            services.AddScoped<ISequenceService, SequenceService>();
            // The V2 inventory service is registered under its own interface, so it exists side by
            // side with IStockInventoryService and consumers choose one by the interface they
            // request.
            services.AddScoped<IStockInventoryServiceV2, StockInventoryServiceV2>();
            
            // The model factories are scoped like the services, so a factory can share a scope's
            // context with the services that call it.
            services.AddScoped<IStockQuantModelFactory, StockQuantModelFactory>();
            services.AddScoped<IStockQuantPackageModelFactory, StockQuantPackageModelFactory>();
            services.AddScoped<IStockExportService, StockExportService>();

            // The same collection is returned so further registrations can be chained.
            return services;
        }
    }
}
