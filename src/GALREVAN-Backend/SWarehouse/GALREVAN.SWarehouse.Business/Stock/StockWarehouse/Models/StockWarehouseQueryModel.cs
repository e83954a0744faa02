/*
 * Filter fields for warehouse listing, added to the shared paging request.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.SWarehouse.Business.Stock.StockWarehouse.Models
{
    public class StockWarehouseQueryModel : PaginationRequest
    {
        public string Type { get; set; }
        public bool? IsActive { get; set; }
    }
}
