/*
 * Describes the quantity of one object held in one location, with its unit, the location's parent
 * and parent path, a product template id, and creation and modification stamps; metadata sits in
 * one store that serves both as JSON text and as a list.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using GALREVAN.Framework.Entities.Metadata;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// Stock on hand of one object (product) in one location.
    /// </summary>
    public class StockOnHand : IMetadataContentObjs, IMetadataContent
    {
        /// <summary>
        /// Shared by MetadataContent and MetadataContentObjs: both properties read and write this
        /// one store rather than fields of their own.
        /// </summary>
        private readonly JsonText<List<MetadataValue>> metadataContentStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        /// <summary>
        /// UnitId, LocationId and ProductTmpId are non-nullable, so if they are left unset they
        /// hold Guid.Empty, not null.
        /// </summary>
        public Guid UnitId { get; set; }
        public string UnitName { get; set; }
        public Guid? ParentLocationId { get; set; }
        public string ParentLocationName { get; set; }
        public string ParentPath { get; set; }
        public Guid LocationId { get; set; }
        public string LocationName { get; set; }
        public Guid ProductTmpId { get; set; }
        public decimal Quantity { get; set; }

        /// <summary>
        /// Stored text of <see cref="MetadataContentObjs"/>; rebuilt from the list while it is loaded.
        /// </summary>
        public string MetadataContent { get => metadataContentStore.Text; set => metadataContentStore.Text = value; }

        /// <summary>
        /// NotMapped keeps the list out of the table; it reaches the database only through the
        /// MetadataContent column.
        /// </summary>
        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => metadataContentStore.Value; set => metadataContentStore.Value = value; }

        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
