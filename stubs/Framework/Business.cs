// Stand-in for the GALREVAN framework's business helpers (GALREVAN.Framework.Business: QueryUtils, RequestUser); not the maker's code.
namespace GALREVAN.Framework.Business
{
    public static class QueryUtils
    {
        /// <summary>
        /// Normalises a client sort string: a leading ' ' (a URL-decoded '+') becomes '+', and the first letter of the
        /// property name is upper-cased ("-createdOnDate" → "-CreatedOnDate"). Null/empty is returned as is; idempotent.
        /// </summary>
        public static string FormatSortInput(this string sort)
        {
            if (string.IsNullOrEmpty(sort)) return sort;

            if (sort[0] == ' ') sort = "+" + sort.Substring(1);
            var nameStart = sort[0] == '+' || sort[0] == '-' ? 1 : 0;
            if (sort.Length <= nameStart) return sort;

            return sort.Substring(0, nameStart) + char.ToUpperInvariant(sort[nameStart]) + sort.Substring(nameStart + 1);
        }
    }

    /// <summary>The user on whose behalf a request runs.</summary>
    public class RequestUser
    {
    }
}
