/*
 * Stock location entity. It stores its labels and ACL as JSON text, with parsed views held by
 * JsonText stores. Its usage is kept as text with a typed enum view. FillCompletePathInfo fills
 * the path columns from the parent's.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities.Enums;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// Stock location (tree: ParentId, CompletePath = ids joined by "/", CompleteCode, CompleteName).
    /// </summary>
    public class StockLocation : IMetadataContent
    {
        /// <summary>
        /// Each store holds either the raw text or the parsed object. A row whose text cannot be
        /// parsed keeps its text, because the object stays null.
        /// </summary>
        private readonly JsonText<List<string>> labelsStore = new();
        private readonly JsonText<ACLObject> aclStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public string ParentName { get; set; }
        public string Type { get; set; }
        public Guid? PartnerId { get; set; }
        public string PartnerName { get; set; }
        public int? PosX { get; set; }
        public int? PosY { get; set; }
        public int? PosZ { get; set; }
        public string BarCode { get; set; }

        /// <summary>
        /// Stored name of <see cref="UsageObj"/> (queried as text).
        /// </summary>
        public string Usage { get; set; }

        [NotMapped]
        public StockLocationUsage UsageObj
        {
            // Parsing ignores case: "internal" gives Internal, while null, empty or unknown text
            // gives View (0). Numeric text also parses, so "2" gives WHInventory.
            get => Enum.TryParse<StockLocationUsage>(Usage, true, out var usage) ? usage : default;
            // Writes the member name, such as "WHInventory", and replaces any earlier spelling.
            set => Usage = value.ToString();
        }

        public string Comment { get; set; }
        /// <summary>
        /// Plain text with no parsed view; this class has no MetadataContentObjs.
        /// </summary>
        public string MetadataContent { get; set; }
        public int? Order { get; set; }

        /// <summary>
        /// Stored text of <see cref="LabelsObjs"/>; rebuilt from the list while it is loaded.
        /// </summary>
        public string LabelsJson { get => labelsStore.Text; set => labelsStore.Text = value; }

        [NotMapped]
        public List<string> LabelsObjs { get => labelsStore.Value; set => labelsStore.Value = value; }

        /// <summary>
        /// Stored text of <see cref="ACLObject"/>; rebuilt from the object while it is loaded.
        /// </summary>
        public string ACL { get => aclStore.Text; set => aclStore.Text = value; }

        [NotMapped]
        public ACLObject ACLObject { get => aclStore.Value; set => aclStore.Value = value; }

        public Guid? OwnerId { get; set; }
        public Guid? CompanyId { get; set; }
        public bool ScrapLocation { get; set; }
        public bool ReturnLocation { get; set; }
        /// <summary>
        /// Filled by FillCompletePathInfo: a root with Id A gets "A", and its child B gets "A/B". A
        /// parent whose path is blank counts as a root.
        /// </summary>
        public string CompletePath { get; set; }
        public string CompleteCode { get; set; }
        public string CompleteName { get; set; }
        public int? c_left { get; set; }
        public int? c_right { get; set; }
        public bool IsActive { get; set; }

        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
