/*
 * Describes one object with its location, reference, unit and quantity. It also carries nested
 * Trees of LotDetailModel and the metadata values that IMetadataContentObjs requires.
 */
using GALREVAN.Metadata.Entities;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class PickingTreeModel : IMetadataContentObjs
    {
        public Guid ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string ObjectCode { get; set; }
        public Guid? UnitId { get; set; }
        public string UnitName { get; set; }
        public Guid? ParentLocationId { get; set; }
        public string ParentLocationName { get; set; }
        public Guid? LocationDestId { get; set; }
        public string Reference { get; set; }
        public Guid ReferenceId { get; set; }
        public string LocationDest { get; set; }
        /// <summary>
        /// This id is nullable, so an absent product template is told apart from a set one, whereas
        /// ObjectId and ReferenceId, being plain Guid, default to Guid.Empty.
        /// </summary>
        public Guid? ProductTmpId { get; set; }

        public decimal Quantity { get; set; }
        public Guid StockOnHandId { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        public IEnumerable<LotDetailModel> Trees { get; set; }
    }
}
