/*
 * Carries a change to one stock location picked by Id; value members such as positions, usage and
 * flags are nullable, so an omitted value can be told apart from zero or false.
 */
using GALREVAN.Framework.Entities;
using GALREVAN.SWarehouse.Entities.Enums;
using System;

namespace GALREVAN.SWarehouse.Models.Stock.StockLocation
{
    /// <summary>
    /// Partial update: null members are left unchanged.
    /// </summary>
    public class StockLocationPatchUpdateRequest
    {
        /// <summary>
        /// Only Id is not nullable; if a caller leaves it out, it is Guid.Empty.
        /// </summary>
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public string Type { get; set; }
        public Guid? PartnerId { get; set; }
        public string PartnerName { get; set; }
        public int? PosX { get; set; }
        public int? PosY { get; set; }
        public int? PosZ { get; set; }
        public string BarCode { get; set; }
        /// <summary>
        /// Usage comes only as the enum here, while the response model returns both the text Usage
        /// and UsageObj.
        /// </summary>
        public StockLocationUsage? UsageObj { get; set; }
        public string Comment { get; set; }
        public ACLObject ACLObject { get; set; }
        public Guid? OwnerId { get; set; }
        public Guid? CompanyId { get; set; }
        public bool? ScrapLocation { get; set; }
        public bool? ReturnLocation { get; set; }
        public string CompletePath { get; set; }
        public string CompleteCode { get; set; }
        public string CompleteName { get; set; }
        public bool? IsActive { get; set; }
    }
}
