// Stand-in for the GALREVAN framework's pagination types (GALREVAN.Framework.Common); not the maker's code.
namespace GALREVAN.Framework.Common
{
    /// <summary>One page of a result set.</summary>
    public class Pagination<T>
    {
        private IEnumerable<T> _content = new List<T>();

        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalPages { get; set; }
        public int TotalRecords { get; set; }
        public int NumberOfRecords { get; set; }

        /// <summary>The page's items; always held as a materialised List (a lazy sequence is enumerated once on assignment).</summary>
        public IEnumerable<T> Content
        {
            get => _content;
            set => _content = value == null ? null : value as List<T> ?? value.ToList();
        }
    }

    /// <summary>Base of the query models: paging, sorting and text search.</summary>
    public class PaginationRequest
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }

        /// <summary>One field, "+Prop" ascending or "-Prop" descending.</summary>
        public string Sort { get; set; } = "-LastModifiedOnDate";

        public List<string> ListTextSearch { get; set; }
        public string FullTextSearch { get; set; }
        public Guid? Id { get; set; }
        public IEnumerable<Guid> ListId { get; set; }
    }
}
