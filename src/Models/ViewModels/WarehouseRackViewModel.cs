/*
 * Display shape of a rack with its owning warehouse's name and code, its Level and Number, status
 * flags and a HasPackage marker.
 */
using System;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class WarehouseRackViewModel
    {
        public Guid RackId { get; set; }
        public Guid WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public string WarehouseCode { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public int Number { get; set; }
        /// <summary>
        /// Status and IsActive are nullable here, so absent values stay null instead of defaulting
        /// to 0 or false.
        /// </summary>
        public int? Status { get; set; }
        public bool? IsActive { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
        public bool HasPackage { get; set; }
    }
}
