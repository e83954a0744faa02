/*
 * Slot on a rack, identified by its Level and Number and carrying its own Code. PackageRack points
 * to it through RackAttributeId.
 */
#nullable disable
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.SWarehouse.Entities.OldWarehouses
{
    public class WarehouseRackAttribute
    {
        [Key]
        public Guid RackAttributeId { get; set; }
        public Guid RackId { get; set; }
        /// <summary>
        /// Foreign key to the owning rack.
        /// </summary>
        [ForeignKey(nameof(RackId))]
        public WarehouseRack WarehouseRack { get; set; }
        public string Code { get; set; }
        public int Level { get; set; }
        public int Number { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
