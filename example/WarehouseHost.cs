/*
 * Builds, prepares and starts a generic .NET host for the warehouse code without a web server.
 * Start adds the given configuration, registers the services and builds the host. It then creates
 * the database schema in a short-lived scope and returns the host already running. The private
 * environment class gives the IHostingEnvironment registration fixed paths.
 */
using Hangfire;
using Hangfire.InMemory;
using GALREVAN.PIM.Business;
using GALREVAN.SWarehouse.Business;
using GALREVAN.SWarehouse.DB;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;

namespace GALREVAN.SWarehouse.Example
{
    /// <summary>
    /// Does the web API host's part: registers the warehouse components and what the host hands in
    /// (logging, Hangfire storage and server, IHostingEnvironment, the PIM stand-in), then creates the schema.
    /// </summary>
    public static class WarehouseHost
    {
        public static IHost Start(IConfiguration configuration)
        {
            var builder = Host.CreateApplicationBuilder();
            // Added after the builder's default sources, so its keys win over theirs, and before
            // registration, so RegisterWarehouseComponents reads the merged values.
            builder.Configuration.AddConfiguration(configuration);
            builder.Services.RegisterWarehouseComponents(builder.Configuration);
            // In-memory storage: queued and scheduled jobs are lost when the process ends.
            builder.Services.AddHangfire(x => x.UseInMemoryStorage());
            builder.Services.AddHangfireServer();
            builder.Services.AddSingleton<Microsoft.AspNetCore.Hosting.IHostingEnvironment>(new WebHostingEnvironment(Path.Combine(AppContext.BaseDirectory, "wwwroot")));
            builder.Services.AddScoped<IProductProductService, ProductProductService>();
            var host = builder.Build();
            using (var scope = host.Services.CreateScope())
            {
                // EnsureCreated builds the tables from the model only when the database does not
                // exist yet; an existing database is left untouched and gets no migration.
                scope.ServiceProvider.GetRequiredService<WarehouseDbContext>().Database.EnsureCreated();
            }
            // Starts the hosted services, the Hangfire server among them. The caller owns the
            // returned host and must stop and dispose it.
            host.Start();
            return host;
        }

        private class WebHostingEnvironment : Microsoft.AspNetCore.Hosting.IHostingEnvironment
        {
            public WebHostingEnvironment(string webRootPath)
            {
                WebRootPath = webRootPath;
                // With null providers, file lookups through this environment find nothing,
                // although the root paths are set.
                WebRootFileProvider = new NullFileProvider();
                ContentRootPath = AppContext.BaseDirectory;
                ContentRootFileProvider = new NullFileProvider();
            }

            public string EnvironmentName { get; set; } = Environments.Production;
            public string ApplicationName { get; set; } = "GALREVAN.SWarehouse";
            public string WebRootPath { get; set; }
            public IFileProvider WebRootFileProvider { get; set; }
            public string ContentRootPath { get; set; }
            public IFileProvider ContentRootFileProvider { get; set; }
        }
    }
}
