using GALREVAN.Framework.Common;
using System;

namespace SWarehouse.Business.ViewModels
{
    public class WarehouseRackQueryModel : PaginationRequest
    {
        public Guid? WarehouseId { get; set; }
        public string Code { get; set; }
    }
}
