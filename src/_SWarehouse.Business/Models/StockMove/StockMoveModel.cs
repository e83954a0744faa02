/*
 * Represents one stock move: the moved object, quantities and unit, source and destination
 * locations, costing figures, and links to pickings, production, purchase and sale lines. It
 * implements IMetadataContentObjs, as LotDetailModel does, so code written against that interface
 * can handle both. Its Movelines hold StockMoveLine entities rather than request models, and
 * IsAutoGenerateLine is kept out of JSON.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;

namespace GALREVAN.SWarehouse.Business.Models.StockMove
{
    public class StockMoveModel : IMetadataContentObjs
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Origin { get; set; }
        public string Reference { get; set; }
        public string ReferenceType { get; set; }
        public int? Order { get; set; }
        public DateTime? Date { get; set; }
        public Guid? CompanyId { get; set; }
        /// <summary>
        /// A string here, while StockMoveRequestModel and StockMovePatchRequestModel use Guid?, so
        /// mapping between them needs a conversion.
        /// </summary>
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public Guid? LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        /// <summary>
        /// ProductQty, QtyDone and QuantityConvert are separate nullable quantities; none is
        /// derived from another within this class.
        /// </summary>
        public decimal? ProductQty { get; set; }
        public decimal? QtyDone { get; set; }
        public decimal? QuantityConvert { get; set; }
        public Guid? UnitId { get; set; }
        public string Unit { get; set; }
        public int? ProductPackaging { get; set; }
        public DateTime? DateExpected { get; set; }
        public Guid? AccountingObjectId { get; set; }
        public string AccoungtingObjectName { get; set; }
        public Guid? PickingId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Non-nullable, so an unset state holds the enum's zero value.
        /// </summary>
        public StockStateEnum StateObj { get; set; }
        public int? Sequence { get; set; }
        public decimal? UnitPrice { get; set; }
        public string ProcureMethod { get; set; }
        public bool Scrapped { get; set; }
        public Guid? GroupId { get; set; }
        public Guid? RuleId { get; set; }
        public bool Propagate { get; set; }
        public Guid? InventoryId { get; set; }
        public Guid? OriginReturnedMoveId { get; set; }
        public Guid? RestrictPartnerId { get; set; }
        public Guid? WarehouseId { get; set; }
        public string WarehouseName { get; set; }
        public bool Additional { get; set; }
        public int? PackageLevelId { get; set; }
        public Guid? CreatedProductionId { get; set; }

        public Guid? ProductionId { get; set; }

        public Guid? RawMaterialProductionId { get; set; }
        public Guid? UnbuildId { get; set; }
        public Guid? ConsumeUnbuildId { get; set; }
        public Guid? OperationId { get; set; }
        public Guid? WorkOrderId { get; set; }
        public Guid? BomLineId { get; set; }
        public decimal? UnitFactor { get; set; }
        public bool IsDone { get; set; }
        public bool ToRefund { get; set; }
        public decimal? Value { get; set; }
        /// <summary>
        /// RemainingQty and RemainingValue are stored as given; nothing here keeps them in step
        /// with ProductQty or Value.
        /// </summary>
        public decimal? RemainingQty { get; set; }
        public decimal? RemainingValue { get; set; }
        public Guid? SaleLineId { get; set; }
        public Guid? PurchaseLineId { get; set; }
        public Guid? CreatedPurchaseLineId { get; set; }
        public decimal? LandedCostValue { get; set; }
        public decimal? Weight { get; set; }
        public Guid? SubproductId { get; set; }
        /// <summary>
        /// Non-nullable decimal, defaulting to 0 when not set.
        /// </summary>
        public decimal TotalAmount { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        /// <summary>
        /// Entity objects, unlike the StockMoveLineRequestModel list on StockMoveRequestModel.
        /// </summary>
        public List<GALREVAN.SWarehouse.Entities.StockMoveLine> Movelines { get; set; }

        public string Color { get; set; }

        public Guid? ObjectDetailId { get; set; }

        /// <summary>
        /// JsonIgnore makes System.Text.Json skip this flag both when writing and reading JSON, so
        /// it can only be set in code.
        /// </summary>
        [JsonIgnore]
        public bool IsAutoGenerateLine { get; set; }
    }
}
