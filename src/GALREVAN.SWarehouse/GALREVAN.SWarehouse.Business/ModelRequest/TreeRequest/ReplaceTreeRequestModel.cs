/*
 * Carries the inputs for replacing objects at one location: old and new object names, a quantity,
 * a list of lot ids, and the new product template and attribute values. It also carries metadata
 * through IMetadataContentObjs.
 */
using GALREVAN.Metadata.Entities;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class ReplaceTreeRequestModel : IMetadataContentObjs
    {
        public Guid LocationId { get; set; }
        public string LocationName { get; set; }
        public Guid ParentLocationId { get; set; }
        public string ParentLocationName { get; set; }
        public string ParentPath { get; set; }
        public Guid ReferenceId { get; set; }
        public string ReferenceName { get; set; }
        public string ObjectNameOld { get; set; }
        public string ObjectNameNew { get; set; }
        public decimal QuantityMark { get; set; }
        /// <summary>
        /// LotIds is null unless assigned, and a null list and an empty one are different states
        /// for any consumer.
        /// </summary>
        public List<Guid> LotIds { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        public Guid ProductAttributeValueNew { get; set; }
        public string ProductAttributeName { get; set; }
        public Guid ProductTmpIdNew { get; set; }
        public Guid AttributeValueNew { get; set; }
    }
}
