/*
 * Describes one transfer request: a parent location given by id, name and path, a destination
 * location, a quantity with its unit, the object being moved, and ProductTmpId.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Security.Principal;

namespace GALREVAN.SWarehouse.Business.Models
{
    public class CreateTreeStockTransferRequestcs
    {
        public Guid? ParentLocationId { get; set; }
        public string ParentLocationName { get; set; }
        public string ParentPath { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        /// <summary>
        /// Non-nullable, so an omitted quantity reads as 0 rather than null.
        /// </summary>
        public decimal Quantity { get; set; }
        public Guid? UnitId { get; set; }
        public string UnitName { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public bool IsAutoGenerateLine { get; set; }
        /// <summary>
        /// A plain Guid, so when unset it holds Guid.Empty rather than null.
        /// </summary>
        public Guid ProductTmpId { get; set; }
    }
}
