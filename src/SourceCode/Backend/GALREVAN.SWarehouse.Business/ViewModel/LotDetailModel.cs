/*
 * Describes one lot of an object at a destination location, with its quantity, unit, mark flag,
 * last change time and metadata values.
 */
using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class LotDetailModel : IMetadataContentObjs
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Id is a required Guid while LotId is nullable, so a row may carry no linked lot.
        /// </summary>
        public Guid? LotId { get; set; }

        public string ObjectId { get; set; }

        public string ObjectType { get; set; }

        public string ObjectCode { get; set; }

        public string LotName { get; set; }
        public string ObjectName { get; set; }
        public Guid? LocationDestId { get; set; }

        public string LocationDestName { get; set; }

        public string Description { get; set; }

        public decimal? ProductQty { get; set; }
        public Guid? UnitId { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// IsMark is a plain bool here, unlike the bool? on StockMoveLineRequestModel.
        /// </summary>
        public bool IsMark { get; set; }

        public DateTime? LastModifiedOnDate { get; set; }
        public Guid? PickingId { get; set; }

        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
