/*
 * Carries a change to one stock quant picked by Id. Quantities, the active flag and order are
 * nullable, and metadata and labels come as lists instead of the entity's JSON text.
 */
using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.Stock
{
    public class StockQuantPatchUpdateRequestModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public Guid? LocationId { get; set; }
        public string LocationName { get; set; }
        public Guid? LotId { get; set; }
        public string LotName { get; set; }
        public Guid? PackageId { get; set; }
        public string PackageName { get; set; }
        public Guid? OwnerId { get; set; }
        public string Owner { get; set; }
        public Guid? CompanyId { get; set; }
        public Guid? UnitId { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Nullable here, though decimal on the StockQuant entity, so a request can leave either
        /// quantity unset rather than send zero.
        /// </summary>
        public decimal? Quantity { get; set; }
        public decimal? ReservedQuantity { get; set; }
        public bool? IsActive { get; set; }
        public int? Order { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        /// <summary>
        /// Lists rather than the LabelsJson and MetadataContent text the entity stores.
        /// </summary>
        public List<string> LabelsObjs { get; set; }
    }
}
