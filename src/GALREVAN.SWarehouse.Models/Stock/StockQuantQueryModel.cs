/*
 * Paging request for stock quants, filtering by one object id or a list of them, package, one
 * location or a list of them, location type, lot and unit.
 */
using GALREVAN.Framework.Common;
using System;
using System.Collections.Generic;

namespace GALREVAN.SWarehouse.Models.Stock
{
    public class StockQuantQueryModel : PaginationRequest
    {
        public string ObjectId { get; set; }
        public List<string> ObjectIds { get; set; }
        public Guid? PackageId { get; set; }
        public Guid? LocationId { get; set; }
        public List<Guid> LocationIds { get; set; }
        public string LocationType { get; set; }
        public Guid? LotId { get; set; }
        public Guid? UnitId { get; set; }
    }
}
