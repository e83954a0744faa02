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
    /// Detail of a stock move: the quantity moved per lot/package between two locations.
    /// Done lines post their quantities to the stock quants.
    /// </summary>
    public class StockMoveLine : IMetadataContentObjs, IMetadataContent
    {
        private readonly StockStateText stateStore = new();
        private readonly JsonText<List<MetadataValue>> metadataContentStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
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
        public Guid? LotId { get; set; }
        public string LotName { get; set; }
        public Guid? UnitId { get; set; }
        public string Unit { get; set; }
        public string Note { get; set; }
        public decimal? ProductQty { get; set; }
        public decimal? QuantityConvert { get; set; }
        public decimal? QtyDone { get; set; }
        public decimal? LotProducedQty { get; set; }

        /// <summary>
        /// Stored name of <see cref="StateObj"/> ("Done"; StockMoveLineRepository compares it with <c>StateObj.ToString()</c>).
        /// Text written here in any case ("done", copied from a picking) sets <see cref="StateObj"/> and is kept as the
        /// member name; empty text keeps the current state.
        /// </summary>
        public string State { get => stateStore.Text; set => stateStore.Text = value; }

        /// <summary>
        /// State; also stored (StockMoveLineRepository.GetListTreeInLocation filters on it). Setting it rewrites <see cref="State"/>.
        /// </summary>
        public StockStateEnum StateObj { get => stateStore.Value; set => stateStore.Value = value; }

        public bool IsDone { get; set; }
        public bool IsMark { get; set; }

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
