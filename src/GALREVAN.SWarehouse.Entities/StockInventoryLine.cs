#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// One counted object of a stock inventory (ReferenceId = the inventory's Id, Reference = its Name).
    /// StockInventoryLineRepository filters its metadata in raw SQL on the MetadataContent column
    /// (found through <see cref="IMetadataContent"/>; the table name is read from the model).
    /// </summary>
    public class StockInventoryLine : IMetadataContentObjs, IMetadataContent
    {
        private readonly JsonText<List<MetadataValue>> metadataContentStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid ReferenceId { get; set; }
        public string Reference { get; set; }
        public string ObjectType { get; set; }
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectName { get; set; }
        public Guid? UnitId { get; set; }
        public string Unit { get; set; }
        public string Description { get; set; }
        public decimal ProductQuantity { get; set; }
        public decimal ProductUnitQuantity { get; set; }
        public decimal QuantityDone { get; set; }
        public decimal TheoreticalQuantity { get; set; }
        public Guid? LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        public Guid? PackageId { get; set; }
        public string PackageName { get; set; }
        public Guid? LotId { get; set; }
        public string LotName { get; set; }
        public bool IsDone { get; set; }
        public int? Order { get; set; }
        public string WorkflowState { get; set; }
        public string WorkflowStatus { get; set; }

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
