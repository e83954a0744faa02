// Stand-in for the GALREVAN framework's EF Core helpers (GALREVAN.Framework.DB.Extensions); not the maker's code.
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Extensions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Npgsql;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class DbExtensions
    {
        /// <summary>
        /// Counts the query, orders it by the sort string ("+Prop"/"-Prop", property matched case-insensitively; null/empty or
        /// unknown keeps the query's order) and returns one page; page &lt; 1 → 1, pageSize &lt;= 0 → 20.
        /// Runs asynchronously through EF Core when the query's provider supports it, else synchronously in memory.
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int page, int pageSize, string sort)
        {
            SortAndPage.Normalize(ref page, ref pageSize);
            var isAsync = query.Provider is IAsyncQueryProvider;

            var total = isAsync ? await query.CountAsync() : query.Count();
            var pageQuery = SortAndPage.ApplySort(query, sort).Skip((page - 1) * pageSize).Take(pageSize);
            var items = isAsync ? await pageQuery.ToListAsync() : pageQuery.ToList();
            return SortAndPage.Create(items, total, page, pageSize);
        }

        /// <summary>Same as <see cref="GetPagedAsync{T}"/> (callers use it on queries that are not ordered yet).</summary>
        public static Task<Pagination<T>> GetPagedOrderAsync<T>(this IQueryable<T> query, int page, int pageSize, string sort)
            => GetPagedAsync(query, page, pageSize, sort);

        /// <summary>Runs a stored procedure ("EXEC name @p1, @p2, ...") with the given parameters.</summary>
        public static Task<int> ExecuteCommand(this DbContext dbContext, string storedProcedure, List<SqlParameter> parameters)
        {
            parameters ??= new List<SqlParameter>();
            var sql = $"EXEC {storedProcedure} {string.Join(", ", parameters.Select(p => p.ParameterName))}".TrimEnd();
            return dbContext.Database.ExecuteSqlRawAsync(sql, parameters.Cast<object>().ToArray());
        }

        /// <summary>
        /// One NpgsqlParameter per entry for FromSqlRaw: name = key without its '@' (the SQL writes @name), value = value
        /// (null → DBNull). Values keep their CLR type (a string is sent as text).
        /// </summary>
        public static object[] ConvertToSqlParameters(this Dictionary<string, object> keyValues)
        {
            if (keyValues == null) return Array.Empty<object>();
            return keyValues
                .Select(kv => (object)new NpgsqlParameter(kv.Key.TrimStart('@', ':'), kv.Value ?? DBNull.Value))
                .ToArray();
        }
    }
}
