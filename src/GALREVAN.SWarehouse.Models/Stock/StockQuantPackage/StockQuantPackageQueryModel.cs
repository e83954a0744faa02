/*
 * Paging request for quant packages, with optional filters by location, packaging and company.
 */
using GALREVAN.Framework.Common;
using System;

namespace GALREVAN.SWarehouse.Models.Stock.StockQuantPackage
{
    public class StockQuantPackageQueryModel : PaginationRequest
    {
        public Guid? LocationId { get; set; }
        public Guid? PackgingId { get; set; }
        public Guid? CompanyId { get; set; }
    }
}
