/*
 * Paged rack filter that narrows racks to one optional warehouse and a code.
 */
using GALREVAN.Framework.Common;
using System;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class WarehouseRackQueryModel : PaginationRequest
    {
        public Guid? WarehouseId { get; set; }
        public string Code { get; set; }
    }
}
