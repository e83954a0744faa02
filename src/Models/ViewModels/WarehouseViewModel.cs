/*
 * Display shape of a warehouse with its address, location data, image URLs, manager and list of
 * racks, each rack reduced to WarehouseRackModel.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class WarehouseViewModel
    {
        public Guid WarehouseId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string? Location { get; set; }
        public string GeoLocation { get; set; }
        public List<string> ImageUrlList { get; set; }
        public bool IsActive { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
        public Guid? ManagerId { get; set; }
        public string ManagerName { get; set; }
        public List<WarehouseRackModel> WarehouseRacks { get; set; }
    }

    /// <summary>
    /// This holds only the rack id and name, so a warehouse view can list its racks without
    /// carrying their full details.
    /// </summary>
    public class WarehouseRackModel
    {
        public Guid RackId { get; set; }
        public string Name { get; set; }
    }
}
