// Stand-in for the GALREVAN framework's async projection helper (GALREVAN.Framework.Common); not the maker's code.
namespace GALREVAN.Framework.Common
{
    public static class AsyncEnumerableExtensions
    {
        /// <summary>Awaits the selector for each item in turn (never in parallel, so a scoped DbContext may be used inside).</summary>
        public static async Task<IEnumerable<TResult>> SelectAsync<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, Task<TResult>> selector)
        {
            var results = new List<TResult>();
            foreach (var item in source)
            {
                results.Add(await selector(item));
            }
            return results;
        }
    }
}
