#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// Quantity of one object (product) per location, package, lot and unit.
    /// StockQuantRepository.CountByObjectIdAsync reads the table by name in raw SQL.
    /// </summary>
    [Table("StockQuant")]
    public class StockQuant : IMetadataContentObjs, IMetadataContent
    {
        private readonly JsonText<List<MetadataValue>> metadataContentStore = new();
        private readonly JsonText<List<string>> labelsStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public Guid? LocationId { get; set; }
        public string LocationName { get; set; }
        public Guid? LotId { get; set; }
        public string LotName { get; set; }
        public Guid? PackageId { get; set; }
        public string PackageName { get; set; }
        public Guid? OwnerId { get; set; }
        public string Owner { get; set; }
        public Guid? CompanyId { get; set; }
        public Guid? UnitId { get; set; }
        public string Unit { get; set; }
        public decimal Quantity { get; set; }
        public decimal ReservedQuantity { get; set; }
        public bool IsActive { get; set; }
        public int? Order { get; set; }

        /// <summary>
        /// Stored text of <see cref="MetadataContentObjs"/>; rebuilt from the list while it is loaded.
        /// </summary>
        public string MetadataContent { get => metadataContentStore.Text; set => metadataContentStore.Text = value; }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => metadataContentStore.Value; set => metadataContentStore.Value = value; }

        /// <summary>
        /// Stored text of <see cref="LabelsObjs"/>; rebuilt from the list while it is loaded.
        /// </summary>
        public string LabelsJson { get => labelsStore.Text; set => labelsStore.Text = value; }

        [NotMapped]
        public List<string> LabelsObjs { get => labelsStore.Value; set => labelsStore.Value = value; }

        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
