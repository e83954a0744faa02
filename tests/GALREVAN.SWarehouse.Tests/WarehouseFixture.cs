/*
 * Starts the example warehouse host once, configured in memory with a PostgreSQL connection
 * string, a log level and two product ids, and recreates its database before any test runs.
 * WarehouseTest gives each test new application and actor ids and hands out services from scopes
 * that it disposes when the test ends. The collection definition makes xUnit share one fixture
 * across the test classes marked with that collection and run them one after another.
 */
using GALREVAN.SWarehouse.DB;
using GALREVAN.SWarehouse.Example;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace GALREVAN.SWarehouse.Tests
{
    /// <summary>
    /// One host for all tests: the example's host part over a fresh PostgreSQL database.
    /// </summary>
    public class WarehouseFixture : IDisposable
    {
        public IHost Host { get; }

        public WarehouseFixture()
        {
            // WAREHOUSE_TEST_DB overrides the connection string; otherwise a local default is
            // used.
            var connectionString = Environment.GetEnvironmentVariable("WAREHOUSE_TEST_DB")
                ?? "Host=localhost;Port=5432;Database=swarehouse_tests;Username=postgres;Password=postgres";
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string>
                {
                    ["WarehouseDBSettings:ConnectionString"] = connectionString,
                    ["Logging:LogLevel:Default"] = "Warning",
                    ["PIM:Products:0:Id"] = ProductId.ToString(),
                    ["PIM:Products:0:ProductTmplId"] = ProductTmplId.ToString(),
                })
                .Build();
            Host = WarehouseHost.Start(configuration);
            using var scope = Scope();
            var database = Get<WarehouseDbContext>(scope).Database;
            // Dropping before creating removes what an earlier run left, so the schema matches the
            // current model and starts empty.
            database.EnsureDeleted();
            database.EnsureCreated();
        }

        public static readonly Guid ProductId = Guid.Parse("11111111-0000-0000-0000-000000000001");
        public static readonly Guid ProductTmplId = Guid.Parse("11111111-0000-0000-0000-0000000000a1");

        public IServiceScope Scope() => Host.Services.CreateScope();

        public T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

        public void Dispose()
        {
            Host.StopAsync().GetAwaiter().GetResult();
            Host.Dispose();
        }
    }

    /// <summary>
    /// A test of its own application and actor; each service comes from a scope of its own (as one API request).
    /// </summary>
    [Collection("warehouse")]
    public abstract class WarehouseTest : IDisposable
    {
        protected readonly WarehouseFixture _fixture;
        protected readonly Guid _app = Guid.NewGuid();
        protected readonly Guid _actor = Guid.NewGuid();
        /// <summary>
        /// Scopes stay open until the test is disposed, so scoped services returned by New remain
        /// usable throughout the test.
        /// </summary>
        private readonly List<IServiceScope> _scopes = new();

        protected WarehouseTest(WarehouseFixture fixture) => _fixture = fixture;

        protected T New<T>()
        {
            var scope = _fixture.Scope();
            _scopes.Add(scope);
            return _fixture.Get<T>(scope);
        }

        public void Dispose() => _scopes.ForEach(x => x.Dispose());
    }

    [CollectionDefinition("warehouse")]
    public class WarehouseCollection : ICollectionFixture<WarehouseFixture>
    {
    }
}
