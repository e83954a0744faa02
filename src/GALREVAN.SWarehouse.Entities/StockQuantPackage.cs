#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// Package holding stock quants (Code is unique per application).
    /// </summary>
    public class StockQuantPackage : IMetadataContentObjs, IMetadataContent
    {
        private readonly JsonText<List<MetadataValue>> metadataContentStore = new();
        private readonly JsonText<List<string>> labelsStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Guid? PackgingId { get; set; }
        public decimal? Weight { get; set; }
        public decimal? ShippingWeight { get; set; }
        public Guid? LocationId { get; set; }
        public Guid? CompanyId { get; set; }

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
