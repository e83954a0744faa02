// Stand-in for the GALREVAN framework's FillCompletePathInfo (GALREVAN.Framework.Entities.Extensions), kept beside the entity it extends; not the maker's code.
using System.Collections.Generic;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.Framework.Entities.Extensions
{
    /// <summary>
    /// Complete path of a stock location: CompletePath = parent's path + "/" + Id,
    /// CompleteCode = parent's code path + "/" + Code, CompleteName = parent's name path + "/" + Name;
    /// a root location has its own Id, Code and Name. (Location codes may not contain "/".)
    /// </summary>
    public static class StockLocationExtensions
    {
        private const string Separator = "/";

        public static void FillCompletePathInfo(this StockLocation stockLocation, StockLocation? parent)
        {
            if (parent == null)
            {
                stockLocation.CompletePath = stockLocation.Id.ToString();
                stockLocation.CompleteCode = stockLocation.Code;
                stockLocation.CompleteName = stockLocation.Name;
                return;
            }

            // A parent whose own path is not filled yet counts as a root.
            var parentPath = string.IsNullOrWhiteSpace(parent.CompletePath) ? parent.Id.ToString() : parent.CompletePath;
            var parentCode = string.IsNullOrWhiteSpace(parent.CompleteCode) ? parent.Code : parent.CompleteCode;
            var parentName = string.IsNullOrWhiteSpace(parent.CompleteName) ? parent.Name : parent.CompleteName;

            stockLocation.CompletePath = parentPath + Separator + stockLocation.Id;
            stockLocation.CompleteCode = parentCode + Separator + stockLocation.Code;
            stockLocation.CompleteName = parentName + Separator + stockLocation.Name;
        }

        public static void FillCompletePathInfo(this IEnumerable<StockLocation> stockLocations, StockLocation parent)
        {
            foreach (var stockLocation in stockLocations)
            {
                stockLocation.FillCompletePathInfo(parent);
            }
        }
    }
}
