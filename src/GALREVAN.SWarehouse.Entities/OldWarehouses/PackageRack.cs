/*
 * Places a package on a rack slot. Only the slot, through RackAttributeId, has a navigation;
 * PackageId and RackId are plain ids with no foreign key in this class.
 */
#nullable disable
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.SWarehouse.Entities.OldWarehouses
{
    public class PackageRack
    {
        [Key]
        public Guid PackageRackId { get; set; }
        public Guid PackageId { get; set; }
        public Guid RackId { get; set; }
        public Guid RackAttributeId { get; set; }
        [ForeignKey(nameof(RackAttributeId))]
        public WarehouseRackAttribute WarehouseRackAttribute { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
