/*
 * Entity Framework Core context for the warehouse and stock tables on PostgreSQL.
 * ConfigureConventions sets a column type for every DateTime and string property of every entity:
 * timestamps with the Kind dropped, and case-insensitive citext for strings. OnModelCreating
 * declares the two database extensions those mappings and queries need. It also maps one framework
 * string helper to SQL, so LINQ filters that call it run inside the database.
 */
using GALREVAN.Framework.Common;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.OldWarehouses;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;

namespace GALREVAN.SWarehouse.DB
{
    public partial class WarehouseDbContext : DbContext
    {
        public WarehouseDbContext(DbContextOptions<WarehouseDbContext> options) : base(options)
        {
        }

        public DbSet<Warehouse> Warehouses { get; set; }
        public DbSet<WarehouseRack> WarehouseRacks { get; set; }
        public DbSet<WarehouseRackAttribute> WarehouseRackAttributes { get; set; }
        public DbSet<PackageRack> PackageRacks { get; set; }
        public DbSet<Package> Packages { get; set; }
        public DbSet<PackageType> PackageTypes { get; set; }
        public DbSet<WarehouseMapBranch> WarehouseMapBranches { get; set; }

        public DbSet<StockLocation> StockLocations { get; set; }
        public DbSet<StockWarehouse> StockWarehouses { get; set; }
        public DbSet<StockOnHand> StockOnHands { get; set; }
        public DbSet<ProductPackaging> ProductPackagings { get; set; }
        public DbSet<StockProductionLot> StockProductionLots { get; set; }
        public DbSet<StockQuantPackage> StockQuantPackages { get; set; }
        public DbSet<StockQuant> StockQuants { get; set; }
        public DbSet<StockPicking> StockPickings { get; set; }
        public DbSet<StockMove> StockMoves { get; set; }
        public DbSet<StockMoveLine> StockMoveLines { get; set; }
        public DbSet<StockInventory> StockInventories { get; set; }
        public DbSet<StockInventoryLine> StockInventoryLines { get; set; }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // the code writes DateTime.Now and DateTime.UtcNow; both are stored as written, as SQL Server's datetime does
            configurationBuilder.Properties<DateTime>().HaveColumnType("timestamp without time zone").HaveConversion<AsWrittenConverter>();
            // SQL Server's default collation compares text case-insensitively
            configurationBuilder.Properties<string>().HaveColumnType("citext");
        }

        /// <summary>
        /// Stores a DateTime as written, whatever its Kind.
        /// </summary>
        private class AsWrittenConverter : ValueConverter<DateTime, DateTime>
        {
            /// <summary>
            /// The write side keeps the clock reading and marks it Unspecified, so a Utc value of
            /// 08:00 and a Local value of 08:00 both store 08:00. The read side passes the value
            /// through, so whether a stored time was UTC or local cannot be told afterwards.
            /// </summary>
            public AsWrittenConverter() : base(x => DateTime.SpecifyKind(x, DateTimeKind.Unspecified), x => x)
            {
            }
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Needed for the citext column type set on every string property in
            // ConfigureConventions.
            modelBuilder.HasPostgresExtension("citext");
            // queries call the framework's Utils.RemoveVietnameseSign inside EF LINQ to compare text without accents and, as
            // SQL Server's default collation does, without case: on PostgreSQL that is lower(unaccent(text))
            modelBuilder.HasPostgresExtension("unaccent");
            // Result mapping shared by the unaccent call and the lower call.
            var text = new StringTypeMapping("text", System.Data.DbType.String);
            // GetMethod looks for the overload taking a single string. The translation wraps the
            // argument as lower(unaccent(x)). Both calls are marked nullable and pass nullability
            // from their argument, so a null input gives null rather than a match.
            modelBuilder.HasDbFunction(typeof(Utils).GetMethod(nameof(Utils.RemoveVietnameseSign), new[] { typeof(string) }))
                .HasTranslation(args => new SqlFunctionExpression("lower",
                    new[] { new SqlFunctionExpression("unaccent", args, true, new[] { true }, typeof(string), text) },
                    true, new[] { true }, typeof(string), text));
        }
    }
}
