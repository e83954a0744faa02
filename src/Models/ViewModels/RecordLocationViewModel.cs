/*
 * Display shape that ties a record id to the package and the rack attribute, rack and level/number
 * slot it sits in, plus the items involved.
 */
using System;
using System.Collections.Generic;
using GALREVAN.SWarehouse.Entities.Models;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class RecordLocationViewModel
    {
        public Guid RecordId { get; set; }
        public string PackageCode { get; set; }
        public string PackageName { get; set; }
        public string RackAttributeName { get; set; }
        public string RackName { get; set; }
        public int Level { get; set; }
        public int Number { get; set; }
        public List<ItemObject> ItemObjects { get; set; }
    }
}
