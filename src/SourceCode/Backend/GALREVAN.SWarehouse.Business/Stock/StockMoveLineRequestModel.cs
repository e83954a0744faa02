/*
 * Carries one stock move line to be saved. It links the line to a picking and a move and records
 * the object, locations, package, lot, unit and quantities. Id is a plain Guid and reads
 * Guid.Empty when omitted, while every other value type is nullable, so each may be left unset.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class StockMoveLineRequestModel
    {
        public Guid Id { get; set; }

        public Guid? PickingId { get; set; }

        public Guid? MoveId { get; set; }

        public string ObjectId { get; set; }

        public string ObjectCode { get; set; }

        public string ObjectType { get; set; }

        public string ObjectName { get; set; }

        public string Reference { get; set; }

        public string ReferenceType { get; set; }

        public Guid? LocationSrcId { get; set; }

        public string LocationSrcName { get; set; }

        public Guid? LocationDestId { get; set; }

        public string LocationDestName { get; set; }

        public Guid? PackageId { get; set; }

        public string PackageName { get; set; }

        public int? PackageLevelId { get; set; }

        public Guid? UnitId { get; set; }

        public string Unit { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// ProductQty, QuantityConvert, QtyDone and LotProducedQty are independent nullable
        /// decimals, and nothing here derives one from another.
        /// </summary>
        public decimal? ProductQty { get; set; }

        public decimal? QuantityConvert { get; set; }

        public decimal? QtyDone { get; set; }

        public StockStateEnum? StateObj { get; set; }

        public decimal? LotProducedQty { get; set; }

        public Guid? LotId { get; set; }

        public string LotName { get; set; }

        /// <summary>
        /// IsDone and IsMark are bool?, so a request can send true, false or nothing.
        /// </summary>
        public bool? IsDone { get; set; }

        public bool? IsMark { get; set; }

        public List<MetadataValue> MetadataContentObjs { get; set; }


    }
}
