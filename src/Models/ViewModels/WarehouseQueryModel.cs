using GALREVAN.Framework.Common;

namespace SWarehouse.Business.ViewModels
{
    public class WarehouseQueryModel : PaginationRequest
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int? Status { get; set; }
        public string ManagerName { get; set; }
    }
}
