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
        private List<MetadataValue> metadataContentObjs;
        private string metadataContentText;
        private List<string> labelsObjs;
        private string labelsText;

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
        public string MetadataContent
        {
            get => metadataContentObjs != null ? EntityJson.Write(metadataContentObjs) : metadataContentText;
            set { metadataContentText = value; metadataContentObjs = null; }
        }

        [NotMapped]
        public List<MetadataValue> MetadataContentObjs
        {
            get => metadataContentObjs ??= EntityJson.Read<List<MetadataValue>>(metadataContentText);
            set { metadataContentObjs = value; metadataContentText = null; }
        }

        /// <summary>
        /// Stored text of <see cref="LabelsObjs"/>; rebuilt from the list while it is loaded.
        /// </summary>
        public string LabelsJson
        {
            get => labelsObjs != null ? EntityJson.Write(labelsObjs) : labelsText;
            set { labelsText = value; labelsObjs = null; }
        }

        [NotMapped]
        public List<string> LabelsObjs
        {
            get => labelsObjs ??= EntityJson.Read<List<string>>(labelsText);
            set { labelsObjs = value; labelsText = null; }
        }

        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
