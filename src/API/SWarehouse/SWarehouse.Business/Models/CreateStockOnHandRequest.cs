/*
 * Plain data shapes for stock-on-hand work: a creation request, a result model with per-attribute
 * detail rows, a recursive location tree node and a paged query. None of them hold logic; each is
 * a set of settable properties for callers and serializers to fill.
 */
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.SWarehouse.Entities;

namespace GALREVAN.SWarehouse.Business
{
    /// <summary>
    /// Implements IMetadataContentObjs through its MetadataContentObjs list, which is virtual so a
    /// subclass may override it.
    /// </summary>
    public class CreateStockOnHandRequest : IMetadataContentObjs
    {
        public Guid? ParentLocationId { get; set; }
        public string? ParentLocationName { get; set; }
        public string? ParentPath { get; set; }
        public Guid? LocationDestId { get; set; }
        public string? LocationDestName { get; set; }
        /// <summary>
        /// Quantity is a non-nullable decimal, so a request that omits it still carries a number
        /// rather than null.
        /// </summary>
        public decimal Quantity { get; set; }
        public Guid? UnitId { get; set; }
        public string? UnitName { get; set; }
        public string? ObjectType { get; set; }
        public string? ObjectName { get; set; }
        public string? ObjectCode { get; set; }
        public bool IsAutoGenerateLine { get; set; }
        public Guid ProductTmpId { get; set; }
        public bool IsConfirm { get; set; }
        public virtual List<MetadataValue>? MetadataContentObjs { get; set; }
    }

    public class StockOnHandModel
    {
        public Guid? Id { get; set; }
        public Guid ReferenceId { get; set; }
        public string? Reference { get; set; }
        public string? ReferenceStatus { get; set; }
        public Guid? ProductTmpId { get; set; }
        public Guid? LocationId { get; set; }
        public string? LocationName { get; set; }
        public Guid? ParentLocationId { get; set; }
        public string? ParentLocationName { get; set; }
        public string? ObjectName { get; set; }
        /// <summary>
        /// The detail rows sit in a nested list that may be null, which is distinct from an empty
        /// list.
        /// </summary>
        public List<StockOnHandDetailModel>? StockOnHandDetailModels { get; set; }
    }

    /// <summary>
    /// Self-referencing node: Details holds further ChildModel items, so one instance can describe
    /// a location tree of any depth, with each branch ending where Details is null or empty.
    /// </summary>
    public class ChildModel
    { 
        public string? LocationName { get; set; }
        public Guid LocationId { get; set; }
        public Guid? ParentLocationId { get; set; }
        public string? ParentLocationName { get; set; }
        public decimal Quantity { get; set; }
        public string? Owner { get; set; }
        public bool HaveWaitingVoucher { get; set; }
        public List<ChildModel>? Details { get; set; }
    }
    
    public class StockOnHandDetailModel
    {
        public string? ProductAttributeValue { get; set; }
        public string? ProductAttributeName { get; set; }
        public string? ProductAttributeId { get; set; }
        public Guid ObjectId { get; set; }
        /// <summary>
        /// Unlike the creation request's Quantity, this one is nullable, so a detail row can leave
        /// its quantity absent.
        /// </summary>
        public decimal? Quantity { get; set; }
        public Guid? UnitId { get; set; }
        public string? UnitName { get; set; }
        public Guid? ProductTmpId { get; set; }
    }

    /// <summary>
    /// Inherits its paging fields from PaginationRequest and adds optional query values; ObjecId is
    /// a string while ProducTmpId is a Guid.
    /// </summary>
    public class StockOnHandQueryModel : GALREVAN.Framework.Common.PaginationRequest
    {
        public Guid? LocationId { get; set; }
        public Guid? ReferenceId { get; set; }
        public string? ParentPath { get; set; }
        public string? ObjecId { get; set; }
        public Guid? ProducTmpId { get; set; }
        public string? Owner { get; set; }
    }
}
