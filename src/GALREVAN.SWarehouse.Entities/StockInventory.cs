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
    /// Stock inventory (count) voucher: header of its StockInventoryLine rows (StockInventoryLine.ReferenceId).
    /// The response models derive from it. It has no lines member: the request models' StockInventoryLines
    /// are mapped by name and saved by StockInventoryLineRepository.
    /// </summary>
    public class StockInventory : IMetadataContentObjs, IMetadataContent
    {
        private readonly StockStateText stateStore = new();
        private readonly JsonText<List<MetadataValue>> metadataContentStore = new();
        private readonly JsonText<ACLObject> aclStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public string Origin { get; set; }
        public string Reference { get; set; }
        public Guid? ReferenceId { get; set; }
        public string VoucherType { get; set; }
        public string Description { get; set; }
        public DateTime? VoucherDate { get; set; }
        public string RelatedObjectType { get; set; }
        public Guid? RelatedObjectId { get; set; }
        public string RelatedObjectName { get; set; }
        public Guid? LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        public Guid? AccountingObjectId { get; set; }
        public string AccoungtingObjectName { get; set; }

        /// <summary>
        /// Stored name of <see cref="StateObj"/> ("Confirmed"; StockInventoryRepository compares it case-insensitively).
        /// Text written here in any case sets <see cref="StateObj"/>; empty text keeps the current state.
        /// </summary>
        public string State { get => stateStore.Text; set => stateStore.Text = value; }

        /// <summary>
        /// State; also stored. Setting it rewrites <see cref="State"/>.
        /// </summary>
        public StockStateEnum StateObj { get => stateStore.Value; set => stateStore.Value = value; }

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

        /// <summary>
        /// Stored text of <see cref="ACLObject"/> (queried with Contains); rebuilt from the object while it is loaded.
        /// </summary>
        public string ACL { get => aclStore.Text; set => aclStore.Text = value; }

        [NotMapped]
        public ACLObject ACLObject { get => aclStore.Value; set => aclStore.Value = value; }

        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
