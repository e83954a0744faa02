/*
 * Describes a stock transfer of one object between a source and a destination location and
 * reference, with its quantity and unit. The lot lines to move go in MoveLineDetail, and metadata
 * goes through IMetadataContentObjs.
 */
using GALREVAN.Metadata.Entities;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class TreeStockTransferModel : IMetadataContentObjs
    {
        /// <summary>
        /// Source and destination location ids are nullable while the reference ids are not, so an
        /// unset reference reads as Guid.Empty.
        /// </summary>
        public Guid? LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }

        public string ReferenceSrc { get; set; }
        public Guid ReferenceSrcId { get; set; }

        public string ReferenceDest { get; set; }
        public Guid ReferenceDestId { get; set; }

        public Guid? LocationDestId { get; set; }
        public Guid? ParentLocationDestId { get; set; }
        public string ParentPathDest { get; set; }
        public string ParentLocationDestName { get; set; }
        public string LocationDestName { get; set; }

        public Guid ProductTmpId { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public decimal Quantity { get; set; }
        public Guid UnitId { get; set; }
        public string UnitName { get; set; }

        public bool IsAutoGenerateLine { get; set; }

        public string VoucherType { get; set; }
        public bool IsConfirm { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        /// <summary>
        /// Null unless assigned, which is a different state from an empty list.
        /// </summary>
        public List<LotDetailModel> MoveLineDetail { get; set; }
    }
}
