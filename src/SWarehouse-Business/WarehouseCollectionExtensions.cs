/*
 * Registers the warehouse data layer and services for dependency injection. The cache components
 * come first, then a SQL Server DataContext built from the DBSettings configuration section, then
 * transient implementations of the warehouse repository and of the warehouse, package type, rack,
 * package and package-rack services.
 */
using GALREVAN.Framework.Common.Configs;
using GALREVAN.Framework.Services.Cache;
using SWarehouse.Business.Implementations;
using SWarehouse.Business.Interfaces;
using SWarehouse.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace SWarehouse.Business
{
    public static class WarehouseCollectionExtensions
    {
        public static IServiceCollection RegisterWarehouseComponents(this IServiceCollection services, IConfiguration configuration)
        {
            services.RegisterCacheComponents(configuration);

            // Get returns null when the DBSettings section is absent, and the options lambda below
            // then fails when a context is first built.
            var dbSetings = configuration.GetSection("DBSettings").Get<DBSettings>();

            // The context lifetime is transient and the options lifetime scoped, so each service
            // resolution gets its own DataContext instead of one being shared per request.
            services.AddDbContext<DataContext>(
                x => x.UseSqlServer(dbSetings.ConnectionString)
            , ServiceLifetime.Transient, ServiceLifetime.Scoped);

            services.AddTransient<IWarehouseRepository, WarehouseRepository>();
            services.AddTransient<IWarehouseService, WarehouseService>();
            services.AddTransient<IPackageTypeService, PackageTypeService>();
            services.AddTransient<IWarehouseRackService, WarehouseRackService>();
            services.AddTransient<IPackageService, PackageService>();
            services.AddTransient<IPackageRackService, PackageRackService>();

            return services;
        }
    }
}
