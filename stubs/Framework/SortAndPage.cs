// Stand-in for the GALREVAN framework's sort-string ordering shared by GetPaged and GetPagedAsync; not the maker's code.
using System.Linq.Expressions;
using System.Reflection;

namespace GALREVAN.Framework.Common.Extensions
{
    /// <summary>Applies a "+Prop"/"-Prop" sort string to a query and builds a page.</summary>
    internal static class SortAndPage
    {
        internal const int DefaultPageSize = 20;

        /// <summary>
        /// "+Prop" (or " Prop", a decoded '+') ascending, "-Prop" descending, "Prop" ascending; the property is matched
        /// case-insensitively. Null/empty sort, an unknown property or one that cannot be ordered keeps the query's order.
        /// </summary>
        internal static IQueryable<T> ApplySort<T>(IQueryable<T> query, string sort)
        {
            if (string.IsNullOrWhiteSpace(sort)) return query;

            var descending = false;
            var name = sort;
            if (name[0] == '-' || name[0] == '+' || name[0] == ' ')
            {
                descending = name[0] == '-';
                name = name.Substring(1);
            }
            name = name.Trim();
            if (name.Length == 0) return query;

            var property = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.Name == name ? 0 : 1)
                .ThenBy(p => p.DeclaringType == typeof(T) ? 0 : 1)
                .FirstOrDefault();
            if (property == null || !IsOrderable(property.PropertyType)) return query;

            var parameter = Expression.Parameter(typeof(T), "x");
            var keySelector = Expression.Lambda(Expression.Property(parameter, property), parameter);
            var call = Expression.Call(typeof(Queryable), descending ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy),
                new[] { typeof(T), property.PropertyType }, query.Expression, Expression.Quote(keySelector));
            return query.Provider.CreateQuery<T>(call);
        }

        internal static void Normalize(ref int page, ref int pageSize)
        {
            if (page < 1) page = 1;
            if (pageSize <= 0) pageSize = DefaultPageSize;
        }

        internal static Pagination<T> Create<T>(List<T> items, int totalRecords, int page, int pageSize)
        {
            return new Pagination<T>
            {
                CurrentPage = page,
                PageSize = pageSize,
                TotalRecords = totalRecords,
                TotalPages = (int)Math.Ceiling(totalRecords / (double)pageSize),
                NumberOfRecords = items.Count,
                Content = items
            };
        }

        private static bool IsOrderable(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || typeof(IComparable).IsAssignableFrom(type);
        }
    }

    public static class PagingExtensions
    {
        /// <summary>In-memory sort (see the sort string rules of GetPagedAsync) and page; page &lt; 1 → 1, pageSize &lt;= 0 → 20.</summary>
        public static Pagination<T> GetPaged<T>(this IEnumerable<T> source, int page, int pageSize, string sort)
        {
            SortAndPage.Normalize(ref page, ref pageSize);
            var query = source.AsQueryable();
            var total = query.Count();
            var items = SortAndPage.ApplySort(query, sort).Skip((page - 1) * pageSize).Take(pageSize).ToList();
            return SortAndPage.Create(items, total, page, pageSize);
        }
    }
}
