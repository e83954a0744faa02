/*
 * Rack in a warehouse.
 */
#nullable disable
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.SWarehouse.Entities.OldWarehouses
{
    public class WarehouseRack
    {
        [Key]
        public Guid RackId { get; set; }
        public Guid WarehouseId { get; set; }
        /// <summary>
        /// Foreign key to Warehouse through a navigation named WarehouseTbl.
        /// </summary>
        [ForeignKey(nameof(WarehouseId))]
        public Warehouse WarehouseTbl { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Both Status and IsActive may be null, so filters on them must decide how to treat unset
        /// rows.
        /// </summary>
        public int? Status { get; set; }
        public bool? IsActive { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
