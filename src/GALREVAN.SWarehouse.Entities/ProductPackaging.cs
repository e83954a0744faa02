/*
 * Packaging entity of a product, with size, weight and carrier fields.
 */
#nullable disable

using System;
using System.ComponentModel.DataAnnotations;

namespace GALREVAN.SWarehouse.Entities
{
    /// <summary>
    /// Packaging of a product (Barcode is unique per application).
    /// </summary>
    public class ProductPackaging
    {
        [Key]
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public int? Sequence { get; set; }
        /// <summary>
        /// Plain nullable id with no navigation, so no foreign key to a product is declared.
        /// </summary>
        public Guid? ProductId { get; set; }
        public decimal? Qty { get; set; }
        public string Barcode { get; set; }
        public decimal? Height { get; set; }
        public decimal? Width { get; set; }
        public decimal? Length { get; set; }
        public decimal? MaxWeight { get; set; }
        public string ShipperPackageCode { get; set; }
        public string PackageCarrierType { get; set; }
        /// <summary>
        /// Kept as raw text here and not parsed, unlike StockLocation's labels.
        /// </summary>
        public string LabelsJson { get; set; }

        /// <summary>
        /// Nullable here, unlike the non-null creator id of the OldWarehouses tables.
        /// </summary>
        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
