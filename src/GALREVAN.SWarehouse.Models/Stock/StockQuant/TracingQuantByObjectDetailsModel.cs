/*
 * Carries a stock move line's object, locations, package, lot, unit, quantities, state and
 * metadata list for tracing, plus DateDone, for which StockMoveLine has no member.
 */
using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.Stock.StockQuant
{
    /// <summary>
    /// One done stock move line (AutoMap of the entity) with the date its picking or inventory was done.
    /// </summary>
    public class TracingQuantByObjectDetailsModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public Guid? MoveId { get; set; }
        public Guid? PickingId { get; set; }
        public string Reference { get; set; }
        public string ReferenceType { get; set; }
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public Guid? LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        public Guid? PackageId { get; set; }
        public string PackageName { get; set; }
        public Guid? LotId { get; set; }
        public string LotName { get; set; }
        public Guid? UnitId { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// ProductQty, QuantityConvert and QtyDone stay nullable as on the line, so a missing
        /// amount is null, not zero.
        /// </summary>
        public decimal? ProductQty { get; set; }
        public decimal? QuantityConvert { get; set; }
        public decimal? QtyDone { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// State comes only as text. StockMoveLine's StateObj enum, IsMark, PackageLevelId and
        /// LotProducedQty have no member here.
        /// </summary>
        public string State { get; set; }
        public bool IsDone { get; set; }
        /// <summary>
        /// A parsed list rather than the MetadataContent text that StockMoveLine stores.
        /// </summary>
        public List<MetadataValue> MetadataContentObjs { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        /// <summary>
        /// A copy from a StockMoveLine by name cannot fill this, so it stays null unless set
        /// separately.
        /// </summary>
        public DateTime? DateDone { get; set; }
    }
}
