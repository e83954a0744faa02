/*
 * Display shape of a package with its rack placement (rack, rack attribute, level, number),
 * warehouse code, status, mounted flag and contained items.
 */
using System;
using System.Collections.Generic;
using GALREVAN.SWarehouse.Entities.Models;

namespace GALREVAN.SWarehouse.Models.OldWarehouse
{
    public class PackageViewModel
    {
        public Guid PackageId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string RackAttributeName { get; set; }
        /// <summary>
        /// The rack ids are nullable, but Level and Number are plain ints, so they read 0 when
        /// unset.
        /// </summary>
        public Guid? RackId { get; set; }
        public Guid? RackAttributeId { get; set; }
        public bool IsMounted { get; set; }
        public int Status { get; set; }
        public string Description { get; set; }
        public string RackName { get; set; }
        public int Level { get; set; }
        public int Number { get; set; }
        public string WarehouseCode { get; set; }
        /// <summary>
        /// ItemList is a string and ItemObjects holds typed items, and nothing in this class keeps
        /// the two in step.
        /// </summary>
        public string ItemList { get; set; }
        public DateTime? LastModifiedOnDate { get; set; }
        public List<ItemObject> ItemObjects { get; set; }
    }
}
