/*
 * Paged warehouse filter with optional text, status, manager, active-flag, type, id-list and
 * ACL-filter criteria.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class WarehouseQueryModel : PaginationRequest
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int? Status { get; set; }
        public string ManagerName { get; set; }
        public Guid? ManagerId { get; set; }
        public bool? IsActive { get; set; }
        public WarehouseType? Type { get; set; }
        public List<Guid> WarehouseIds { get; set; }
        public List<string> ACLFilters { get; set; }
    }

    /// <summary>
    /// The values are explicit, so Normal is 0 and Virtual is 1 wherever the number is stored or
    /// sent.
    /// </summary>
    public enum WarehouseType
    {
        Normal = 0,
        Virtual = 1
    }
}
