/*
 * Holds one stock picking header with the same fields as StockModel, but carries its lines as
 * StockMoveModel objects in StockMoves instead of StockPickingDetail entries. Names travel next to
 * their ids for display, and nothing here keeps them consistent or computes totals from the moves.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using GALREVAN.SWarehouse.Business.Models.StockMove;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Business
{
    public class StockPickingModel : IMetadataContentObjs
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public string Origin { get; set; }

        public string VoucherType { get; set; }

        public string Description { get; set; }

        public string MoveType { get; set; }

        /// <summary>
        /// StateObj is not nullable, so a new instance holds the enum's default value until it is
        /// set.
        /// </summary>
        public StockStateEnum StateObj { get; set; }

        public int? Order { get; set; }

        public DateTime? EffectiveDate { get; set; }

        public DateTime? DateDone { get; set; }

        public Guid? LocationSrcId { get; set; }

        public string LocationSrcName { get; set; }

        public Guid? LocationDestId { get; set; }

        public Guid? OriginWarehouseId { get; set; }

        public string OriginWarehouseName { get; set; }

        public string LocationDestName { get; set; }

        public Guid? AccountingObjectId { get; set; }

        public string AccoungtingObjectName { get; set; }

        public Guid? CompanyId { get; set; }

        public string CompanyName { get; set; }

        public bool IsLocked { get; set; }

        public bool ImmediateTransfer { get; set; }

        public bool Printed { get; set; }

        public Guid? GroupId { get; set; }

        public float? CarrierPrice { get; set; }

        public Guid? CarrierId { get; set; }

        public string CarrierName { get; set; }

        public float? Volume { get; set; }

        public decimal? Weight { get; set; }

        public string Reference { get; set; }

        public Guid? ReferenceId { get; set; }

        /// <summary>
        /// TotalAmount and TotalPicking are decimals that read 0 when unset, whereas CarrierPrice
        /// and Volume are float? and stay null.
        /// </summary>
        public decimal TotalAmount { get; set; }

        public decimal TotalPicking { get; set; }

        public string WorkflowState { get; set; }

        public string WorkflowStatus { get; set; }

        public string IntegratedStatus { get; set; }

        /// <summary>
        /// IntegratedStatus and IntergratedMessage are free strings, and no type here limits their
        /// values.
        /// </summary>
        public string IntergratedMessage { get; set; }
        public List<StockMoveModel> StockMoves { get; set; }

        public List<MetadataValue> MetadataContentObjs { get; set; }
    }
}
