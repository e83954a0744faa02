#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// One product line of a voucher (picking or inventory): object, locations, quantities.
    /// Mapped by name to and from StockMoveModel, StockPickingDetail and StockMoveLine; it has no Movelines
    /// member, so that mapping a model's lines never adds them a second time through the move.
    /// </summary>
    public class StockMove : IMetadataContentObjs, IMetadataContent
    {
        private readonly StockStateText stateStore = new();
        private readonly JsonText<List<MetadataValue>> metadataContentStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public string Origin { get; set; }
        public string Reference { get; set; }
        public string ReferenceType { get; set; }
        public int? Order { get; set; }
        public DateTime? Date { get; set; }
        public Guid? CompanyId { get; set; }
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public Guid? ObjectDetailId { get; set; }
        public Guid? LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        public decimal? ProductQty { get; set; }
        public decimal? QtyDone { get; set; }
        public decimal? QuantityConvert { get; set; }
        public Guid? UnitId { get; set; }
        public string Unit { get; set; }
        public decimal? UnitFactor { get; set; }
        public int? ProductPackaging { get; set; }
        public DateTime? DateExpected { get; set; }
        public Guid? AccountingObjectId { get; set; }
        public string AccoungtingObjectName { get; set; }
        public Guid? PickingId { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Stored name of <see cref="StateObj"/> ("Done"). Text written here in any case ("done", copied from a
        /// picking) sets <see cref="StateObj"/> and is kept as the member name; empty text keeps the current state.
        /// </summary>
        public string State { get => stateStore.Text; set => stateStore.Text = value; }

        /// <summary>
        /// State; also stored (queries filter on either member). Setting it rewrites <see cref="State"/>.
        /// </summary>
        public StockStateEnum StateObj { get => stateStore.Value; set => stateStore.Value = value; }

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
        public bool IsDone { get; set; }
        public bool ToRefund { get; set; }
        public decimal? Value { get; set; }
        public decimal? RemainingQty { get; set; }
        public decimal? RemainingValue { get; set; }
        public Guid? SaleLineId { get; set; }
        public Guid? PurchaseLineId { get; set; }
        public Guid? CreatedPurchaseLineId { get; set; }
        public decimal? LandedCostValue { get; set; }
        public decimal? Weight { get; set; }
        public Guid? SubproductId { get; set; }
        public decimal TotalAmount { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// Stored text of <see cref="MetadataContentObjs"/>; rebuilt from the list while it is loaded.
        /// </summary>
        public string MetadataContent { get => metadataContentStore.Text; set => metadataContentStore.Text = value; }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => metadataContentStore.Value; set => metadataContentStore.Value = value; }

        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
