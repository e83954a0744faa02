/*
 * Gives callers a stock location with its parent name, usage both as text and as an enum, labels
 * as a list, an access control object, scrap and return flags, complete path, code and name, and
 * audit stamps.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.Stock.StockLocation
{
    /// <summary>
    /// Stock location as returned to callers (AutoMap of the entity).
    /// </summary>
    public class StockLocationResponseModel
    {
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
        /// Usage and UsageObj both appear, the text form beside the enum, so callers can read
        /// either.
        /// </summary>
        public string Usage { get; set; }
        public StockLocationUsage UsageObj { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Metadata is returned here as raw text, whereas StockQuantPackageResponseModel returns it
        /// as a parsed list.
        /// </summary>
        public string MetadataContent { get; set; }
        public int? Order { get; set; }
        public List<string> LabelsObjs { get; set; }
        public ACLObject ACLObject { get; set; }
        public Guid? OwnerId { get; set; }
        public Guid? CompanyId { get; set; }
        /// <summary>
        /// These flags are plain bool here but bool? in StockLocationPatchUpdateRequest, where null
        /// means no change.
        /// </summary>
        public bool ScrapLocation { get; set; }
        public bool ReturnLocation { get; set; }
        public string CompletePath { get; set; }
        public string CompleteCode { get; set; }
        public string CompleteName { get; set; }
        public bool IsActive { get; set; }
        public Guid? CreatedByUserId { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public Guid? LastModifiedByUserId { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
    }
}
