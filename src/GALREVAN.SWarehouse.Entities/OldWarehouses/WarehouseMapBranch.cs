/*
 * Maps a warehouse to an accounting warehouse and to a branch. It copies their codes and names
 * beside the ids, so those copies do not follow later renames.
 */
#nullable disable
using System;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Entities.OldWarehouses
{
    public class WarehouseMapBranch
    {
        [Key]
        public Guid Id { get; set; }
        /// <summary>
        /// Plain id with no navigation or declared foreign key.
        /// </summary>
        public Guid WarehouseId { get; set; }
        public string WarehouseCode { get; set; }
        public string WarehouseName { get; set; }
        public Guid WarehouseAccountingId { get; set; }
        /// <summary>
        /// Only the accounting and branch codes and names carry length limits; the warehouse's own
        /// code and name have none here.
        /// </summary>
        [MaxLength(256)]
        public string WarehouseAccountingCode { get; set; }
        [MaxLength(512)]
        public string WarehouseAccountingName { get; set; }
        public Guid BranchId { get; set; }
        [MaxLength(256)]
        public string BranchCode { get; set; }
        [MaxLength(512)]
        public string BranchName { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
