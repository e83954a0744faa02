/*
 * Holds a warehouse's settings within an application: code, name, address, type, partner,
 * reception, delivery and manufacture steps as free text, resupply flags, and the ids of a buy
 * rule, a company and linked locations; metadata sits in one store that serves both as JSON text
 * and as a list.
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
    /// Stock warehouse; ViewLocationId and LotStockId point at its default "view" and "internal" stock locations.
    /// </summary>
    public class StockWarehouse : IMetadataContentObjs, IMetadataContent
    {
        /// <summary>
        /// Both MetadataContent and MetadataContentObjs read and write this one store instead of
        /// fields of their own.
        /// </summary>
        private readonly JsonText<List<MetadataValue>> metadataContentStore = new();

        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// A new instance starts with IsActive, ManufactureToResupply and BuyToResupply all false,
        /// the bool default.
        /// </summary>
        public bool IsActive { get; set; }
        public Guid? PartnerId { get; set; }
        public string PartnerName { get; set; }
        public string ReceptionSteps { get; set; }
        public string DeliverySteps { get; set; }
        public bool ManufactureToResupply { get; set; }
        public string ManufactureSteps { get; set; }
        public bool BuyToResupply { get; set; }
        public Guid? BuyPullId { get; set; }
        public Guid? CompanyId { get; set; }
        public Guid? ViewLocationId { get; set; }
        public Guid? LotStockId { get; set; }

        /// <summary>
        /// Stored text of <see cref="MetadataContentObjs"/>; rebuilt from the list while it is loaded.
        /// </summary>
        public string MetadataContent { get => metadataContentStore.Text; set => metadataContentStore.Text = value; }

        /// <summary>
        /// Not a column; the list is stored only as the MetadataContent text.
        /// </summary>
        [NotMapped]
        public List<MetadataValue> MetadataContentObjs { get => metadataContentStore.Value; set => metadataContentStore.Value = value; }

        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
