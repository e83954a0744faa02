/*
 * Returns a package's stored members, with metadata and labels as parsed lists instead of JSON
 * text, plus a location name and the nested quants and location.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Models.Stock.StockLocation;
using GALREVAN.SWarehouse.Models.Stock.StockQuant;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.Stock.StockQuantPackage
{
    /// <summary>
    /// Stock quant package as returned to callers (AutoMap of the entity); with details also its quants and location.
    /// </summary>
    public class StockQuantPackageResponseModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Guid? PackgingId { get; set; }
        public decimal? Weight { get; set; }
        public decimal? ShippingWeight { get; set; }
        public Guid? LocationId { get; set; }
        /// <summary>
        /// StockQuantPackage has no LocationName member, so a copy of the entity cannot fill this;
        /// it has to be set separately.
        /// </summary>
        public string LocationName { get; set; }
        public Guid? CompanyId { get; set; }
        public List<MetadataValue> MetadataContentObjs { get; set; }
        public List<string> LabelsObjs { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        /// <summary>
        /// Nested response models; StockLocation is a full StockLocationResponseModel, not just the
        /// LocationId above.
        /// </summary>
        public IEnumerable<StockQuantResponseModel> StockQuants { get; set; }
        public StockLocationResponseModel StockLocation { get; set; }
    }
}
