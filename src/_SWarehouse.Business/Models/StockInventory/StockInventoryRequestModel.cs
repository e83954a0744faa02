/*
 * Carries a full stock inventory record, including its lines as StockInventoryLine entities rather
 * than separate request models. Fields and MaxLength limits mirror StockInventoryPatchUpdateModel,
 * except that IsDone is a plain bool and this model adds StockInventoryLines.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace GALREVAN.SWarehouse.Business.Models.StockInventory
{
    public class StockInventoryRequestModel
    {
        public Guid Id { get; set; }
        [MaxLength(512)]
        public string Name { get; set; }
        public string Origin { get; set; }
        [MaxLength(256)]
        public string Reference { get; set; }
        public Guid? ReferenceId { get; set; }
        [MaxLength(100)]
        public string VoucherType { get; set; }
        [MaxLength(1000)]
        public string Description { get; set; }
        public DateTime? VoucherDate { get; set; }
        [MaxLength(100)]
        public string RelatedObjectType { get; set; }
        public Guid? RelatedObjectId { get; set; }
        [MaxLength(512)]
        public string RelatedObjectName { get; set; }
        public Guid? LocationSrcId { get; set; }
        [MaxLength(512)]
        public string LocationSrcName { get; set; }
        public Guid? LocationDestId { get; set; }
        [MaxLength(512)]
        public string LocationDestName { get; set; }
        public Guid? AccountingObjectId { get; set; }
        [MaxLength(512)]
        public string AccoungtingObjectName { get; set; }
        public StockStateEnum? StateObj { get; set; }
        /// <summary>
        /// Non-nullable, so a body that omits it binds as false.
        /// </summary>
        public bool IsDone { get; set; }
        public int? Order { get; set; }
        [MaxLength(50)]
        public string WorkflowState { get; set; }
        [MaxLength(50)]
        public string WorkflowStatus { get; set; }

        /// <summary>
        /// NotMapped tells Entity Framework to leave this list out of any table mapping for this
        /// type.
        /// </summary>
        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get; set; }

        /// <summary>
        /// Has no initializer, so it is null unless the caller supplies lines.
        /// </summary>
        public List<Entities.StockInventoryLine> StockInventoryLines { get; set; }
    }

}
