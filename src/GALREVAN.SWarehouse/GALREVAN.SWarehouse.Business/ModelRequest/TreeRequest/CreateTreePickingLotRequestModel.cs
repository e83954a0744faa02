/*
 * Holds a batch of picking detail lines plus a confirm flag. Each detail meets
 * IMetadataContentObjs through its MetadataContentObjs list, and nothing here checks that the
 * collection or any field is set.
 */
using GALREVAN.Metadata.Entities;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class CreateTreePickingLotRequestModel
    {
        public IEnumerable<CreateTreePickingDetailModel> TreePickingDetails { get; set; }
        /// <summary>
        /// This batch-level flag sits beside a separate IsConfirm on each detail line, and no code
        /// here relates the two values.
        /// </summary>
        public bool IsConfirm { get; set; }
    }
    public class CreateTreePickingDetailModel : IMetadataContentObjs
    {
        public string ReferenceSrc { get; set; }
        public Guid ReferenceSrcId { get; set; }
        public string ReferenceDest { get; set; }
        public Guid ReferenceDestId { get; set; }
        /// <summary>
        /// The location and unit ids here are nullable, unlike the reference ids, so callers can
        /// leave them absent and must check HasValue before use.
        /// </summary>
        public Guid? ParentLocationId { get; set; }
        public string ParentLocationName { get; set; }
        public string ParentPath { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        public decimal Quantity { get; set; }
        public decimal? QuantityMark { get; set; }
        public Guid? UnitId { get; set; }
        public string UnitName { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public bool IsAutoGenerateLine { get; set; }
        public Guid ProductTmpId { get; set; }
        public bool IsConfirm { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
