/*
 * Paged query for branch mappings, optionally narrowed to one warehouse.
 */
using GALREVAN.Framework.Common;
using System;

namespace GALREVAN.SWarehouse.Business.WarehouseMapBranch.Models
{
    public class WarehouseMapBranchQueryModel: PaginationRequest
    {
        public Guid? WarehouseId { get; set; }
    }
}
