using System;

namespace GALREVAN.SWarehouse.Models.Stock.StockQuant
{
    /// <summary>
    /// One posted quantity of an object: into LocationDest (import), out of LocationSrc (ReferenceType containing "export"),
    /// or from LocationSrc to LocationDest (with PickingId).
    /// </summary>
    public class SaveQuantityStockQuantRequestModel
    {
        public string ObjectId { get; set; }
        public string ObjectCode { get; set; }
        public string ObjectType { get; set; }
        public string ObjectName { get; set; }
        public Guid? LocationSrcId { get; set; }
        public string LocationSrcName { get; set; }
        public Guid? LocationDestId { get; set; }
        public string LocationDestName { get; set; }
        public Guid? PackageId { get; set; }
        public string PackageName { get; set; }
        public Guid? LotId { get; set; }
        public string LotName { get; set; }
        public Guid? UnitId { get; set; }
        public string Unit { get; set; }
        public decimal? Quantity { get; set; }
        public Guid? PickingId { get; set; }
        public string ReferenceType { get; set; }
    }
}
